/*
 * Holds the full state of a two-player card battle and the rules for reading and changing its
 * board. Each side has a hero and a board 3 wide and 4 tall, flattened row by row into 12-slot
 * unit and rune arrays, so cell (row, column) sits at index row * 3 + column; every accessor and
 * helper uses that mapping. The constructor prepares both heroes, logs their starting hands, picks
 * who moves first and fills the board through GenerateField, all drawing from one random stream
 * whose position is tracked by randomCounter. DeepCopy rebuilds that stream by replaying draws,
 * and VerifyModel and StringDiff compare two models field by field.
 */
using System;
using System.Collections.Generic;

namespace Cards.Model
{
	[Serializable]
	public class GameModel
	{
		/// <summary>
		/// Board size per side, giving 12 cells; column 0 and column FIELD_WIDTH - 1 are the
		/// columns barred to Ranged and Melee units in CanUnitBePlaced.
		/// </summary>
		public const int FIELD_WIDTH = 3;
		public const int FIELD_HEIGHT = 4;
		/// <summary>
		/// Bonus ids summoned as SingleUse start bonuses for each side at the end of
		/// GenerateField's random-bonus pass, id 1 before id 2.
		/// </summary>
		private const int START_BONUS_REQUIRED_0 = 1;
		private const int START_BONUS_REQUIRED_1 = 2;

		/// <summary>
		/// True while player 1 is to act; GetActiveHero reads it. The constructor overwrites it
		/// with player1TurnFirst.
		/// </summary>
		public bool player1Turn = true;

		public bool isGameOver;
		public bool isNoWinner;
		public bool player1Wins;
		public bool player1TurnFirst = true;

		public TurnPhase turnPhase;
		/// <summary>
		/// randomSeed and randomCounter define the random stream. In seeded mode the stream is the
		/// seeded generator after randomCounter draws. In pseudo mode randomCounter indexes the
		/// fixed sequence. VerifyModel compares both, so two models agree only if they have drawn
		/// the same number of values.
		/// </summary>
		public int randomSeed;
		public int randomCounter;
		public int turnCount;

		/// <summary>
		/// Pseudo mode and its sequence are not serialized, so a deserialized model uses the seeded
		/// generator; DeepCopy copies both explicitly, and the copy shares the sequence array with
		/// its source.
		/// </summary>
		[NonSerialized]
		private bool usePseudoRandom;
		[NonSerialized]
		private int[] pseudoRandomSequence;

		/// <summary>
		/// The constructor does not create this when a pseudo sequence is given; ResetPseudoRandom
		/// creates it then.
		/// </summary>
		public SimpleRandom random;

		#region serialized game model
		/// <summary>
		/// Not serialized; DeepCopy rebuilds the permanent effects manager from the copied model
		/// instead of copying it.
		/// </summary>
		[NonSerialized]
		public PermanentEffectsManager permanentEffectsManager;
		[NonSerialized]
		public SingleTarget lastTarget;

		public Hero player1Hero;
		/// <summary>
		/// 12-slot array indexed row * FIELD_WIDTH + column; a null slot is an empty cell.
		/// </summary>
		public UnitInfo[] player1Units;
		public RuneInfo[] player1Runes;

		public Hero player2Hero;
		public UnitInfo[] player2Units;
		public RuneInfo[] player2Runes;

		/// <summary>
		/// Readonly, so only the constructor can change these values; a model made by the
		/// parameterless constructor, including every DeepCopy result, keeps 4 and 4.
		/// </summary>
		public readonly int UNIT_CARDS_IN_HAND = 4;
		public readonly int SPELL_CARDS_IN_HAND = 4;

		/// <summary>
		/// Leaves every field at its default: no heroes, no board arrays and no generator. DeepCopy
		/// and CreateStartGameData fill in what they need.
		/// </summary>
		public GameModel() { }

