/*
 * Runs a three-phase text animation. The text fades in while rising into BasePosition, holds for
 * StayVisibleDuration, then fades out. DoFade resets all state and starts the sequence, and Update
 * advances it each frame while IsFading is true. _fadeDirection picks fade-in (+1) or fade-out
 * (-1), and _visible marks the hold phase.
 */
using TMPro;
using UnityEngine;

namespace Cards.Visualization
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TextFader : MonoBehaviour
    {
        public TextMeshProUGUI Text;
        public Color BaseColor;
        public float StayVisibleDuration = 0.2f;
        public float FadeInYOffset = 1f;
        public float FadeInTime = 0.3f;
        public float FadeOutTime = 0.3f;
        [HideInInspector] public bool IsFading;
        public Vector3 BasePosition;

        private Vector3 _tempPosition;
        private Color _tempColor;
        private float _fadeDt = 0f;
        private float _stayVisibleDt = 0f;
        private bool _visible = false;

        private int _fadeDirection = 1;

        // Update is called once per frame
        void Update()
        {
            if ( IsFading )
            {
                if ( !_visible )
                {
                    // During fade-out, _fadeDt counts down from where fade-in stopped, measured
                    // against FadeOutTime. With FadeInTime 0.3 and FadeOutTime 0.6, fade-out
                    // starts near alpha 0.5.
                    _tempColor.a = _fadeDt / (_fadeDirection > 0 ? FadeInTime : FadeOutTime);
                    if (_fadeDirection > 0)
                    {
                        _tempPosition.y = BasePosition.y - FadeInYOffset * (1 - Mathf.Min(1f, _fadeDt / FadeInTime));
                        transform.localPosition = _tempPosition;

                        // Fade-in ends once alpha passes 0.99, which switches the next frames to
                        // the hold countdown.
                        _visible = _tempColor.a > 0.99f;
                    }
                    else
                    {
                        // Checked before the decrement below, so the frame that takes alpha to
                        // zero or below is the last one updated.
                        IsFading = _tempColor.a > 0;
                    }
                    
                    _fadeDt += _fadeDirection*Time.deltaTime;
                }
                else
                {
                    // The hold phase leaves _tempColor unchanged. When the countdown drops below
                    // zero, fade-out starts on the next frame.
                    _stayVisibleDt -= Time.deltaTime;
                
                    if ( _stayVisibleDt < 0f )
                    {
                        _visible = false;
                        _fadeDirection = -1;
                    }
                }
                Text.color = _tempColor;
            }
        
        }

        /// <summary>
        /// Can be called mid-animation: it restarts from fade-in at BaseColor and BasePosition and
        /// re-enables the text.
        /// </summary>
        public void DoFade()
        {
            if (Text == null)
            {
                Text = GetComponent<TextMeshProUGUI>();
            }

            _visible = false;
            _fadeDirection = 1;
            _fadeDt = 0f;
            _stayVisibleDt = StayVisibleDuration;

            _tempColor = BaseColor;
            Text.color = BaseColor;

            _tempPosition = BasePosition;
            transform.localPosition = BasePosition;

            IsFading = true;

            Text.enabled = true;
        }
    }
}
