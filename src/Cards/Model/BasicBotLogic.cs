/*
 * Builds one unit play for the bot. It always takes unit card slot 0 from player2Hero's hand,
 * visits the four rows in a random order, and places the card in the first cell that
 * GameModel.CanUnitBePlaced accepts. The returned list always holds exactly one entry, and that
 * entry is null when no cell fits.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Cards.Model
{
	public class BasicBotLogic : IBotLogic
	{
		public List<PlayerCommand> ProduceCommands(GameModel model)
		{
			List<PlayerCommand> resultList = new List<PlayerCommand>();
			var playCommand = new PlayerCommand(false, CardType.Unit, FieldPosition.NullObject, 0, false);

			int cardNumInHandNumber = 0;
			int targetBlockNumber = 0;
			UnitCombatType combatType = UnitCombatType.Melee;
			
			cardNumInHandNumber = 0;
			// Only hand slot 0 is ever played. Its combat type decides which columns are tried
			// below.
			combatType = model.player2Hero.hand.UnitCards[cardNumInHandNumber].unitInfo.combatType;
			
			playCommand.cardNumInHand = cardNumInHandNumber;
			var rows = GetRandowRowsShuffle(model); 
			for (int r = 0; r < 4; r++)
			{
								
				for (int c = 0; c < 3; c++)
				{
					if (combatType == UnitCombatType.Melee) //if melee AI will put on first(front) row
					{
						if (c != 0)
						{
							continue;
						}
					}

					var target = new FieldPosition(rows[r], c);
					if (GameModel.CanUnitBePlaced(model, combatType, target, false))
					{						
						playCommand.target = target;
						break;
					}
				}

				// Once a cell is found the row loop also stops, so the first legal cell in
				// shuffled row order wins.
				if (!FieldPosition.IsNullObject(playCommand.target))
				{
					break;
				}
			}
			if (FieldPosition.IsNullObject(playCommand.target))
			{
				playCommand = null;
			}
			
			resultList.Add(playCommand);


			return resultList;
		}

		/// <summary>
		/// Returns a random ordering of rows 0 to 3. Step n draws a number from
		/// GameModel.RandomRange(model, 0, 4 - n) and takes the number-th row not yet used.
		/// Example: draws 2, 0, 1, 0 give 2, 0, 3, 1.
		/// </summary>
		private int[] GetRandowRowsShuffle(GameModel model)
		{
			int[] result = new int[4];
			bool[] used = new bool[4];

			for (int n = 0; n < 4; n++)
			{
				int number = GameModel.RandomRange(model, 0, 4 - n);

				for (int i = 0; i < 4; i++)
				{
					if (!used[i])
					{
						if (number == 0)
						{
							result[n] = i;
							used[i] = true;
							break;
						}
						number--;
					}

				}


			}

			return result;
		}
	}
}
