/*
 * Wires the lobby fight controls once in Start. The main fight button works only when the current
 * hero's unit deck holds exactly FULL_DECK_SIZE cards; otherwise it is disabled and grayed with a
 * not-enough-cards label. Each of the other buttons picks a named or matchmaking battle
 * configuration and starts the battle at once. The panel holding those buttons starts hidden.
 */
using Lean.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Cards.Metagame;
using Cards.Model;

namespace Cards.UI
{
	public class FightMenu : MonoBehaviour
	{
		[SerializeField] private GameObject startGameVariantsPanel;
		[SerializeField] private Button fightButton;
		[SerializeField] private TextMeshProUGUI fightButtonText;
		[SerializeField] private Button startTutorialGameButton;
		[SerializeField] private Button startHotSeatOrderVsFireSealGameButton;
		[SerializeField] private Button startOrderVsFireSealGameButton;
		[SerializeField] private Button startFireSealVsOrderGameButton;
		[SerializeField] private Button startMatchmakingButton;

		private void Start()
		{
			// The deck size is read only once here, so the button state does not follow later deck
			// changes while this menu exists.
			if(PlayerProfile.Instance.CurrentHero.deck.UnitCards.Length == CardCollection.FULL_DECK_SIZE)
			{
				fightButtonText.text = LeanLocalization.GetTranslationText("Fight") ?? "Fight";
				fightButton.onClick.AddListener(() =>
				{
					// A true result from the tutorial check blocks the click. Otherwise the config
					// flag decides between starting matchmaking straight away and toggling the
					// variants panel open or shut.
					if(!TutorialLogic.CheckCondition(NodeType.Battle))
					{
						if(!GeneralGonfig.openFightPanelOnLobby)
						{
							BattleConfig.ChooseConfig(true);
							GlobalController.Instance.StartBattle();
						}
						else
						{
							startGameVariantsPanel.SetActive(!startGameVariantsPanel.activeInHierarchy);
						}
					}
				});
			}
			else
			{
				fightButton.enabled = false;
				fightButton.transform.GetComponent<ButtonBounce>().enabled = false;
				fightButton.image.color = Color.gray;
				fightButtonText.text = LeanLocalization.GetTranslationText("NotEnoughCards") ?? "NotEnoughCards";
			}

			startHotSeatOrderVsFireSealGameButton.onClick.AddListener(() =>
			{
				BattleConfig.ChooseConfig(false, "order vs fireseal", true);
				GlobalController.Instance.StartBattle();
			});

			startOrderVsFireSealGameButton.onClick.AddListener(() =>
			{
				BattleConfig.ChooseConfig(false, "order vs fireseal");
				GlobalController.Instance.StartBattle();
			});

			startFireSealVsOrderGameButton.onClick.AddListener(() =>
			{
				BattleConfig.ChooseConfig(false, "fireseal vs order");
				GlobalController.Instance.StartBattle();
			});

			startTutorialGameButton.onClick.AddListener(() =>
			{
				BattleConfig.ChooseConfig(false, "tutorial");
				GlobalController.Instance.StartBattle();
			});

			startMatchmakingButton.onClick.AddListener(() =>
			{
				BattleConfig.ChooseConfig(true);
				GlobalController.Instance.StartBattle();
			});

			startGameVariantsPanel.SetActive(false);
		}
	}
}
