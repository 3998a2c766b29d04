/*
 * Produces one unit play for the bot, which plays from player2Hero's hand and treats player1Hero
 * as the enemy hero. ProduceCommands rates every unit card with GetBestCardAttack. When the best
 * attack reaches the enemy hero's current HP and an empty row exists, it plays the strongest card
 * into an empty row; otherwise it plays a random card into any row. ProduceUnitCommand does the
 * placement, using the shuffled row order from GetRandowRowsShuffle and the row list from
 * GetEmptyRows. The returned list holds one command, or is empty when nothing can be placed.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Cards.Model
{
	public class ImprovedBotLogic : IBotLogic
	{
		public List<PlayerCommand> ProduceCommands(GameModel model)
		{
			List<PlayerCommand> resultList = new List<PlayerCommand>();

			int cardNumInHandNumber = 0;
			int targetBlockNumber = 0;

			GetBestCardAttack(model, out cardNumInHandNumber, out targetBlockNumber); 

			var enemyHero = model.player1Hero;

			// The strongest-card, empty-row route is taken only when the best computed attack is
			// at least the enemy hero's HP.
			if (targetBlockNumber >= enemyHero.currentHp)
			{
				if (GetEmptyRows(model).Count != 0)
				{
					var result = ProduceUnitCommand(model, toEmptyRow: true, maxAttack: true);
					// A null result leaves the list empty rather than adding null.
					if (result == null)
						return resultList;
					resultList.Add(result);
				}
				else
				{
					var result = ProduceUnitCommand(model, toEmptyRow: false, maxAttack: false);
					if (result == null)
						return resultList;
					resultList.Add(result);
				}
			}
			else
			{
				var result = ProduceUnitCommand(model, toEmptyRow: false, maxAttack: false);
				if (result == null)
					return resultList;
				resultList.Add(result);
			}

			return resultList;
		}

		/// <summary>
		/// With maxAttack the card comes from GetBestCardAttack; otherwise a slot is drawn by
		/// GameModel.RandomRange between 0 and UNIT_CARDS_IN_HAND. Returns null when no legal cell
		/// is found in any allowed row.
		/// </summary>
		public PlayerCommand ProduceUnitCommand(GameModel model, bool toEmptyRow, bool maxAttack)
		{
			var playCommand = new PlayerCommand(false, CardType.Unit, FieldPosition.NullObject, 0, false);

			UnitCombatType combatType = UnitCombatType.Melee;

			int cardNum = 0;
			int attack = 0;

			if (maxAttack)
			{
				GetBestCardAttack(model, out cardNum, out attack);
			}
			else
			{
				cardNum = GameModel.RandomRange(model, 0, model.UNIT_CARDS_IN_HAND);
			}

			combatType = model.player2Hero.hand.UnitCards[cardNum].unitInfo.combatType;

			playCommand.cardNumInHand = cardNum;

			var rows = GetRandowRowsShuffle(model);
			var emptyRows = GetEmptyRows(model);

			for (int r = 0; r < 4; r++)
			{

				bool isRowEmpty = false; 
				foreach(var emptyRow in emptyRows)
				{
					if(emptyRow == rows[r])
					{
						isRowEmpty = true;	
					}
				}
				// A row is skipped when its emptiness does not match toEmptyRow, unless all four
				// rows are empty, in which case every row qualifies. Example: toEmptyRow false
				// with empty rows 1 and 3 tries only rows 0 and 2.
				if(toEmptyRow != isRowEmpty && emptyRows.Count != 4)
				{
					continue;
				}

				for (int c = 0; c < 3; c++)
				{
					if(combatType == UnitCombatType.Melee) //if melee AI will put on first(front) row
					{
						if(c != 0)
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

				if (!FieldPosition.IsNullObject(playCommand.target))
				{
					break;
				}
			}

			if (FieldPosition.IsNullObject(playCommand.target))
			{
				playCommand = null;
			}

			return playCommand;
		}

		/// <summary>
		/// A card's attack is baseAttack plus the AttackBonus value, doubled if AdditionalStrike is
		/// present. Example: base 3 with bonus 2 and a double strike gives 10. Ties keep the
		/// earlier slot, and if no card scores above 0, slot 0 with attack 0 is returned.
		/// </summary>
		private void GetBestCardAttack(GameModel model, out int bestCardNum, out int bestCardAttack)
		{
			bestCardNum = 0;
			bestCardAttack = 0;

			for (int i = 0; i < model.player2Hero.hand.UnitCards.Length; i++)
			{

				UnitInfo info = model.player2Hero.hand.UnitCards[i].unitInfo;
				var attack = info.baseAttack;

				UnitAbility attackUp = UnitInfo.GetAbility(info, UnitAbilityType.AttackBonus);
				if (attackUp != null)
				{
					attack += attackUp.numericValue;
				}

				var DoubleStrike = UnitInfo.GetAbility(info, UnitAbilityType.AdditionalStrike);
				if (DoubleStrike != null)
				{
					attack = attack * 2;
				}

				if (attack > bestCardAttack)
				{
					bestCardNum = i;
					bestCardAttack = attack;
				}

			}
		}

		/// <summary>
		/// A row counts as empty when GetUnit(model, true, …) returns null for all three of its
		/// columns. The result lists those row indices in ascending order.
		/// </summary>
		public List<int> GetEmptyRows(GameModel model)
		{
			List<int> emptyRows = new List<int>();

			for (int r = 0; r < 4; r++)
			{
				bool isRowEmpty = true;
				for (int c = 0; c < 3; c++)
				{
										
					UnitInfo unitInfo = GameModel.GetUnit(model, true, new FieldPosition(r, c));
					if (unitInfo != null)
					{
						isRowEmpty = false;
						break;
					}
				}
				if (isRowEmpty)
					emptyRows.Add(r);
			}
			return emptyRows;
		}

		/// <summary>
		/// Uses the same row ordering method as in BasicBotLogic.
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
