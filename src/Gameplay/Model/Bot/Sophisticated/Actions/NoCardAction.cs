/*
 * Logs the choice and adds a null entry to Commands, marking a turn with no card played.
 */
using Apex.AI;

namespace Gameplay.Model.Bot.Sophisticated.Actions
{
	public class NoCardAction : ActionBase<SophisticatedBotLogic>
	{
		public override void Execute(SophisticatedBotLogic context)
		{
			UnityEngine.Debug.Log("Play no cards");
			context.Commands.Add(null);
		}
	}
}
