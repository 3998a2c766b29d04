/*
 * Plays an elastic scale-up from zero to the scale the object had when enabled. Update advances
 * the timer each frame, and OnDisable snaps to the target scale.
 */
using UnityEngine;

public class SimplePopup : MonoBehaviour {
    bool   _easing;
    float  _easingX;
    Vector3 _scaleToStop;
    private float _easingDuration = 1f;

    private void Update() {
        if (_easing) {
            if (_easingX >= _easingDuration) {
                _easing = false;
                transform.localScale = _scaleToStop;
            } else if (_easingX >= 0) {
                transform.localScale = _scaleToStop * EasingFunction.EaseOutElastic(_easingX / _easingDuration);
            }
            _easingX += Time.deltaTime;
        }
    }

    void OnEnable() {
        StartPopup();
    }

    void OnDisable() {
        if (_easing) {
            transform.localScale = _scaleToStop;
        }
        _easing = false;
    }

    public void StartPopup() {
        _scaleToStop   = transform.localScale;
        transform.localScale = Vector3.zero;
        // A negative start delays growth by up to 0.3 seconds, during which Update skips scaling
        // and the object stays at zero.
        _easingX = -Random.Range(0f, 0.3f);
        _easing  = true;
    }
}
