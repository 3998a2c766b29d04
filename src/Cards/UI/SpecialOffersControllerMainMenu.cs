/*
 * Assigns the special-offer chests for the player's league to the main-menu offer buttons in list
 * order. Buttons without a matching chest are hidden, and chests beyond the number of buttons are
 * not shown.
 */
using System.Collections.Generic;
using System.Linq;
using Cards.Metagame;
using Cards.Metagame.Chests;
using Cards.Model;
using Cards.Networking;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

namespace Cards.UI
{
	public class SpecialOffersControllerMainMenu : MonoBehaviour
	{
		[SerializeField]
		private SpecialOfferMainMenu[] _offers;
		
		public void Init()
		{
			List<ChestData> dataList = BalanceInfo.chestsBalanceData.GetChestDataAll(ChestType.SpecialOffer, PlayerProfile.Instance.League);

			for (int i = 0; i < _offers.Length; i++)
			{
				if (i < dataList.Count)
				{
					_offers[i].Init(dataList[i]);
				}
				else
				{
					_offers[i].gameObject.SetActive(false);
				}
			}
		}

	}
}
