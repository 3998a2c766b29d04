/*
 * Holds a trigger definition for a unit ability: the trigger type, the target whose conditions are
 * checked, and an optional tag for activated triggers. It also carries animation flags and names
 * that only the presentation side reads. Copy, ValueEqual and StringDiff all work on the same
 * three gameplay fields, so the animation fields never take part in copying, comparison or diff
 * output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Cards.Model
{
	[Serializable]
	public class Triggering
	{
		public bool specialAnimationOnSourceTarget = false;

		public string specialAnimationName;
	
		public bool additionalGlobalAnimation = false;
	
		public bool additionalGlobalAnimationBindToSource = false;

		public string additionalGlobalAnimationName;


		public TriggerType triggerType;


		/// <summary>
		/// Target to check conditions
		/// </summary>
		public Targeting target;


		/// <summary>
		/// Custom effect tag for triggers that can be activated. For other trigger types will be ignored
		/// </summary>
		public string activatedEffectTag;


		public Triggering(TriggerType triggerType, Targeting target, string activatedAbilityTag = "")
		{
			this.triggerType = triggerType;
			this.target = target;
			this.activatedEffectTag = activatedAbilityTag;
		}


		/// <summary>
		/// Builds the copy through the constructor, so the four animation fields come back at their
		/// declared defaults rather than the source's values, and target is passed along as is.
		/// </summary>
		public static Triggering Copy(Triggering other)
		{
			return new Triggering(other.triggerType, other.target, other.activatedEffectTag);
		}


		/// <summary>
		/// Two nulls count as equal, and differences in the animation fields are ignored.
		/// </summary>
		public static bool ValueEqual(Triggering trigger1, Triggering trigger2)
		{
		    if(trigger1 == null && trigger2 == null) return true;

			if(trigger1 == null || trigger2 == null) return false;
		
			if(trigger1.triggerType != trigger2.triggerType) return false;

			if(!Targeting.ValueEqual(trigger1.target, trigger2.target)) return false;
			
			if(trigger1.activatedEffectTag != trigger2.activatedEffectTag) return false;
		
			return true;
		}

		
		/// <summary>
		/// Returns an empty string for two nulls, and also for two equal triggers because no entry
		/// is added. Otherwise it returns comma-joined 'field':'left&lt;separator&gt;right' pairs;
		/// for example, tags "a" and "b" with separator "|" give 'activatedEffectTag':'a|b'.
		/// </summary>
		public static string StringDiff(Triggering trigger1, Triggering trigger2, string separator)
		{
		    if(trigger1 == null && trigger2 == null) return String.Empty;
		    
		    if(trigger1 == null)
			    return "'diff':'null" + separator + "notnull'";
		    
		    if(trigger2 == null)
			    return "'diff':'notnull" + separator + "null'";
		    
		    List<string> diffs = new List<string>();

		    if(trigger1.triggerType != trigger2.triggerType)
			    diffs.Add("'triggerType':'" + trigger1.triggerType.ToString() + separator + trigger2.triggerType.ToString() + "'");

		    if(!Targeting.ValueEqual(trigger1.target, trigger2.target))
			    diffs.Add("'target':'" + trigger1.target.ToString() + separator + trigger2.target.ToString() + "'");

		    if(trigger1.activatedEffectTag != trigger2.activatedEffectTag)
			    diffs.Add("'activatedEffectTag':'" + trigger1.activatedEffectTag + separator + trigger2.activatedEffectTag + "'");
		    
		    return String.Join(",", diffs.ToArray());
		}
	}
}
