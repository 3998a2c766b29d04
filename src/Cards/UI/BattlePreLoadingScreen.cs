/*
 * Runs the pre-battle splash in two calls that must come in order. PrepareLoadingScreen spawns the
 * player's hero with its name, flag and background, stores the mask's start position and shows a
 * loading or searching message. PrepareLoadingScreenOpponentFound then spawns the opponent, starts
 * the player's ability animation, resets _easingDt and returns a timer that hides the screen.
 * Update slides the opponent and mask in only while _easingDt is below _easingTime, which its
 * starting value of 100 prevents until that reset. TurnOff hides the same parts with no delay.
 */
using System;
using Cards.Model;
using Cards.Metagame;
using Cards.Visualization;
using Lean.Localization;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Cards.UI
{
    public class BattlePreLoadingScreen : MonoBehaviour
    {
        [SerializeField]
        private SpriteRenderer playerBackgroundImage;
        [SerializeField]
        private SpriteRenderer opponentBackgroundImage;
        [SerializeField]
        private Transform opponentMask;

        [SerializeField]
        private GameObject playerFlag;
        [SerializeField]
        private Image[] playerFlagImages;
        [SerializeField]
        private GameObject opponentFlag;
        [SerializeField]
        private Image[] opponentFlagImages;

        [SerializeField]
        private GameObject playerHeroBase;
        [SerializeField]
        private GameObject opponentHeroBase;

        [SerializeField]
        private GameObject loadingImage;
        [SerializeField]
        private TMP_Text loadingText;

        [SerializeField] private GameObject additionalImagesParent;
        [SerializeField] private GameObject backgroundsParent;
        [SerializeField] private GameObject charactersParent;

        [SerializeField]
        private Sprite backgroundImageOrder;
        [SerializeField]
        private Sprite backgroundImageChaos;

        private UnitVisualizationController _playerHero;
        private UnitVisualizationController _opponentHero;

        private const float CharactersScale = 2.0f;
        /// <summary>
        /// Vertical lift applied only when the opponent is a plain unit rather than a hero prefab.
        /// </summary>
        private const float UnitAsHeroOffset = 0.82f;

        /// <summary>
        /// Slide distance at the start of the animation; it eases to zero.
        /// </summary>
        private float _easingOffset = 15f;
        private float _easingTime = 1.4f;
        private float _easingDt = 100f;

        private Vector3 _opponentMaskStartinPos;
        private bool _opponentAnimStarted;

        private void Update()
        {
            if (_easingDt < _easingTime)
            {
                _easingDt += Time.deltaTime;
                // With EaseInQuint (t to the fifth) the offset is 15 at t=0 and still about 14.5
                // at t=0.5, so most of the movement comes near the end. Min clamps the frame that
                // passes 1.4 s, leaving the offset exactly 0.
                var currentOffset = _easingOffset *
                                    (1.0f - EasingFunction.EaseInQuint(Mathf.Min(_easingDt / _easingTime, 1.0f)));
                opponentMask.localPosition = _opponentMaskStartinPos + new Vector3(currentOffset, 0.0f, 0.0f);
                // The hero's x is set outright relative to its base, while the mask moves relative
                // to its saved start.
                _opponentHero.transform.localPosition = new Vector3(currentOffset, _opponentHero.transform.localPosition.y, 0.0f);

                // At 0.75 of 1.4 s, about 1.05 s, the opponent's ability animation starts once;
                // the flag stops it from repeating on later frames.
                if (!_opponentAnimStarted && _easingDt / _easingTime > 0.75f)
                {
                    _opponentAnimStarted = true;
                    if (_opponentHero.GetGameObject().GetComponentInChildren<Animator>() != null)
                    {
                        _opponentHero.StartSpecialAnimation(UnitAnimationState.Ability1, Vector3.zero);
                    }
                }
            }
        }

        public void PrepareLoadingScreen(int playerHeroId, string playerHeroName)
        {
            _opponentMaskStartinPos = opponentMask.localPosition;
            // z is forced to 0 because Update rebuilds the mask position from this value.
            _opponentMaskStartinPos.z = 0f;

            playerBackgroundImage.gameObject.SetActive(true);
            opponentBackgroundImage.gameObject.SetActive(true);
            additionalImagesParent.SetActive(true);
            backgroundsParent.SetActive(true);
            charactersParent.SetActive(true);
            // Ladder fights wait for matchmaking, so they show the searching text instead.
            if (!BattleConfig.ladderFight)
            {
                loadingText.text = LeanLocalization.GetTranslationText("Loading...") ?? "Loading...";
            }
            else
            {
                loadingText.text = LeanLocalization.GetTranslationText("Searching for opponent...") ??
                                   "Searching for opponent...";
            }

            // The hero id indexes the resource path table directly.
            var heroPrefab = Resources.Load(BattleVisualizationHelper.HeroResourcesPaths[playerHeroId]);
            _playerHero =
                (Instantiate(heroPrefab,
                            playerHeroBase.transform) as GameObject).GetComponent<UnitVisualizationController>();
            _playerHero.GetGameObject().transform.localScale = new Vector3(CharactersScale, CharactersScale, CharactersScale);

            TextMeshProUGUI tmp = playerFlag.GetComponentInChildren<TextMeshProUGUI>();
            tmp.gameObject.SetActive(false);
            tmp.text = playerHeroName;
            tmp.gameObject.SetActive(true);
            
            foreach (var playerFlagImage in playerFlagImages)
            {
                // Flags use the profile's current hero race, not playerHeroId.
                playerFlagImage.sprite = SpritesConfig.Instance.GetRaceFlag((int)PlayerProfile.Instance.CurrentHero.race);
            }

            // Ids 0 and 1 get the Order background and 2 gets Chaos; any other id leaves the
            // sprite as it was.
            switch (playerHeroId)
            {
                case 0:
                case 1:
                    playerBackgroundImage.sprite = backgroundImageOrder;
                    break;
                case 2:
                    playerBackgroundImage.sprite = backgroundImageChaos;
                    break;
            }
        }

        public IObservable<Unit> PrepareLoadingScreenOpponentFound(int opponentHeroId, bool opponentHeroIsUnit, string opponentHeroName)
        {
            loadingImage.SetActive(false);
            loadingText.gameObject.SetActive(false);

            // The unit is looked up by opponentHeroId even for a hero opponent, and its race
            // colours the flags below.
            var opponentUnit = BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, opponentHeroId);
            if (!opponentHeroIsUnit)
            {
                var heroPrefab = Resources.Load(BattleVisualizationHelper.HeroResourcesPaths[opponentHeroId]);
                _opponentHero =
                    (Instantiate(heroPrefab,
                                opponentHeroBase.transform) as GameObject).GetComponent<UnitVisualizationController>();
            }
            else
            {
                string unitName = opponentUnit.unitName;
                string prefabResourceName = "Units/" + unitName + "/" + unitName + "Prefab";
                var prefab = Resources.Load(prefabResourceName);
                _opponentHero =
                    (Instantiate(prefab,
                                opponentHeroBase.transform) as GameObject).GetComponent<UnitVisualizationController>();
                _opponentHero.GetGameObject().transform.localPosition = new Vector3(0.0f, UnitAsHeroOffset, 0.0f);
            }
            _opponentHero.GetGameObject().transform.localScale = new Vector3(CharactersScale, CharactersScale, CharactersScale);

            if (_opponentHero.GetGameObject().GetComponentInChildren<Animator>() != null)
            {
                // The model child is turned 180 degrees about Y so it faces the other way from the
                // player's model.
                _opponentHero.GetGameObject().GetComponentInChildren<Animator>().gameObject.transform.localRotation = Quaternion.Euler(0.0f, 180.0f, 0.0f);
            }

            if (_playerHero.GetGameObject().GetComponentInChildren<Animator>() != null)
            {
                _playerHero.StartSpecialAnimation(UnitAnimationState.Ability1, Vector3.zero);
            }

            TextMeshProUGUI tmp = opponentFlag.GetComponentInChildren<TextMeshProUGUI>();
            tmp.gameObject.SetActive(false);
            tmp.text = opponentHeroName;
            tmp.gameObject.SetActive(true);

            foreach (var opponentFlagImage in opponentFlagImages)
            {
                opponentFlagImage.sprite = SpritesConfig.Instance.GetRaceFlag((int)opponentUnit.race);
            }

            switch (opponentHeroId)
            {
                case 0:
                case 1:
                    opponentBackgroundImage.sprite = backgroundImageOrder;
                    break;
                case 2:
                    opponentBackgroundImage.sprite = backgroundImageChaos;
                    break;
            }

            // Zeroing the timer starts the slide-in in Update.
            _easingDt = 0.0f;

            // CeilToInt(1.4 + 1) gives a 3-second timer. As a cold observable it hides nothing
            // until the caller subscribes, and the Do step runs when it fires.
            return Observable.Timer(new TimeSpan(0, 0, Mathf.CeilToInt(_easingTime + 1)))
                .Do(_ =>
                {
                    additionalImagesParent.SetActive(false);
                    backgroundsParent.SetActive(false);
                    charactersParent.SetActive(false);
                    playerFlag.SetActive(false);
                    opponentFlag.SetActive(false);
                })
                .AsUnitObservable();
        }

        public IObservable<Unit> TurnOff()
        {
            additionalImagesParent.SetActive(false);
            backgroundsParent.SetActive(false);
            charactersParent.SetActive(false);
            playerFlag.SetActive(false);
            opponentFlag.SetActive(false);

            // A zero-length timer, so subscribers get their single Unit without waiting.
            return Observable.Timer(new TimeSpan(0, 0, 0)).AsUnitObservable();
        }
    }
}
