/*
 * Defines one ability attached to a unit: its type, id, numeric value, effect, optional triggering
 * and remaining duration, plus display fields. The constructor replaces a missing effect with
 * AbilityEffect.NullObject, and both Copy and FromScriptable build through that constructor.
 * ValueEqual and StringDiff recurse into AbilityEffect and Triggering, and both ignore the name,
 * the animation number and the description.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Cards.Model
{
	[Serializable]
	public class UnitAbility
	{
		public string						abilityName;

		public UnitAbilityType 				abilityType;

		public int							abilityId;


		/// <summary>
		/// numericValue sould be used only in special cases. It's main use is inside AbilityEffect object.
		/// </summary>
		
		public int							numericValue;
		
		
		public AbilityEffect				effect;

		/// <summary>
		/// For all abilities except Trigger triggering will be null.
		/// </summary>
		public Triggering					triggering;

		/// <summary>
		/// Support temporary bonuses. If == -1 - unlimited time, if 0 - remove.
		/// NOT SUPPORTED FOR ACTIVATED EFFECTS!
		/// </summary>
		
		public int							abilityRemainingTurns;

		public int							unitAbilityAnimationNumber;
		public string						abilityDescription;

		public UnitAbility(string abilityName, UnitAbilityType abilityType, int abilityId, int numericValue,
			AbilityEffect effect = null, Triggering triggering = null, int abilityRemainingTurns = - 1, int unitAbilityAnimationNumber = - 1,
			string abilityDescription = "")
		{
			this.abilityName = abilityName;
			this.abilityType = abilityType;
			this.abilityId = abilityId;
			this.numericValue = numericValue;

			if(effect != null)
				this.effect = effect;
			else
				this.effect =  AbilityEffect.NullObject;
		
			this.triggering = triggering; // can be null
			this.abilityRemainingTurns = abilityRemainingTurns;
			this.unitAbilityAnimationNumber = unitAbilityAnimationNumber;
			this.abilityDescription = abilityDescription;
		}


		/// <summary>
		/// Returns null for null. The effect is replaced by AbilityEffect.Copy, but triggering
		/// stays the same Triggering instance as the source's. If the source's effect was set to
		/// null after construction, the check below is skipped and the copy keeps the constructor's
		/// AbilityEffect.NullObject instead of null.
		/// </summary>
		public static UnitAbility Copy(UnitAbility other)
		{
			if(other == null) return null;
		
			UnitAbility abilityCopy = new UnitAbility(other.abilityName, other.abilityType, other.abilityId, other.numericValue, other.effect, other.triggering, other.abilityRemainingTurns, other.unitAbilityAnimationNumber, other.abilityDescription);
			if (other.effect != null)
				abilityCopy.effect = AbilityEffect.Copy(other.effect);
			return abilityCopy;
		}


		/// <summary>
		/// Uses the asset's name as abilityName, and hands effect and triggering over without
		/// passing them through any Copy method.
		/// </summary>
		public static UnitAbility FromScriptable(UnitAbilityScriptable other)
		{
			if(other == null) return null;

			return new UnitAbility(other.name, other.abilityType, other.abilityId, other.numericValue, other.effect, other.triggering, other.abilityRemainingTurns, other.unitAbilityAnimationNumber, other.abilityDescription);
		}
	

		/// <summary>
		/// Compares type, id, numericValue and remaining turns, then effect and triggering; the
		/// name, description and animation number do not affect equality.
		/// </summary>
		public static bool ValueEqual(UnitAbility ability1, UnitAbility ability2)
		{
			if(ability1 == null && ability2 == null) return true;
		
			if(ability1 == null || ability2 == null) return false;

            if(ability2.abilityType != ability1.abilityType) return false;

			if(ability2.abilityId != ability1.abilityId) return false;
		
			if(ability2.numericValue != ability1.numericValue) return false;

			if(ability2.abilityRemainingTurns != ability1.abilityRemainingTurns) return false;
		
			if(!AbilityEffect.ValueEqual(ability1.effect, ability2.effect)) return false;
		
			if(!Triggering.ValueEqual(ability1.triggering, ability2.triggering)) return false;
		
			return true;
		}
		
		
		/// <summary>
		/// Unlike the other fields, abilityId is listed even when both sides match, so every
		/// non-null result names the ability. Ids 5 and 5 with numericValue 2 and 3 under separator
		/// "|" give 'abilityId':'5','numericValue':'2|3'. A differing effect or triggering adds its
		/// own diff wrapped in braces.
		/// </summary>
		public static string StringDiff(UnitAbility ability1, UnitAbility ability2, string separator)
		{
		    if(ability1 == null && ability2 == null) return String.Empty;
		    
		    if(ability1 == null)
			    return "'diff':'null" + separator + "notnull'";
		    
		    if(ability2 == null)
			    return "'diff':'notnull" + separator + "null'";
		    
		    List<string> diffs = new List<string>();

		    if(ability2.abilityType != ability1.abilityType)
			    diffs.Add("'abilityType':'" + ability1.abilityType.ToString() + separator + ability2.abilityType.ToString() + "'");

		    if(ability2.abilityId != ability1.abilityId)
			    diffs.Add("'abilityId':'" + ability1.abilityId.ToString() + separator + ability2.abilityId.ToString() + "'");

		    else diffs.Add("'abilityId':'" + ability1.abilityId.ToString() + "'");
		    
		    if(ability2.numericValue != ability1.numericValue)
			    diffs.Add("'numericValue':'" + ability1.numericValue.ToString() + separator + ability2.numericValue.ToString() + "'");

		    if(ability2.abilityRemainingTurns != ability1.abilityRemainingTurns)
			    diffs.Add("'abilityRemainingTurns':'" + ability1.abilityRemainingTurns.ToString() + separator + ability2.abilityRemainingTurns.ToString() + "'");

		    if(!AbilityEffect.ValueEqual(ability1.effect, ability2.effect))
			    diffs.Add("'effect':{" + AbilityEffect.StringDiff(ability1.effect, ability2.effect, separator) + "}");
		    
		    if(!Triggering.ValueEqual(ability1.triggering, ability2.triggering))
			    diffs.Add("'triggering':{" + Triggering.StringDiff(ability1.triggering, ability2.triggering, separator) + "}");
		    
		    return String.Join(",", diffs.ToArray());
		}
	}
}
