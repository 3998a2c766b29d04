/*
 * On the first launch only, records the device's system language in PlayerPrefs and switches the
 * localization to it when it is one of the listed languages.
 */
using System.Collections.Generic;
using Lean.Localization;
using UnityEngine;

public class CheckSystemLanguage : MonoBehaviour
{
    /// <summary>
    /// Entries are compared with the SystemLanguage enum name produced by ToString.
    /// </summary>
    private readonly List<string> _languageNames = new List<string>(new[] {
                    "Russian",
                    "English",
                    "German",
                    "French",
                    "Spanish",
                    "Portuguese",
                    "Italian",
                    "Japanese",
                    "Korean",
                    "Indonesian",
                    "Arabic" });

    private void Start()
    {
        if (!PlayerPrefs.HasKey("DefaultLanguage"))
        {
            string currentLanguage = Application.systemLanguage.ToString();
            // The key is written even when the language is not listed, so later launches skip this
            // whole block.
            PlayerPrefs.SetString("DefaultLanguage", currentLanguage);
            if (_languageNames.Contains(currentLanguage))
            {
                LeanLocalization.CurrentLanguage = currentLanguage;
            }
        }
    }
}
