/*
 * Shrinks a TextMeshPro label's font so its single-line rendered text fits the width of its
 * RectTransform. OnValidate, which Unity calls in the editor, finds the components, turns off word
 * wrapping and stores the current font size in a hidden serialized field so builds keep it. Start
 * and OnEnable both measure and shrink. With the reset flag set, OnEnable first restores the
 * stored size, so repeated enables start from the same size instead of shrinking an already shrunk
 * font.
 */
using TMPro;
using UnityEngine;

namespace Cards.UI
{
    public class TMP_AutoFitter : MonoBehaviour
    {
        [SerializeField] private TMP_Text _selfText;
        [SerializeField] private RectTransform _selfRect;
        [SerializeField] private bool _resetSizeOnEneble;

        [SerializeField, HideInInspector] private float _defaultSize;

        private void OnValidate()
        {
            _selfText = GetComponent<TMP_Text>();
            _selfRect = GetComponent<RectTransform>();


            _selfText.enableWordWrapping = false;
            _defaultSize = _selfText.fontSize;
        }

        private void Start()
        {
            // Forces the mesh to rebuild so renderedWidth reflects the current text and size.
            _selfText.ForceMeshUpdate(true);

            var textWidth = _selfText.renderedWidth;

            if (_selfRect != null)
            {
                float rectWidth = _selfRect.sizeDelta.x;

                if (textWidth > rectWidth)
                {
                    // The font scales by the width ratio: text 300 wide in a 200-wide rect turns
                    // size 30 into 20.
                    _selfText.fontSize *= rectWidth / textWidth;
                }
            }

        }

        void OnEnable()
        {
            if (_resetSizeOnEneble)
            {
                _selfText.fontSize = _defaultSize;
            }

            _selfText.ForceMeshUpdate(true);

            var textWidth = _selfText.renderedWidth;

            if (_selfRect != null)
            {
                float rectWidth = _selfRect.sizeDelta.x;

                if (textWidth > rectWidth)
                {
                    _selfText.fontSize *= rectWidth / textWidth;
                }
            }
        }
    }
}
