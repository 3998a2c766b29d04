/*
 * Replays a fixed command list over successive calls. Each ProduceCommands call returns the
 * commands from _commandCounter up to and including the next unit command. Once the list is used
 * up, an empty list is returned.
 */
using System.Collections.Generic;

namespace Cards.Model
{
	public class SimulatedBotLogic : IBotLogic
	{

		private List<PlayerCommand> _simulatedCommands;

		private int _commandCounter;

		public SimulatedBotLogic(List<PlayerCommand> simulatedCommands)
		{
			_simulatedCommands = simulatedCommands;
		}

		public List<PlayerCommand> ProduceCommands(GameModel model)
		{
			List<PlayerCommand> result = new List<PlayerCommand>();

			for(int i = _commandCounter; i < _simulatedCommands.Count; i++)
			{
				result.Add(_simulatedCommands[i]);
				_commandCounter = i + 1;
				if(_simulatedCommands[i].cardType == CardType.Unit)
				{
					break;
				}
			}

			return result;
		}
	}
}
