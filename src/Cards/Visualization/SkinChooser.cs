/*
 * On Start, assigns the sprite whose name equals BattleVisualizer.Instance.backgroundName to the
 * required SpriteRenderer. The first match wins, and with no match the existing sprite stays.
 * BattleVisualizer.Instance must be available by then.
 */
using UnityEngine;

namespace Cards.Visualization
{
    [RequireComponent(typeof(SpriteRenderer))]
    public class SkinChooser : MonoBehaviour
    {
        [SerializeField] private NamedSprite[] _skinsForDifferentBackgrounds;

        [System.Serializable]
        private struct NamedSprite
        {
            public string name;
            public Sprite sprite;
        }

        // Use this for initialization
        void Start()
        {
            for (int i = 0; i < _skinsForDifferentBackgrounds.Length; ++i)
            {
                if (_skinsForDifferentBackgrounds[i].name == BattleVisualizer.Instance.backgroundName)
                {
                    GetComponent<SpriteRenderer>().sprite = _skinsForDifferentBackgrounds[i].sprite;
                    break;
                }
            }
        }
    }
}
