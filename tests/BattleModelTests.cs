/*
 * Drives whole and partial battles on GameModel through BattleProcess.ProcessPlayerOrBotCommand,
 * using the balance that the static constructor loads once. NewBattle builds the start data and
 * round-trips it through JsonUtility before constructing the model in league 25. Produce lets a
 * bot that plays the second side also play the first by swapping the sides around its call and
 * flipping each command's side flags. AssertLegal checks a turn's commands against the active
 * hero's hand and the field before Play feeds them in, with a lone null for an empty list. The
 * tests cover bots, seeded randomness, unit and spell combat, ability stacking and card-level
 * logging.
 */
using System.Collections.Generic;
using System.Linq;
using Cards;
using Cards.Metagame;
using Cards.Model;
using UnityEngine;
using Xunit;

/// <summary>
/// Battles through GameModel and BattleProcess over the project's balance (src/Assets/Resources),
/// set up the way GameController sets up an offline battle.
/// </summary>
public class BattleModelTests
{
    /// <summary>
    /// A static constructor runs once, before the class is first used, so the balance is in place
    /// before any test builds a GameModel.
    /// </summary>
    static BattleModelTests()
    {
        TestHost.LoadBalance();
    }

    /// <summary>
    /// Builds a Common Order unit card of the given id and level, with an empty first argument;
    /// only id and level vary between calls.
    /// </summary>
    static Card Unit(int id, int level = 1) => new Card("", id, Race.Order, CardRarity.Common, level, 1, CardType.Unit);

    /// <summary>
    /// GameController's offline "tutorial" battle: PlayerProfile's two tutorial heroes, passed through
    /// the start data's JSON, in league 25.
    /// </summary>
    static GameModel NewBattle(int seed, BattleLogging log, Hero opponent = null, bool startBonuses = true)
    {
        // A null opponent falls back to the tutorial Chaos hero.
        GameModel start = GameModel.CreateStartGameData(seed, PlayerProfile.DefaultHeroTutorialOrder, opponent ?? PlayerProfile.DefaultHeroTutorialChaos);
        // The start data is serialized and read back, so the battle is built from the heroes as
        // JsonUtility restores them and not from the objects CreateStartGameData returned.
        start = JsonUtility.FromJson<GameModel>(JsonUtility.ToJson(start));
        // Only the seed, heroes, log and startBonuses vary; every test battle uses the same values
        // for the other arguments.
        return new GameModel(start.randomSeed, start.player1Hero, start.player2Hero, log, 25, true, null, -1, -1, startBonuses);
    }

    /// <summary>
    /// The bot logics play the second side; for the first side the sides are swapped around the call.
    /// </summary>
    static List<PlayerCommand> Produce(IBotLogic bot, GameModel model)
    {
        // When player 2 is to move, the bot's own side is already the side to play, so its
        // commands are returned untouched.
        if (!model.player1Turn)
            return bot.ProduceCommands(model);
        // The bot sees player 1's hero, units and runes in player 2's slots; the second Swap
        // restores the model before any command is played.
        Swap(model);
        List<PlayerCommand> commands = bot.ProduceCommands(model);
        Swap(model);
        // Null entries are skipped. Each command is relabelled as player 1's, and its target side
        // is inverted because the bot chose it on the swapped field.
        foreach (PlayerCommand command in commands.Where(c => c != null))
        {
            command.player1Command = true;
            command.targetBelongsToPlayer1 = !command.targetBelongsToPlayer1;
        }
        return commands;
    }

    /// <summary>
    /// Swaps heroes, units and runes in place, so two calls restore the model; player1Turn is left
    /// as it is.
    /// </summary>
    static void Swap(GameModel m)
    {
        (m.player1Hero, m.player2Hero) = (m.player2Hero, m.player1Hero);
        (m.player1Units, m.player2Units) = (m.player2Units, m.player1Units);
        (m.player1Runes, m.player2Runes) = (m.player2Runes, m.player1Runes);
    }

