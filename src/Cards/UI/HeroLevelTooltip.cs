/*
 * Shows an Alert with the localized progress-bar hint, falling back to its key.
 */
using Cards.UI;
using Lean.Localization;
using UnityEngine;

namespace Cards.UI
{
	public class HeroLevelTooltip : MonoBehaviour
	{
		public void ShowHeroLevelButtonTip()
		{
			WindowsManager.Instance.ShowWindow<Alert>(LeanLocalization.GetTranslationText("TapOnProgressBar") ?? "TapOnProgressBar");
		}
	}
}