		/// <summary>
		/// A negative hand size keeps the default of 4, and a null log skips all logging. Random
		/// draws happen in a fixed order. With a pseudo sequence the first-turn choice is drawn
		/// before the heroes are prepared; otherwise it is drawn after them. GenerateField draws
		/// after both. Reordering these steps would hand different values to each step for the same
		/// seed.
		/// </summary>
		public GameModel(int randomSeedFromServer, Hero firstPlayersHero, Hero secondPlayersHero, BattleLogging log, int league, bool loadBalanceData = true, int[] pseudoRandomSeq = null, int unitCardsInHand = -1, int spellCardsInHand = -1, bool addRandomBonuses = true, int[] player1AdditionalStartBonusIds = null, int[] player2AdditionalStartBonusIds = null)
		{
			if (unitCardsInHand >= 0)
			{
				UNIT_CARDS_IN_HAND = unitCardsInHand;
			}
			if (spellCardsInHand >= 0)
			{
				SPELL_CARDS_IN_HAND = spellCardsInHand;
			}

			randomSeed = randomSeedFromServer;
			randomCounter = 0;
			// In pseudo mode no generator is created and the first-turn choice takes sequence
			// entry 0 at once; for example, a first entry of 3 gives 3 % 2 + 0 = 1, so player 1
			// goes first.
			if (pseudoRandomSeq != null)
			{
				SetPseudoRandom(pseudoRandomSeq);
				player1TurnFirst = RandomRange(this, 0, 2) == 1;
			}
			else
			{
				InitRandom(this);
			}
			
			// create heroes with initial decks

			player1Hero = Hero.PrepareHeroForBattle(firstPlayersHero, this, loadBalanceData, UNIT_CARDS_IN_HAND, 0);
			// Each unit card is logged as UnitCardAdded keyed by card id, then its HP, attack and
			// level keyed by hand slot i; the bool marks player 1's side.
			for (int i = 0; i < player1Hero.hand.UnitCards.Length; i++)
			{
				Card card = player1Hero.hand.UnitCards[i];
				if (log != null)
				{
					log.AddLog(new BattleLogEvent(BattleEventType.UnitCardAdded, card.id, true, FieldPosition.NullObject, FieldPosition.NullObject, card.unitInfo.id, (int)card.unitInfo.combatType, null));
					log.AddLog(new BattleLogEvent(BattleEventType.SetCardHp, i, true, FieldPosition.NullObject, FieldPosition.NullObject, card.unitInfo.baseHp, 0, null));
					log.AddLog(new BattleLogEvent(BattleEventType.SetCardAttack, i, true, FieldPosition.NullObject, FieldPosition.NullObject, card.unitInfo.baseAttack, 0, null));
					log.AddLog(new BattleLogEvent(BattleEventType.SetCardLevel, i, true, FieldPosition.NullObject, FieldPosition.NullObject, card.level, 0, null));
				}
			}
			// Spell cards log only the add event and the level; their level event carries 1 in the
			// argument where unit cards carry 0.
			for (int i = 0; i < player1Hero.hand.SpellCards.Length; i++)
			{
				Card card = player1Hero.hand.SpellCards[i];
				if (log != null)
				{
					log.AddLog(new BattleLogEvent(BattleEventType.SpellCardAdded, card.id, true, FieldPosition.NullObject, FieldPosition.NullObject, card.spellInfo.id, 0, null));
					log.AddLog(new BattleLogEvent(BattleEventType.SetCardLevel, i, true, FieldPosition.NullObject, FieldPosition.NullObject, card.level, 1, null));
				}
			}

			// Player 2 is prepared after player 1, with the same unit hand size, and logs with the
			// side flag false.
			player2Hero = Hero.PrepareHeroForBattle(secondPlayersHero, this, loadBalanceData, UNIT_CARDS_IN_HAND, 0);
			for (int i = 0; i < player2Hero.hand.UnitCards.Length; i++)
			{
				Card card = player2Hero.hand.UnitCards[i];
				if (log != null)
				{
					log.AddLog(new BattleLogEvent(BattleEventType.UnitCardAdded, card.id, false, FieldPosition.NullObject, FieldPosition.NullObject, card.unitInfo.id, (int) card.unitInfo.combatType, null));
					log.AddLog(new BattleLogEvent(BattleEventType.SetCardHp, i, false, FieldPosition.NullObject, FieldPosition.NullObject, card.unitInfo.baseHp, 0, null));
					log.AddLog(new BattleLogEvent(BattleEventType.SetCardAttack, i, false, FieldPosition.NullObject, FieldPosition.NullObject, card.unitInfo.baseAttack, 0, null));
					log.AddLog(new BattleLogEvent(BattleEventType.SetCardLevel, i, false, FieldPosition.NullObject, FieldPosition.NullObject, card.level, 0, null));
				}
			}
			for (int i = 0; i < player2Hero.hand.SpellCards.Length; i++)
			{
				Card card = player2Hero.hand.SpellCards[i];
				if (log != null)
				{
					log.AddLog(new BattleLogEvent(BattleEventType.SpellCardAdded, card.id, false, FieldPosition.NullObject, FieldPosition.NullObject, card.spellInfo.id, 0, null));
					log.AddLog(new BattleLogEvent(BattleEventType.SetCardLevel, i, false, FieldPosition.NullObject, FieldPosition.NullObject, card.level, 1, null));
				}
			}
			// Every cell on both sides starts empty before GenerateField places the start bonuses.
			player1Units = new UnitInfo[FIELD_HEIGHT * FIELD_WIDTH];
			player2Units = new UnitInfo[FIELD_HEIGHT * FIELD_WIDTH];

			player1Runes = new RuneInfo[FIELD_HEIGHT * FIELD_WIDTH];
			player2Runes = new RuneInfo[FIELD_HEIGHT * FIELD_WIDTH];
			for (int i = 0; i < FIELD_HEIGHT * FIELD_WIDTH; i++)
			{
				player1Units[i] = null;
				player2Units[i] = null;
				player1Runes[i] = null;
				player2Runes[i] = null;
			}

			// Seeded mode picks the first player only at this point, so any draws made while the
			// heroes were prepared come before it.
			if (pseudoRandomSeq == null)
			{
				player1TurnFirst = RandomRange(this, 0, 2) == 1;
			}
			
			// The turn is set before GenerateField, which reads player1TurnFirst to decide which
			// side gets the extra SingleUse bonus.
			player1Turn = player1TurnFirst;
			permanentEffectsManager = new PermanentEffectsManager();

			// Thorns takes priority over Block, else 0. The ability type is sent to the log
			// alongside the hero's current HP, for its HP icon.
			int player1HpIconAbility = Hero.GetAbility(player1Hero, UnitAbilityType.Thorns) != null 
												? (int)UnitAbilityType.Thorns
												: (Hero.GetAbility(player1Hero, UnitAbilityType.Block) != null 
													? (int)UnitAbilityType.Block 
													: 0);
			int player2HpIconAbility = Hero.GetAbility(player2Hero, UnitAbilityType.Thorns) != null
												? (int)UnitAbilityType.Thorns
												: (Hero.GetAbility(player2Hero, UnitAbilityType.Block) != null
													? (int)UnitAbilityType.Block
													: 0);

			// Both heroes' HP events follow all hand events in the log, and each carries the icon
			// ability chosen above.
			if (log != null)
			{
				log.AddLog(new BattleLogEvent(BattleEventType.SetHeroHp, player1Hero.currentHp, true, FieldPosition.NullObject, FieldPosition.NullObject, player1HpIconAbility, 0, null));
				log.AddLog(new BattleLogEvent(BattleEventType.SetHeroHp, player2Hero.currentHp, false, FieldPosition.NullObject, FieldPosition.NullObject, player2HpIconAbility, 0, null));
			}

			GenerateField(this, log, league, addRandomBonuses, player1AdditionalStartBonusIds, player2AdditionalStartBonusIds);

			// Set last, so GenerateField runs while lastTarget still holds its default.
			lastTarget = SingleTarget.NullObject;
		}