    /// <summary>
    /// The tests use a list holding just null to end a turn without playing a card.
    /// </summary>
    static void Play(GameModel model, List<PlayerCommand> commands, BattleLogging log)
    {
        // This adds the null to the caller's own list.
        if (commands.Count == 0)
            commands.Add(null);
        foreach (PlayerCommand command in commands)
            BattleProcess.ProcessPlayerOrBotCommand(model, command, log);
    }

    /// <summary>
    /// Checks run against the hand before any command is played, so every index in a multi-command
    /// list is measured against the starting hand sizes.
    /// </summary>
    static void AssertLegal(GameModel model, List<PlayerCommand> commands)
    {
        Hero hero = GameModel.GetActiveHero(model);
        foreach (PlayerCommand command in commands)
        {
            Assert.NotNull(command);
            Assert.Equal(model.player1Turn, command.player1Command);
            // The active hero's spell and unit hand lengths bound the command's card index.
            Assert.True(PlayerCommand.CheckCommand(command, hero.hand.SpellCards.Length, hero.hand.UnitCards.Length));
            // A unit command must also target a cell where that card's combat type may be placed
            // for the side to move.
            if (command.cardType == CardType.Unit)
                Assert.True(GameModel.CanUnitBePlaced(model, hero.hand.UnitCards[command.cardNumInHand].unitInfo.combatType, command.target, model.player1Turn));
        }
    }

    [Fact]
    public void ImprovedBotsPlayWholeBattleUntilAHeroDies()
    {
        BattleLogging log = new BattleLogging();
        // Seed 7 with a log, so the battle's events can be checked after it ends.
        GameModel model = NewBattle(7, log);
        ImprovedBotLogic bot = new ImprovedBotLogic();
        int turns = 0;
        // The post-increment counts loop passes; the cap of 2 × MAX_TURN_COUNT makes a battle that
        // never ends fail instead of hanging.
        while (!model.isGameOver && turns++ < 2 * BattleProcess.MAX_TURN_COUNT)
        {
            List<PlayerCommand> commands = Produce(bot, model);
            AssertLegal(model, commands);
            Play(model, commands, log);
        }

        Assert.True(model.isGameOver);
        // The battle must end with a winner: the loser is at or below 0 hp and the winner above
        // it.
        Assert.False(model.isNoWinner);
        Hero winner = model.player1Wins ? model.player1Hero : model.player2Hero;
        Hero loser = model.player1Wins ? model.player2Hero : model.player1Hero;
        Assert.True(loser.currentHp <= 0);
        Assert.True(winner.currentHp > 0);
        // Each side must have spawned at least one unit.
        Assert.Contains(log.Logs, e => e.battleEventType == BattleEventType.SpawnUnit && e.controlledByPlayer1);
        Assert.Contains(log.Logs, e => e.battleEventType == BattleEventType.SpawnUnit && !e.controlledByPlayer1);
        // Exactly one HeroWins event for the winner's side and one HeroDies event for the loser's,
        // matched through controlledByPlayer1 against player1Wins.
        Assert.Single(log.Logs, e => e.battleEventType == BattleEventType.HeroWins && e.controlledByPlayer1 == model.player1Wins);
        Assert.Single(log.Logs, e => e.battleEventType == BattleEventType.HeroDies && e.controlledByPlayer1 != model.player1Wins);
        // Every hit on the loser is in the log: its hp, bonuses aside, went from 45 to what is left.
        int healed = log.Logs.Where(e => e.battleEventType == BattleEventType.HeroGetsHealed && e.controlledByPlayer1 != model.player1Wins).Sum(e => e.numericValue);
        int damage = log.Logs.Where(e => e.battleEventType == BattleEventType.HeroDamaged && e.controlledByPlayer1 != model.player1Wins).Sum(e => e.numericValue);
        // For example, with 3 healed and 50 damage logged, the loser must be at 45 + 3 − 50 = −2.
        Assert.Equal(45 + healed - damage, loser.currentHp);
    }

