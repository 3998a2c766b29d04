/*
 * Spins the object every frame at _speed degrees per second about an axis built from the three
 * checkboxes.
 */
using UnityEngine;

public class SimpleRotation : MonoBehaviour
{
    [SerializeField]
    private float _speed;
    [SerializeField]
    private bool _x;
    [SerializeField]
    private bool _y;
    [SerializeField]
    private bool _z;
    [SerializeField, HideInInspector]
    private Vector3 _axis;

    /// <summary>
    /// OnValidate runs in the editor, so the axis is kept serialized for builds.
    /// </summary>
    private void OnValidate()
    {
        _axis = new Vector3(_x ? 1.0f : 0.0f, _y ? 1.0f : 0.0f, _z ? 1.0f : 0.0f);
    }

    private void Update()
    {
        transform.Rotate(_axis, _speed * Time.deltaTime);
    }

    public void SetSpeed(float newSpeed)
    {
        _speed = newSpeed;
    }
}
