/*
 * Once Init sets a target and an offset, this moves the object each frame to the target's position
 * minus the offset. For example, target (5,0,0) and offset (1,0,0) give (4,0,0).
 */
using UnityEngine;

public class FingerTransformFollower : MonoBehaviour
{
    private Vector3 _offset;
    private Transform _toFollow;
    
    private bool _doFollow = false;

    public void Init(Vector3 offset, Transform toFollow)
    {
        _offset = offset;
        _toFollow = toFollow;

        _doFollow = true;
    }

    void Update()
    {
        if (_doFollow)
        {
            transform.position = _toFollow.position - _offset;
        }
    }


}
