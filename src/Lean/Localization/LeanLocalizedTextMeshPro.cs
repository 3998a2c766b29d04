/*
 * Localizes a TextMeshPro UGUI label. On each translation update it writes the phrase text, or a
 * fallback captured in Awake, unless OnlyAlignment is set. It then switches left-side alignments
 * for Arabic, and this alignment step runs in both modes.
 */
using UnityEngine;

namespace Lean.Localization
{
    // This component allows you to translate TextMeshPro UGUI elements using Lean.Localization
    [ExecuteInEditMode]
    [RequireComponent(typeof(TMPro.TextMeshProUGUI))]
    public class LeanLocalizedTextMeshPro : LeanLocalizedBehaviour
    {
        [Tooltip("If PhraseName couldn't be found, this text will be used")]
        public string FallbackText;

        /// <summary>
        /// When true, the label text is left as it is and only the alignment is adjusted.
        /// </summary>
        public bool OnlyAlignment;

        public override void UpdateTranslation(LeanTranslation translation)
        {
            var text = GetComponent<TMPro.TextMeshProUGUI>();

            if (OnlyAlignment == false)
            {
                if (translation != null)
                {
                    text.text = translation.Text;
                }
                else
                {
                    text.text = FallbackText;
                }
            }

            // Exact string match on the current language name; any other language restores the
            // left variant.
            bool isArabic = LeanLocalization.CurrentLanguage == "Arabic";
            // Each case pair treats a left alignment and the option three enum values above it as
            // one group, choosing the offset option for Arabic and the left one otherwise. For
            // example, a TopLeft+3 label becomes TopLeft when the language changes away from
            // Arabic. Alignments outside these six pairs are left unchanged.
            switch (text.alignment)
            {
                case TMPro.TextAlignmentOptions.TopLeft:
                case TMPro.TextAlignmentOptions.TopLeft + 3:
                    text.alignment = isArabic ? TMPro.TextAlignmentOptions.TopLeft + 3 : TMPro.TextAlignmentOptions.TopLeft;
                    break;
                case TMPro.TextAlignmentOptions.Left:
                case TMPro.TextAlignmentOptions.Left + 3:
                    text.alignment = isArabic ? TMPro.TextAlignmentOptions.Left + 3 : TMPro.TextAlignmentOptions.Left;
                    break;
                case TMPro.TextAlignmentOptions.BottomLeft:
                case TMPro.TextAlignmentOptions.BottomLeft + 3:
                    text.alignment = isArabic ? TMPro.TextAlignmentOptions.BottomLeft + 3 : TMPro.TextAlignmentOptions.BottomLeft;
                    break;
                case TMPro.TextAlignmentOptions.BaselineLeft:
                case TMPro.TextAlignmentOptions.BaselineLeft + 3:
                    text.alignment = isArabic ? TMPro.TextAlignmentOptions.BaselineLeft + 3 : TMPro.TextAlignmentOptions.BaselineLeft;
                    break;
                case TMPro.TextAlignmentOptions.MidlineLeft:
                case TMPro.TextAlignmentOptions.MidlineLeft + 3:
                    text.alignment = isArabic ? TMPro.TextAlignmentOptions.MidlineLeft + 3 : TMPro.TextAlignmentOptions.MidlineLeft;
                    break;
                case TMPro.TextAlignmentOptions.CaplineLeft:
                case TMPro.TextAlignmentOptions.CaplineLeft + 3:
                    text.alignment = isArabic ? TMPro.TextAlignmentOptions.CaplineLeft + 3 : TMPro.TextAlignmentOptions.CaplineLeft;
                    break;
                default:
                    text.alignment = text.alignment;
                    break;
            }
        }

        protected virtual void Awake()
        {
            // Takes the text authored on the component as the fallback only when none was set in
            // the inspector, so a later translation miss shows the original text.
            if (string.IsNullOrEmpty(FallbackText) == true)
            {
                var text = GetComponent<TMPro.TextMeshProUGUI>();

                FallbackText = text.text;
            }
        }
    }
}
