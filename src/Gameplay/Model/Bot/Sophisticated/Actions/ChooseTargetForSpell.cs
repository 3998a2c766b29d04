/*
 * Sets the target for ChosenSpell. Simple targeting and simple geometry spells get the best-scored
 * entry of Positions, and all other spells get a wrapper holding FieldPosition.NullObject. With no
 * chosen spell or no spell info, the previous target is left unchanged.
 */
using Apex.AI;

namespace Gameplay.Model.Bot.Sophisticated.Actions
{
	public class ChooseTargetForSpell : ActionWithOptions<FieldPositionWrapper>
	{
		public override void Execute(IAIContext context)
		{
			var model = (SophisticatedBotLogic) context;
			if (model.ChosenSpell == null)
				return;

			var spellInfo = model.ChosenSpell.spellInfo;
			if (spellInfo == null)
				return;

			if (SpellPropertiesHelper.IsSimpleTargetingSpell(spellInfo) || SpellPropertiesHelper.IsSimpleGeometryTargetingSpell(spellInfo))
			{
				var position = GetBest(context, model.Positions);
				model.ChosenSpellTargetPosition = position;
			}
			else
			{
				model.ChosenSpellTargetPosition = FieldPositionWrapper.WrapperWithNullObjectPosition;
			}
		}
	}
}
