/*
 * Fades a TextMeshPro in while sliding it up into BasePosition. The fade restarts every time the
 * object is enabled, and Update advances it each frame until alpha reaches 0.99.
 */
using TMPro;
using UnityEngine;

namespace Cards.Visualization
{
    public class TextFadeIn : MonoBehaviour
    {
        public TextMeshPro Text;
        public Color BaseColor;
        public float FadeInYOffset = 1f;
        public float FadeInTime = 0.3f;
        [HideInInspector] public bool IsFading;
        public Vector3 BasePosition;

        private Vector3 _tempPosition;
        private Color _tempColor;
        private float _fadeDt = 0f;

        private void OnEnable()
        {
            DoFade();
        }

        void Update()
        {
            if(IsFading)
            {
                // Alpha uses the raw ratio, but the offset is clamped. With FadeInTime 0.3 and
                // _fadeDt 0.15, alpha is 0.5 and y is BasePosition.y minus 0.5 when FadeInYOffset
                // is 1. The x and z values come from BasePosition via DoFade.
                _tempColor.a = _fadeDt / FadeInTime;
                _tempPosition.y = BasePosition.y - FadeInYOffset * (1 - Mathf.Min(1f, _fadeDt / FadeInTime));
                transform.localPosition = _tempPosition;
            
                // Fading stops on the first frame whose alpha reaches 0.99, so the final alpha
                // stays near, not exactly, BaseColor's full value.
                IsFading = _tempColor.a < 0.99f;
            
                _fadeDt += Time.deltaTime;
                Text.color = _tempColor;
            }

         
        }

        /// <summary>
        /// Resets the timer, color and position, and falls back to this object's TextMeshPro if
        /// none is assigned.
        /// </summary>
        public void DoFade()
        {
            if (Text == null)
            {
                Text = GetComponent<TextMeshPro>();
            }
            _fadeDt = 0f;

            _tempColor = BaseColor;
            Text.color = BaseColor;

            _tempPosition = BasePosition;
            transform.localPosition = BasePosition;

            IsFading = true;
        }
    }
}