    [Fact]
    public void BasicBotPlaysALegalTurn()
    {
        GameModel model = NewBattle(3, null);
        // If player 1 opens, a null turn hands the move to player 2, the side BasicBotLogic plays.
        if (model.player1Turn)
            Play(model, new List<PlayerCommand> { null }, null);
        List<PlayerCommand> commands = new BasicBotLogic().ProduceCommands(model);
        Assert.Single(commands);
        AssertLegal(model, commands);
        // Counts the second side's units (false) before the single command, which must add exactly
        // one.
        int units = GameModel.GetUnitCount(model, false);
        Play(model, commands, null);
        Assert.Equal(units + 1, GameModel.GetUnitCount(model, false));
    }

    [Fact]
    public void TutorialBotPlaysItsScriptedTurn()
    {
        // Sets the static special-battle name to "Step1" before the battle is built and the
        // tutorial bot runs.
        BattleConfig.specialBattle = "Step1";
        // A tutorial opponent holds the melee cards its script places in the front column.
        Hero opponent = new Hero("HeroChaos", 2, 45, Race.Chaos, 1, new CardCollection(new[] { 14, 17, 4, 3, 20 }.Select(id => Unit(id)).ToArray(), new Card[0]));
        // startBonuses is false, so the opponent starts with only this hand.
        GameModel model = NewBattle(5, null, opponent, false);
        if (model.player1Turn)
            Play(model, new List<PlayerCommand> { null }, null);
        List<PlayerCommand> commands = new TutorialBotLogic().ProduceCommands(model);
        Assert.Single(commands);
        AssertLegal(model, commands);
        // FieldPosition is compared by value, because the command's target is a different
        // instance.
        Assert.True(FieldPosition.ValueEqual(new FieldPosition(2, 0), commands[0].target));
    }

    [Fact]
    public void SimulatedBotReplaysRecordedCommands()
    {
        GameModel model = NewBattle(11, null);
        if (model.player1Turn)
            Play(model, new List<PlayerCommand> { null }, null);
        // Commands recorded on a copy of the battle are replayed, one unit command per turn.
        List<PlayerCommand> recorded = new ImprovedBotLogic().ProduceCommands(GameModel.DeepCopy(model));
        SimulatedBotLogic simulated = new SimulatedBotLogic(recorded);
        List<PlayerCommand> commands = simulated.ProduceCommands(model);
        // The first call returns the whole recorded list, since it holds a single turn.
        Assert.Equal(recorded, commands);
        AssertLegal(model, commands);
        // Once the list is used up, further calls return nothing.
        Assert.Empty(simulated.ProduceCommands(model));
        // Spells left at the list's end with no unit command after them are one last turn.
        simulated = new SimulatedBotLogic(new List<PlayerCommand> { new PlayerCommand(false, CardType.Spell, new FieldPosition(0, 0), 0, true) });
        Assert.Single(simulated.ProduceCommands(model));
        Assert.Empty(simulated.ProduceCommands(model));
    }

    [Fact]
    public void SeededRandomReplaysAfterDeepCopy()
    {
        SimpleRandom a = new SimpleRandom(42);
        SimpleRandom b = new SimpleRandom(42);
        // Two generators with the same seed must give the same 20 values.
        int[] first = Enumerable.Range(0, 20).Select(_ => SimpleRandom.NextInt(a)).ToArray();
        Assert.Equal(first, Enumerable.Range(0, 20).Select(_ => SimpleRandom.NextInt(b)).ToArray());
        // The values must be non-negative and not near-constant: more than 15 of the 20 are
        // distinct.
        Assert.All(first, v => Assert.True(v >= 0));
        Assert.True(first.Distinct().Count() > 15);

        // A copied model replays the draws already made, so both go on with the same values.
        GameModel model = NewBattle(42, null);
        GameModel copy = GameModel.DeepCopy(model);
        Assert.Equal(Enumerable.Range(0, 10).Select(_ => GameModel.RandomRange(model, 0, 1000)).ToArray(),
            Enumerable.Range(0, 10).Select(_ => GameModel.RandomRange(copy, 0, 1000)).ToArray());
        // Seeds 42 and 43 must deal player 1 different starting unit hands.
        Assert.NotEqual(NewBattle(42, null).player1Hero.hand.UnitCards.Select(c => c.id), NewBattle(43, null).player1Hero.hand.UnitCards.Select(c => c.id));
    }

