/*
 * Represents a unit's stats and its list of abilities, with static helpers that copy units, query
 * abilities by type, add and remove abilities, and rebuild stats from balance data. Adding or
 * removing an HpBonus shifts currentHp by that bonus's value, and AddAbility clamps an AttackBonus
 * so that baseAttack plus its value does not go below zero. LoadBalanceDataForUnit resets base
 * values and abilities before calling UpgradeUnit, which adds one upgrade step per level above 1.
 * ValueEqual and StringDiff compare two units field by field and then ability by ability in list
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Cards.Model
{
	[Serializable]
	public class UnitInfo
	{
		public string 				unitName;
	
		public int					id;

		public int					baseHp;

		public int					baseAttack;
	
		public Race 				race;

		public UnitCombatType		combatType;

		public UnitSize				size;
	
		public int					level;

		/// <summary>
		/// On the battlefield currentHp can't be more than baseHp + HPBonus
		/// </summary>

		public int					currentHp;

		/// <summary>
		/// Order matters here: UpgradeUnit addresses the first three entries by index, and
		/// ValueEqual compares entries pairwise by position.
		/// </summary>
		public List<UnitAbility>	abilities;
		
		public bool 				isCard;

		public CardRarity			rarity;

		/// <summary>
		/// The three NonSerialized fields are left out of serialization; the copy and factory
		/// methods below carry them over by hand.
		/// </summary>
		[NonSerialized]
		public string				attackAnimationEffectOnTarget = string.Empty;

		[NonSerialized]
		public string 				customSpawnAnimation = string.Empty;
		[NonSerialized]
		public UnitSoundsData		soundsData;

		/// <summary>
		/// currentHp starts at baseHp and a null abilities list becomes a new empty list.
		/// attackAnimationEffectOnTarget and soundsData are not parameters, so they stay at their
		/// defaults.
		/// </summary>
		public UnitInfo(string unitName, int id, int baseHp, int baseAttack, Race race, UnitCombatType combatType, UnitSize size,
			int level, bool isCard, List<UnitAbility> abilities = null, string customSpawnAnimation = "", CardRarity rarity = CardRarity.Common)
		{
			this.unitName = unitName;
			this.id = id;
			this.baseHp = baseHp;
			this.baseAttack = baseAttack;
			this.race = race;
			this.combatType = combatType;
			this.size = size;
			currentHp = baseHp;
			this.level = level;
			this.customSpawnAnimation = customSpawnAnimation;
		
			if(abilities != null)
				this.abilities = abilities;
			else
				this.abilities = new List<UnitAbility>();

			this.isCard = isCard;
			this.rarity = rarity;
		}

		/// <summary>
		/// Each ability goes through UnitAbility.Copy, so effects are copied but their Triggering
		/// objects are shared with the source, and soundsData is assigned directly. currentHp is
		/// not carried over: the constructor sets it to baseHp, so the copy of a damaged unit comes
		/// back at base health.
		/// </summary>
		public static UnitInfo DeepCopy(UnitInfo other)
		{
			if(other == null) return null;

			UnitInfo copyInfo = new UnitInfo(other.unitName, other.id, other.baseHp, other.baseAttack, other.race, other.combatType, other.size, other.level, other.isCard, null, other.customSpawnAnimation, other.rarity);
			copyInfo.attackAnimationEffectOnTarget = other.attackAnimationEffectOnTarget;

			if(other.abilities != null)
			{
				for(int i = 0; i < other.abilities.Count; i++)
				{
					copyInfo.abilities.Add(UnitAbility.Copy(other.abilities[i]));
				}
			}
			copyInfo.soundsData = other.soundsData;
			return copyInfo;
		}

		/// <summary>
		/// Works like DeepCopy, then strips placeholder parts from each copied effect. A
		/// multiplication targeting whose mainTarget is None becomes null, and condition operand
		/// targets are cleared unless the condition is a GeneralCondition. A None condition becomes
		/// null, and an effect of type None becomes null.
		/// </summary>
		public static UnitInfo DeepCopyFromBasicBalance(UnitInfo unitInfoForBasicBalance)
		{
			if(unitInfoForBasicBalance == null) return null;

			UnitInfo copyInfo = new UnitInfo(unitInfoForBasicBalance.unitName, unitInfoForBasicBalance.id, unitInfoForBasicBalance.baseHp, unitInfoForBasicBalance.baseAttack, unitInfoForBasicBalance.race, unitInfoForBasicBalance.combatType, unitInfoForBasicBalance.size, unitInfoForBasicBalance.level, unitInfoForBasicBalance.isCard, null, unitInfoForBasicBalance.customSpawnAnimation, unitInfoForBasicBalance.rarity);
			copyInfo.attackAnimationEffectOnTarget = unitInfoForBasicBalance.attackAnimationEffectOnTarget;
			
			if(unitInfoForBasicBalance.abilities != null)
			{
				for(int i = 0; i < unitInfoForBasicBalance.abilities.Count; i++)
				{
					UnitAbility nextAbility = UnitAbility.Copy(unitInfoForBasicBalance.abilities[i]);
					if (nextAbility.effect != null)
					{
						if (nextAbility.effect.effectValueMultiplicationTargeting != null)
						{
							if (nextAbility.effect.effectValueMultiplicationTargeting.mainTarget == MainTarget.None)
								nextAbility.effect.effectValueMultiplicationTargeting = null;
						}
                        
						if (nextAbility.effect.effectCondition != null)
						{
							if (nextAbility.effect.effectCondition.conditionType != EffectConditionType.GeneralCondition)
							{
								nextAbility.effect.effectCondition.operand1Targets = null;
								nextAbility.effect.effectCondition.operand2Targets = null;
							}
							if (nextAbility.effect.effectCondition.conditionType == EffectConditionType.None)
								nextAbility.effect.effectCondition = null;
						}
                        
						if (nextAbility.effect.effectType == AbilityEffectType.None)
							nextAbility.effect = null;
					}
				
					copyInfo.abilities.Add(nextAbility);
				}
			}
			copyInfo.soundsData = unitInfoForBasicBalance.soundsData;
			return copyInfo;
		}

		/// <summary>
		/// customSpawnAnimation is taken only when hasCustomSpawnAnimation is set and is empty
		/// otherwise, and soundsData is taken only when addVisualAndSoundData is true.
		/// other.abilities is read without a null check, so the asset must have a list.
		/// </summary>
		public static UnitInfo FromScriptable(UnitInfoScriptable other, bool addVisualAndSoundData)
		{
			if(other == null) return null;

			UnitInfo newInfo = new UnitInfo(other.unitName, other.id, other.baseHp, other.baseAttack, other.race, other.combatType, other.size, other.level, other.isCard, null, other.hasCustomSpawnAnimation ? other.customSpawnAnimation : string.Empty, other.rarity);
			newInfo.attackAnimationEffectOnTarget = other.attackAnimationEffectOnTarget;
			for(int i = 0; i < other.abilities.Count; i++)
			{
				newInfo.abilities.Add(UnitAbility.FromScriptable(other.abilities[i]));
			}
			if (addVisualAndSoundData)
			{
				newInfo.soundsData = other.soundsData;
			}
			
			return newInfo;
		}
	

		/// <summary>
		/// Merges every entry of the given type into a copy of the first one by summing
		/// numericValue; the copy keeps the first entry's id, effect and remaining turns, and the
		/// unit's list is unchanged. For example, HpBonus entries of 2 and 3 give one ability with
		/// 5. Returns null when the unit has no entry of that type. Trigger and PermanentBonus are
		/// refused with an exception; GetTriggers and GetPermanentBonuses return those as separate
		/// entries.
		/// </summary>
		public static UnitAbility GetAbility(UnitInfo unit, UnitAbilityType abilityType)
		{
			if(abilityType == UnitAbilityType.Trigger || abilityType == UnitAbilityType.PermanentBonus)
				throw new Exception("GetAbility function does not work with UnitAbilityType.Trigger and UnitAbilityType.PermanentBonus");

			UnitAbility outAbility = null;
			for(int i = 0; i < unit.abilities.Count; i++)
			{
				if(unit.abilities[i].abilityType == abilityType)
				{
					if(outAbility == null)
					{
						outAbility = UnitAbility.Copy(unit.abilities[i]);
					}
					else
					{
						outAbility.numericValue += unit.abilities[i].numericValue;
					}
				}
			}
			return outAbility;
		}


		/// <summary>
		/// Returns the unit's own ability objects rather than copies, so changing them changes the
		/// unit; GetPermanentBonuses below does the same.
		/// </summary>
		public static List<UnitAbility> GetTriggers(UnitInfo unit)
		{
			List<UnitAbility> triggers = new List<UnitAbility>();
			for(int i = 0; i < unit.abilities.Count; i++)
			{
				if(unit.abilities[i].abilityType == UnitAbilityType.Trigger)
				{
					triggers.Add(unit.abilities[i]);
				}
			}
			return triggers;
		}


		/// <summary>
		/// Reads triggering.triggerType for every Trigger ability, so each Trigger entry must have
		/// a non-null triggering.
		/// </summary>
		public static List<UnitAbility> GetTriggersOfType(UnitInfo unit, TriggerType triggerType)
		{
			List<UnitAbility> triggers = new List<UnitAbility>();
			for (int i = 0; i < unit.abilities.Count; i++)
			{
				if (unit.abilities[i].abilityType == UnitAbilityType.Trigger &&
				    unit.abilities[i].triggering.triggerType == triggerType)
				{
					triggers.Add(unit.abilities[i]);
				}
			}
			return triggers;
		}
		
		
		/// <summary>
		/// Matches on the effect's effectTag, not on triggering.activatedEffectTag, and skips
		/// abilities with a null effect.
		/// </summary>
		public static List<UnitAbility> GetTriggersWithTag(UnitInfo unit, string tag)
		{
			List<UnitAbility> triggers = new List<UnitAbility>();
			for (int i = 0; i < unit.abilities.Count; i++)
			{
				if (unit.abilities[i].abilityType == UnitAbilityType.Trigger &&
				    unit.abilities[i].effect != null &&
				    unit.abilities[i].effect.effectTag == tag)
				{
					triggers.Add(unit.abilities[i]);
				}
			}
			return triggers;
		}


		public static List<UnitAbility> GetPermanentBonuses(UnitInfo unit)
		{
			List<UnitAbility> bonuses = new List<UnitAbility>();
			for(int i = 0; i < unit.abilities.Count; i++)
			{
				if(unit.abilities[i].abilityType == UnitAbilityType.PermanentBonus)
				{
					bonuses.Add(unit.abilities[i]);
				}
			}
			return bonuses;
		}

		/// <summary>
		/// Returns how much the unit's value for that ability type actually changed. oldAbility
		/// ends up as the last permanent entry (remaining turns below zero) of the same type.
		/// Triggers, permanent bonuses, timed abilities and the first permanent entry of a type are
		/// appended as their own entries. Otherwise the value merges into the existing permanent
		/// entry, except for DivineShield and AdditionalStrike, which are then not added while the
		/// incoming numericValue is still returned. An HpBonus raises currentHp by the incoming
		/// value whichever branch ran.
		/// </summary>
		public static int AddAbility(UnitInfo unit, UnitAbility ability)
		{
			int valueAlteration = ability.numericValue;

			UnitAbility oldAbility = null;
			for (int i = 0; i < unit.abilities.Count; i++)
			{
				if (unit.abilities[i].abilityType == ability.abilityType && unit.abilities[i].abilityRemainingTurns < 0)
				{
					oldAbility = unit.abilities[i];
				}
			}

			if (ability.abilityType == UnitAbilityType.Trigger || ability.abilityType == UnitAbilityType.PermanentBonus)
			{
				unit.abilities.Add(ability);
			}
			else if (ability.abilityRemainingTurns > 0 || oldAbility == null)
			{
				// Clamp example: with baseAttack 3, a new AttackBonus of -5 becomes -3, and -3 is
				// returned.
				if (ability.abilityType == UnitAbilityType.AttackBonus && (unit.baseAttack + ability.numericValue) < 0)
				{
					ability.numericValue = -unit.baseAttack;
					valueAlteration = ability.numericValue;
				}
                
				unit.abilities.Add(ability);
			}
			else if(ability.abilityType != UnitAbilityType.DivineShield && ability.abilityType != UnitAbilityType.AdditionalStrike)
			{
				int oldValue = oldAbility.numericValue;
				// Merge example: an existing AttackBonus of -2 on baseAttack 3 plus an incoming -4
				// gives -6, which is clamped to -3, so the returned change is -1.
				oldAbility.numericValue += ability.numericValue;
				// A stack that sums to zero is removed, the stacked entry itself.
				if (oldAbility.numericValue == 0)
				{
					unit.abilities.Remove(oldAbility);
				}
				else if (oldAbility.abilityType == UnitAbilityType.AttackBonus && (unit.baseAttack + oldAbility.numericValue) < 0)
				{
					oldAbility.numericValue = -unit.baseAttack;
				}
                
				valueAlteration = oldAbility.numericValue - oldValue;
			}
			if (ability.abilityType == UnitAbilityType.HpBonus)
			{
				unit.currentHp += ability.numericValue;
			}
			
			return valueAlteration;
		}


		/// <summary>
		/// Removes the first entry with this id and undoes an HpBonus on currentHp, which can leave
		/// currentHp at or below zero. If no entry matches, i equals Count and the indexing below
		/// throws ArgumentOutOfRangeException.
		/// </summary>
		public static void RemoveAbility(UnitInfo unit, int abilityId)
		{
			int i = 0;
			for(i = 0; i < unit.abilities.Count; i++)
			{
				if(unit.abilities[i].abilityId == abilityId)
				{
					break;
				}
			}
			if(unit.abilities[i].abilityType == UnitAbilityType.HpBonus)
			{
				unit.currentHp -= unit.abilities[i].numericValue;
			}
			unit.abilities.RemoveAt(i);
		}


		/// <summary>
		/// Each timed entry loses one turn and is removed when it reaches zero, so an entry at 1 is
		/// removed on this call while one at 2 drops to 1. Entries at -1 never expire, and an entry
		/// already at 0 is removed without counting down. The loop runs backwards so that RemoveAt
		/// does not skip the next entry.
		/// </summary>
		public static List<UnitAbility> RemoveExpiredAbilities(UnitInfo unit)
		{
			List<UnitAbility> removedAbilities = new List<UnitAbility>();

			for(int i = unit.abilities.Count - 1; i >= 0; i--)
			{
				if(unit.abilities[i].abilityRemainingTurns > 0)
				{
					unit.abilities[i].abilityRemainingTurns--;
				}
				if(unit.abilities[i].abilityRemainingTurns == 0)
				{
					removedAbilities.Add(unit.abilities[i]);
					if(unit.abilities[i].abilityType == UnitAbilityType.HpBonus)
					{
						unit.currentHp -= unit.abilities[i].numericValue;
					}
					unit.abilities.RemoveAt(i);
				}
			}
			return removedAbilities;
		}



		/// <summary>
		/// Subtracts every HpBonus from currentHp, gives the unit a fresh empty list, and returns
		/// the unit's former list object itself.
		/// </summary>
		public static List<UnitAbility> RemoveAllAbilities(UnitInfo unit)
		{
			List<UnitAbility> removedAbilities = unit.abilities;
			for(int i = 0; i < removedAbilities.Count; i++)
			{
				if(removedAbilities[i].abilityType == UnitAbilityType.HpBonus)
				{
					unit.currentHp -= removedAbilities[i].numericValue;
				}
			}
			unit.abilities = new List<UnitAbility>();
			return removedAbilities;
		}


		/// <summary>
		/// The effective maximum is baseHp plus the sum of all HpBonus entries, so baseHp 5 with
		/// bonuses 2 and 1 gives 8.
		/// </summary>
		public static int GetMaxHp(UnitInfo unit)
		{
			UnitAbility hpBonus = GetAbility(unit, UnitAbilityType.HpBonus);
			int hpBonusValue = 0;
			if (hpBonus != null)
			{
				hpBonusValue = hpBonus.numericValue;
			}
            
			return unit.baseHp + hpBonusValue;
		}


		/// <summary>
		/// Resets base hp and attack and sets currentHp to the new baseHp. Each listed ability id
		/// is then looked up in the basic balance data and copied, and ids that yield null are
		/// skipped. The listed Value overwrites numericValue, and also effectNumericValue when an
		/// effect survives the stripping. Level upgrades are applied last, on top of these fresh
		/// values.
		/// </summary>
		public static void LoadBalanceDataForUnit(UnitInfo unit, UnitData balanceData)
		{
			unit.baseHp = balanceData.baseHp;
			unit.currentHp = balanceData.baseHp;
			unit.baseAttack = balanceData.baseAttack;
			unit.abilities = new List<UnitAbility>();
			for (int i = 0; i < balanceData.abilities.Length; i++)
			{
				UnitAbility nextAbility = UnitAbility.Copy(BasicBalanceData.GetUnitAbilityById(BalanceInfo.basicBalanceData, balanceData.abilities[i].Id));
				if(nextAbility != null)
				{
					nextAbility.numericValue = balanceData.abilities[i].Value;
					// In basicBalance Effect always exist - could be null object. We need to clear NullObject effects
					if (nextAbility.effect != null)
					{
						if (nextAbility.effect.effectValueMultiplicationTargeting != null)
						{
							if (nextAbility.effect.effectValueMultiplicationTargeting.mainTarget == MainTarget.None)
								nextAbility.effect.effectValueMultiplicationTargeting = null;
						}
                        
						if (nextAbility.effect.effectCondition != null)
						{
							if (nextAbility.effect.effectCondition.conditionType != EffectConditionType.GeneralCondition)
							{
								nextAbility.effect.effectCondition.operand1Targets = null;
								nextAbility.effect.effectCondition.operand2Targets = null;
							}
							if (nextAbility.effect.effectCondition.conditionType == EffectConditionType.None)
								nextAbility.effect.effectCondition = null;
						}
                        
						if (nextAbility.effect.effectType == AbilityEffectType.None)
							nextAbility.effect = null;
					}
                    
					if(nextAbility.effect != null && nextAbility.effect.effectType != AbilityEffectType.None)
					{
						nextAbility.effect.effectNumericValue = balanceData.abilities[i].Value;
					}
                
					unit.abilities.Add(nextAbility);
				}
			}
            
			UpgradeUnit(unit);
		}


		/// <summary>
		/// Applies upgrade steps 0 to level-2 of the unit's upgrade type, using id as the index
		/// into Units; a level 1 unit gets no steps and a level 3 unit gets steps 0 and 1. Values
		/// are added rather than set, so each further call stacks them again.
		/// </summary>
		public static UnitInfo UpgradeUnit(UnitInfo unitInfo)
		{
			for(int i = 1; i < unitInfo.level; i++)
			{
                UpgradeData upgradeData = BalanceInfo.upgradeBalanceData.GetUpgrade(BalanceInfo.unitsBalanceData.Units[unitInfo.id].upgradeType, i - 1);
				switch (upgradeData.cardUpgradeType)
				{
					case CardUpgradeType.Attack:
						unitInfo.baseAttack += upgradeData.value;
						break;
					// An Hp upgrade refills currentHp to the new baseHp, ignoring any HpBonus.
					case CardUpgradeType.Hp:
						unitInfo.baseHp += upgradeData.value;
						unitInfo.currentHp = unitInfo.baseHp;
						break;
					// Ability1 to Ability3 address list positions 0 to 2 and raise both
					// numericValue and the effect's value; units with fewer abilities skip the
					// step.
					case CardUpgradeType.Ability1:
						if (unitInfo.abilities.Count >= 1 && unitInfo.abilities[0] != null)
						{
							unitInfo.abilities[0].numericValue += upgradeData.value;
							if (unitInfo.abilities[0].effect != null)
								unitInfo.abilities[0].effect.effectNumericValue += upgradeData.value;
						}
						break;
					case CardUpgradeType.Ability2:
						if (unitInfo.abilities.Count >= 2 && unitInfo.abilities[1] != null)
						{
							unitInfo.abilities[1].numericValue += upgradeData.value;
							if (unitInfo.abilities[1].effect != null)
								unitInfo.abilities[1].effect.effectNumericValue += upgradeData.value;
						}
						break;
					case CardUpgradeType.Ability3:
						if (unitInfo.abilities.Count >= 3 && unitInfo.abilities[2] != null)
						{
							unitInfo.abilities[2].numericValue += upgradeData.value;
							if (unitInfo.abilities[2].effect != null)
								unitInfo.abilities[2].effect.effectNumericValue += upgradeData.value;
						}
						break;
				}
			}

			return unitInfo;
		}
	

		/// <summary>
		/// Compares id, base stats, race, currentHp and combat type, then abilities pairwise in
		/// list order; name, size, level, isCard and rarity are not compared. If both ability lists
		/// are null, the units count as equal.
		/// </summary>
		public static bool ValueEqual(UnitInfo unit1, UnitInfo unit2, GameModelVerificationResponse verificationResponse)
		{
		    if(unit1 == null && unit2 == null) return true;
			
		    if(unit1 == null || unit2 == null)
			    return false;
			
		    if(unit2.id != unit1.id) return false;
		    
		    if(unit2.baseHp != unit1.baseHp) return false;
		    
		    if(unit2.baseAttack != unit1.baseAttack) return false;
		    
		    if(unit2.race != unit1.race) return false;
		    
		    if(unit2.currentHp != unit1.currentHp) return false;
		    
			if(unit2.combatType != unit1.combatType) return false;
			
			if(unit2.abilities == null && unit1.abilities == null) return true;

			if(unit2.abilities == null || unit1.abilities == null)
				return false;
			
			if(unit1.abilities.Count != unit2.abilities.Count) return false;

			for(int i = 0; i < unit1.abilities.Count; i++)
			{
				if(!UnitAbility.ValueEqual(unit1.abilities[i], unit2.abilities[i])) return false;
			}
		
			return true;
		}
		
		
		/// <summary>
		/// id is always listed, even when equal. When the ability counts differ, only the two
		/// counts are reported, not the individual entries.
		/// </summary>
		public static string StringDiff(UnitInfo unit1, UnitInfo unit2, string separator)
		{
		    if(unit1 == null && unit2 == null) return String.Empty;
		    
		    if(unit1 == null)
			    return "'diff':'null" + separator + "notnull'";
		    
		    if(unit2 == null)
			    return "'diff':'notnull" + separator + "null'";
		    
		    List<string> diffs = new List<string>();
			
		    if(unit2.id != unit1.id)
			    diffs.Add("'id':'" + unit1.id.ToString() + separator + unit2.id.ToString() + "'");
		    else diffs.Add("'id':'" + unit1.id.ToString() + "'");
		    
		    if(unit2.baseHp != unit1.baseHp)
			    diffs.Add("'baseHp':'" + unit1.baseHp.ToString() + separator + unit2.baseHp.ToString() + "'");
		    
		    if(unit2.baseAttack != unit1.baseAttack)
			    diffs.Add("'baseAttack':'" + unit1.baseAttack.ToString() + separator + unit2.baseAttack.ToString() + "'");
		    
		    if(unit2.race != unit1.race)
			    diffs.Add("'race':'" + unit1.race.ToString() + separator + unit2.race.ToString() + "'");
		    
		    if(unit2.currentHp != unit1.currentHp)
			    diffs.Add("'currentHp':'" + unit1.currentHp.ToString() + separator + unit2.currentHp.ToString() + "'");
		    
		    if(unit2.combatType != unit1.combatType)
			    diffs.Add("'combatType':'" + unit1.combatType.ToString() + separator + unit2.combatType.ToString() + "'");
		    
		    if(unit2.abilities != null || unit1.abilities != null)
		    {
			    if(unit1.abilities == null)
				    diffs.Add("'abilities':'null" + separator + "notnull'");
			    else if(unit2.abilities == null)
				    diffs.Add("'abilities':'notnull" + separator + "null'");
			    else if(unit1.abilities.Count != unit2.abilities.Count)
				    diffs.Add("'abilities.Count':'" + unit1.abilities.Count.ToString() + separator + unit2.abilities.Count.ToString() + "'");
			    else
			    {
				    for(int i = 0; i < unit1.abilities.Count; i++)
				    {
					    if(!UnitAbility.ValueEqual(unit1.abilities[i], unit2.abilities[i]))
						    diffs.Add("'abilities[" + i + "]':{ " + UnitAbility.StringDiff(unit1.abilities[i], unit2.abilities[i], separator) + "}");
				    }
			    }
		    }
		    
		    return String.Join(",", diffs.ToArray());
		}
	}
}
