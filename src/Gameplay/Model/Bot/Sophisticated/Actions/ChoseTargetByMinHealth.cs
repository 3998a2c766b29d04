/*
 * Scores a UnitInfo option higher the less HP it has, as BaseScore minus currentHp times
 * DecreaseScoreForEachHealth. Example: with the defaults, 7 HP scores 1000 - 70 = 930.
 */
using Apex.AI;
using Apex.Serialization;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Actions
{
	public class ChoseTargetByMinHealth : OptionScorerBase<UnitInfo>
	{
		[ApexSerialization]
		public float BaseScore = 1000;
		
		[ApexSerialization]
		public float DecreaseScoreForEachHealth = 10;

		#region Overrides of OptionScorerBase<UnitInfo>
		public override float Score(IAIContext context, UnitInfo option)
		{
			var bot = (SophisticatedBotLogic) context;
			
			return BaseScore - (option.currentHp * DecreaseScoreForEachHealth);
		}
		#endregion
	}
}
