/*
 * Builds an in-memory catalogue of card definitions keyed by id and forwards card and hero actions
 * to the server. The constructor publishes itself as the static instance and then fills the
 * dictionary from the unit and spell balance tables. For each entry it reuses the player's owned
 * card from the profile's card pool when one exists, and otherwise creates a new card. Network
 * calls return observables whose subscriptions are all kept in one CompositeDisposable. Results
 * reach callers through callbacks or are written into the player profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cards.Metagame;
using Cards.Model;
using Cards.UI;
using UniRx;
using UnityEngine;
using Random = UnityEngine.Random;
using SimpleJson;

namespace Cards.Networking
{
	public class CardsController 
	{
		/// <summary>
		/// Holds the most recently constructed controller; each new construction replaces it.
		/// </summary>
		private static CardsController _instance;
		public static CardsController Instance => _instance;

		private CompositeDisposable _compositeDisposable;

		public CardsController()
		{
			// Assigned before loading, so the instance is already published even if the load below
			// throws.
			_instance = this;

			_compositeDisposable = new CompositeDisposable();
			// Created before the load because both loaders add into it. Dictionary.Add throws on a
			// duplicate id, so a unit and a spell sharing an id would stop the load.
			_cards = new Dictionary<int, Card>();
			OnlineCardsLoad();
		}
			
		private Dictionary<int, Card> _cards;
		/// <summary>
		/// Copies the values into a new list on every access, so callers can change that list
		/// without touching the dictionary.
		/// </summary>
		public List<Card> AllCards => _cards.Values.ToList();

		/// <summary>
		/// Alternative loader that reads only the basic balance tables and counts an entry as a
		/// card when its isCard flag is set. Owned units get the copied unit info attached, while
		/// owned spells are added exactly as stored in the pool.
		/// </summary>
		private void OfflineCardsLoad()
		{ 
			for (int i = 0; i < BalanceInfo.basicBalanceData.basicUnitInfo.Length; i++) 
			{
				UnitInfo basicUnit = BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, BalanceInfo.basicBalanceData.basicUnitInfo[i].id);

				UnitInfo unitInfo =  UnitInfo.DeepCopyFromBasicBalance(basicUnit);

				if (unitInfo == null || !unitInfo.isCard)
					continue;

				// The card pool may be null here, in which case every card is created new.
				if (PlayerProfile.Instance.profileData.cardPool != null && CardCollection.Contain (PlayerProfile.Instance.profileData.cardPool, unitInfo.id)) {
					Card card = CardCollection.GetCard (PlayerProfile.Instance.profileData.cardPool, unitInfo.id);
					card.unitInfo = unitInfo;
					_cards.Add (card.id, card);
				}
				else
				{
					_cards.Add (unitInfo.id, new Card( unitInfo.unitName, unitInfo.id, unitInfo.race, unitInfo.rarity, 1, 100, CardType.Unit, unitInfo, null ));
				}
			}

			for (int i = 0; i < BalanceInfo.basicBalanceData.basicSpellInfo.Length; i++) 
			{
				var spellInfo = BasicBalanceData.GetSpellById(BalanceInfo.basicBalanceData, BalanceInfo.basicBalanceData.basicSpellInfo[i].id);

				if (spellInfo == null || !spellInfo.isCard)
					continue;

				if (PlayerProfile.Instance.profileData.cardPool != null && CardCollection.Contain (PlayerProfile.Instance.profileData.cardPool, spellInfo.id)) {
					Card card = CardCollection.GetCard (PlayerProfile.Instance.profileData.cardPool, spellInfo.id);
					_cards.Add (card.id, card);
				} else {
					_cards.Add (spellInfo.id, new Card( spellInfo.spellName, spellInfo.id, spellInfo.race, spellInfo.rarity, 1, 0,CardType.Spell,null, spellInfo ));
				}
					
			}
		}


		private void OnlineCardsLoad() {
			// Runs before the lookups below, which read the same basicBalanceData.
			BalanceInfo.basicBalanceData.ConvertScriptables(true);

			foreach (var unitData in BalanceInfo.unitsBalanceData.Units.Values.ToArray())
			{
				UnitInfo ui = UnitInfo.DeepCopyFromBasicBalance(BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, unitData.unitId));

				// Skipped when the unit has no basic-balance entry or its rarity is NotACard. The
				// rarity here comes from the unit balance table, not the basic data.
				if (ui == null || unitData.rarity == CardRarity.NotACard)
					continue;

				if (CardCollection.Contain (PlayerProfile.Instance.profileData.cardPool, unitData.unitId)) {
					Card card = CardCollection.GetCard (PlayerProfile.Instance.profileData.cardPool, ui.id);
					// The owned card keeps its profile state but has its unit info replaced by the
					// info loaded above.
					card.unitInfo = ui;
					_cards.Add (card.id, card);
				}
				else
				{
					_cards.Add (ui.id, new Card( ui.unitName, ui.id,ui.race, ui.rarity, 1,0, CardType.Unit,ui , null));
				}
			}

			foreach (var spellData in BalanceInfo.spellBalanceData.Spells.Values.ToArray())
			{
				SpellInfo si = BasicBalanceData.GetSpellById(BalanceInfo.basicBalanceData, spellData.spellId); 

				if (si == null || spellData.rarity == CardRarity.NotACard)
					continue;

				if (CardCollection.Contain (PlayerProfile.Instance.profileData.cardPool, spellData.spellId)) {
					Card card = CardCollection.GetCard (PlayerProfile.Instance.profileData.cardPool, si.id);
					card.spellInfo = si;
					_cards.Add (card.id, card);
				}
				else
				{
					// The name, race and rarity for a new spell card come from the spell balance
					// entry rather than from the SpellInfo.
					_cards.Add (spellData.spellId, new Card( spellData.name, spellData.spellId, spellData.race, spellData.rarity, 1,0, CardType.Spell, null, si));
				}
			}
		}

		/// <summary>
		/// The callback runs only on a 200 response whose body lacks "Invalid action". It receives
		/// the id and the new level from the "card" object, and every other response is dropped.
		/// </summary>
		public void UpgradeCard(int cardId, Action<int, int> upgradeCardResult)
		{
			_compositeDisposable.Add (NetworkManager.Instance.UpgradeCard (cardId).Subscribe (x => {
				if(x.code == 200)
				{
					if(x.response.Contains("Invalid action"))
						return;
					
					JsonObject json = SimpleJson.SimpleJson.DeserializeObject<JsonObject>(x.response);
					JsonObject card =  json["card"] as JsonObject;
					upgradeCardResult(card.Get<int>("id"), card.Get<int>("level"));
				}
			}));
		}

		/// <summary>
		/// For each element of the returned JSON array, writes the level and base HP into the
		/// profile hero at index heroNum, then calls the callback with that index. The callback
		/// therefore fires once per upgraded hero, and an empty array produces no calls.
		/// </summary>
		public void TryUpgradeHeros(Action<int> upgradeHeroesResult)
		{
			_compositeDisposable.Add (NetworkManager.Instance.TryUpgradeHeros().Subscribe (x => {
				if(x.code == 200)
				{
					if(x.response.Contains("Invalid action"))
						return;

					JsonArray json = SimpleJson.SimpleJson.DeserializeObject<JsonArray>(x.response);
					for (int i = 0; i < json.Count; i++) {
						JsonObject unit = (JsonObject)json [i];
						int heroNum = unit.Get<int> ("heroNum");
						int heroLevel = unit.Get<int> ("heroLevel");
						int heroHp = unit.Get<int> ("heroHp"); 
						PlayerProfile.Instance.profileData.heroes[heroNum].level = heroLevel;
						PlayerProfile.Instance.profileData.heroes[heroNum].baseHp = heroHp;
						upgradeHeroesResult (heroNum);
					}
				}
			}));
		}
			
		public Card GetCardById(int cardId)
		{
			// Returns null for an id that was not loaded.
			return _cards.TryGetValue (cardId, out Card card)? card : null;
		}

		public void MoveCardFromDeck(int cardId)
		{
			// Sends the request; a 200 response changes nothing locally.
			_compositeDisposable.Add (NetworkManager.Instance.MoveCardFromDeck(cardId).Subscribe (x => {
				if(x.code == 200)
				{
				}
			}));
		}

		public void MoveCardToDeck(int cardId, float timeToWait=0)
		{
			// Observable.Timer delays the request by timeToWait seconds, and SelectMany then
			// switches to the network observable. For example, MoveCardToDeck(5, 1.5f) sends its
			// request about 1.5 s after the call, while the default of 0 sends it on the first
			// timer tick.
			_compositeDisposable.Add (Observable.Timer (TimeSpan.FromSeconds(timeToWait))
				.SelectMany (_ => {
					return NetworkManager.Instance.MoveCardToDeck(cardId);
				})
				.Subscribe (x => {
					if(x.code == 200)
					{
					}
				}));
		}
	}
}
