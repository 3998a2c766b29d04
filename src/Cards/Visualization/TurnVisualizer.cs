/*
 * Shows whose turn it is with a banner that springs in along x using elastic easing, plus a fading
 * caption. Init must run first because it stores the banners' authored positions as the easing
 * targets. Init and SetTurn activate the matching banner and restart the easing timer, and Update
 * animates for one second. StartFatigue switches the turn image to the fatigue look.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Cards.Visualization
{
    public class TurnVisualizer : MonoBehaviour
    {
        public Transform PlayerTurn;
        public Transform OpponentTurn;

        public TextFader TurnText;

        private bool _isPlayerTurn;

        private Vector3 _playerStartingPos;
        private Vector3 _opponentStartingPos;

        private Vector3 _animPos;

        private float _easingDt = 0f;
        private float _easingTime = 1f;

        [SerializeField] private Image turnImage;
        [SerializeField] private Sprite fatigueSprite;
        [SerializeField] private GameObject fatigueMessage;
        [SerializeField] private GameObject fatigueExtraTurnImage;

        // Update is called once per frame
        void Update()
        {
            // Runs for one second after each DoEase. _easingDt also starts at 0, so this runs from
            // the first frame even before Init.
            if (_easingDt < 1f)
            {
                if (_isPlayerTurn)
                {
                    _animPos = _playerStartingPos;
                    // Only x is eased. It is scaled by the easing value of the elapsed time, so
                    // the banner moves toward its authored x while y and z keep their authored
                    // values.
                    _animPos.x *= EasingFunction.EaseOutElastic(_easingDt);
                    PlayerTurn.localPosition = _animPos;
                    // Falls back to the key itself when no translation is found.
                    TurnText.Text.text = Lean.Localization.LeanLocalization.GetTranslationText("YourTurn") ?? "YourTurn";
                }
                else
                {
                    _animPos = _opponentStartingPos;
                    _animPos.x *= EasingFunction.EaseOutElastic(_easingDt);
                    OpponentTurn.localPosition = _animPos;
                    TurnText.Text.text = Lean.Localization.LeanLocalization.GetTranslationText("OpponentTurn") ?? "OpponentTurn";
                }
                // DoFade runs every frame of the easing, which keeps resetting the caption. It
                // only proceeds through its own fade after the second ends.
                TurnText.DoFade();

                _easingDt += Time.deltaTime;
            }
        }

        private void DoEase()
        {
            // Only one banner is active at a time.
            PlayerTurn.gameObject.SetActive(_isPlayerTurn);
            OpponentTurn.gameObject.SetActive(!_isPlayerTurn);

            if (_isPlayerTurn)
            {
                PlayerTurn.localPosition = Vector3.zero;
            }
            else
            {
                OpponentTurn.localPosition = Vector3.zero;
            }

            _easingDt = 0f;
        }

        public void Init(bool playerTurn)
        {
            // These positions are the easing targets, so Init must run while the banners are still
            // where they were placed in the scene.
            _playerStartingPos = PlayerTurn.localPosition;
            _opponentStartingPos = OpponentTurn.localPosition;
            _isPlayerTurn = playerTurn;
            DoEase();
        }

        public void SetTurn(bool playerTurn)
        {
            _isPlayerTurn = playerTurn;
            DoEase();
        }

        /// <summary>
        /// Nothing here reverts the sprite or hides these objects again.
        /// </summary>
        public void StartFatigue()
        {
            turnImage.sprite = fatigueSprite;
            fatigueMessage.SetActive(true);
            fatigueExtraTurnImage.SetActive(true);
        }
    }
}
