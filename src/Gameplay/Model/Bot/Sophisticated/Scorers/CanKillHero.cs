/*
 * Estimates whether the selected hero dies this turn. It simulates the attack of the opposite side
 * on every line and compares the summed damage with the hero's current hp. It can then check
 * whether one more hand unit would cover what is left. The second stage uses the killedUnits list
 * built by the simulation, so it depends on the first stage having run.
 */
using System.Collections.Generic;
using System.Linq;
using Apex.AI;
using Apex.Serialization;
using Cards.Model;
using UnityEngine;

namespace Gameplay.Model.Bot.Sophisticated.Scorers
{
    public class CanKillHero : ContextualScorerBase<SophisticatedBotLogic>
    {
        /// <summary>
        /// Selects the target hero. The simulation is given the opposite side as the attacker.
        /// </summary>
        [ApexSerialization]
        bool player1Hero;

        /// <summary>
        /// When false, only the simulated board attack counts, and any hp left over gives 0.
        /// </summary>
        [ApexSerialization]
        bool canKillWithAdditionalUnit;

        public CanKillHero()
        {
        }

        public override float Score(SophisticatedBotLogic context)
        {
            var killedUnits = new List<UnitInfo>();
            var totalDamage = 0;

            // Lines 0 to 3 are checked. killedUnits and totalDamage build up across the lines
            // through ref.
            for (var lineNumber = 0; lineNumber < 4; lineNumber++)
                BattleProcessHelper.ProcessAttackForSingleLine(context.Model, !player1Hero, lineNumber, ref killedUnits, ref totalDamage);
            
            // Hp left after the simulated attacks. For example, hp 10 and totalDamage 7 leave 3.
            // Zero or less means the board alone is enough.
            var damageToKill = GameModel.GetHero(context.Model, player1Hero).currentHp - totalDamage;

            if (damageToKill <= 0)
                return score;
            if (!canKillWithAdditionalUnit)
                return 0f;

            // Unit cards in hand with unit info whose overall damage is at least damageToKill. The
            // query is evaluated lazily by the loop below.
            var dealingRequiredDamage = context.UnitsInHandCards.Where(card => card.cardType == CardType.Unit && card.unitInfo != null).Select(card => card.unitInfo).Where(unit => UnitPropertiesHelper.GetOverallUnitDamage(unit, true) >= damageToKill);
            foreach (var dr in dealingRequiredDamage)
            {
                for (var lineNumber = 0; lineNumber < 4; lineNumber++)
                {
                    // Returns at the first unit and line where the line is free once killedUnits
                    // are taken off and the unit can be placed there and attack. The free-line
                    // check always passes true as its side.
                    if (BattleProcessHelper.LineIsFreeAfterAttack(context.Model, true, lineNumber, killedUnits) && BattleProcessHelper.CanChosenUnitBePlacedAndAttack(context.Model, dr, lineNumber, out var place))
                        return score;
                }
            }

            return 0f;
        }
    }
}
