/*
 * Fills the shop header with the player's name, the current hero's level text and level bar, and
 * live gold and crystal counters. Start fills it only when profile data has already loaded, then
 * hands the shop panel to a ShopOrCollectionInitializer if the scene has one. Fill can be called
 * again later: it first clears the earlier currency subscriptions, so the counters are never bound
 * twice. All subscriptions are disposed with the object.
 */
using Cards.Metagame;
using Cards.Model;
using Lean.Localization;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace Cards.UI
{
	public class ShopCanvasFiller : MonoBehaviour
	{
		
		[SerializeField]
		private TextMeshProUGUI _name, _level;
		[SerializeField]
		private Image _levelBar;
		[SerializeField]
		private TextMeshProUGUI _gold, _crystals;

		[SerializeField]
		private ShopPanel _shopPanel;

		private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
		

		private void Start()
		{
			if(PlayerProfile.Instance.profileData != null)
				Fill();

			ShopOrCollectionInitializer shopOrCollectionInitializer = FindObjectOfType<ShopOrCollectionInitializer>();
			if (shopOrCollectionInitializer != null)
			{
				shopOrCollectionInitializer.InitShop(_shopPanel);
			}
		}
		
		public void Fill()
		{
			ProfileData profileData = PlayerProfile.Instance.profileData;
			_subscriptions.Clear();
			
			_name.gameObject.SetActive(false);
			_name.text = profileData.name;
			_name.gameObject.SetActive(true);
			// The level is shown one-based, so a stored level of 0 displays as "LVL 1". When the
			// translation lookup returns null, the untranslated format string is used.
			_level.text = string.Format(LeanLocalization.GetTranslationText("LVL {0}") ?? "LVL {0}", PlayerProfile.Instance.CurrentHero.level + 1);
			// The bar uses the zero-based level, so it is full only at level MAX_HERO_LEVEL. The
			// cast to float keeps the division from being integer division, which would truncate
			// to 0.
			_levelBar.fillAmount = (float)PlayerProfile.Instance.CurrentHero.level / Hero.MAX_HERO_LEVEL;
			PlayerProfile.Instance.Gold.SubscribeToText(_gold).AddTo(_subscriptions);
			PlayerProfile.Instance.Crystals.SubscribeToText(_crystals).AddTo(_subscriptions);
		}

		private void OnDestroy()
		{
			_subscriptions.Dispose();
		}
	}
}
