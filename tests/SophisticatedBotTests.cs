/*
 * Checks the Apex AI pieces that SophisticatedBotLogic builds on, then the bot itself. Nested
 * types give a context that records marks, a scorer returning its serialized score, an action
 * appending its mark, two option scorers and an action choosing among int options. Qualifier and
 * RunAI write an AI as single-quoted JSON, deserialize it with AISerializer, execute it once on a
 * fresh context and return the marks that ran. The last two tests play a whole battle, with the
 * sophisticated bot on player 2 and ImprovedBotLogic on player 1 behind a side swap, and probe
 * scorers and the random spell action on the opening position.
 */
using System.Collections.Generic;
using System.Linq;
using Apex.AI;
using Apex.Serialization;
using ApexSerialization;
using Cards.Metagame;
using Cards.Model;
using Gameplay.Model.Bot.Sophisticated;
using Gameplay.Model.Bot.Sophisticated.Actions;
using Gameplay.Model.Bot.Sophisticated.Scorers;
using UnityEngine;
using Xunit;

public class SophisticatedBotTests
{
    /// <summary>
    /// Ran lists the marks of the actions executed, in order.
    /// </summary>
    public class Ctx : IAIContext { public readonly List<string> Ran = new List<string>(); }
    /// <summary>
    /// score is the base class field, filled from the JSON's 'score'.
    /// </summary>
    public class Fixed : ContextualScorerBase<Ctx> { public override float Score(Ctx context) => score; }
    /// <summary>
    /// The ApexSerialization attribute lets the deserializer fill mark from the JSON.
    /// </summary>
    public class Mark : ActionBase<Ctx> { [ApexSerialization] public string mark; public override void Execute(Ctx context) => context.Ran.Add(mark); }
    /// <summary>
    /// An option scores its own value.
    /// </summary>
    public class Value : OptionScorerBase<int> { public override float Score(IAIContext context, int option) => option; }
    /// <summary>
    /// Option 5 scores −10 and every other option scores 0.
    /// </summary>
    public class NotFive : OptionScorerBase<int> { public override float Score(IAIContext context, int option) => option == 5 ? -10 : 0; }
    public class Pick : ActionWithOptions<int>
    {
        public readonly List<int> Options = new List<int>();
        public int Chosen = -1;
        /// <summary>
        /// GetBest sums the scorers for each option in Options.
        /// </summary>
        public override void Execute(IAIContext context) => Chosen = GetBest(context, Options);
    }

    /// <summary>
    /// Nested types are named with '+'. The invariant culture writes 0.5 with a dot. For example,
    /// Qualifier("b", 1, 3) gives two Fixed scorers of 1 and 3 and a Mark action with mark 'b'.
    /// </summary>
    static string Qualifier(string mark, params float[] scores) =>
        "{ 'scorers': [" + string.Join(",", System.Array.ConvertAll(scores, s => "{ 'type': 'SophisticatedBotTests+Fixed', 'score': " + s.ToString(System.Globalization.CultureInfo.InvariantCulture) + " }")) +
        "], 'action': { 'type': 'SophisticatedBotTests+Mark', 'mark': '" + mark + "' } }";

    static List<string> RunAI(params string[] qualifiers)
    {
        // The root selector holds the given qualifiers and a default qualifier of score 0 that
        // marks 'default'.
        var ai = AISerializer.Deserialize("{ 'id': '00000000-0000-0000-0000-000000000001', 'rootSelector': { 'qualifiers': [" + string.Join(",", qualifiers) +
            "], 'defaultQualifier': { 'score': 0, 'action': { 'type': 'SophisticatedBotTests+Mark', 'mark': 'default' } } } }");
        var context = new Ctx();
        ai.Execute(context);
        return context.Ran;
    }

    [Fact]
    public void TheQualifierWhoseScorersSumHighestRunsAndTheEarlierKeepsATie()
    {
        // Sums: a = 2, b = 1 + 3 = 4 and c = 4; b and c tie, the earlier b wins, and only b runs.
        Assert.Equal(new[] { "b" }, RunAI(Qualifier("a", 2), Qualifier("b", 1, 3), Qualifier("c", 4)));
    }

    [Fact]
    public void TheDefaultQualifierRunsWhenNoneScoresAboveIt()
    {
        // Sums: a = 0 and b = −1 + 0.5 = −0.5; neither beats the default's 0, so only the default
        // runs.
        Assert.Equal(new[] { "default" }, RunAI(Qualifier("a", 0), Qualifier("b", -1, 0.5f)));
    }

    [Fact]
    public void AnActionTakesTheOptionWhoseScorersSumHighest()
    {
        // Sums: 1 → 1, 5 → 5 − 10 = −5, 3 → 3, so 3 is chosen.
        var pick = new Pick { scorers = { new Value(), new NotFive() } };
        pick.Options.AddRange(new[] { 1, 5, 3 });
        pick.Execute(new Ctx());
        Assert.Equal(3, pick.Chosen);
    }

