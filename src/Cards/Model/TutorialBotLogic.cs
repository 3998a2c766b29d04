/*
 * Scripted bot for tutorial battles. The step name in BattleConfig.specialBattle and the model's
 * turnCount pick a fixed placement, and later turns fall back to FreeChoose, which places a unit
 * at a free spot tried in random row order.
 */
using UnityEngine;

namespace Cards.Model
{
	public class TutorialBotLogic : IBotLogic
	{
		public TutorialBotLogic()
		{
		}

		/// <summary>
		/// Returns a list whose last element is the unit command, preceded by a spell command only
		/// on Step2 turn 1. For an unrecognized step, or when FreeChoose finds no spot, that
		/// element is null.
		/// </summary>
		public System.Collections.Generic.List<PlayerCommand> ProduceCommands(GameModel model)
		{
			string tutorialType = BattleConfig.specialBattle;
			System.Collections.Generic.List<PlayerCommand> commandsList = new System.Collections.Generic.List<PlayerCommand>();

			PlayerCommand playerCommand = null;
			PlayerCommand spellCommand = null;

			switch (tutorialType)
			{
				case "Step0":
					switch (model.turnCount)
					{
						case 0:
						case 1:
						case 2:
							playerCommand = new PlayerCommand(false, CardType.Unit, new FieldPosition(2, 0), 0, false);
							break;
						case 3:
							playerCommand = new PlayerCommand(false, CardType.Unit, new FieldPosition(0, 0), 0, false);
							break;
						case 4:
							playerCommand = new PlayerCommand(false, CardType.Unit, new FieldPosition(FreeLine(model), 0), 0, false);
							break;
						default:
							playerCommand = FreeChoose(model);
							break;
					}
					break;
				case "Step1":
					switch (model.turnCount)
					{
						case 0:
							playerCommand = new PlayerCommand(false, CardType.Unit, new FieldPosition(2, 0), 0, false);
							break;
						case 1:
							playerCommand = new PlayerCommand(false, CardType.Unit, new FieldPosition(0, 0), 0, false);
							break;
						case 2:
							playerCommand = new PlayerCommand(false, CardType.Unit, new FieldPosition(3, 0), 0, false);
							break;
						default:
							playerCommand = FreeChoose(model);
							break;
					}
					break;
				case "Step2":
					switch (model.turnCount)
					{
						case 0:
							playerCommand = new PlayerCommand(false, CardType.Unit, new FieldPosition(3, 0), 0, false);
							break;
						case 1:
							spellCommand = new PlayerCommand(false, CardType.Spell, new FieldPosition(2, 2), 0, false);
							playerCommand = new PlayerCommand(false, CardType.Unit, new FieldPosition(1, 1), 0, false);
							break;
						case 2:
							playerCommand = new PlayerCommand(false, CardType.Unit, new FieldPosition(1, 0), 0, false);
							break;
						default:
							playerCommand = FreeChoose(model);
							break;
					}
					break;
				default:
					break;
			}

			if (spellCommand != null)
			{
				commandsList.Add(spellCommand);
			}

			commandsList.Add(playerCommand);
			return commandsList;
		}

		/// <summary>
		/// Returns the first line index from 0 to 3 with no unit of either side at positions (i, 0)
		/// to (i, 2), or -1 when every line is occupied.
		/// </summary>
		private int FreeLine(GameModel model)
		{
			for (int i = 0; i < 4; i++)
			{
				bool check = true;
				for (int j = 0; j < 3; j++)
				{
					if (GameModel.GetUnit(model, true, new FieldPosition(i, j)) != null || GameModel.GetUnit(model, false, new FieldPosition(i, j)) != null)
					{
						check = false;
						break;
					}
				}
				if (check)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Takes the combat type from the first unit card in player2Hero's hand, so that hand must
		/// not be empty. Melee units are only tried at second coordinate 0. Rows are tried in
		/// shuffled order, and the first spot CanUnitBePlaced accepts is returned, or null if none.
		/// </summary>
		private PlayerCommand FreeChoose(GameModel model)
		{
			UnitCombatType unitCombatType = model.player2Hero.hand.UnitCards[0].unitInfo.combatType;
			int[] rowIndices = GetRandowRowsShuffle(model);
			for (int i = 0; i < 4; i++)
			{
				for (int j = 0; j < 3; j++)
				{
					if (unitCombatType == UnitCombatType.Melee && j != 0)
						continue;
					FieldPosition position = new FieldPosition(rowIndices[i], j);
					if (GameModel.CanUnitBePlaced(model, unitCombatType, position, false))
					{
						return new PlayerCommand(false, CardType.Unit, position, 0, false);
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Builds a random permutation of 0 to 3: at step i a random rank below 4 - i selects the
		/// rank-th index not yet used. For example, ranks 2, 2, 0, 0 give 2, 3, 0, 1.
		/// </summary>
		private int[] GetRandowRowsShuffle(GameModel model)
		{
			int[] rowIndices = new int[4];
			bool[] checkArray = new bool[4];
			for (int i = 0; i < 4; i++)
			{
				int rand = GameModel.RandomRange(model, 0, 4 - i);
				for (int j = 0; j < 4; j++)
				{
					if (!checkArray[j])
					{
						if (rand == 0)
						{
							rowIndices[i] = j;
							checkArray[j] = true;
							break;
						}
						else
						{
							rand--;
						}
					}
				}
			}
			return rowIndices;
		}
	}
}
