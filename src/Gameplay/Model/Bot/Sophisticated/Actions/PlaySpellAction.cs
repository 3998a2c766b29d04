/*
 * Turns ChosenSpell and ChosenSpellTargetPosition into a spell PlayerCommand. The spell's slot in
 * player2Hero's spell cards is found by id. The command is added to Commands only when
 * PlayerCommand.CheckCommand accepts it, and nothing is added when no spell or no spell info is
 * chosen.
 */
using Apex.AI;
using Cards.Model;
using UnityEngine;

namespace Gameplay.Model.Bot.Sophisticated.Actions
{
	public class PlaySpellAction : ActionBase
	{
		#region Overrides of ActionBase

		public override void Execute(IAIContext context)
		{
			var model = (SophisticatedBotLogic) context;
			if (model.ChosenSpell == null)
				return;
			if (model.ChosenSpell.spellInfo == null)
				return;

			// The slot stays 0 when no spell in hand has the chosen id.
			var spellNumberInHand = 0;
			for (var i = 0; i < model.Model.player2Hero.hand.SpellCards.Length; i++)
			{
				if (model.Model.player2Hero.hand.SpellCards[i].id == model.ChosenSpell.id)
				{
					spellNumberInHand = i;
					break;
				}
			}

			

			if (spellNumberInHand >= 0)
			{
				// The final argument comes from SpellPropertiesHelper.SpellTargetBelongsToPlayer1
				// for the spell info, called with false.
				var playCommand = new PlayerCommand(false, CardType.Spell, model.ChosenSpellTargetPosition.Position, spellNumberInHand,
					SpellPropertiesHelper.SpellTargetBelongsToPlayer1(model.ChosenSpell.spellInfo, false));
				Debug.Log($"Play spell: {model.ChosenSpell} to position {model.ChosenSpellTargetPosition.Position}");
				if (PlayerCommand.CheckCommand(playCommand, model.SpellsInHand.Count, model.UnitsInHandCards.Count))
				{
					model.Commands.Add(playCommand);
				}
			}
			else
			{
				Debug.LogWarning($"No spell card but try cast: {model.ChosenSpell}");
			}
		}
		#endregion
	}
}