    /// <summary>
    /// The bot as GameController makes it plays the second side; ImprovedBotLogic, which also plays the
    /// second side, plays the first with the sides swapped around its call.
    /// </summary>
    [Fact]
    public void SophisticatedBotPlacesUnitsAndPlaysSpellsThroughAWholeBattle()
    {
        // This class has no static constructor, so each battle test loads the balance itself.
        TestHost.LoadBalance();
        var log = new BattleLogging();
        var model = new GameModel(4, PlayerProfile.DefaultHeroTutorialOrder, PlayerProfile.DefaultHeroTutorialChaos, log, 25);
        IBotLogic sophisticated = new SophisticatedBotLogic();
        IBotLogic improved = new ImprovedBotLogic();
        int units = 0, spells = 0;
        // The loop is capped at 4 × MAX_TURN_COUNT passes, so a battle that never ends fails.
        for (var turn = 0; !model.isGameOver && turn < 4 * BattleProcess.MAX_TURN_COUNT; turn++)
        {
            List<PlayerCommand> commands;
            if (model.player1Turn)
            {
                Swap(model);
                commands = improved.ProduceCommands(model);
                Swap(model);
            }
            else
            {
                // ToList copies the result, so a null can be added to an empty list.
                commands = sophisticated.ProduceCommands(model).ToList();
                Hero hero = model.player2Hero;
                foreach (PlayerCommand command in commands.Where(c => c != null))
                {
                    // Checks use player 2's hand as it was before the commands run, and legal
                    // commands are counted by card type.
                    Assert.True(PlayerCommand.CheckCommand(command, hero.hand.SpellCards.Length, hero.hand.UnitCards.Length));
                    if (command.cardType == CardType.Unit)
                    {
                        Assert.True(GameModel.CanUnitBePlaced(model, hero.hand.UnitCards[command.cardNumInHand].unitInfo.combatType, command.target, false));
                        units++;
                    }
                    else
                    {
                        spells++;
                    }
                }
            }
            // An empty turn is played as a single null.
            if (commands.Count == 0)
                commands.Add(null);
            foreach (PlayerCommand command in commands)
                BattleProcess.ProcessPlayerOrBotCommand(model, command, log);
        }

        Assert.True(model.isGameOver);
        // The game must end, with the loser at or below 0 hp, more than 3 units placed, at least
        // one spell cast and a unit spawn logged for player 2.
        Assert.True((model.player1Wins ? model.player2Hero : model.player1Hero).currentHp <= 0);
        Assert.True(units > 3);
        Assert.True(spells > 0);
        Assert.Contains(log.Logs, e => e.battleEventType == BattleEventType.SpawnUnit && !e.controlledByPlayer1);
    }

    /// <summary>
    /// At the start the enemy's (player 1's) field is empty: its free lines score, and the random spell action
    /// plays a spell aimed at the enemy on the enemy's side.
    /// </summary>
    [Fact]
    public void FreeEnemyLinesScoreAndTheRandomSpellIsPlayedOnItsSide()
    {
        TestHost.LoadBalance();
        var model = new GameModel(4, PlayerProfile.DefaultHeroTutorialOrder, PlayerProfile.DefaultHeroTutorialChaos, null, 25);
        // The bot is given the model directly, and its unit hand is filled by hand, as the scorers
        // read it.
        var bot = new SophisticatedBotLogic { Model = model };
        bot.UnitsInHandCards.AddRange(model.player2Hero.hand.UnitCards);
        // On the empty opening field, both scorers return their configured 5 with the bot as
        // context.
        Assert.Equal(5f, new HasFreeEnemyLine { score = 5 }.Score(bot));
        Assert.Equal(5f, new CanAttackHero { score = 5 }.Score(bot));

        // The hand is replaced by the first deck spell whose initial target type is Enemy.
        model.player2Hero.hand.SpellCards = new[] { model.player2Hero.deck.SpellCards.First(c => c.spellInfo.initialTargetType == SpellTargetingType.Enemy) };
        new PlayRandomSpellAction().Execute(bot);
        // Exactly one command, a spell, aimed at player 1's side, the enemy of player 2.
        PlayerCommand command = Assert.Single(bot.Commands);
        Assert.Equal(CardType.Spell, command.cardType);
        Assert.True(command.targetBelongsToPlayer1);
    }

    /// <summary>
    /// Swaps heroes, units and runes in place, so two calls restore the model.
    /// </summary>
    static void Swap(GameModel m)
    {
        (m.player1Hero, m.player2Hero) = (m.player2Hero, m.player1Hero);
        (m.player1Units, m.player2Units) = (m.player2Units, m.player1Units);
        (m.player1Runes, m.player2Runes) = (m.player2Runes, m.player1Runes);
    }
}
