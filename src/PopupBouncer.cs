/*
 * Pulses the object's scale linearly between its starting scale and _easingScale times it, one
 * second each way, from Start on.
 */
using UnityEngine;

public class PopupBouncer : MonoBehaviour
{
    bool _easing;
    float _easingX;
    int _easingDirection = 1;
    float _easingDuration = 1;
    public float _easingScale = 1.55f;
    Vector3 _baseScale;

    private void Start()
    {
        _baseScale = transform.localScale;
        _easing = true;
    }

    private void Update()
    {
        if (_easing)
        {
            // At _easingX 0.5 with the defaults the factor is 1 + 0.55 * 0.5 = 1.275; the timer
            // can pass a bound by one frame before it reverses.
            transform.localScale = _baseScale * (1 + (_easingScale - 1) * _easingX / _easingDuration);

            _easingX += _easingDirection * Time.deltaTime;
            if (_easingX > _easingDuration)
            {
                _easingDirection = -1;
            }
            else if (_easingX < 0)
            {
                _easingDirection = 1;
            }
        }
    }

    private void OnDisable()
    {
        enabled = false; 
    }
}
