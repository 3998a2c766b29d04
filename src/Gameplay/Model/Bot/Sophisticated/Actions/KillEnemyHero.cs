/*
 * Looks for a unit card that can finish the hero returned by GetHero for true. It first runs
 * BattleProcessHelper.ProcessAttackForSingleLine on all four lines to collect the damage already
 * reaching that hero and the units that would be killed. It then keeps only unit cards whose
 * overall damage covers the remaining HP. The first card with a row that is free after the attack,
 * and where it can be placed and attack, becomes ChosenUnit.
 */
using System.Linq;
using Apex.AI;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Actions
{
	public class KillEnemyHero : ActionBase<SophisticatedBotLogic>
	{
		public override void Execute(SophisticatedBotLogic context)
		{
			var killedUnits = new System.Collections.Generic.List<UnitInfo>();
			var damageToHero = 0;
			
			for (var i = 0; i < 4; i++)
			{
				BattleProcessHelper.ProcessAttackForSingleLine(context.Model, false, i, ref killedUnits, ref damageToHero);
			}

			// Example: a hero at 12 HP taking 5 simulated damage leaves 7, so only cards with
			// overall damage of at least 7 remain.
			var damageToKill = GameModel.GetHero(context.Model, true).currentHp - damageToHero;
			
			var availableCard = context.UnitsInHandCards.Where(card => card.cardType == CardType.Unit && card.unitInfo != null).Where(card =>
				UnitPropertiesHelper.GetOverallUnitDamage(card.unitInfo, true) >= damageToKill );
			
			foreach (var card in availableCard)
			{
				

				for (var row = 0; row < 4; row++)
				{
					//place unit
					if (BattleProcessHelper.LineIsFreeAfterAttack(context.Model, true, row, killedUnits) &&
						BattleProcessHelper.CanChosenUnitBePlacedAndAttack(context.Model, card.unitInfo, row, out var targetPosition, false))
					{
						foreach (var position in context.Positions)
						{
							if (FieldPosition.ValueEqual(position.Position, targetPosition))
							{
								//finally, found!
								context.ChosenPosition = position;
								break;
							}
							
						}
						// ChosenUnit is set even if no entry of Positions matched targetPosition;
						// in that case ChosenPosition keeps its earlier value.
						context.ChosenUnit = card;
						return;
					}
				}


			}
			
			return;
			
		}
	}
}
