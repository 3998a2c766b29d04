/*
 * Each time the object is enabled, it jumps up by _startOffset from a stored rest position and
 * drops back over one second with an elastic ease-out. When the time runs out it snaps exactly to
 * the rest point. OnValidate records the editor position as that rest point, and disabling the
 * object stops the motion.
 */
using UnityEngine;

public class EasingDropDown : MonoBehaviour
{
    [SerializeField] private Vector3 _defaultLocalPos;
    [SerializeField] private float _startOffset;

    private bool _easing;
    private float _easingX;
    private float _easingDuration = 1;

    private void OnValidate()
    {
        _defaultLocalPos = transform.localPosition;
    }

    private void Update()
    {
        if (_easing)
        {
            if (_easingX >= _easingDuration)
            {
                _easing = false;
                transform.localPosition = _defaultLocalPos;
            }
            else if (_easingX >= 0)
            {
                // The remaining offset shrinks as the easing value rises from 0 to 1 over the
                // duration.
                transform.localPosition = new Vector3(_defaultLocalPos.x, _defaultLocalPos.y + _startOffset * (1 - EasingFunction.EaseOutElastic(_easingX / _easingDuration)), _defaultLocalPos.z);
            }

            _easingX += Time.deltaTime;
        }
    }

    private void OnEnable()
    {
        StartDropDown();
    }

    private void OnDisable()
    {
        _easing = false;
    }

    public void StartDropDown()
    {
        transform.position = new Vector3(_defaultLocalPos.x, _defaultLocalPos.y + _startOffset, _defaultLocalPos.z);
        _easingX = 0;
        _easing = true;
    }
}
