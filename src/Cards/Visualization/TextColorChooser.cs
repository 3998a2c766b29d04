/*
 * On Start, sets the required TextMeshProUGUI color to the entry whose name equals
 * BattleVisualizer.Instance.backgroundName. The first match wins, and with no match the existing
 * color stays.
 */
using TMPro;
using UnityEngine;

namespace Cards.Visualization
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class TextColorChooser : MonoBehaviour
    {
        [SerializeField] private NamedText[] _colorsForDifferentBackgrounds;

        [System.Serializable]
        private struct NamedText
        {
            public string name;
            public Color color;
        }
    
        // Use this for initialization
        void Start()
        {
            for (int i = 0; i < _colorsForDifferentBackgrounds.Length; ++i)
            {
                if (_colorsForDifferentBackgrounds[i].name == BattleVisualizer.Instance.backgroundName)
                {
                    GetComponent<TextMeshProUGUI>().color = _colorsForDifferentBackgrounds[i].color;
                    break;
                }
            }
        }
    }
}