		/// <summary>
		/// Returns null for the null position, for a row outside 0..3 or a column outside 0..2, and
		/// for an empty cell. For example, (2, 1) on player 2's side reads player2Units[7].
		/// </summary>
		public static UnitInfo GetUnit(GameModel model, bool player1, FieldPosition position)
		{
			if (FieldPosition.IsNullObject(position))
			{
				return null;
			}

			if (position.row >= FIELD_HEIGHT || position.row < 0 || position.column >= FIELD_WIDTH || position.column < 0)
			{
				return null;
			}

			if (player1)
			{
				return model.player1Units[position.row * FIELD_WIDTH + position.column];
			}
			return model.player2Units[position.row * FIELD_WIDTH + position.column];
		}

		/// <summary>
		/// Out-of-range positions are ignored without error; passing null as unit clears the cell.
		/// </summary>
		public static void SetUnit(GameModel model, UnitInfo unit, bool player1, FieldPosition position)
		{
			if (position.row >= FIELD_HEIGHT || position.row < 0 || position.column >= FIELD_WIDTH || position.column < 0)
			{
				return;
			}

			if (player1)
			{
				model.player1Units[position.row * FIELD_WIDTH + position.column] = unit;
			}
			else
			{
				model.player2Units[position.row * FIELD_WIDTH + position.column] = unit;
			}
		}

		/// <summary>
		/// Returns null outside the board or when the cell has no rune.
		/// </summary>
		public static RuneInfo GetRune(GameModel model, bool player1, FieldPosition position)
		{
			if (position.row >= FIELD_HEIGHT || position.row < 0 || position.column >= FIELD_WIDTH || position.column < 0)
			{
				return null;
			}

			if (player1)
			{
				return model.player1Runes[position.row * FIELD_WIDTH + position.column];
			}
			return model.player2Runes[position.row * FIELD_WIDTH + position.column];
		}

		/// <summary>
		/// Writes to out-of-range positions are dropped; a null rune clears the cell.
		/// </summary>
		public static void SetRune(GameModel model, RuneInfo rune, bool player1, FieldPosition position)
		{
			if (position.row >= FIELD_HEIGHT || position.row < 0 || position.column >= FIELD_WIDTH || position.column < 0)
			{
				return;
			}

			if (player1)
			{
				model.player1Runes[position.row * FIELD_WIDTH + position.column] = rune;
			}
			else
			{
				model.player2Runes[position.row * FIELD_WIDTH + position.column] = rune;
			}
		}

		/// <summary>
		/// Counts occupied cells on one side, from 0 to 12.
		/// </summary>
		public static int GetUnitCount(GameModel model, bool player1)
		{
			int count = 0;
			for (int i = 0; i < FIELD_HEIGHT; i++)
			{
				for (int j = 0; j < FIELD_WIDTH; j++)
				{
					if (player1)
					{
						if (model.player1Units[i * FIELD_WIDTH + j] != null)
						{
							count += 1;
						}	
					}
					else
					{
						if (model.player2Units[i * FIELD_WIDTH + j] != null)
						{
							count += 1;
						}
					}
				}
			}

			return count;
		}

