/*
 * Keeps a list of permanent effects, each paired with the board target that owns it, so that
 * effects spread by a unit can be applied and later taken back. An owner's summon records its
 * effect and applies it. The owner's death or silence reapplies each recorded effect with its
 * value negated and drops the record. The summon or silence of another unit reapplies matching
 * effects to that unit alone. RestorePermanentEffectsManager rebuilds the list from the board
 * without applying anything.
 */
using System.Collections.Generic;

namespace Cards.Model
{
	public class PermanentEffectReference
	{
		public SingleTarget effectOwner;
		public AbilityEffect effect;

		public PermanentEffectReference(SingleTarget effectOwner, AbilityEffect effect)
		{
			this.effectOwner = effectOwner;
			this.effect = effect;
		}
	}

	public class PermanentEffectsManager
	{
		private List<PermanentEffectReference> permanentEffects;

		public PermanentEffectsManager()
		{
			permanentEffects = new List<PermanentEffectReference>();
		}

		public static void ProcessEffectOwnerSummon(PermanentEffectsManager permanentEffectsManager, GameModel model, BattleLogging log,
			SingleTarget effectOwner, UnitAbility permanentBonusAbility)
		{
			permanentEffectsManager.permanentEffects.Add(new PermanentEffectReference(effectOwner, permanentBonusAbility.effect));
			BattleProcess.ApplyGeneralAbilityEffect(model, permanentBonusAbility.effect, log, effectOwner, default(SingleTarget), default(SingleTarget), -1);
		}

		/// <summary>
		/// Every record for this owner is undone by applying a copy with the value's sign flipped,
		/// so a +2 effect is reapplied as -2.
		/// </summary>
		public static void ProcessEffectOwnerDieOrSilence(PermanentEffectsManager permanentEffectsManager, GameModel model, BattleLogging log, SingleTarget effectOwner)
		{
			for (int i = 0; i < permanentEffectsManager.permanentEffects.Count; i++)
			{
				if (SingleTarget.ValueEqual(permanentEffectsManager.permanentEffects[i].effectOwner, effectOwner))
				{
					AbilityEffect changeValueEffect = AbilityEffect.Copy(permanentEffectsManager.permanentEffects[i].effect);
					changeValueEffect.effectNumericValue *= -1;

					BattleProcess.ApplyGeneralAbilityEffect(model, changeValueEffect, log, effectOwner, default(SingleTarget), default(SingleTarget), -1);
					permanentEffectsManager.permanentEffects.RemoveAt(i);
					// Steps back after RemoveAt so the entry that shifted into slot i is not
					// skipped.
					i--;
				}
			}
		}

		/// <summary>
		/// Targeting is recomputed from the owner's stored position. The effect reaches the unit
		/// only if the unit appears in the result, once per appearance.
		/// </summary>
		public static void ProcessUnitSummonOrSilence(PermanentEffectsManager permanentEffectsManager, GameModel model, BattleLogging log, SingleTarget unit)
		{
			foreach (PermanentEffectReference reference in permanentEffectsManager.permanentEffects)
			{
				List<SingleTarget> allTargets = BattleProcess.ProcessTargeting(model, reference.effect.target,
					reference.effectOwner, default(SingleTarget), default(SingleTarget));

				foreach (SingleTarget target in allTargets)
				{
					if (SingleTarget.ValueEqual(target, unit))
					{
						BattleProcess.ApplyGeneralEffectToSingleTarget(model, unit, reference.effect, log);
					}
				}
			}
		}

		/// <summary>
		/// Scans the 4-row by 3-column field of both players and records every permanent bonus of
		/// each unit as owned by that unit's position. No effect is applied.
		/// </summary>
		public static PermanentEffectsManager RestorePermanentEffectsManager(GameModel model)
		{
			PermanentEffectsManager manager = new PermanentEffectsManager();

			for (int row = 0; row < 4; row++)
			{
				for (int column = 0; column < 3; column++)
				{
					FieldPosition position = new FieldPosition(row, column);
					UnitInfo unit1 = GameModel.GetUnit(model, true, position);
					UnitInfo unit2 = GameModel.GetUnit(model, false, position);

					if (unit1 != null && UnitInfo.GetPermanentBonuses(unit1).Count > 0)
					{
						SingleTarget target1 = new SingleTarget(true, false, true, position);
						foreach(UnitAbility ability in UnitInfo.GetPermanentBonuses(unit1))
						{
							manager.permanentEffects.Add(new PermanentEffectReference(target1, ability.effect));
						}
					}

					if (unit2 != null && UnitInfo.GetPermanentBonuses(unit2).Count > 0)
					{
						SingleTarget target2 = new SingleTarget(false, false, true, position);
						foreach (UnitAbility ability in UnitInfo.GetPermanentBonuses(unit2))
						{
							manager.permanentEffects.Add(new PermanentEffectReference(target2, ability.effect));
						}
					}
				}
			}

			return manager;
		}
	}
}
