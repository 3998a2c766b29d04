/*
 * Models one battle hero: hit points, deck, hand, spell count and a list of abilities that modify
 * it. PrepareHeroForBattle builds the in-battle instance from a stored hero, optionally loading
 * balance data into its deck, then generating a hand and copying the abilities. During battle,
 * AddAbility, RemoveAbility and RemoveAllAbilities keep currentHp in step with HpBonus entries,
 * while GetAbility and GetMaxHp read totals from the same list. ValueEqual and StringDiff compare
 * two heroes field by field, one as a pass/fail check and one as a readable diff.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using Lean.Localization;

namespace Cards.Model
{
	[Serializable]
	public class Hero
	{
		public const int MAX_HERO_LEVEL = 15;

		public string name;
		public bool isUnit;
		public int id;
		public int baseHp;
		public CardCollection deck;
		public CardCollection hand;

		/// <summary>
		/// Starts equal to baseHp; HpBonus abilities raise and lower it as they are added and
		/// removed, so it can exceed baseHp.
		/// </summary>
		public int currentHp;
		public int spellCount;
		public Race race;
		public int level;

		public List<UnitAbility> abilities;

		/// <summary>
		/// Not serialized, and neither DeepCopy nor PrepareHeroForBattle sets it on the new hero.
		/// </summary>
		[NonSerialized]
		public UnitSoundsData soundsData;

		/// <summary>
		/// hand and abilities are not set here and stay null; PrepareHeroForBattle assigns both,
		/// and the ability helpers below read abilities without a null check.
		/// </summary>
		public Hero(string name, int id, int baseHp, Race race, int level, CardCollection deck)
		{
			this.name = name;
			this.id = id;
			this.baseHp = baseHp;
			this.race = race;
			this.level = level;
			this.deck = CardCollection.DeepCopy(deck, false, false);

			this.currentHp = baseHp;
			this.spellCount = 0;
			this.isUnit = false;
		}

		/// <summary>
		/// name is used as the LeanLocalization key, and the raw name comes back when the lookup
		/// gives null.
		/// </summary>
		public string Name
		{
			get
			{
				var translation = LeanLocalization.GetTranslationText(name) ?? name;
				return translation;
			}
		}

		/// <summary>
		/// Returns null for null input. The copy carries over hand, currentHp, spellCount and
		/// isUnit; abilities and soundsData are not set on it.
		/// </summary>
		public static Hero DeepCopy(Hero other)
		{
			if(other == null)
				return null;

			Hero res = new Hero(other.name, other.id, other.baseHp, other.race, other.level, other.deck)
			{
				hand = CardCollection.DeepCopy(other.hand, false, false),
				currentHp = other.currentHp,
				spellCount = other.spellCount,
				isUnit = other.isUnit
			};

			return res;
		}

		/// <summary>
		/// The result starts at full hp, ignoring the source's currentHp, with spellCount 0. When
		/// loadBalanceData is set, basic balance and then the unit and spell balance arrays are
		/// loaded into the new hero's deck. Abilities are copied one by one with UnitAbility.Copy,
		/// and a null source list gives an empty one.
		/// </summary>
		public static Hero PrepareHeroForBattle(Hero hero, GameModel model, bool loadBalanceData, int unitsInHand = 4, int spellsInHand = 0)
		{
			Hero res = new Hero(hero.name, hero.id, hero.baseHp, hero.race, hero.level, hero.deck);
			res.currentHp = hero.baseHp;
			res.isUnit = hero.isUnit;

			if (loadBalanceData)
			{
				CardCollection.LoadBasicBalanceData(res.deck);
				CardCollection.LoadBalanceDataArrays(res.deck, BalanceInfo.unitsBalanceData.Units, BalanceInfo.spellBalanceData.Spells);
			}

			res.hand = CardCollection.GenerateHand(hero.deck, model, unitsInHand, spellsInHand);
			res.abilities = new List<UnitAbility>();

			if (hero.abilities != null)
				for(int i=0; i<hero.abilities.Count; i++)
					res.abilities.Add(UnitAbility.Copy(hero.abilities[i]));

			return res;
		}

		/// <summary>
		/// Checks baseHp, id, currentHp, spellCount, deck and then hand (only if checkHands),
		/// stopping at the first mismatch and naming it in verificationResponse.response. Name,
		/// race, level and abilities are not compared. Two nulls are equal; a single null returns
		/// false without touching the response.
		/// </summary>
		public static bool ValueEqual(Hero hero1, Hero hero2, GameModelVerificationResponse verificationResponse, bool checkHands = true)
		{
			if(hero1 == null && hero2 == null)
				return true;
			if(hero1 == null || hero2 == null)
				return false;

			if(hero2.baseHp != hero1.baseHp)
			{
				verificationResponse.response = "baseHp";
				return false;
			}

			if(hero2.id != hero1.id)
			{
				verificationResponse.response = "id";
				return false;
			}

			if(hero2.currentHp != hero1.currentHp)
			{
				verificationResponse.response = "currentHp";
				return false;
			}

			if(hero2.spellCount != hero1.spellCount)
			{
				verificationResponse.response = "spellCount";
				return false;
			}

			if(CardCollection.ValueEqual(hero1.deck, hero2.deck, verificationResponse) == false)
			{
				// CardCollection.ValueEqual has already written its own reason, and this appends
				// where it was found.
				verificationResponse.response += "in deck";
				return false;
			}

			if(checkHands && CardCollection.ValueEqual(hero1.hand, hero2.hand, verificationResponse) == false)
			{
				verificationResponse.response += "in hand";
				return false;
			}

			return true;
		}

		/// <summary>
		/// Gives comma-joined 'field':'value1&lt;separator&gt;value2' pieces for each differing
		/// field; baseHp 20 vs 25 with separator '|' gives 'baseHp':'20|25'. Deck and hand diffs
		/// are nested in braces, and an empty string means no difference.
		/// </summary>
		public static string StringDiff(Hero hero1, Hero hero2, string separator, bool checkHands = true)
		{
			if(hero1 == null && hero2 == null)
				return string.Empty;
			if(hero1 == null)
				return "'diff':'null" + separator + "notnull'";
			if(hero2 == null)
				return "'diff':'notnull" + separator + "null'";

			List<string> strList = new List<string>();

			if(hero2.baseHp != hero1.baseHp)
				strList.Add("'baseHp':'" + hero1.baseHp.ToString() + separator + hero2.baseHp.ToString() + "'");

			if(hero2.id != hero1.id)
				strList.Add("'id':'" + hero1.id.ToString() + separator + hero2.id.ToString() + "'");

			if(hero2.currentHp != hero1.currentHp)
				strList.Add("'currentHp':'" + hero1.currentHp.ToString() + separator + hero2.currentHp.ToString() + "'");

			if(hero2.spellCount != hero1.spellCount)
				strList.Add("'spellCount':'" + hero1.spellCount.ToString() + separator + hero2.spellCount.ToString() + "'");

			if(CardCollection.ValueEqual(hero1.deck, hero2.deck, new GameModelVerificationResponse()) == false)
				strList.Add("'deck':{" + CardCollection.StringDiff(hero1.deck, hero2.deck, separator) + "}");

			if(checkHands && CardCollection.ValueEqual(hero1.hand, hero2.hand, new GameModelVerificationResponse()) == false)
				strList.Add("'hand':{" + CardCollection.StringDiff(hero1.hand, hero2.hand, separator) + "}");

			return string.Join(",", strList.ToArray());
		}

		/// <summary>
		/// The first entry of the type is copied with UnitAbility.Copy, and later entries add their
		/// numericValue to that copy. For example, entries 3 and 2 yield one ability with 5.
		/// Returns null when none match; Trigger and PermanentBonus throw.
		/// </summary>
		public static UnitAbility GetAbility(Hero hero, UnitAbilityType abilityType)
		{
			if (abilityType == UnitAbilityType.Trigger || abilityType == UnitAbilityType.PermanentBonus)
				throw new Exception("GetAbility function does not work with UnitAbilityType.Trigger and UnitAbilityType.PermanentBonus");

			UnitAbility res = null;
			for (int i = 0; i < hero.abilities.Count; i++)
			{
				if (hero.abilities[i].abilityType == abilityType)
				{
					if (res == null)
						res = UnitAbility.Copy(hero.abilities[i]);
					else
						res.numericValue += hero.abilities[i].numericValue;
				}
			}

			return res;
		}


		/// <summary>
		/// Returns the stored ability objects themselves, so changes to them affect the hero. The
		/// type test comes first, so triggering is read only on Trigger entries.
		/// </summary>
		public static List<UnitAbility> GetTriggersOfType(Hero hero, TriggerType triggerType)
		{
			List<UnitAbility> res = new List<UnitAbility>();
			for (int i = 0; i < hero.abilities.Count; i++)
			{
				if (hero.abilities[i].abilityType == UnitAbilityType.Trigger && hero.abilities[i].triggering.triggerType == triggerType)
				{
					res.Add(hero.abilities[i]);
				}
			}

			return res;
		}

		public static List<UnitAbility> GetTriggersWithTag(Hero hero, string tag)
		{
			List<UnitAbility> res = new List<UnitAbility>();
			for (int i = 0; i < hero.abilities.Count; i++)
			{
				if (hero.abilities[i].abilityType == UnitAbilityType.Trigger && hero.abilities[i].effect != null && hero.abilities[i].effect.effectTag == tag)
				{
					res.Add(hero.abilities[i]);
				}
			}

			return res;
		}

		/// <summary>
		/// Finds the last permanent entry (abilityRemainingTurns below zero) of the same type.
		/// Triggers, permanent bonuses, timed abilities and types with no permanent entry are
		/// appended. Otherwise the value merges into that entry, except for DivineShield and
		/// AdditionalStrike, which are then neither merged nor added. HpBonus always moves
		/// currentHp: a permanent HpBonus 3 plus an added HpBonus -3 removes the entry and lowers
		/// currentHp by 3.
		/// </summary>
		public static void AddAbility(Hero hero, UnitAbility ability)
		{
			UnitAbility permanentCopy = null;
			for (int i = 0; i < hero.abilities.Count; i++)
			{
				if (hero.abilities[i].abilityType == ability.abilityType && hero.abilities[i].abilityRemainingTurns < 0)
				{
					permanentCopy = hero.abilities[i];
				}
			}

			if(ability.abilityType == UnitAbilityType.Trigger || ability.abilityType == UnitAbilityType.PermanentBonus || ability.abilityRemainingTurns > 0 || permanentCopy == null)
			{
				hero.abilities.Add(ability);
			}
			else if(ability.abilityType != UnitAbilityType.DivineShield && ability.abilityType != UnitAbilityType.AdditionalStrike)
			{
				permanentCopy.numericValue += ability.numericValue;
				// When the merged value reaches zero, the merged permanent entry is removed.
				if (permanentCopy.numericValue == 0)
					hero.abilities.Remove(permanentCopy);
			}

			if (ability.abilityType == UnitAbilityType.HpBonus)
				hero.currentHp += ability.numericValue;
		}

		/// <summary>
		/// The id must be present; with no match, index ends at Count and the indexer throws. An
		/// HpBonus entry's value, merged total included, is taken back off currentHp.
		/// </summary>
		public static void RemoveAbility(Hero hero, int abilityId)
		{
			int index = 0;
			for (index = 0; index < hero.abilities.Count; index++)
			{
				if (hero.abilities[index].abilityId == abilityId)
				{
					break;
				}
			}

			if (hero.abilities[index].abilityType == UnitAbilityType.HpBonus)
				hero.currentHp -= hero.abilities[index].numericValue;

			hero.abilities.RemoveAt(index);
		}

		/// <summary>
		/// After undoing every HpBonus on currentHp, returns the hero's old list instance and gives
		/// the hero a new empty one.
		/// </summary>
		public static List<UnitAbility> RemoveAllAbilities(Hero hero)
		{
			List<UnitAbility> res = hero.abilities;
			for (int i = 0; i < res.Count; i++)
			{
				if (res[i].abilityType == UnitAbilityType.HpBonus)
					hero.currentHp -= res[i].numericValue;
			}

			hero.abilities = new List<UnitAbility>();
			return res;
		}

		/// <summary>
		/// baseHp plus the summed HpBonus values; baseHp 20 with HpBonus entries 3 and 2 gives 25.
		/// </summary>
		public static int GetMaxHp(Hero hero)
		{
			UnitAbility hpBonusPointAbility = GetAbility(hero, UnitAbilityType.HpBonus);
			int hpBonus = 0;
			if (hpBonusPointAbility != null)
			{
				hpBonus = hpBonusPointAbility.numericValue;
			}

			return hero.baseHp + hpBonus;
		}
	}
}