		/// <summary>
		/// Counts only runes of type DisposableBoost; other rune types and empty cells are skipped.
		/// </summary>
		public static int GetDisposableRuneCount(GameModel model, bool player1)
		{
			int count = 0;
			for (int i = 0; i < FIELD_HEIGHT; i++)
			{
				for (int j = 0; j < FIELD_WIDTH; j++)
				{
					if (player1)
					{
						if (model.player1Runes[i * FIELD_WIDTH + j] != null && model.player1Runes[i * FIELD_WIDTH + j].type == RuneType.DisposableBoost)
						{
							count += 1;
						}
					}
					else
					{
						if (model.player2Runes[i * FIELD_WIDTH + j] != null && model.player2Runes[i * FIELD_WIDTH + j].type == RuneType.DisposableBoost)
						{
							count += 1;
						}
					}
				}
			}

			return count;
		}

		public static Hero GetActiveHero(GameModel model)
		{
			if (model.player1Turn)
			{
				return model.player1Hero;
			}
			return model.player2Hero;
		}

		public static Hero GetHero(GameModel model, bool player1Hero)
		{
			if (player1Hero)
			{
				return model.player1Hero;
			}
			return model.player2Hero;
		}
		
		/// <summary>
		/// Builds a bare model holding only the seed and the two heroes. Board arrays, generator
		/// and effects manager stay unset and no start bonuses are placed, so it carries starting
		/// data rather than a playable board.
		/// </summary>
		public static GameModel CreateStartGameData(int randomSeed, Hero playerHero, Hero opponentHero)
		{
			return new GameModel()
				   {
					   randomSeed = randomSeed, player1Hero = playerHero, player2Hero = opponentHero
				   };
		}

		/// <summary>
		/// Switches RandomRange to read from the given sequence. The counter is not reset, so the
		/// next value is the entry at randomCounter modulo the sequence length.
		/// </summary>
		public void SetPseudoRandom(int[] pseudoRandomSeq)
		{
			pseudoRandomSequence = pseudoRandomSeq;
			usePseudoRandom = true;
		}

		/// <summary>
		/// The sequence is kept and the mode flag is cleared. A model built with a sequence has no
		/// seeded generator yet, so it is created here.
		/// </summary>
		public void ResetPseudoRandom()
		{
			usePseudoRandom = false;
			if (random == null)
				InitRandom(this);
		}
		#endregion

		#region helper functions

		/// <summary>
		/// Returns the indices of rows with no unit on the given side, in ascending order; an empty
		/// board gives 0, 1, 2, 3.
		/// </summary>
		public static List<int> GetLinesWithoutUnits(GameModel model, bool player1Side)
		{
			List<int> lines = new List<int>();
			for (int i = 0; i < FIELD_HEIGHT; i++)
			{
				bool result = true;
				for (int j = 0; j < FIELD_WIDTH; j++)
				{
					UnitInfo unit = GetUnit(model, player1Side, new FieldPosition(i, j));
					if (unit != null)
					{
						result = false;
						break;
					}
				}
				if (result)
				{
					lines.Add(i);
				}
			}

			return lines;
		}

		/// <summary>
		/// Collects the units in the row from column 0 to 2 and skips empty cells, so an array
		/// index is not a column index. A row outside 0..3 yields an empty array through GetUnit's
		/// range check.
		/// </summary>
		public static UnitInfo[] GetLineUnits(GameModel model, int lineIndex, bool player1Side)
		{
			List<UnitInfo> units = new List<UnitInfo>();
			for (int i = 0; i < FIELD_WIDTH; i++)
			{
				UnitInfo unit = GetUnit(model, player1Side, new FieldPosition(lineIndex, i));
				if (unit != null)
				{
					units.Add(unit);
				}
			}

			return units.ToArray();
		}

