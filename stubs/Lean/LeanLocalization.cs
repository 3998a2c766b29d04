// Stand-in for Lean Localization (Lean.Localization), a replacement that does the lookup: the phrases of each
// language come from the project's translation file Resources/Localization/<Language>.json (an object of
// phrase name -> text). A phrase the current language lacks gives null, and the callers use their fallback.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace Lean.Localization
{
    public class LeanTranslation
    {
        public string Name;
        public string Text;
    }

    public class LeanLocalization : MonoBehaviour
    {
        private const string PrefsKey = "LeanLocalization.CurrentLanguage";
        private const string DefaultLanguage = "English";

        private static string _currentLanguage;
        private static readonly Dictionary<string, Dictionary<string, string>> _phrases =
            new Dictionary<string, Dictionary<string, string>>();

        /// <summary>Raised after the current language changes.</summary>
        public static event Action OnLocalizationChanged;

        /// <summary>The language the phrases are taken from; the choice is kept in PlayerPrefs.</summary>
        public static string CurrentLanguage
        {
            get
            {
                if (_currentLanguage == null)
                {
                    _currentLanguage = PlayerPrefs.GetString(PrefsKey, DefaultLanguage);
                }
                return _currentLanguage;
            }
            set
            {
                if (value == CurrentLanguage) return;
                _currentLanguage = value;
                PlayerPrefs.SetString(PrefsKey, value);
                OnLocalizationChanged?.Invoke();
            }
        }

        /// <summary>The phrase in the current language, or null when it has none.</summary>
        public static LeanTranslation GetTranslation(string phraseName)
        {
            var text = GetTranslationText(phraseName);
            return text == null ? null : new LeanTranslation { Name = phraseName, Text = text };
        }

        /// <summary>The phrase's text in the current language, or null when it has none.</summary>
        public static string GetTranslationText(string phraseName)
        {
            if (phraseName == null) return null;
            string text;
            return Phrases(CurrentLanguage).TryGetValue(phraseName, out text) ? text : null;
        }

        private static Dictionary<string, string> Phrases(string language)
        {
            Dictionary<string, string> phrases;
            if (!_phrases.TryGetValue(language ?? "", out phrases))
            {
                var file = Resources.Load<TextAsset>("Localization/" + language);
                phrases = file != null
                    ? JsonConvert.DeserializeObject<Dictionary<string, string>>(file.text) ?? new Dictionary<string, string>()
                    : new Dictionary<string, string>();
                _phrases[language ?? ""] = phrases;
            }
            return phrases;
        }
    }

    /// <summary>Base of the components that show one phrase; they are updated when enabled and on each change of language.</summary>
    public abstract class LeanLocalizedBehaviour : MonoBehaviour
    {
        public string PhraseName;

        public abstract void UpdateTranslation(LeanTranslation translation);

        public void UpdateLocalization()
        {
            // A destroyed component that missed its OnDisable is left alone.
            if (this == null) return;
            UpdateTranslation(LeanLocalization.GetTranslation(PhraseName));
        }

        protected virtual void OnEnable()
        {
            LeanLocalization.OnLocalizationChanged += UpdateLocalization;
            UpdateLocalization();
        }

        protected virtual void OnDisable()
        {
            LeanLocalization.OnLocalizationChanged -= UpdateLocalization;
        }
    }
}
