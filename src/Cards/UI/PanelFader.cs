/*
 * Makes its object pop in on each enable. OnEnable sets a small uniform scale, and Update eases it
 * back to _baseScale over _fadeDuration seconds.
 */
using UnityEngine;

namespace Cards.UI
{
    public class PanelFader : MonoBehaviour {
        [SerializeField] private float _startScale = 0.5f;
        [SerializeField] private float _fadeDuration = 0.2f;

        private float _fadeDt = 100;
        [SerializeField] private Vector3 _baseScale;
        [SerializeField] private float _startAlpha;

        private bool _isFading;

        private void OnValidate() {
            _baseScale = transform.localScale;
        }

        private void Update() {
            if (_isFading) {
                _isFading = _fadeDt < _fadeDuration;
                // The factor is 1 - (1 - e)(1 - _startScale): it equals _startScale when the eased
                // value e is 0 and 1 when e is 1. The flag is computed before the time advances,
                // so one more frame runs past the duration, and then the scale snaps exactly to
                // _baseScale.
                transform.localScale = (1f + (EasingFunction.EaseOutBack (_fadeDt/_fadeDuration) - 1f) * (1f - _startScale)) * _baseScale;
                _fadeDt += Time.deltaTime;

                if (!_isFading) {
                    transform.localScale = _baseScale;
                }
            }
        }

        private void OnEnable() {
            _fadeDt = 0;
            transform.localScale = new Vector3(_startScale,_startScale,_startScale);
            _isFading = true;
        }
    }
}