    [Fact]
    public void UnitAttacksHitHeroAndBlockReducesDamage()
    {
        // No start bonuses, so the enemy hero's hp and the attacker's attack are their base
        // values.
        GameModel model = NewBattle(1, null, null, false);
        // A null turn makes player 1 the side to move when player 2 opens.
        if (!model.player1Turn)
            Play(model, new List<PlayerCommand> { null }, null);
        // Player 1 summons a unit in an empty row: it strikes the enemy hero at once.
        Hero hero = model.player1Hero;
        // The test relies on the hand holding a melee unit; FindIndex gives −1 otherwise.
        int card = System.Array.FindIndex(hero.hand.UnitCards, c => c.unitInfo.combatType == UnitCombatType.Melee);
        UnitInfo attacker = hero.hand.UnitCards[card].unitInfo;
        // With AdditionalStrike the unit strikes twice; for example, baseAttack 3 gives 6, taking
        // the hero from 45 to 39.
        int attack = attacker.baseAttack + (UnitInfo.GetAbility(attacker, UnitAbilityType.AdditionalStrike) != null ? attacker.baseAttack : 0);
        Play(model, new List<PlayerCommand> { new PlayerCommand(true, CardType.Unit, new FieldPosition(0, 0), card, true) }, null);
        Assert.Equal(45 - attack, model.player2Hero.currentHp);
        // The played card leaves the hand, which is not refilled during the turn.
        Assert.Equal(3, hero.hand.UnitCards.Length);

        // An OrderKnight (Block 1) in front of it takes the hit less one.
        UnitInfo knight = UnitInfo.DeepCopyFromBasicBalance(BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, 14));
        knight.level = 1;
        UnitInfo.LoadBalanceDataForUnit(knight, BalanceInfo.unitsBalanceData.Units[14]);
        // The knight goes on player 2's side (false) at (0, 0), in front of the attacker.
        GameModel.SetUnit(model, knight, false, new FieldPosition(0, 0));
        // Two null turns bring the move back round so the attacker strikes again, now into the
        // knight.
        Play(model, new List<PlayerCommand> { null }, null);
        Play(model, new List<PlayerCommand> { null }, null);
        int hits = UnitInfo.GetAbility(attacker, UnitAbilityType.AdditionalStrike) != null ? 2 : 1;
        // For example, baseAttack 3 with AdditionalStrike gives two hits of 3 − 1 = 2, so 4 comes
        // off the knight's base hp.
        Assert.Equal(knight.baseHp - hits * (attacker.baseAttack - 1), knight.currentHp);
    }

    [Fact]
    public void SpellSpendsTheSpellHandAndHitsItsTarget()
    {
        GameModel model = NewBattle(2, null, null, false);
        // Spells come into the hand from the first turn on; the Chaos hero's turn is awaited.
        Play(model, new List<PlayerCommand> { null }, null);
        Play(model, new List<PlayerCommand> { null }, null);
        // A third pass is needed only when player 1 is to move, so player 2 ends up as the active
        // side.
        if (model.player1Turn)
            Play(model, new List<PlayerCommand> { null }, null);
        Hero hero = GameModel.GetActiveHero(model);
        // At this point the hero has one spell to cast, two spell cards and four unit cards.
        Assert.Equal(1, hero.spellCount);
        Assert.Equal(2, hero.hand.SpellCards.Length);
        Assert.Equal(4, hero.hand.UnitCards.Length);

        // The Chaos hero's Fireball (4 damage) on an enemy OrderWall of 10 hp.
        UnitInfo target = UnitInfo.DeepCopyFromBasicBalance(BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, 41));
        UnitInfo.LoadBalanceDataForUnit(target, BalanceInfo.unitsBalanceData.Units[41]);
        // The wall goes on the side not to move, at the cell the Fireball will target.
        GameModel.SetUnit(model, target, !model.player1Turn, new FieldPosition(1, 2));
        int fireball = System.Array.FindIndex(hero.hand.SpellCards, c => c.id == 10018);
        bool player1 = model.player1Turn;
        // The deck's spell count before the cast, to check that exactly one spell leaves it.
        int deckSpells = hero.deck.SpellCards.Length;
        Assert.True(fireball >= 0);
        // The target flag is !player1, the enemy side.
        Play(model, new List<PlayerCommand> { new PlayerCommand(player1, CardType.Spell, new FieldPosition(1, 2), fireball, !player1) }, null);
        // By the numbers above, the wall goes from 10 to 6.
        Assert.Equal(target.baseHp - 4, target.currentHp);
        // After the cast, both spell cards have left the hand, the deck holds one spell fewer, no
        // casts remain, and the turn has not passed.
        Assert.Empty(hero.hand.SpellCards);
        Assert.Equal(deckSpells - 1, hero.deck.SpellCards.Length);
        Assert.Equal(0, hero.spellCount);
        Assert.Equal(player1, model.player1Turn);
    }

    /// <summary>
    /// A permanent attack bonus that an opposite one cancels to zero leaves the unit and the hero, while a timed bonus of
    /// the same type and id (as Blessing adds) keeps its turns.
    /// </summary>
    [Fact]
    public void APermanentBonusCancelledToZeroGoesAndATimedOneStays()
    {
        UnitInfo unit = UnitInfo.DeepCopyFromBasicBalance(BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, 4));
        // The hero gets an empty ability list for AddAbility to work on.
        Hero hero = new Hero("Hero", 1, 45, Race.Order, 1, new CardCollection(new Card[0], new Card[0])) { abilities = new List<UnitAbility>() };
        // The bonuses are +2 for 3 turns, then +2 and −2 without a limit (−1). The two permanent
        // ones sum to 0 and must go, leaving the timed one with its 3 turns.
        foreach (var (bonus, turns) in new[] { (2, 3), (2, -1), (-2, -1) })
        {
            UnitInfo.AddAbility(unit, new UnitAbility("AttackBonus", UnitAbilityType.AttackBonus, 0, bonus, abilityRemainingTurns: turns));
            Hero.AddAbility(hero, new UnitAbility("AttackBonus", UnitAbilityType.AttackBonus, 0, bonus, abilityRemainingTurns: turns));
        }
        // Single requires exactly one AttackBonus to remain, on both the unit and the hero.
        Assert.Equal(3, Assert.Single(unit.abilities, a => a.abilityType == UnitAbilityType.AttackBonus).abilityRemainingTurns);
        Assert.Equal(3, Assert.Single(hero.abilities, a => a.abilityType == UnitAbilityType.AttackBonus).abilityRemainingTurns);
    }

    /// <summary>
    /// A passed turn's new unit and spell cards have their levels logged, as the hand's visualizer reads them.
    /// </summary>
    [Fact]
    public void CardsChangedOnAPassedTurnLogTheirLevels()
    {
        BattleLogging log = new BattleLogging();
        // The battle runs without a log, so the log holds only the events of
        // ChangeCardsIfTurnPass.
        GameModel model = NewBattle(2, null, null, false);
        // Two passes, so spell cards are in the hand.
        Play(model, new List<PlayerCommand> { null }, null);
        Play(model, new List<PlayerCommand> { null }, null);
        Hero hero = GameModel.GetActiveHero(model);
        Assert.NotEmpty(hero.hand.SpellCards);
        CardCollection.ChangeCardsIfTurnPass(model, log);

        // The new cards are taken from the end of each hand.
        Card unit = hero.hand.UnitCards[hero.hand.UnitCards.Length - 1], spell = hero.hand.SpellCards[hero.hand.SpellCards.Length - 1];
        // Exactly two SetCardLevel events, the unit card's first: each holds the hand index and
        // level, and the third value is 0 for the unit and 1 for the spell.
        Assert.Equal(new[] { (hero.hand.UnitCards.Length - 1, unit.level, 0), (hero.hand.SpellCards.Length - 1, spell.level, 1) },
            log.Logs.Where(e => e.battleEventType == BattleEventType.SetCardLevel).Select(e => (e.numericValue, e.secondNumericValue, e.thirdNumericValue)));
        // One SetCardAttack event carries the new unit card's base attack.
        Assert.Equal(unit.unitInfo.baseAttack, Assert.Single(log.Logs, e => e.battleEventType == BattleEventType.SetCardAttack).secondNumericValue);
    }
}
