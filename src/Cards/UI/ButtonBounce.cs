/*
 * Presses a UI element down to _pressedScale on touch and, after release, springs it back to
 * _startScale with an elastic ease over _bounceDuration. OnValidate records the rest scale in the
 * editor.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Cards.UI
{
    public class ButtonBounce : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        [SerializeField] private Vector3 _startScale;
        private bool _isBouncing;
        [SerializeField] private float _pressedScale = 0.9f;
        [SerializeField] private float _bounceDuration = 0.5f;
        private float _bounceDt = 100f;

        private void OnValidate()
        {
            _startScale = transform.localScale;
        }

        private void Update()
        {
            if (_isBouncing)
            {
                _isBouncing = _bounceDt < _bounceDuration;
                transform.localScale =
                    (1.0f + (EasingFunction.EaseOutElastic(_bounceDt / _bounceDuration) - 1.0f) * (1.0f - _pressedScale)) * _startScale;
                _bounceDt += Time.deltaTime;
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            _isBouncing = false;
            transform.localScale = new Vector3(_pressedScale, _pressedScale, _pressedScale);
            _bounceDt = 0f;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _isBouncing = true;
        }
    }
}
