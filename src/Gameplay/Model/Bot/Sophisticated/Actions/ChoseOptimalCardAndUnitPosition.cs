/*
 * Picks a unit card and a cell with a fixed rule instead of option scorers. Each of the four lines
 * is summarised for both players by summed attack and HP, and the lines and cards are sorted to
 * fix the order in which they are tried. The first pass looks for a card whose base attack, added
 * to player 2's damage in a line, exceeds player 1's health there. The second pass falls back to
 * the first card that fits any line with free space. If both passes fail, ChosenUnit and
 * ChosenPosition keep their previous values.
 */
using System.Collections.Generic;
using Apex.AI;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated.Actions
{
	public class ChoseOptimalCardAndUnitPosition : ActionBase
	{
		#region Overrides of ActionBase
		public override void Execute(IAIContext context)
		{
			var model = (SophisticatedBotLogic) context;
			
			//get sorted card
			
			var playerCards = new Cards.Model.Card[model.UnitsInHandCards.Count];
			// Sorting works on this array copy, so UnitsInHandCards keeps its own order.
			model.UnitsInHandCards.CopyTo(playerCards, 0);
			
			var lineInfos = new LineInfo[4];
			
			//battle view
			for (var i = 0; i < 4; i++)
			{
				lineInfos[i] = new LineInfo(GameModel.GetLineUnits(model.Model, i, true),GameModel.GetLineUnits(model.Model, i, false), i);
			}

			// These sorts fix the order the loops below walk lines and cards, so the first match
			// in that order is the one chosen.
			FenleRex.Array.BubbleSort(lineInfos, (x, y) => x.Player1.LineHealth > y.Player1.LineHealth);
			FenleRex.Array.BubbleSort(playerCards, (x, y) => x.unitInfo.baseAttack < y.unitInfo.baseAttack);


			foreach (var lineInfo in lineInfos)
			{
				// Example: with player 1 health 5 and player 2 damage 2 in a line, only a card
				// with base attack above 3 qualifies.
				if (lineInfo.Player2.CanPlaceAnyCard && lineInfo.Player1.LineHealth > 0 &&  lineInfo.Player2.LineDmg < lineInfo.Player1.LineHealth)
				{
					foreach (var card in playerCards)
					{
						// When placement is possible, target receives the cell that is used for
						// ChosenPosition.
						var canBePlaced = GameModel.CanUnitBePlacedToLine(model.Model, card.unitInfo.combatType, lineInfo.LineIndex, false, out var target);
						if (canBePlaced && card.unitInfo.baseAttack + lineInfo.Player2.LineDmg > lineInfo.Player1.LineHealth)
						{
							model.ChosenUnit = card;
							model.ChosenPosition = new FieldPositionWrapper();
							model.ChosenPosition.Position = target;
							return;
						}
					}
				}
			}

			// Fallback pass: any card that fits any line with fewer than three player 2 units.
			foreach (var lineInfo in lineInfos)
			{
				if (lineInfo.Player2.CanPlaceAnyCard)
				{
					foreach (var card in playerCards)
					{
						var canBePlaced = GameModel.CanUnitBePlacedToLine(model.Model, card.unitInfo.combatType, lineInfo.LineIndex, false, out var target);
						if (canBePlaced)
						{
							model.ChosenUnit = card;
							model.ChosenPosition = new FieldPositionWrapper();
							model.ChosenPosition.Position = target;
							return;
						}

					}
				}
			}
			
		}
		#endregion

		/// <summary>
		/// Pairs the player 1 and player 2 summaries of one line and keeps its index, so the line
		/// can still be identified after sorting.
		/// </summary>
		private class LineInfo
		{
			public readonly LinePlayerInfo Player1;
			public readonly LinePlayerInfo Player2;
			public readonly int LineIndex;
			public LineInfo(UnitInfo[] unitsInLine1, UnitInfo[] unitsInLine2, int lineIndex)
			{
				Player1 = new LinePlayerInfo(unitsInLine1);
				Player2 = new LinePlayerInfo(unitsInLine2);
				LineIndex = lineIndex;
			}
		}
		
		/// <summary>
		/// Sums baseAttack and currentHp of the given units once, in the constructor.
		/// CanPlaceAnyCard holds while fewer than three units stand in the line.
		/// </summary>
		private class LinePlayerInfo
		{
			private UnitInfo[] unitsInLine;
			private float lineDmg;
			private float lineHealth;
			public LinePlayerInfo(UnitInfo[] unitsInLine)
			{
				this.unitsInLine = unitsInLine;

				foreach (var unitInfo in unitsInLine)
				{
					lineDmg += unitInfo.baseAttack;
					lineHealth += unitInfo.currentHp;
				}
			}

			public float LineDmg
			{
				get
				{
					return lineDmg;
				}
			}

			public float LineHealth
			{
				get
				{
					return lineHealth;
				}
			}

			public bool CanPlaceAnyCard
			{
				get
				{
					return unitsInLine.Length < 3;
				}
			}
		}
	}
}
