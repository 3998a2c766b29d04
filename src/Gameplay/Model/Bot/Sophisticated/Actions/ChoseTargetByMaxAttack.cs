/*
 * Scores a UnitInfo option linearly by attack, as baseAttack times ScoreForEachPower. Example:
 * base attack 4 with the default 10 scores 40.
 */
using Apex.AI;
using Apex.Serialization;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Actions
{
	public class ChoseTargetByMaxAttack : OptionScorerBase<UnitInfo>
	{
		[ApexSerialization]
		public float ScoreForEachPower = 10;

		#region Overrides of OptionScorerBase<UnitInfo>
		
		public override float Score(IAIContext context, UnitInfo option)

		{
			var bot = (SophisticatedBotLogic) context;
			return option.baseAttack * ScoreForEachPower;
		}
		#endregion
	}
}
