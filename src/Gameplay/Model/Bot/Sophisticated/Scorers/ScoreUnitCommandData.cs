/*
 * Scores placing a given unit card at a given grid position. Options that are invalid or cannot be
 * placed score 0. Otherwise the score adds row context from units on both sides, the unit's own
 * damage, health and abilities, optional special-strategy bonuses and small column nudges, with
 * the row weights depending on the placed unit's combat type. Two static helpers compute the
 * special-strategy bonuses, one for Block synergies keyed on a unit id and one for abilities
 * tagged FireSeal, and both scan the board through BattleProcessHelper.DoForEachUnit.
 */
using System.Linq;
using Apex;
using Apex.AI;
using Apex.Serialization;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Scorers
{
    public class ScoreUnitCommandData : OptionScorerBase<UnitCommandData>
    {
        /// <summary>
        /// Weights set per scorer through Apex serialization; the row weights multiply the helper
        /// values of each unit in the option's row.
        /// </summary>
        [ApexSerialization]
        public float ScoreForPower = 10;
        
        [ApexSerialization]
        public float ScoreForHealth = 10;

        [ApexSerialization] public float ScoreForAbilities = 10;

        [ApexSerialization]
        public float ScoreForEnemyUnitHp;

        [ApexSerialization]        
        public float ScoreForEnemyUnitAttack;

        [ApexSerialization]
        public float ScoreForEnemyUnitAttackIfEmptyLine;

        [ApexSerialization]
        public float ScoreForFriendlyUnitHp;

        [ApexSerialization]
        public float ScoreForFriendlyUnitAttack;

        [ApexSerialization]
        public float ScoreForFriendlyUnitAttackIfEmptyLine;
        
        /// <summary>
        /// Flags that turn on the two special-strategy bonuses; ScoreForSpecialStrategyDamage is
        /// passed to both helpers as their weight per point of damage.
        /// </summary>
        [ApexSerialization]
        public bool useSpecialStartegyBlock;
        
        [ApexSerialization]
        public bool useSpecialStrategyFireSeal;
        
        [ApexSerialization]
        public int ScoreForSpecialStrategyDamage;
        
        [ApexSerialization]
        public float ScoreForBlockerRelated;
        
        [ApexSerialization]
        public float ScoreForFireSealActivationRelated;
        
        /// <summary>
        /// Working filter state, overwritten at the start of each scoring pass before it is read;
        /// the enemy filter is always off in this class.
        /// </summary>
        private bool _filterFriendsByCombatType;
        private UnitCombatType _friendsRestrictedCombatType;
        private bool _filterEnemiesByCombatType;
        private UnitCombatType _enemiesRestrictedCombatType;

        public override float Score(
            IAIContext context,
            UnitCommandData option)
        {
            var ctx = (SophisticatedBotLogic) context;
            // A null card, a non-unit card or missing unit info scores 0; null cards come from
            // command data whose index lies past the end of the current hand.
            if (option.card == null)
                return 0;
            if (option.card.cardType != CardType.Unit)
                return 0;
            if (option.card.unitInfo == null)
                return 0;
            var score = 0f;
            var row = option.position.Position.row;
            var unit = option.card.unitInfo;
            // Positions where the unit cannot be placed score 0 before any row work is done.
            if (!GameModel.CanUnitBePlaced(ctx.Model, unit.combatType, option.position.Position, false))
                return 0;
            
            _filterEnemiesByCombatType = false;
            // For a Ranged placement, friendly Ranged units in the row are filtered out and the
            // rest count double for hp and half for attack. For any other type, friendly hp counts
            // negatively and attack counts fully. Example: with ScoreForFriendlyUnitHp 1 and a
            // friendly Melee unit of overall hp 5, the term is +10 when placing a Ranged unit and
            // -5 otherwise.
            _filterFriendsByCombatType = unit.combatType == UnitCombatType.Ranged;
            _friendsRestrictedCombatType = UnitCombatType.Ranged;
            var friendlyHp = unit.combatType == UnitCombatType.Ranged ? 2f : -1f;
            var friendlyAttack = unit.combatType == UnitCombatType.Ranged ? 0.5f : 1f;

            var enemyCount = 0;
            var friendsCount = 0;
            // Each of the 3 columns adds the weighted hp and damage of the units fetched with
            // false and with true at that cell.
            for (var i = 0; i < 3; i++)
            {
                var enemyUnit = GameModel.GetUnit(ctx.Model, true, new FieldPosition(row, i));
                var friendlyUnit = GameModel.GetUnit(ctx.Model, false, new FieldPosition(row, i));
                if (enemyUnit != null) friendsCount++;
                if (friendlyUnit != null) enemyCount++;
                var filterEnemiesByTypePassed = enemyUnit == null || !_filterEnemiesByCombatType || enemyUnit.combatType != _enemiesRestrictedCombatType ? 1 : 0;
                var filterFriendsByTypePassed = friendlyUnit == null || !_filterFriendsByCombatType || friendlyUnit.combatType != _friendsRestrictedCombatType ? 1 : 0;
                score += filterFriendsByTypePassed * ScoreForFriendlyUnitHp * UnitPropertiesHelper.GetOverallUnitHp(friendlyUnit) * friendlyHp +
                         filterFriendsByTypePassed * ScoreForFriendlyUnitAttack * UnitPropertiesHelper.GetOverallUnitDamage(friendlyUnit, false) * friendlyAttack +
                         filterEnemiesByTypePassed * ScoreForEnemyUnitHp * UnitPropertiesHelper.GetOverallUnitHp(enemyUnit) +
                         filterEnemiesByTypePassed * ScoreForEnemyUnitAttack * UnitPropertiesHelper.GetOverallUnitDamage(enemyUnit, false);
            }
            
            // The second pass adds the empty-line damage bonuses using the counters from the first
            // pass; both bonuses apply when the row holds no units at all.
            for (var i = 0; i < 3; i++)
            {
                var enemyUnit = GameModel.GetUnit(ctx.Model, true, new FieldPosition(row, i));
                var friendlyUnit = GameModel.GetUnit(ctx.Model, false, new FieldPosition(row, i));
                if (friendsCount == 0)
                    score += ScoreForFriendlyUnitAttackIfEmptyLine * UnitPropertiesHelper.GetOverallUnitDamage(friendlyUnit, true);
                if (enemyCount == 0)
                    score += ScoreForEnemyUnitAttackIfEmptyLine * UnitPropertiesHelper.GetOverallUnitDamage(enemyUnit, true);
            }
            
            // Power counts only when the unit can attack from this position; the damage helper's
            // flag is true when friendsCount is 0.
            var power = GameModel.CanUnitAttack(ctx.Model, unit.combatType, option.position.Position, false)
                ? ScoreForPower * UnitPropertiesHelper.GetOverallUnitDamage(unit, friendsCount == 0 ? true : false)
                : 0;
            var health = ScoreForHealth * UnitPropertiesHelper.GetOverallUnitHp(unit);
            var abilities = ScoreForAbilities * UnitPropertiesHelper.GetOverallUnitAbilitiesValue(unit);
            score += power + health + abilities;
            
            // The blocker bonus is scaled by the unit's own power, health and abilities total, so
            // a stronger unit gets a larger bonus; 8 is passed as comboPart2Id.
            if (useSpecialStartegyBlock)
            {
                score += GetUnitSpecialStrategyBlockValue(ctx.Model, unit, ScoreForBlockerRelated * (power+health+abilities), ScoreForSpecialStrategyDamage, 8);
            }
            if (useSpecialStrategyFireSeal)
            {
                // The row is passed so that line-damage abilities can count the units fetched with
                // true in that row.
                score += GetUnitSpecialStrategyFireSealValue(ctx.Model, unit, row, ScoreForFireSealActivationRelated * (power+health+abilities), ScoreForSpecialStrategyDamage);
            }
            
            // These +1 nudges break near-ties: Melee units gain in column 0, and Buildings gain in
            // any column but 2.
            if (option.card.unitInfo.combatType == UnitCombatType.Melee && option.position.Position.column == 0)
                score++;

            if (unit.combatType == UnitCombatType.Building && option.position.Position.column != 2)
                score++;
            
            return score;
        }

        /// <summary>
        /// Returns scoreForBlocker if the unit has a Block ability. A damage bonus is added only
        /// when unit.id equals comboPart2Id and at least one unit fetched with false has Block.
        /// That damage is the blocker count times the numeric value of a Trigger Damage ability
        /// whose multiplier targeting is AllAlliesIncludingWarlord, filtered by HasAbilityOfType
        /// with data 2.
        /// </summary>
        public static float GetUnitSpecialStrategyBlockValue(GameModel model, UnitInfo unit, float scoreForBlocker, int scoreForDamage, int comboPart2Id = 8)
        {
            var result = 0f;
            if (unit is null)
                return 0;
            var blockAbility = UnitInfo.GetAbility(unit, UnitAbilityType.Block);
            if (blockAbility != null)
                result += scoreForBlocker;
            int friendlyBlockers = 0;
            // Any other unit id returns here with only the blocker part.
            if (unit.id != comboPart2Id)
                return result;
            BattleProcessHelper.DoForEachUnit(model, false, (un, pos) =>
            {
                var unitBlockAbility = UnitInfo.GetAbility(un, UnitAbilityType.Block);
                if (unitBlockAbility != null)
                    friendlyBlockers++;
            });
            if (friendlyBlockers == 0)
                return result;
            var damage = 0;
            // Assigns rather than adds, so when several abilities match, the last one sets damage;
            // when none match, damage stays 0 and the pass below adds nothing. Example: 3 blockers
            // and a value of 2 give damage 6.
            foreach (var ability in unit.abilities.Where(ability => ability.abilityType == UnitAbilityType.Trigger && ability.effect != null && ability.effect.effectType == AbilityEffectType.Damage && ability.effect.effectValueMultiplicationTargeting != null && ability.effect.effectValueMultiplicationTargeting.targetType == TargetingType.AllAlliesIncludingWarlord && ability.effect.effectValueMultiplicationTargeting.typeFilter == TargetTypeFilter.HasAbilityOfType && ability.effect.effectValueMultiplicationTargeting.typeFilterData == 2))
            {
                damage = friendlyBlockers * ability.effect.effectNumericValue;
            }

            // Adds damage times scoreForDamage for every unit fetched with true whose current hp
            // is at or below the damage, so each such unit counts once.
            BattleProcessHelper.DoForEachUnit(model, true, (un, pos) =>
            {
                if (un.currentHp <= damage)
                {
                    result += damage * scoreForDamage;
                }
            });

            return result;
        }

        /// <summary>
        /// Sums an activation part and a damage part. The activation part comes from the unit's own
        /// FireSeal-tagged trigger effects, weighted by how many FireSeal-activated trigger
        /// abilities the units fetched with false already carry. The damage part comes from the
        /// unit's own FireSeal-activated abilities.
        /// </summary>
        public static float GetUnitSpecialStrategyFireSealValue(GameModel model, UnitInfo unit, int row, float scoreForActivation, int scoreForDamage)
        {
            var result = 0f;
            if (unit is null)
                return 0;
            int abilitiesToActivate = 0;
            // Counts every matching ability, so a unit carrying two of them adds 2.
            BattleProcessHelper.DoForEachUnit(model, false, (un, pos) =>
            {
                foreach (var ability in un.abilities.Where(ability =>
                    ability.abilityType == UnitAbilityType.Trigger && ability.effect != null &&
                    ability.triggering != null && ability.triggering.triggerType == TriggerType.AbilityActivated &&
                    ability.triggering.activatedEffectTag == "FireSeal"))
                {
                    abilitiesToActivate++;
                }
            });
            foreach (var ability in unit.abilities.Where(ability =>
                ability.abilityType == UnitAbilityType.Trigger && ability.effect != null &&
                ability.effect.effectTag == "FireSeal"))
            {
                // An enter-battlefield trigger aimed at the main target only counts once per
                // listener, while any other trigger is also multiplied by the default special
                // trigger count. Example: 2 listeners and scoreForActivation 5 give 10 in the
                // first case. With no listeners, both cases add 0.
                if (ability.triggering.triggerType == TriggerType.UnitEnterBattlefield &&
                    ability.triggering.target.targetType == TargetingType.MainTargetOnly)
                    result += scoreForActivation * abilitiesToActivate;
                else
                {
                    result += scoreForActivation * UnitPropertiesHelper.GetDefaultSpecialTriggersPerUnit() *
                              abilitiesToActivate;
                }
            }

            // Does not depend on the listener count: each of the unit's own FireSeal-activated
            // triggers adds scoreForDamage times its numeric value. That value is scaled by the
            // default attack count when effectIdValue is 0, or by the number of units fetched with
            // true in the row for horizontal-line damage; other effect types add nothing.
            foreach (var ability in unit.abilities.Where(ability =>
                ability.abilityType == UnitAbilityType.Trigger && ability.effect != null &&
                ability.triggering != null && ability.triggering.triggerType == TriggerType.AbilityActivated &&
                ability.triggering.activatedEffectTag == "FireSeal"))
            {
                if (ability.effect.effectType == AbilityEffectType.AddAbility && ability.effect.effectIdValue == 1)
                    result += scoreForDamage * ability.effect.effectNumericValue;
                else if (ability.effect.effectType == AbilityEffectType.AddAbility &&
                         ability.effect.effectIdValue == 0)
                {
                    result += scoreForDamage * UnitPropertiesHelper.GetDefaultAttacksPerUnit() *
                              ability.effect.effectNumericValue;
                }
                else if (ability.effect.effectType == AbilityEffectType.Damage &&
                         ability.effect.target != null &&
                         ability.effect.target.positionFilter == TargetPositionFilter.InHorizontalLine)
                {
                    result += scoreForDamage * ability.effect.effectNumericValue *
                              BattleProcessHelper.GetUnitsCountInLine(model, true, row);
                }
            }
            return result;
        }
    }
}
