using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class ConditionScriptable : ScriptableObject
{
    public ConditionType conditionType;
    public string stringValue;
    public int intValue;

#if UNITY_EDITOR
    private void OnEnable()
    {
        hideFlags = HideFlags.HideAndDontSave;
    }
#endif
}
