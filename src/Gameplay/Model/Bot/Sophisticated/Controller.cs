/*
 * Drives a utility-AI bot for the side stored as player2Hero. Each ProduceCommands call loads the
 * model, refreshes the hand lists and the per-card, per-position option lists, then runs a spell
 * AI and a unit AI that both use this object as their context. The option lists are kept between
 * calls, so their entries are refreshed and the lists only grow. Commands is cleared before the
 * AIs run and is returned after null entries are stripped, with a single null left when nothing
 * remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apex;
using Apex.AI;
using Apex.AI.Components;
using Cards.Model;

namespace Gameplay.Model.Bot.Sophisticated
{
    /// <summary>
    /// Acts as its own AI context and context provider, so scorers cast the context they receive
    /// back to this type and read Model, the chosen fields and the lists directly.
    /// </summary>
    public class SophisticatedBotLogic : IBotLogic, IAIContext, IContextProvider
    {
        /// <summary>
        /// One client per AI name, started in the constructor and run in a fixed order by
        /// ProduceCommands: spells first, then units.
        /// </summary>
        private readonly UtilityAIClient _spell;
        private readonly UtilityAIClient _unit;

        /// <summary>
        /// All chosen fields are reset at the start of every ProduceCommands call: cards to null
        /// and positions to the first grid entry.
        /// </summary>
        public Card ChosenUnit;
        public Card ChosenSpell;
        public FieldPositionWrapper ChosenSpellTargetPosition;
        public GameModel Model;
        public readonly List<PlayerCommand> Commands;
        /// <summary>
        /// Fixed grid of 12 wrappers, 4 rows by 3 columns, built once; the command data entries
        /// share these same wrapper instances.
        /// </summary>
        public readonly IList<FieldPositionWrapper> Positions;
        public readonly List<Card> UnitsInHandCards;
        public readonly List<Card> SpellsInHand; 
        /// <summary>
        /// Kept across calls, with one entry per hand index and grid position; entries are
        /// refreshed rather than rebuilt.
        /// </summary>
        public readonly List<UnitCommandData> UnitCommandDataList; 
        public readonly List<SpellCommandData> SpellCommandDataList; 
        public FieldPositionWrapper ChosenPosition;

        
        public SophisticatedBotLogic()
        {
            Commands = new List<PlayerCommand>();
            Positions = new List<FieldPositionWrapper>();
            CreatePositions();
            _spell = new ManualUtilityAIClient(AINameMap.Spells, this);
            _spell.Start();
            _unit = new ManualUtilityAIClient(AINameMap.UnitsNew, this);
            _unit.Start();
            UnitsInHandCards = new List<Card>();
            SpellsInHand = new List<Card>();
            UnitCommandDataList = new List<UnitCommandData>();
            SpellCommandDataList = new List<SpellCommandData>();
        }

        private void CreatePositions()
        {
            // Row i runs 0 to 3 and column j runs 0 to 2, matching FieldPosition(row, column) as
            // the scorers build it, so entry k is row k / 3, column k % 3.
            for (var i = 0; i < 4; i++)
            {
                for (var j = 0; j < 3; j++)
                {
                    Positions.Add(new FieldPositionWrapper()
                    {
                        Position = new FieldPosition(i, j)
                    });
                }
            }
        }

        /// <summary>
        /// Returns this for every id, so both clients share one context and see the same state.
        /// </summary>
        public IAIContext GetContext(Guid aiId)
        {
            return this;
        }
        
        /// <summary>
        /// Returns the same list instance on every call, so a caller holding it sees it cleared and
        /// refilled by the next call.
        /// </summary>
        public List<PlayerCommand> ProduceCommands(GameModel model)
        {
            Model = model;
            
            ChosenSpellTargetPosition = Positions.First();
            ChosenPosition = Positions.First();
            ChosenSpell = null;
            ChosenUnit = null;
            
            UnitsInHandCards.Clear();
            UnitsInHandCards.AddRange(Model.player2Hero.hand.UnitCards);
            SpellsInHand.Clear();
            SpellsInHand.AddRange(Model.player2Hero.hand.SpellCards);
            // A trailing null entry follows the spell cards, so SpellsInHand always has one more
            // element than the hand's spell array, even when that array is empty.
            SpellsInHand.Add(null);

            // For each unit index i, existing entries for i get their card refreshed; if none
            // exist, 12 new entries are appended, one per grid position. Example: a first call
            // with 2 unit cards creates 24 entries; a later call with 3 cards refreshes those 24
            // and appends 12 for index 2.
            for (var i = 0; i < Model.player2Hero.hand.UnitCards.Length; i++)
            {
                var found = false;
                for (var j = 0; j < UnitCommandDataList.Count; j++)
                {
                    if (UnitCommandDataList[j].cardNumber != i)
                        continue;
                    found = true;
                    UnitCommandDataList[j].card = Model.player2Hero.hand.UnitCards[i];
                }

                if (!found)
                {
                    UnitCommandDataList.AddRange(
                        Positions.Select(pos => new UnitCommandData(i, Model.player2Hero.hand.UnitCards[i], pos)));
                }
            }
            // Entries whose index now lies past the end of the hand keep their slot but lose their
            // card, and the unit scorer returns 0 for a null card. Example: if the hand shrinks
            // from 3 to 1, entries for indices 1 and 2 get null.
            for (var i = 0; i < UnitCommandDataList.Count; i++)
            {
                if (UnitCommandDataList[i].cardNumber >= Model.player2Hero.hand.UnitCards.Length)
                {
                    UnitCommandDataList[i].card = null;
                }
            }
            // Runs the same refresh-or-append pass for spell cards and SpellCommandDataList.
            for (var i = 0; i < Model.player2Hero.hand.SpellCards.Length; i++)
            {
                var found = false;
                for (var j = 0; j < SpellCommandDataList.Count; j++)
                {
                    if (SpellCommandDataList[j].cardNumber != i)
                        continue;
                    found = true;
                    SpellCommandDataList[j].card = Model.player2Hero.hand.SpellCards[i];
                }

                if (!found)
                {
                    SpellCommandDataList.AddRange(
                        Positions.Select(pos => new SpellCommandData(i, Model.player2Hero.hand.SpellCards[i], pos)));
                }
            }
            for (var i = 0; i < SpellCommandDataList.Count; i++)
            {
                if (SpellCommandDataList[i].cardNumber >= Model.player2Hero.hand.SpellCards.Length)
                {
                    SpellCommandDataList[i].card = null;
                }
            }

            // Cleared just before the clients run, so the result holds only what is added during
            // these two Execute calls plus whatever FilterNulls leaves.
            Commands.Clear();

            // Both runs read the same public fields, and nothing here resets those fields between
            // the spell run and the unit run.
            _spell.Execute();
            _unit.Execute();
            FilterNulls();

            PrintCommands();

            return Commands;
        }

        private void PrintCommands()
        {
            // Builds a text listing with one line per command, writing null for null entries.
            var sb = new System.Text.StringBuilder("Bot actions: \n");
            foreach (var command in Commands)
            {
                if (command is null)
                    sb.AppendLine("null");
                else
                    sb.AppendLine(command.ToString());
            }
        }

        private void FilterNulls()
        {
            // Walks backwards so that RemoveAt does not shift entries that still have to be
            // checked.
            for (var i = Commands.Count - 1; i >= 0; i--)
            {
                var command = Commands[i];
                if (command == null)
                    Commands.RemoveAt(i);
            }
            // An empty result becomes a one-element list holding null, so callers never receive an
            // empty list.
            if (Commands.Count == 0)
            {
                Commands.Add(null);
            }
        }
    }

    /// <summary>
    /// One candidate pairing of a spell hand index with a grid position; card is null when the
    /// index lies past the end of the current hand.
    /// </summary>
    [Serializable]
    public class SpellCommandData
    {
        public int cardNumber;
        public Card card;
        public FieldPositionWrapper position;

        public SpellCommandData(int cardNumber, Card card, FieldPositionWrapper position)
        {
            this.cardNumber = cardNumber;
            this.card = card;
            this.position = position;
        }
    }
    
    
       
    /// <summary>
    /// One candidate pairing of a unit hand index with a grid position; card is null when the index
    /// lies past the end of the current hand.
    /// </summary>
    [Serializable]
    public class UnitCommandData
    {
        public int cardNumber;
        public Card card;
        public FieldPositionWrapper position;

        public UnitCommandData(int cardNumber, Card card, FieldPositionWrapper position)
        {
            this.cardNumber = cardNumber;
            this.card = card;
            this.position = position;
        }
    }
}
