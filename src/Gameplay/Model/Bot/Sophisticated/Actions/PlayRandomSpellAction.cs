/*
 * Plays a random spell from player2Hero's hand without using scorers. The target depends on the
 * spell's initial targeting type. FreePlaceAllySide searches Positions for cells where GetUnit
 * with false finds nothing, the any-place types take a random entry of Positions, and other types
 * keep a default FieldPosition. The resulting command is always added to Commands.
 */
using Apex.AI;
using Cards.Model;
using UnityEngine;

namespace Gameplay.Model.Bot.Sophisticated.Actions
{
	public class PlayRandomSpellAction : ActionWithOptions<Card>
	{
		#region Overrides of ActionWithOptions<Card>
		public override void Execute(IAIContext c)
		{
			var context = (SophisticatedBotLogic) c;
			// Integer Random.Range excludes its maximum, so the index falls within SpellCards.
			var spellNumberInHand = Random.Range(0, context.Model.player2Hero.hand.SpellCards.Length);
			var spellCard = context.Model.player2Hero.hand.SpellCards[spellNumberInHand];
			FieldPosition targetPosition;
			 targetPosition = new FieldPosition();
			switch (spellCard.spellInfo.initialTargetType)
			{
				case SpellTargetingType.FreePlaceAllySide:
					foreach (var position in context.Positions)
					{
						var enemyUnit = GameModel.GetUnit(context.Model, false, position.Position);
						if (enemyUnit == null)
						{
							targetPosition = position.Position;
							// Each free position that is found overwrites the target; every
							// draw has a 70% chance to stop there.
							if (UnityEngine.Random.value > 0.3f)
							{
								targetPosition = position.Position;
								break;
							}
						}
					}
					// If no free cell was found, targetPosition stays the default FieldPosition.
					break;
				case SpellTargetingType.AnyPlaceEnemySide:
				case SpellTargetingType.AnyPlaceAllySide:
					// The exclusive maximum keeps the index within Positions.
					targetPosition = context.Positions[Random.Range(0, context.Positions.Count)].Position;
					break;
			}
			var playCommand = new PlayerCommand(false, CardType.Spell, targetPosition, spellNumberInHand,
				SpellPropertiesHelper.SpellTargetBelongsToPlayer1(spellCard.spellInfo, false));
			context.Commands.Add(playCommand);
			
			

		}
		#endregion
	}
}
