/*
 * Serializable holder for a FieldPosition that lets positions serve as options for
 * ActionWithOptions<FieldPositionWrapper>. WrapperWithNullObjectPosition builds a new wrapper
 * around FieldPosition.NullObject on each access.
 */
using System;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated
{
	[Serializable]
	public class FieldPositionWrapper
	{
		public FieldPosition Position;
		
		public static FieldPositionWrapper WrapperWithNullObjectPosition => new FieldPositionWrapper {Position = FieldPosition.NullObject};
	}
}