		/// <summary>
		/// Stops at the first occupied column; an out-of-range row gives false.
		/// </summary>
		public static bool LineHasUnits(GameModel model, int lineIndex, bool player1Side)
		{
			for (int i = 0; i < FIELD_WIDTH; i++)
			{
				UnitInfo unit = GetUnit(model, player1Side, new FieldPosition(lineIndex, i));
				if (unit != null)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Tries columns left to right and reports the first legal one through position. On failure
		/// position is set to (0, 0), which is not a valid answer, so callers must test the return
		/// value first.
		/// </summary>
		public static bool CanUnitBePlacedToLine(GameModel model, UnitCombatType combatType, int lineIndex, bool player1Side, out FieldPosition position)
		{
			for (int i = 0; i < FIELD_WIDTH; i++)
			{
				position = new FieldPosition(lineIndex, i);
				if (CanUnitBePlaced(model, combatType, position, player1Side))
				{
					return true;
				}
			}

			position = new FieldPosition(0, 0);
			return false;
		}

		/// <summary>
		/// Melee units may not stand in the last column and Ranged units may not stand in column 0;
		/// other combat types may use any column. The cell must also be empty. The position is used
		/// as an index directly, so it must already be on the board.
		/// </summary>
		public static bool CanUnitBePlaced(GameModel model, UnitCombatType combatType, FieldPosition position, bool player1Side)
		{
			if (combatType == UnitCombatType.Melee  && position.column == FIELD_WIDTH - 1)
			{
				return false;
			}
			if (combatType == UnitCombatType.Ranged && position.column == 0)
			{
				return false;
			}

			if (player1Side)
			{
				return (model.player1Units[position.row * FIELD_WIDTH + position.column] == null);
			}
			else
			{
				return (model.player2Units[position.row * FIELD_WIDTH + position.column] == null);
			}
		}

		/// <summary>
		/// For each unit card in turn, scans all 12 cells and returns true as soon as one fits; an
		/// empty unit hand gives false.
		/// </summary>
		public static bool CanAnyUnitBePlacedAnywhere(GameModel model, bool player1Unit)
		{
			Hero activeHero = player1Unit ? model.player1Hero : model.player2Hero;
			for (int i = 0; i < activeHero.hand.UnitCards.Length; ++i)
			{
				for (int j = 0; j < FIELD_HEIGHT; ++j)
				{
					for (int k = 0; k < FIELD_WIDTH; ++k)
					{
						FieldPosition positionCode = new FieldPosition(j, k);
						UnitCombatType combatType = activeHero.hand.UnitCards[i].unitInfo.combatType;
						if (GameModel.CanUnitBePlaced(model, combatType, positionCode, player1Unit))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Only a Melee unit in column 1 can be blocked, and only by a unit of its own side in
		/// column 0 of the same row. For example, a Melee unit at (2, 1) with an ally at (2, 0)
		/// gives false; the same unit at (2, 0), or any Ranged unit, gives true.
		/// </summary>
		public static bool CanUnitAttack(GameModel model, UnitCombatType combatType, FieldPosition position, bool player1Side)
		{
			if (combatType != UnitCombatType.Melee)
			{
				return true;
			}
			if (position.column != 1)
			{
				return true;
			}
			if (GetUnit(model, player1Side, new FieldPosition(position.row, 0)) != null)
			{
				return false;
			}
			return true;
		}
		#endregion

		/// <summary>
		/// Deep copies game model data.
		/// </summary>
		public static GameModel DeepCopy(GameModel other)
		{
			GameModel model = new GameModel();
			model.isGameOver = other.isGameOver;
			model.isNoWinner = other.isNoWinner;
			model.player1Wins = other.player1Wins;
			model.player1TurnFirst = other.player1TurnFirst;

			model.player1Turn = other.player1Turn;
			model.turnPhase = other.turnPhase;
			model.turnCount = other.turnCount;

			// Instead of sharing the source's generator, the copy seeds a new one. In seeded mode
			// it then advances the generator by randomCounter draws, which puts it at the source's
			// point when each counter step matched one draw, as RandomRange does. For example, a
			// counter of 5 discards five values before the copy's next draw. In pseudo mode the
			// counter alone positions the sequence.
			model.randomSeed = other.randomSeed;
			model.randomCounter = other.randomCounter;
			model.usePseudoRandom = other.usePseudoRandom;
			model.pseudoRandomSequence = other.pseudoRandomSequence;
			InitRandom(model);
			if (!model.usePseudoRandom)
			{
				for (int index = 0; index < model.randomCounter; index++)
				{
					SimpleRandom.NextInt(model.random);
				}
			}

			// Heroes, units and runes are copied through their own copy methods, cell by cell,
			// into fresh arrays.
			model.player1Hero = Hero.DeepCopy(other.player1Hero);
			model.player2Hero = Hero.DeepCopy(other.player2Hero);

			model.player1Units = new UnitInfo[FIELD_HEIGHT * FIELD_WIDTH];
			model.player2Units = new UnitInfo[FIELD_HEIGHT * FIELD_WIDTH];

			model.player1Runes = new RuneInfo[FIELD_HEIGHT * FIELD_WIDTH];
			model.player2Runes = new RuneInfo[FIELD_HEIGHT * FIELD_WIDTH];

			for (int i = 0; i < FIELD_HEIGHT; i++)
			{
				for (int j = 0; j < FIELD_WIDTH; j++)
				{
					model.player1Units[i * FIELD_WIDTH + j] = UnitInfo.DeepCopy(other.player1Units[i * FIELD_WIDTH + j]);
					model.player2Units[i * FIELD_WIDTH + j] = UnitInfo.DeepCopy(other.player2Units[i * FIELD_WIDTH + j]);
					model.player1Runes[i * FIELD_WIDTH + j] = RuneInfo.Copy(other.player1Runes[i * FIELD_WIDTH + j]);
					model.player2Runes[i * FIELD_WIDTH + j] = RuneInfo.Copy(other.player2Runes[i * FIELD_WIDTH + j]);
				}
			}

			// Rebuilt last, once heroes and board exist; lastTarget is not copied.
			model.permanentEffectsManager = PermanentEffectsManager.RestorePermanentEffectsManager(model);

			return model;
		}

		/// <summary>
		/// Checks fields in a fixed order and stops at the first mismatch, writing its name into
		/// verificationResponse.response. For heroes, units and runes, the nested ValueEqual call
		/// fills the response first, and a location such as player1Units[row,column] is then
		/// appended. Pseudo mode, the sequence and the hand sizes are not compared.
		/// </summary>
		public static bool VerifyModel(GameModel model1, GameModel model2, GameModelVerificationResponse verificationResponse)
		{
			if (model1.isGameOver != model2.isGameOver)
			{
				verificationResponse.response = "isGameOver";
				return false;
			}
			if (model1.isNoWinner != model2.isNoWinner)
			{
				verificationResponse.response = "isNoWinner";
				return false;
			}
			if (model1.player1Wins != model2.player1Wins)
			{
				verificationResponse.response = "player1Wins";
				return false;
			}
			if (model1.player1TurnFirst != model2.player1TurnFirst)
			{
				verificationResponse.response = "player1TurnFirst";
				return false;
			}

			if (model1.player1Turn != model2.player1Turn)
			{
				verificationResponse.response = "player1Turn";
				return false;
			}
			if (model1.turnPhase != model2.turnPhase)
			{
				verificationResponse.response = "turnPhase";
				return false;
			}
			if (model1.turnCount != model2.turnCount)
			{
				verificationResponse.response = "turnCount";
				return false;
			}

			if (model1.randomSeed != model2.randomSeed)
			{
				verificationResponse.response = "randomSeed";
				return false;
			}
			if (model1.randomCounter != model2.randomCounter)
			{
				verificationResponse.response = "randomCounter";
				return false;
			}
			if (!Hero.ValueEqual(model1.player1Hero, model2.player1Hero, verificationResponse, true))
			{
				verificationResponse.response += "in player1Hero";
				return false;
			}
			if (!Hero.ValueEqual(model1.player2Hero, model2.player2Hero, verificationResponse, true))
			{
				verificationResponse.response += "in player2Hero";
				return false;
			}

			for (int i = 0; i < FIELD_HEIGHT; i++)
			{
				for (int j = 0; j < FIELD_WIDTH; j++)
				{
					if (!UnitInfo.ValueEqual(model1.player1Units[i * FIELD_WIDTH + j], model2.player1Units[i * FIELD_WIDTH + j], verificationResponse))
					{
						verificationResponse.response += "in player1Units["+i+','+j+"]";
						return false;
					}
					if (!UnitInfo.ValueEqual(model1.player2Units[i * FIELD_WIDTH + j], model2.player2Units[i * FIELD_WIDTH + j], verificationResponse))
					{
						verificationResponse.response += "in player2Units[" + i + ',' + j + "]";
						return false;
					}

					if (!RuneInfo.ValueEqual(model1.player1Runes[i * FIELD_WIDTH + j], model2.player1Runes[i * FIELD_WIDTH + j], verificationResponse))
					{
						verificationResponse.response += "in player1Runes[" + i + ',' + j + "]";
						return false;
					}
					if (!RuneInfo.ValueEqual(model1.player2Runes[i * FIELD_WIDTH + j], model2.player2Runes[i * FIELD_WIDTH + j], verificationResponse))
					{
						verificationResponse.response += "in player2Runes[" + i + ',' + j + "]";
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Unlike VerifyModel, collects every difference instead of stopping at the first and joins
		/// entries such as 'turnCount':'3-4' with commas. Nested objects are wrapped in braces
		/// using their own StringDiff. The local verificationResponse only feeds the ValueEqual
		/// calls, and its text is discarded.
		/// </summary>
		public static string StringDiff(GameModel model1, GameModel model2)
		{
			const string valueSeparator = "-";
			GameModelVerificationResponse verificationResponse = new GameModelVerificationResponse();
			List<string> result = new List<string>();
			if (model1.isNoWinner != model2.isNoWinner)
			{
				result.Add("'isNoWinner':'" + model1.isNoWinner + valueSeparator + model2.isNoWinner + "'");
			}
			if (model1.player1Wins != model2.player1Wins)
			{
				result.Add("'player1Wins':'" + model1.player1Wins + valueSeparator + model2.player1Wins + "'");
			}
			if (model1.player1TurnFirst != model2.player1TurnFirst)
			{
				result.Add("'player1TurnFirst':'" + model1.player1TurnFirst + valueSeparator + model2.player1TurnFirst + "'");
			}

			if (model1.player1Turn != model2.player1Turn)
			{
				result.Add("'player1Turn':'" + model1.player1Turn + valueSeparator + model2.player1Turn + "'");
			}
			if (model1.turnPhase != model2.turnPhase)
			{
				result.Add("'turnPhase':'" + model1.turnPhase + valueSeparator + model2.turnPhase + "'");
			}
			if (model1.turnCount != model2.turnCount)
			{
				result.Add("'turnCount':'" + model1.turnCount + valueSeparator + model2.turnCount + "'");
			}

			if (model1.randomSeed != model2.randomSeed)
			{
				result.Add("'randomSeed':'" + model1.randomSeed + valueSeparator + model2.randomSeed + "'");
			}
			if (model1.randomCounter != model2.randomCounter)
			{
				result.Add("'randomCounter':'" + model1.randomCounter + valueSeparator + model2.randomCounter + "'");
			}
			if (!Hero.ValueEqual(model1.player1Hero, model2.player1Hero, verificationResponse, true))
			{
				result.Add("'player1Hero':{" + Hero.StringDiff(model1.player1Hero, model2.player1Hero, valueSeparator, true) + "}");
			}
			if (!Hero.ValueEqual(model1.player2Hero, model2.player2Hero, verificationResponse, true))
			{
				result.Add("'player2Hero':{" + Hero.StringDiff(model1.player2Hero, model2.player2Hero, valueSeparator, true) + "}");
			}

			for (int i = 0; i < FIELD_HEIGHT; i++)
			{
				for (int j = 0; j < FIELD_WIDTH; j++)
				{
					if (!UnitInfo.ValueEqual(model1.player1Units[i * FIELD_WIDTH + j], model2.player1Units[i * FIELD_WIDTH + j], verificationResponse))
					{
						result.Add("'player1Units[" + i + ',' + j + "]':{" +
						           UnitInfo.StringDiff(model1.player1Units[i * FIELD_WIDTH + j], model2.player1Units[i * FIELD_WIDTH + j], valueSeparator) + "}");

					}
					if (!UnitInfo.ValueEqual(model1.player2Units[i * FIELD_WIDTH + j], model2.player2Units[i * FIELD_WIDTH + j], verificationResponse))
					{
						result.Add("'player2Units[" + i + ',' + j + "]':{" +
						           UnitInfo.StringDiff(model1.player2Units[i * FIELD_WIDTH + j], model2.player2Units[i * FIELD_WIDTH + j], valueSeparator) + "}");
					}

					if (!RuneInfo.ValueEqual(model1.player1Runes[i * FIELD_WIDTH + j], model2.player1Runes[i * FIELD_WIDTH + j], verificationResponse))
					{
						result.Add("'player1Runes[" + i + ',' + j + "]':{" +
						           RuneInfo.StringDiff(model1.player1Runes[i * FIELD_WIDTH + j], model2.player1Runes[i * FIELD_WIDTH + j], valueSeparator) + "}");
					}
					if (!RuneInfo.ValueEqual(model1.player2Runes[i * FIELD_WIDTH + j], model2.player2Runes[i * FIELD_WIDTH + j], verificationResponse))
					{
						result.Add("'player2Runes[" + i + ',' + j + "]':{" +
						           RuneInfo.StringDiff(model1.player2Runes[i * FIELD_WIDTH + j], model2.player2Runes[i * FIELD_WIDTH + j], valueSeparator) + "}");
					}
				}
			}

			return string.Join(",", result.ToArray());
		}

		/// <summary>
		/// Places start bonuses for both sides in three stages: fixed bonuses from the id arrays,
		/// then random bonuses, then the two required SingleUse ids. Random bonus types are drawn
		/// in this order, player 1 before player 2, so changing the order changes which value each
		/// side receives.
		/// </summary>
		public void GenerateField(GameModel model, BattleLogging log, int league, bool addRandomBonuses = true, int[] player1AdditionalStartBonusIds = null, int[] player2AdditionalStartBonusIds = null)
		{
			// Each array, when given, is read at row * FIELD_WIDTH + column for all 12 cells, so
			// it needs at least 12 entries; an entry of 0 or less leaves that cell without a fixed
			// bonus.
			if (player1AdditionalStartBonusIds != null)
			{
				for (int i = 0; i < FIELD_HEIGHT; i++)
				{
					for (int j = 0; j < FIELD_WIDTH; j++)
					{
						if (player1AdditionalStartBonusIds[i * FIELD_WIDTH + j] > 0)
						{
							StartBonusBalanceDataStruct startBonusBalanceDataStruct = StartBonusBalanceData.GetStartBonusById(BalanceInfo.startBonusBalanceData, player1AdditionalStartBonusIds[i * FIELD_WIDTH + j]);
							// The bonus is summoned only if the lookup returned an entry with the
							// requested id, so an id missing from the balance data is skipped.
							if (startBonusBalanceDataStruct.StartBonusId == player1AdditionalStartBonusIds[i * FIELD_WIDTH + j])
							{
								BattleProcess.SummonStartBonus(this, log, true, startBonusBalanceDataStruct.StartBonusType, new FieldPosition(i, j), league, player1AdditionalStartBonusIds[i * FIELD_WIDTH + j]);
							}
						}
					}
				}
			}
			if (player2AdditionalStartBonusIds != null)
			{
				for (int i = 0; i < FIELD_HEIGHT; i++)
				{
					for (int j = 0; j < FIELD_WIDTH; j++)
					{
						if (player2AdditionalStartBonusIds[i * FIELD_WIDTH + j] > 0)
						{
							StartBonusBalanceDataStruct startBonusBalanceDataStruct = StartBonusBalanceData.GetStartBonusById(BalanceInfo.startBonusBalanceData, player2AdditionalStartBonusIds[i * FIELD_WIDTH + j]);
							if (startBonusBalanceDataStruct.StartBonusId == player2AdditionalStartBonusIds[i * FIELD_WIDTH + j])
							{
								BattleProcess.SummonStartBonus(this, log, false, startBonusBalanceDataStruct.StartBonusType, new FieldPosition(i, j), league, player2AdditionalStartBonusIds[i * FIELD_WIDTH + j]);
							}
						}
					}
				}
			}
			if (addRandomBonuses)
			{
				// The list starts with one Unit bonus and one bonus of type 1 or 2 drawn by
				// RandomRange(model, 1, 3); for example, a raw value of 5 gives 5 % 2 + 1 = 2. The
				// side moving second also gets an extra SingleUse bonus.
				List<StartBonusType> summonOrderPlayer1 = new List<StartBonusType>();
				summonOrderPlayer1.Add(StartBonusType.Unit);
				summonOrderPlayer1.Add((StartBonusType)RandomRange(model, 1, 3));
				if (!player1TurnFirst)
				{
					summonOrderPlayer1.Add(StartBonusType.SingleUse);
				}
				// Unit entries are summoned first, scanning from the end, and removed from the
				// list so the next loop does not summon them again.
				for (int i = summonOrderPlayer1.Count - 1; i >= 0; --i)
				{
					if (summonOrderPlayer1[i] == StartBonusType.Unit)
					{
						BattleProcess.SummonStartBonus(this, log, true, summonOrderPlayer1[i], FieldPosition.NullObject, league);
						summonOrderPlayer1.RemoveAt(i); //to remove only one unit bonus summoned
						--i;
					}
				}
				// The remaining entries are summoned from last to first; when player 1 moves
				// second, the extra SingleUse comes before the drawn bonus.
				for (int i = summonOrderPlayer1.Count - 1; i >= 0; --i)
				{
					BattleProcess.SummonStartBonus(this, log, true, summonOrderPlayer1[i], FieldPosition.NullObject, league);
				}
				//"required" bonuses processed separately in hardcoded IFs to guarantee right order
				BattleProcess.SummonStartBonus(this, log, true, StartBonusType.SingleUse, FieldPosition.NullObject, league, START_BONUS_REQUIRED_0);
				BattleProcess.SummonStartBonus(this, log, true, StartBonusType.SingleUse, FieldPosition.NullObject, league, START_BONUS_REQUIRED_1);


				// Player 2 gets the same treatment after all of player 1's bonuses, so its bonus
				// type comes from the next value in the stream.
				List<StartBonusType> summonOrderPlayer2 = new List<StartBonusType>();
				summonOrderPlayer2.Add(StartBonusType.Unit);
				summonOrderPlayer2.Add((StartBonusType)RandomRange(model, 1, 3));
				if (player1TurnFirst)
				{
					summonOrderPlayer2.Add(StartBonusType.SingleUse);
				}
				for (int i = summonOrderPlayer2.Count - 1; i >= 0; --i)
				{
					if (summonOrderPlayer2[i] == StartBonusType.Unit)
					{
						BattleProcess.SummonStartBonus(this, log, false, summonOrderPlayer2[i], FieldPosition.NullObject, league);
						summonOrderPlayer2.RemoveAt(i); //to remove only one unit bonus summoned
						--i;
					}
				}
				for (int i = summonOrderPlayer2.Count - 1; i >= 0; --i)
				{
					BattleProcess.SummonStartBonus(this, log, false, summonOrderPlayer2[i], FieldPosition.NullObject, league);
				}
				//"required" bonuses processed separately in hardcoded IFs to guarantee right order
				BattleProcess.SummonStartBonus(this, log, false, StartBonusType.SingleUse, FieldPosition.NullObject, league, START_BONUS_REQUIRED_0);
				BattleProcess.SummonStartBonus(this, log, false, StartBonusType.SingleUse, FieldPosition.NullObject, league, START_BONUS_REQUIRED_1);
			}
		}

		/// <summary>
		/// Makes a new bot logic object on every call and returns the commands it produces for the
		/// given model.
		/// </summary>
		public static List<PlayerCommand> GetBotCommands(GameModel model)
		{
			IBotLogic botLogic = new ImprovedBotLogic();
			List<PlayerCommand> commands = botLogic.ProduceCommands(model);
			return commands;
		}

		#region random

		/// <summary>
		/// Seeds a new generator from randomSeed, discarding any earlier generator and its
		/// position.
		/// </summary>
		private static void InitRandom(GameModel model)
		{
			model.random = new SimpleRandom(model.randomSeed);
		}
		
		/// <summary>
		/// Maps the next raw value into min..max-1 with value % (max - min) + min and advances
		/// randomCounter by one in both modes. For example, RandomRange(model, 0, 2) with value 7
		/// gives 7 % 2 + 0 = 1. In pseudo mode the value is the sequence entry at randomCounter
		/// modulo its length, so counter 4 on a 3-entry sequence reads entry 1. With no sequence
		/// the value is 0, so the result is min.
		/// </summary>
		public static int RandomRange(GameModel model, int min, int max)
		{
			int value;
			if (!model.usePseudoRandom)
			{
				value = RandomNextInt(model, model.randomSeed, model.randomCounter);
			}
			else
			{
				value = (model.pseudoRandomSequence == null) ? 0 : model.pseudoRandomSequence[model.randomCounter % model.pseudoRandomSequence.Length];
			}
			int result = (value % (max - min)) + min;

			++model.randomCounter;

			return result;
		}

		/// <summary>
		/// Takes the next value from model.random.
		/// </summary>
		private static int RandomNextInt(GameModel model, int seed, int counter)
		{
			return SimpleRandom.NextInt(model.random);
		}
		#endregion
	}

}
