/*
 * Runs the battle rules of a turn-based card game on a GameModel. It plays one side's turn (an
 * optional unit summon, then row-by-row attacks, end-of-turn upkeep and start-of-turn upkeep),
 * plays spell cards, and resolves damage, deaths, summons, runes, ability effects, targeting and
 * triggers. Callers enter through ProcessUntilUserInput, ProcessPlayerOrBotCommand,
 * ProcessBotCommands or ProcessSpellCommand, and model.isGameOver is checked after each step.
 * Spells, triggers and start bonuses all go through ApplyGeneralAbilityEffect, which resolves
 * targets with ProcessTargeting and applies the effect per target, possibly recursing into damage,
 * death, summon and further triggers. All state lives in the model: the active side, turn phase
 * and count, both sides' 4x3 unit and rune grids, heroes, model.lastTarget, the game-over flags
 * and the random source behind GameModel.RandomRange.
 */
using System.Collections.Generic;
using System;

namespace Cards.Model
{
  /// <summary>
  /// Keeps no state of its own, so every method reads and writes the GameModel it is given. Every
  /// AddLog call sits behind a null check on the log, so a null BattleLogging records no events.
  /// </summary>
  public static class BattleProcess
  {
    /// <summary>
    /// This is the round limit. ProcessStartOfTurn ends the game with no winner once turnCount
    /// reaches this value. turnCount only grows when the side that did not move first hands over,
    /// so it counts full rounds rather than single turns.
    /// </summary>
    public const int MAX_TURN_COUNT = 30;

    /// <summary>
    /// This is the round from which fatigue applies. From turnCount 9 on, each start of turn gives
    /// the newly active hero a fatigue trigger or raises the one it has. The StartFatigue log event
    /// is written only at exactly this round and only for the side that moved first.
    /// </summary>
    public const int START_FATIGUE_TURN = 9;

    /// <summary>
    /// This is the fatigue step. A hero's first fatigue trigger deals 5 at its start of turn, and
    /// each later start of turn for the same hero adds 5 more, so that hero takes 5, 10, 15 and so
    /// on over its successive turns.
    /// </summary>
    public const int FATIGUE_DAMAGE = 5;

    // Main method to be called from the outside
    public static void ProcessUntilUserInput(GameModel model,
        BattleLogging log, PlayerCommand summonUnitCommand = null)
    {
      // Player 1 is on turn. The passed command (null or nullCommand meaning a pass) finishes
      // player 1's turn, and end and start of turn flip model.player1Turn to the bot. The bot then
      // plays a whole turn, and a last start of turn hands control back. After every step a game
      // over logs victory once and stops all further steps.
      if (model.player1Turn)
      {
        // This is player 1's summon or pass, followed by the attacks of all of player 1's units.
        ProcessTurnAfterSummonCommandOrPass(model, summonUnitCommand, log);

        if (model.isGameOver)
        {
          ProcessVictory(model, log);
          return;
        }

        ProcessEndOfTurn(model, log);

        if (model.isGameOver)
        {
          ProcessVictory(model, log);
          return;
        }

        ProcessStartOfTurn(model, log);

        if (model.isGameOver)
        {
          ProcessVictory(model, log);
          return;
        }

        // process AI actions
        PlayerCommand unitCommand = null;

        // The bot commands are requested only after the start-of-turn step, so the cards drawn
        // there are already in the model's hand. Spells are cast in list order. The first
        // non-spell command becomes the turn's summon and ends the loop, so any commands listed
        // after it are not used.
        List<PlayerCommand> botCommands = GameModel.GetBotCommands(model);
        foreach (PlayerCommand command in botCommands)
        {
          if (log != null)
          {
            // this event is needed because of a bug. It makes breathing animations work normal
            log.AddLog(new BattleLogEvent(BattleEventType.SimulateBotThinking, 0, !model.player1Turn));
          }

          if (command.cardType == CardType.Spell)
          {
            ProcessSpellCommand(model, command, log);
            if (model.isGameOver)
            {
              // A spell that ends the game has already written the victory events inside
              // ProcessSpellCommand, so this return adds none of its own.
              return;
            }
          }
          else
          {
            unitCommand = command;
            break;
          }
        }

        // the unit summoning command might be null, when all impossible to summon unit cards are rejected
        // in GetBotCommands, for example - Undead units for Guards can't be summoned.

        ProcessTurnAfterSummonCommandOrPass(model, unitCommand, log);

        if (model.isGameOver)
        {
          ProcessVictory(model, log);
          return;
        }

        ProcessEndOfTurn(model, log);

        if (model.isGameOver)
        {
          ProcessVictory(model, log);
          return;
        }

        // This is the end of the bot's turn and the start of player 1's. On a normal finish
        // model.turnPhase is left at PlayerChoice for the next user command.
        ProcessStartOfTurn(model, log);
      }
      else
      {
        // This branch is entered when player 1 is not on turn. On turn 0 the start-of-turn step is
        // skipped. Otherwise that step runs first and flips model.player1Turn, so the bot commands
        // below are fetched and played for whichever side it has made active.
        if (model.turnCount != 0)
        {
          ProcessStartOfTurn(model, log);

          if (model.isGameOver)
          {
            ProcessVictory(model, log);
            return;
          }
        }

        PlayerCommand unitCommand = null;

        // process AI actions
        List<PlayerCommand> botCommands = GameModel.GetBotCommands(model);
        foreach (PlayerCommand command in botCommands)
        {
          if (log != null)
          {
            // this event is needed because of a bug. It makes breathing animations work normal
            log.AddLog(new BattleLogEvent(BattleEventType.SimulateBotThinking, 0, !model.player1Turn));
          }

          // A null entry in the bot list counts as a pass: nothing is summoned, but the battle
          // phase below still runs for the active side.
          if (command == null)
          {
            unitCommand = null;
            break;
          }

          if (command.cardType == CardType.Spell)
          {
            ProcessSpellCommand(model, command, log);
            if (model.isGameOver)
            {
              return;
            }
          }
          else
          {
            unitCommand = command;
            break;
          }
        }

        if (model.isGameOver)
        {
          ProcessVictory(model, log);
          return;
        }

        // the unit summoning command might be null, when all impossible to summon unit cards are rejected
        // in GetBotCommands, for example - Undead units for Guards can't be summoned.

        ProcessTurnAfterSummonCommandOrPass(model, unitCommand, log);

        if (model.isGameOver)
        {
          ProcessVictory(model, log);
          return;
        }

        ProcessEndOfTurn(model, log);

        if (model.isGameOver)
        {
          ProcessVictory(model, log);
          return;
        }

        // The last start of turn switches the active side again, so the next call begins from a
        // new turn.
        ProcessStartOfTurn(model, log);
      }
    }

    /// <summary>
    /// Runs a prepared command list through ProcessPlayerOrBotCommand, one command at a time, and
    /// stops at the first game over. Spell commands only cast their spell. Any other command, null
    /// included, completes a whole turn step, so commands after it act for whichever side the start
    /// of turn has made active.
    /// </summary>
    public static void ProcessBotCommands(GameModel model,
        List<PlayerCommand> botCommands, BattleLogging log)
    {
      foreach (PlayerCommand command in botCommands)
      {
        ProcessPlayerOrBotCommand(model, command, log);
        if (model.isGameOver)
        {
          return;
        }
      }
    }

    // Method that processes the whole turn
    // includes start of turn, summon unit and attack on player 1 turn,
    // and start of turn on bot turn
    public static void ProcessPlayerOrBotCommand(GameModel model,
        PlayerCommand command, BattleLogging log)
    {
      // This handles a single command. A spell is cast and the turn stays open for more commands.
      // A summon, a null or a nullCommand finishes the turn with battle, end of turn and start of
      // turn, in that order.
      if (log != null && !model.player1Turn)
      {
        // this event is needed because of a bug. It makes breathing animations work normal
        log.AddLog(new BattleLogEvent(BattleEventType.SimulateBotThinking, 0, !model.player1Turn));
      }

      if (command != null && command.cardType == CardType.Spell)
      {
        // ProcessSpellCommand logs victory itself when the spell ends the game.
        ProcessSpellCommand(model, command, log);
        return;
      }

      ProcessTurnAfterSummonCommandOrPass(model, command, log);

      if (model.isGameOver)
      {
        ProcessVictory(model, log);
        return;
      }

      ProcessEndOfTurn(model, log);

      if (model.isGameOver)
      {
        ProcessVictory(model, log);
        return;
      }

      ProcessStartOfTurn(model, log);

      if (model.isGameOver)
      {
        ProcessVictory(model, log);
        return;
      }
    }

    // Help method called from Main method
    private static void ProcessTurnAfterSummonCommandOrPass(GameModel model,
        PlayerCommand summonUnitCommand, BattleLogging log)
    {
      // All phase work here is for model.player1Turn's side. First comes an optional summon from
      // the hand, then every own unit attacks in row-major order (rows 0 to 3, columns 0 to 2
      // within a row), so the front unit of a row strikes before the units behind it.
      if (log != null)
      {
        log.AddLog(new BattleLogEvent(BattleEventType.EndOfTurn, 0, model.player1Turn));
      }

      // Start of my turn part

      // - phase 2: player choice
      // Case 1: player wants to summon a unit - he is controlling starting a new BattleController with a new command,
      // here we summon the unit if it is his turn and all right
      // Case 2: the command is null, but it is bot command - bot certainly passes,
      // since this is his last command for the turn, here ok.
      // Case 3: the command is null, and it is player1 command - he passed the turn, also ok.
      if (summonUnitCommand != null && !summonUnitCommand.nullCommand)
      {
        // cardNumInHand indexes the active hero's unit hand. The unit that is placed is the
        // UnitInfo.DeepCopy result, not the card's own unitInfo object.
        Card summonCard = GameModel.GetActiveHero(model).hand.UnitCards[summonUnitCommand.cardNumInHand];
        UnitInfo unitToSummon = UnitInfo.DeepCopy(summonCard.unitInfo);
        // If the target cell does not allow this combat type, the card stays in the hand and
        // nothing is summoned, but the turn still goes on into the battle phase.
        if (GameModel.CanUnitBePlaced(model, unitToSummon.combatType, summonUnitCommand.target, model.player1Turn))
        {
          // The card leaves the hand only after placement is confirmed. The UnitCardRemoved event
          // carries its former hand index. SummonUnit checks placement once more itself.
          CardCollection.RemoveUnitCard(GameModel.GetActiveHero(model).hand, summonUnitCommand.cardNumInHand);

          if (log != null)
          {
            log.AddLog(new BattleLogEvent(BattleEventType.UnitCardRemoved, summonUnitCommand.cardNumInHand, model.player1Turn));
          }
          SummonUnit(model, model.player1Turn, unitToSummon, summonUnitCommand.target, log);
        }
      }
      else
      {
        // - the command is null, and it is bot command - bot certainly passes, that is why we do not process his command

        // - the command is null, and it is player1 command - we don't process player1 command, because UI has passed the turn
      }
      // - phase3 - battle
      model.turnPhase = TurnPhase.Battle;

      // NEW ENGINE for processing attacks

      for (int row = 0; row < 4; row++)
      {
        for (int column = 0; column < 3; column++)
        {
          FieldPosition pos = new FieldPosition(row, column);
          // Units are read from the grid at visit time. A unit killed earlier in this loop, for
          // example by thorns or a trigger, is no longer on the grid and is skipped.
          UnitInfo unit = GameModel.GetUnit(model, model.player1Turn, pos);

          if (unit == null)
          {
            continue;
          }

          // The attack count is 1, or 2 when AdditionalStrike has a positive value.
          // AdditionalStrike with value 0 gives a single strike.
          int attackCount = 1;
          UnitAbility unitAbility = UnitInfo.GetAbility(unit, UnitAbilityType.AdditionalStrike);
          if (unitAbility != null && unitAbility.numericValue > 0)
          {
            attackCount++;
          }

          // Frozen units do not attack at all. The check comes after the strike count, so Frozen
          // overrides AdditionalStrike.
          UnitAbility unitAbilityFrozen = UnitInfo.GetAbility(unit, UnitAbilityType.Frozen);
          if (unitAbilityFrozen != null)
          {
            continue;
          }

          ProcessAttack(model, unit, pos, attackCount, log);

          // Once a hero has died, no further unit in this row or in later rows attacks.
          if (model.isGameOver)
          {
            return;
          }
        }
      }
    }

    // Processes the spell card - used from UI controllers in case of player processing spell card,
    // and called internally in process methods in case of spell cards played by bot
    public static void ProcessSpellCommand(GameModel model,
        PlayerCommand spellCommand, BattleLogging log)
    {
      // we need this check for the case then we play a spell card from History
      if (GameModel.GetActiveHero(model).hand.SpellCards.Length <= spellCommand.cardNumInHand)
      {
        // With an index past the end of the spell hand (for example a stale command), nothing is
        // played, removed or logged.
        return;
      }

      // The chosen spell's SpellInfo.DeepCopy result drives the effects below. All hand, deck and
      // counter changes happen before any effect resolves, so effects already see the reduced
      // spellCount and the emptied spell hand.
      Card spellCard = GameModel.GetActiveHero(model). hand.SpellCards[spellCommand.cardNumInHand];
      SpellInfo spellToPlay = SpellInfo.DeepCopy(spellCard.spellInfo);

      // Playing any spell discards every spell card in the hand, not only the one played. The next
      // start of turn fills the spell hand again.
      CardCollection.RemoveAllSpellCards(GameModel.GetActiveHero(model).hand);

      //remove spell card from hero's deck - magically remove the first card with the same id as card in hand
      int position = 0;
      // This scan finds the first deck spell whose id equals the played card's id. For example,
      // deck ids [4, 7, 7] with played id 7 give position 1.
      for (; position < GameModel.GetActiveHero(model).deck.SpellCards.Length; ++position)
      {
        if (GameModel.GetActiveHero(model).deck.SpellCards[position].id == spellCard.id)
        {
          break;
        }
      }
      CardCollection.RemoveSpellCard(GameModel.GetActiveHero(model).deck, position);
      // spellCount falls by one per spell here and rises by one per start of turn.
      // ProcessEndOfTurn discards the spell hand when it is 0.
      GameModel.GetActiveHero(model).spellCount--;

      if (log != null)
      {
        log.AddLog(new BattleLogEvent(BattleEventType.HeroPlaysCard, 0, model.player1Turn));
        // A global animation takes precedence over the spell's own animation bound to the target.
        // With neither flag set, no HeroPlaysSpell event is written.
        if (spellToPlay.hasGlobalAnimation)
        {
          log.AddLog(new BattleLogEvent(BattleEventType.HeroPlaysSpell, 
              1, model.player1Turn, FieldPosition.NullObject, FieldPosition.NullObject, 0, 0, null, spellToPlay.spellName));
        }
        else if (spellToPlay.hasOwnAnimation)
        {
          log.AddLog(new BattleLogEvent(BattleEventType.HeroPlaysSpell, 0, spellCommand.targetBelongsToPlayer1, FieldPosition.NullObject, spellCommand.target, 0, 0, null, spellToPlay.spellName));
        }

        log.AddLog(new BattleLogEvent(BattleEventType.AllSpellCardsRemoved, 0, model.player1Turn));
        log.AddLog(new BattleLogEvent(BattleEventType.PlaySpell, spellCard.id, model.player1Turn, FieldPosition.NullObject, spellCommand.target));
        log.AddLog(new BattleLogEvent(BattleEventType.UnitUsesAbilitySound, (int) GameModel.GetActiveHero(model).race, model.player1Turn, FieldPosition.NullObject, FieldPosition.NullObject, 1)); // silent breathing
        log.AddLog(new BattleLogEvent(BattleEventType.SpellSound, spellToPlay.id, model.player1Turn));
      }

      // randomEffect only matters when spellToPlay.randomEffect is set. Then a single index is
      // drawn with GameModel.RandomRange over 0 and effects.Count, and only the effect at that
      // index is applied. For example, 3 effects and a draw of 2 apply only effects[2].
      int randomEffect = 0;
      if (spellToPlay.randomEffect)
      {
        randomEffect = GameModel.RandomRange(model, 0, spellToPlay.effects.Count);
      }

      for (int effectId = 0; effectId < spellToPlay.effects.Count; ++effectId)
      {
        AbilityEffect effect = spellToPlay.effects[effectId];

        if (spellToPlay.randomEffect && effectId != randomEffect)
        {
          continue;
        }

        // The source is the active hero and the target is the commanded cell. The target counts as
        // a unit only if a unit stands there when this effect starts. An earlier effect of the
        // same spell that killed or summoned something there therefore changes how later effects
        // see the cell.
        ApplyGeneralAbilityEffect(model, effect, log,
            new SingleTarget(model.player1Turn, true, false, FieldPosition.NullObject),
            new SingleTarget(spellCommand.targetBelongsToPlayer1, false,
                GameModel.GetUnit(model, spellCommand.targetBelongsToPlayer1, spellCommand.target) != null, spellCommand.target),
            new SingleTarget(),
            -1,
            true, spellToPlay.hasOwnAnimation ? spellToPlay.spellName : "");

        // A spell that ends the game writes the victory events here and skips its remaining
        // effects.
        if (model.isGameOver)
        {
          ProcessVictory(model, log);
          return;
        }
      }
    }

    // Inner help methods that process parts of the turn
    private static void ProcessStartOfTurn(GameModel model, BattleLogging log)
    {
      // start of turn - now only changes turn for the next player
      model.turnPhase = TurnPhase.Start;

      // enough turns
      if (model.player1Turn != model.player1TurnFirst)
      {
        // turnCount advances only when the side that did not move first hands over, so both sides'
        // turns share one number. Example with player1TurnFirst true: going from player 1 to
        // player 2 keeps the count, and going from player 2 to player 1 adds one. The active side
        // is flipped right after.
        model.turnCount++;
      }
      model.player1Turn = !model.player1Turn;

      // Reaching MAX_TURN_COUNT is a draw. isNoWinner makes ProcessVictory write nothing, and the
      // return comes before any card draw or trigger, leaving turnPhase at Start.
      if (model.turnCount >= MAX_TURN_COUNT)
      {
        model.isNoWinner = true;
        model.isGameOver = true;
        return;
      }

      if (log != null)
      {
        log.AddLog(new BattleLogEvent(BattleEventType.NewTurn, model.turnCount, model.player1Turn));
        // StartFatigue is announced once, at exactly round 9 and only on the turn of the side that
        // moved first.
        if (model.turnCount == START_FATIGUE_TURN && model.player1Turn == model.player1TurnFirst)
        {
          log.AddLog(new BattleLogEvent(BattleEventType.StartFatigue, 0, model.player1Turn));
        }
      }

      // memo trigger in case of fatigue
      UnitAbility fatigueTrigger = new UnitAbility("FatigueResult", UnitAbilityType.Trigger,
          abilityId: (int) UnitAbilityType.Trigger, numericValue: FATIGUE_DAMAGE,
          effect: new AbilityEffect("", AbilityEffectType.Damage, 0, FATIGUE_DAMAGE, 0,
            target: new Targeting(MainTarget.AbilitySource, TargetingType.MainTargetOnly, TargetPositionFilter.All,
            TargetTypeFilter.None, 0, TargetTypeFilter.None, 0),
            tag: "Fatigue"),
        triggering: new Triggering(TriggerType.StartOfTurn, new Targeting(MainTarget.TriggerSource, TargetingType.MainTargetOnly, TargetPositionFilter.All,
            TargetTypeFilter.None, 0, TargetTypeFilter.None, 0)));

      // check for fatigue - in case of fatigue - add additional trigger, that damages hero even if he has 0 hp
      if (model.turnCount >= START_FATIGUE_TURN)
      {
        // The fatigue trigger is a hero StartOfTurn trigger tagged "Fatigue" whose Damage effect
        // targets its own source, the hero. A hero without one gets a fresh trigger worth 5.
        // Otherwise the existing trigger grows by 5. It goes to the hero active after the flip, so
        // each hero builds its own, and the StartOfTurn triggers below fire it in this same turn.
        List<UnitAbility> fatigueTriggers = Hero.GetTriggersWithTag(GameModel.GetActiveHero(model), "Fatigue");
        UnitAbility existingFatigueTriggers = (fatigueTriggers.Count > 0) ? fatigueTriggers[0] : null;

        if (existingFatigueTriggers == null)
        {
          Hero.AddAbility(GameModel.GetActiveHero(model), fatigueTrigger);
        }
        else
        {
          // Both values are raised because the Damage case in ApplyGeneralEffectToSingleTarget
          // reads effect.effectNumericValue, while numericValue is the ability's own value.
          existingFatigueTriggers.numericValue += FATIGUE_DAMAGE;
          existingFatigueTriggers.effect.effectNumericValue += FATIGUE_DAMAGE;
        }
      }

      // - phase 1: add new cards
      Card newCard = null;
      // - if hand size is full error - we do not add new cards card even from the deck
      // we check in case turn counter is 0
      if (model.turnCount != 0 && GameModel.GetActiveHero(model).hand.UnitCards.Length < model.UNIT_CARDS_IN_HAND)
      {
        // At most one unit card is drawn per turn. None is drawn on turn 0 or when the unit hand
        // already holds UNIT_CARDS_IN_HAND cards. A null draw writes no events.
        newCard = CardCollection.AddUnitFromDeckToHand(model);

        if (newCard != null && log != null)
        {
          // fill the hand and create log events for adding creature cards
          log.AddLog(new BattleLogEvent(BattleEventType.UnitCardAdded, newCard.id, model.player1Turn, FieldPosition.NullObject,
              FieldPosition.NullObject, newCard.unitInfo.id, (int) newCard.unitInfo.combatType));
          // The Set* events address the new card by index Length - 1, the last slot of the unit
          // hand after the draw.
          log.AddLog(new BattleLogEvent(BattleEventType.SetCardHp, GameModel.GetActiveHero(model).hand.UnitCards.Length - 1,
              model.player1Turn, FieldPosition.NullObject, FieldPosition.NullObject, newCard.unitInfo.baseHp));
          log.AddLog(new BattleLogEvent(BattleEventType.SetCardAttack, GameModel.GetActiveHero(model).hand.UnitCards.Length - 1,
              model.player1Turn, FieldPosition.NullObject, FieldPosition.NullObject, newCard.unitInfo.baseAttack));
          log.AddLog(new BattleLogEvent(BattleEventType.SetCardLevel, GameModel.GetActiveHero(model).hand.UnitCards.Length - 1,
              model.player1Turn, FieldPosition.NullObject, FieldPosition.NullObject, newCard.level));
        }
      }

      if (model.turnCount != 0)
      {
        // Turn 0 skips spell upkeep entirely. Otherwise spellCount rises by one, and the loop
        // makes one draw attempt for each free slot up to SPELL_CARDS_IN_HAND. For example, 1 card
        // in hand with a limit of 3 gives two attempts. A null draw, as from an empty deck, only
        // skips its log events.
        GameModel.GetActiveHero(model).spellCount++;

        // fill spell cards
        // - if hand size is full error - we add the next card from the deck,
        // until we fill the hand or there are no more cards in the deck
        for (int i = GameModel.GetActiveHero(model).hand.SpellCards.Length; i < model.SPELL_CARDS_IN_HAND; ++i)
        {
          newCard = CardCollection.AddSpellFromDeckToHand(model);

          if (newCard != null && log != null)
          {
            // fill the hand and create log events for adding spell cards
            log.AddLog(new BattleLogEvent(BattleEventType.SpellCardAdded, newCard.id, model.player1Turn, FieldPosition.NullObject,
                FieldPosition.NullObject, newCard.spellInfo.id, (int) newCard.spellInfo.initialTargetType));
            log.AddLog(new BattleLogEvent(BattleEventType.SetCardLevel, GameModel.GetActiveHero(model).hand.SpellCards.Length - 1,
                model.player1Turn, FieldPosition.NullObject, FieldPosition.NullObject, newCard.level, 1));
          }
        }
      }

      // - phase 2 of start of turn
      int iter = 0;
      // The while loop below runs its body once, with player1UnitAbilities true, so every
      // `player1UnitAbilities ? model.player1Turn : !model.player1Turn` picks the side whose turn
      // is starting.
      bool player1UnitAbilities = true; // to start from player 1 active units

      while (iter < 1)
      {
        iter++;
        for (int row = 0; row < 4; row++)
        {
          for (int column = 0; column < 3; column++)
          {
            FieldPosition pos = new FieldPosition(row, column);
            // Cells are visited in row-major order. Empty cells get neither rune nor poison
            // handling, so a Pentagramm with no unit on it does nothing.
            UnitInfo unit = GameModel.GetUnit(model, player1UnitAbilities ? model.player1Turn : !model.player1Turn, pos);

            if (unit == null)
            {
              continue;
            }

            // pentagrams - !run them before my turn - also works for opponent

            RuneInfo rune = GameModel.GetRune(model, player1UnitAbilities ? model.player1Turn : !model.player1Turn, pos);
            // A Pentagramm rune under a unit applies its ability again at every start of turn and
            // stays on the grid. Only DisposableBoost runes are removed in ApplyRuneEffect.
            if (rune != null && rune.type == RuneType.Pentagramm)
            {
              ApplyRuneEffect(model, player1UnitAbilities ? model.player1Turn : !model.player1Turn, pos, log);
            }

            //also works for opponent's units

            UnitAbility unitAbilityPoison = UnitInfo.GetAbility(unit, UnitAbilityType.Poisoned);
            // Poisoned deals its value as damage through DamageUnit at each start of turn.
            // ApplySpecialSingleUnitAbility ignores a null ability, so units without poison pass
            // through unchanged.
            ApplySpecialSingleUnitAbility(unitAbilityPoison, model, log,
                player1UnitAbilities ? model.player1Turn : !model.player1Turn, unit, pos);

            // A poison death can fire UnitDeath triggers that kill a hero, so the game-over check
            // comes before the next cell.
            if (model.isGameOver)
            {
              return;
            }
          }
        }

        // triggers - active hero first
        ProcessTriggers(player1UnitAbilities ? model.player1Turn : !model.player1Turn, model, TriggerType.StartOfTurn, log,
            new SingleTarget(), new SingleTarget());

        player1UnitAbilities = !player1UnitAbilities;
      }

      // PlayerChoice is set only when start of turn has run to completion. The early returns above
      // leave the phase at Start.
      model.turnPhase = TurnPhase.PlayerChoice;
    }

    /// <summary>
    /// This is the end-of-turn upkeep for the side still on turn, since model.player1Turn has not
    /// flipped yet. In order: the spell hand is discarded if spellCount is 0, Regeneration heals,
    /// expired abilities are removed, and then that side's EndOfTurn triggers run.
    /// </summary>
    private static void ProcessEndOfTurn(GameModel model, BattleLogging log)
    {
      //end of turn is not player dependent
      model.turnPhase = TurnPhase.End;

      int iter = 0;

      bool player1UnitAbilities = true; // to start from player 1 active units

      // With spellCount at 0, the whole spell hand is discarded and logged. The next start of turn
      // raises the count and draws up to the hand limit again.
      if (GameModel.GetActiveHero(model).spellCount == 0)
      {
        CardCollection.RemoveAllSpellCards(GameModel.GetActiveHero(model).hand);

        if (log != null)
        {
          log.AddLog(new BattleLogEvent(BattleEventType.AllSpellCardsRemoved, 0, model.player1Turn));
        }
      }

      // The body runs once, for the side on turn, the same as in ProcessStartOfTurn.
      while (iter < 1)
      {
        iter++;

        for (int row = 0; row < 4; row++)
        {
          for (int column = 0; column < 3; column++)
          {
            FieldPosition pos = new FieldPosition(row, column);
            UnitInfo unit = GameModel.GetUnit(model, player1UnitAbilities ? model.player1Turn : !model.player1Turn, pos);

            if (unit == null)
            {
              continue;
            }

            // abilities processing
            // * passive bonuses - no processing
            // * regeneration, ability duration - we loop all cards and reduce duration - this is done in getter,
            //    - regeneration done separately
            // * auras - no processing

            // regeneration - also works for opponent's units
            UnitAbility unitAbilityRegen = UnitInfo.GetAbility(unit, UnitAbilityType.Regeneration);
            // Regeneration is applied before RemoveExpiredAbilities, so an ability removed in this
            // pass still heals one last time.
            ApplySpecialSingleUnitAbility(unitAbilityRegen, model, log,
                player1UnitAbilities ? model.player1Turn : !model.player1Turn, unit, pos);
            List<UnitAbility> removedAbilities = UnitInfo.RemoveExpiredAbilities(unit);
            // Each ability returned by RemoveExpiredAbilities is logged with its id and value on
            // the owner's side and cell.
            foreach (UnitAbility removedAbility in removedAbilities)
            {
              if (log != null)
              {
                log.AddLog(new BattleLogEvent(BattleEventType.UnitLoosesAbility, removedAbility.abilityId,
                    player1UnitAbilities ? model.player1Turn : !model.player1Turn, pos, FieldPosition.NullObject, removedAbility.numericValue));
              }
            }

            if (model.isGameOver)
            {
              return;
            }

          }
        }

        // end of turn processing
        ProcessTriggers(player1UnitAbilities ? model.player1Turn : !model.player1Turn, model, TriggerType.EndOfTurn, log,
            new SingleTarget(), new SingleTarget());
        player1UnitAbilities = !player1UnitAbilities;
      }
    }

    /// <summary>
    /// Only writes log events. The winner must already be set in model.player1Wins, which
    /// DamageHero does. Nothing is written without a log or in a draw. The heroes get HeroWins and
    /// HeroDies first, then every occupied cell of both grids gets UnitWins or UnitDies in
    /// row-major order.
    /// </summary>
    public static void ProcessVictory(GameModel model, BattleLogging log)
    {
      if (log == null)
      {
        return;
      }

      if (model.isNoWinner)
      {
        return;
      }

      log.AddLog(new BattleLogEvent(BattleEventType.HeroWins, 0, model.player1Wins));
      log.AddLog(new BattleLogEvent(BattleEventType.HeroDies, 0, !model.player1Wins));

      for (int r = 0; r < 4; r++)
      {
        for (int c = 0; c < 3; c++)
        {
          FieldPosition pos = new FieldPosition(r, c);
          UnitInfo unitWin = GameModel.GetUnit(model, model.player1Wins, pos);
          if (unitWin != null)
          {
            log.AddLog(new BattleLogEvent(BattleEventType.UnitWins, 0, model.player1Wins, pos));
          }
          UnitInfo unitDie = GameModel.GetUnit(model, !model.player1Wins, pos);
          if (unitDie != null)
          {
            log.AddLog(new BattleLogEvent(BattleEventType.UnitDies, 0, !model.player1Wins, pos));
          }
        }
      }
    }

    /// <summary>
    /// Places one randomly chosen start bonus of the given type for one side, taken from
    /// BalanceInfo.startBonusBalanceData. With startBonusId below 0 it chooses among entries that
    /// are not campaign-only. With an id it chooses among entries carrying that id. Either way only
    /// entries whose League is at least the given league qualify, and if none qualifies nothing
    /// happens.
    /// </summary>
    public static void SummonStartBonus(GameModel model, BattleLogging log, bool summonForPlayer1, StartBonusType bonusType,
        FieldPosition position, int league, int startBonusId = -1)
    {
      // Unit bonuses summon a creature, hero ability bonuses add an ability, and the rune bonuses
      // summon a pentagram or a single-use boost rune.
      AbilityEffectType effectType = (bonusType == StartBonusType.Unit) ? AbilityEffectType.SummonCreature :
          (bonusType == StartBonusType.AbilityHero) ? AbilityEffectType.AddAbility : (bonusType == StartBonusType.PentagrammRune) ? AbilityEffectType.SummonPentagrammRune : AbilityEffectType.SummonRune;
      // Unit bonuses need a cell that suits the unit's combat type and holds no rune and no unit.
      // Every other bonus only needs a cell with no rune and no unit.
      TargetTypeFilter filterType = (bonusType == StartBonusType.Unit) ? TargetTypeFilter.SuitsForCombatType : TargetTypeFilter.HasNoRunesAndUnits;
      int typeFilterData1 = 0;
      TargetTypeFilter filterType2 = (bonusType == StartBonusType.Unit) ? TargetTypeFilter.HasNoRunesAndUnits : TargetTypeFilter.None;
      int typeFilterData2 = 0;

      //how to find starBonusId if necessary
      int count = 0;

      // The first pass counts eligible entries with the same three tests the second pass uses, so
      // the random index always lands on an entry. Example: 4 entries of the type, one
      // campaign-only and one with League below the given league, give count 2 when no id is
      // requested.
      for (int i = 0; i < BalanceInfo.startBonusBalanceData.balanceData.Length; ++i)
      {
        int testedBonusId = BalanceInfo.startBonusBalanceData.balanceData[i].StartBonusId;
        if (BalanceInfo.startBonusBalanceData.balanceData[i].StartBonusType == bonusType)
        {
          if (startBonusId < 0 && !BalanceInfo.startBonusBalanceData.balanceData[i].ForCampaignOnly || testedBonusId == startBonusId)
          {
            if (league <= BalanceInfo.startBonusBalanceData.balanceData[i].League)
            {
              count++;
            }
          }
        }
      }

      //pick bonus
      int chosenBonusId = startBonusId;
      int chosenNumericValue = 0;
      if (count == 0)
      {
        return;
      }
      // random comes from RandomRange over 0 and count. The second pass walks the eligible entries
      // and takes the one where random has counted down to 0. For example, count 3 and random 1
      // pick the second eligible entry.
      int random = GameModel.RandomRange(model, 0, count);

      for (int i = 0; i < BalanceInfo.startBonusBalanceData.balanceData.Length; ++i)
      {
        int testedBonusId = BalanceInfo.startBonusBalanceData.balanceData[i].StartBonusId;
        // For unit bonuses the chosen id is the entry's UnitId, otherwise its AbilityType cast to
        // int. AbilityValue becomes the effect's numeric value, which SummonCreature uses as the
        // unit level and the rune and AddAbility effects use as the ability value.
        int testedStartBonus = bonusType == StartBonusType.Unit ? 
          BalanceInfo.startBonusBalanceData.balanceData[i].UnitId : (int) BalanceInfo.startBonusBalanceData.balanceData[i].AbilityType;

        if (BalanceInfo.startBonusBalanceData.balanceData[i].StartBonusType == bonusType)
        {
          if (startBonusId < 0 && !BalanceInfo.startBonusBalanceData.balanceData[i].ForCampaignOnly || testedBonusId == startBonusId)
          {
            if (league <= BalanceInfo.startBonusBalanceData.balanceData[i].League)
            {
              if (random == 0)
              {
                chosenBonusId = testedStartBonus;
                chosenNumericValue = BalanceInfo.startBonusBalanceData.balanceData[i].AbilityValue;
                break;
              }
              random--;
            }
          }
        }
      }

      // Without a position, the effect goes through ApplyGeneralAbilityEffect with
      // RandomPlaceAllySide on the summoner's side, so the filters above choose one random free
      // cell, and no such cell means no summon. With a position, the effect is applied straight to
      // that cell as a target that is neither unit nor hero. This skips both the condition and the
      // filters, though SummonUnit still checks placement.
      if (FieldPosition.IsNullObject(position))
      {
        //summon unit on random position
        ApplyGeneralAbilityEffect(model, new AbilityEffect("",
            effectType, chosenBonusId, chosenNumericValue,
            -1,
            new Targeting(MainTarget.SpellSource, TargetingType.RandomPlaceAllySide, TargetPositionFilter.All,
            filterType, typeFilterData1, filterType2, typeFilterData2)),
          log, new SingleTarget(summonForPlayer1, true, false, FieldPosition.NullObject), new SingleTarget(), new SingleTarget(), -1, false, String.Empty);
      }
      else
      {
        //summon unit on predefined position
        ApplyGeneralEffectToSingleTarget(model, new SingleTarget(summonForPlayer1, false, false, position), new AbilityEffect("",
            effectType, chosenBonusId, chosenNumericValue,
            -1,
            new Targeting(MainTarget.SpellSource, TargetingType.RandomPlaceAllySide, TargetPositionFilter.All,
            filterType, typeFilterData1, filterType2, typeFilterData2)),
          log, null, false, String.Empty);
      }
    }

    // Inner help methods that process a command
    private static void ProcessAttack(GameModel model, UnitInfo unit, FieldPosition unitPos, int attackCount, BattleLogging log)
    {
      // previousUnitPos and currentUnitPos place the attacker on one movement axis used for the
      // move events. An own column c maps to -c-1 (column 0 is -1, column 2 is -3), the spot in
      // front of enemy column k is k-1, and the hero spot is 2. A move is logged as the
      // difference: a melee unit in column 1 (-2) moves 1 to hit enemy column 0 (-1), and 4 to
      // reach the hero.
      int previousUnitPos = -unitPos.column - 1;
      int currentUnitPos = unitPos.column;

      // attack is repeated in case of the additional strike ability as many times
      // as necessary - 2 in original rules. This is the reason why there is a for loop around
      for (int iter = 0; iter < attackCount; ++iter)
      {
        // the below checks for killed or summoned unit are here in case of 2 strikes
        if (unit == null)
        {
          return;
        }

        // A unit killed during its first strike, by thorns or by a trigger, makes no second
        // strike. The reference stays usable after the unit leaves the grid, so its HP is what
        // shows the death.
        if (unit.currentHp <= 0)
        {
          return;
        }

        // targeting basics: row is always the same. Start with position 0, name it current0 (since the name of the TargetingType)
        // if the temporal target is null - decrease the target position until needed
        // if at the end of targeting the position current0 is 3 - there are no more units -
        // we damage the Hero
        // we use one pos variable, it is faster and safer - it gets the value for the current3 if we found the target
        FieldPosition current0Pos = new FieldPosition(unitPos.row, 0);

        // buildings do not attack
        if (unit.combatType == UnitCombatType.Building)
        {
          // Buildings never attack. Returning here also skips the withdrawal event at the end.
          return;
        }

        // The attack is baseAttack plus any AttackBonus value. A total of 0 or less ends the whole
        // attack, including any second strike. For example, baseAttack 2 with AttackBonus -3 gives
        // -1 and no strike.
        int attackValue = unit.baseAttack;
        UnitAbility attackBonusAbility = UnitInfo.GetAbility(unit, UnitAbilityType.AttackBonus);

        if (attackBonusAbility != null)
        {
          attackValue += attackBonusAbility.numericValue;
        }

        if (attackValue <= 0)
        {
          attackValue = 0;
          return; // usually not occur, but to be safe - we really do not want a 2 strikes after withdrawal
        }

        // logic to prevent melee units attack under special conditions
        // melee unit not in column 0 does not attack if another (player's) unit is in column 0 of the same row
        if (unitPos.column != 0 && unit.combatType == UnitCombatType.Melee 
            && GameModel.GetUnit(model, model.player1Turn, new FieldPosition(unitPos.row, 0)) != null)
        {
          return;
        }

        //main search loop for attack - however in some cases has no effect,
        // e.g. if the first enemy is behind our back - different cases in separate ifs
        UnitInfo current0Unit = null;
        // Scans the enemy row from column 0 towards the back and stops at the first unit. The loop
        // always ends one column past the find, which the decrement below corrects: an enemy in
        // column 1 leaves column 2, corrected to 1. With no enemy the loop ends at 3, corrected to
        // 2.
        while (current0Unit == null && current0Pos.column < 3)
        {
          current0Unit = GameModel.GetUnit(model, !model.player1Turn, current0Pos);
          current0Pos.column++;
        }

        // minus one -> the current0 has the correct value even if hero is attacked
        current0Pos.column--;

        // The main attack target - current0 catches the found item to damage
        if (current0Unit == null) // hero - for melee units and buildings - additional logic necessary
        {
          // The hero spot is position 2 on the movement axis, so every melee attacker that reaches
          // the hero moves.
          currentUnitPos = 2;

          // attack - withdrawal when hero is attacked
          if (unit.combatType == UnitCombatType.Melee && currentUnitPos - previousUnitPos != 0)
          {
            if (log != null)
            {
              log.AddLog(new BattleLogEvent(BattleEventType.UnitMovesToAttack, currentUnitPos - previousUnitPos, model.player1Turn, unitPos, new FieldPosition(unitPos.row, currentUnitPos)));
            }
          }

          previousUnitPos = currentUnitPos;

          // The defending hero is the one of the side not on turn.
          Hero heroToAttack = model.player1Turn ? model.player2Hero : model.player1Hero;

          UnitAbility divineShield = Hero.GetAbility(heroToAttack, UnitAbilityType.DivineShield);
          UnitAbility blockAbilityHero = Hero.GetAbility(heroToAttack, UnitAbilityType.Block);

          // DivineShield sets the strike to 0. Block lowers it but never below 1: 5 attack against
          // Block 3 deals 2, and against Block 7 deals 1. DamageHero still finds the shield
          // ability and removes it on this hit.
          ApplySpecialAbilityOnAttackHero(divineShield, model, log, unit, heroToAttack, unitPos, ref attackValue);
          ApplySpecialAbilityOnAttackHero(blockAbilityHero, model, log, unit, heroToAttack, unitPos, ref attackValue);

          if (log != null)
          {
            // first of all - do the movement animation - withdrawal already done above, hence we change the pos
            // here because of checks in SpecialAbilityApply methods for attacker position
            current0Pos.column++;

            if (unit.combatType == UnitCombatType.Ranged && unit.soundsData.rangedAttackSound != UnitRangedAttackSoundType.None)
            {
              log.AddLog(new BattleLogEvent(BattleEventType.UnitRangedAttackSound, (int) unit.soundsData.rangedAttackSound,
                  model.player1Turn, FieldPosition.NullObject, FieldPosition.NullObject));
            }

            // The last value is 0 for single-strike units and the strike number, 1 or 2, for
            // double strikers.
            log.AddLog(new BattleLogEvent(BattleEventType.UnitAttacks, 0, model.player1Turn, unitPos,
                    unit.combatType == UnitCombatType.Ranged ? current0Pos : FieldPosition.NullObject, attackCount == 1 ? 0 : iter + 1));

            // actually soundPlayer should have a special method for Hero class, but we do it in the battle controller
            if (heroToAttack.isUnit)
            {
              // A hero that is a unit uses that unit's hit sound from basic balance data. Other
              // heroes use Flesh for Race.Order and no hit sound otherwise.
              UnitInfo beingAttackedUnit = BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, heroToAttack.id);
              log.AddLog(new BattleLogEvent(BattleEventType.UnitAttacksSound, (int) unit.soundsData.attackSound,
                  model.player1Turn, FieldPosition.NullObject, FieldPosition.NullObject, (int) beingAttackedUnit.soundsData.hitSound,
                  0, null, unit.soundsData.attackSoundSpecial));
            }
            else
            {
              UnitHitSoundType hitSound = (heroToAttack.race == Race.Order) ? UnitHitSoundType.Flesh : UnitHitSoundType.None; // we ignore gender for heroes
              log.AddLog(new BattleLogEvent(BattleEventType.UnitAttacksSound, (int) unit.soundsData.attackSound, model.player1Turn,
                  FieldPosition.NullObject, FieldPosition.NullObject, (int) hitSound, 0, null, unit.soundsData.attackSoundSpecial));
            }
          }

          // The value left after shield and block goes to DamageHero, which may end the game. The
          // attacker's attackAnimationEffectOnTarget becomes the hero-hit animation name.
          DamageHero(model, !model.player1Turn, attackValue, log, null, unit.attackAnimationEffectOnTarget);

          // Hero Thorns strikes back only at melee attackers and is resolved after the damage,
          // before the game-over check.
          UnitAbility thornsAbilityOwner = Hero.GetAbility(heroToAttack, UnitAbilityType.Thorns);
          ApplySpecialAbilityOnAttackHero(thornsAbilityOwner, model, log, unit, heroToAttack, unitPos, ref attackValue);

          // HeroAttacked triggers run for player 1's side first and then player 2's, whoever
          // attacks. The attacker's cell is the trigger source and the defending hero is the
          // trigger target.
          ProcessTriggers(true, model, TriggerType.HeroAttacked, log, new SingleTarget(model.player1Turn, false, true, unitPos), 
              new SingleTarget(!model.player1Turn, true, false, FieldPosition.NullObject));
          ProcessTriggers(false, model, TriggerType.HeroAttacked, log, new SingleTarget(model.player1Turn, false, true, unitPos), 
              new SingleTarget(!model.player1Turn, true, false, FieldPosition.NullObject));

          if (model.isGameOver)
          {
            return;
          }
        }
        else // unit
        {
          // move attack back
          currentUnitPos = current0Pos.column - 1;

          // Against a unit the attacker goes to k-1 for enemy column k. A column-0 attacker
          // hitting enemy column 0 gets -1, which is its own spot, so it does not move. A second
          // strike on the same target adds no move either, since previousUnitPos is updated.
          if (unit.combatType == UnitCombatType.Melee && currentUnitPos - previousUnitPos != 0)
          {
            if (log != null)
            {
              log.AddLog(new BattleLogEvent(BattleEventType.UnitMovesToAttack, currentUnitPos - previousUnitPos, model.player1Turn, unitPos, new FieldPosition(unitPos.row, currentUnitPos)));
            }
          }

          previousUnitPos = currentUnitPos;

          // The defensive checks run in the order Flying, DivineShield, Block. Flying turns a
          // melee strike into a logged miss with 0 damage. Once the value is 0, DivineShield and
          // Block leave it as it is, but DamageUnit still removes a DivineShield that is present.
          UnitAbility unitFlyingAbility = UnitInfo.GetAbility(current0Unit, UnitAbilityType.Flying);
          UnitAbility unitAbilityDivineShield = UnitInfo.GetAbility(current0Unit, UnitAbilityType.DivineShield);
          UnitAbility unitAbilityBlock = UnitInfo.GetAbility(current0Unit, UnitAbilityType.Block);

          ApplySpecialAbilityOnAttackUnit(unitFlyingAbility, model, log, unit, current0Unit, unitPos, current0Pos, null, ref attackValue);
          ApplySpecialAbilityOnAttackUnit(unitAbilityDivineShield, model, log, unit, current0Unit, unitPos, current0Pos, null, ref attackValue);

          int backupAttackValueBeforeBlock = attackValue;
          ApplySpecialAbilityOnAttackUnit(unitAbilityBlock, model, log, unit, current0Unit, unitPos, current0Pos, null, ref attackValue);

          // the shown blocked value is capped at 10
          int blockedValue = backupAttackValueBeforeBlock - attackValue;
          // Example: attack 15 against Block 12 deals 3. Twelve points were stopped, but the Block
          // event reports 10.
          if (blockedValue > 10)
          {
            blockedValue = 10;
          }

          if (log != null)
          {
            if (unit.combatType == UnitCombatType.Ranged && unit.soundsData.rangedAttackSound != UnitRangedAttackSoundType.None)
            {
              log.AddLog(new BattleLogEvent(BattleEventType.UnitRangedAttackSound, (int) unit.soundsData.rangedAttackSound,
                  model.player1Turn, FieldPosition.NullObject, FieldPosition.NullObject));
            }

            log.AddLog(new BattleLogEvent(BattleEventType.UnitAttacks, 0, model.player1Turn, unitPos,
                unit.combatType == UnitCombatType.Ranged ? current0Pos : FieldPosition.NullObject, attackCount == 1 ? 0 : iter + 1));

            log.AddLog(new BattleLogEvent(BattleEventType.UnitAttacksSound, (int) unit.soundsData.attackSound,
                model.player1Turn, FieldPosition.NullObject, FieldPosition.NullObject, (int) current0Unit.soundsData.hitSound,
                0, null, unit.soundsData.attackSoundSpecial));

            // The Block event is logged on the defender's side only when something was actually
            // stopped.
            if (unitAbilityBlock != null && blockedValue > 0)
            {
              log.AddLog(new BattleLogEvent(BattleEventType.UnitUsesAbility, 0, !model.player1Turn, current0Pos,
                  FieldPosition.NullObject, 0, blockedValue, null, "Block"));
            }
          }

          // we wait until the unit will be damaged to display divine shield visual effect in the battle controller

          // use ability
          UnitAbility unitAbilityPoison = UnitInfo.GetAbility(unit, UnitAbilityType.PoisonAttack);
          UnitAbility unitAbilityVampirism = UnitInfo.GetAbility(unit, UnitAbilityType.Vampirism);
          // unitAbilityAdditionalStrike already applied above - before AttackTargetingEngine
          UnitAbility unitAbilityThorns = UnitInfo.GetAbility(current0Unit, UnitAbilityType.Thorns);
          UnitAbility unitAbilitySplashDamage = UnitInfo.GetAbility(unit, UnitAbilityType.SplashDamage);
          UnitAbility unitAbilityPiercingDamage = UnitInfo.GetAbility(unit, UnitAbilityType.PiercingDamage);

          // A shared sequence is created only for splash or piercing attackers. The main hit and
          // the extra hits then carry the same BattleLogEventSequence.
          BattleLogEventSequence damageEventSequence = null;
          if (unitAbilitySplashDamage != null || unitAbilityPiercingDamage != null)
          {
            damageEventSequence = new BattleLogEventSequence();
          }

          // Main damage comes first. The attacker's abilities follow in the order poison,
          // vampirism, splash, piercing, and the defender's thorns come last. Poison attaches only
          // to a target that survived. Vampirism heals a fixed amount, even when the strike was a
          // Flying miss.
          DamageUnit(model, log, current0Unit, !model.player1Turn, current0Pos, attackValue, damageEventSequence);
          ApplySpecialAbilityOnAttackUnit(unitAbilityPoison, model, log, unit, current0Unit,
              unitPos, current0Pos, damageEventSequence, ref attackValue);

          ApplySpecialAbilityOnAttackUnit(unitAbilityVampirism, model, log, unit, current0Unit,
              unitPos, current0Pos, damageEventSequence, ref attackValue);

          ApplySpecialAbilityOnAttackUnit(unitAbilitySplashDamage, model, log, unit, current0Unit, unitPos,
              current0Pos, damageEventSequence, ref attackValue);

          ApplySpecialAbilityOnAttackUnit(unitAbilityPiercingDamage, model, log, unit, current0Unit, unitPos,
              current0Pos, damageEventSequence, ref attackValue);

          ApplySpecialAbilityOnAttackUnit(unitAbilityThorns, model, log, unit, current0Unit, unitPos,
              current0Pos, damageEventSequence, ref attackValue);

          // The death of the main target or of splashed units can fire triggers that end the game.
          if (model.isGameOver)
          {
            return;
          }

          // UnitAttacked triggers use the attacker's cell as source and the defender's cell as
          // target, with player 1's side first. The defender's cell may already be empty if the
          // hit killed it.
          ProcessTriggers(true, model, TriggerType.UnitAttacked, log, new SingleTarget(model.player1Turn, false, true, unitPos),
              new SingleTarget(!model.player1Turn, false, true, current0Pos));
          ProcessTriggers(false, model, TriggerType.UnitAttacked, log, new SingleTarget(model.player1Turn, false, true, unitPos),
              new SingleTarget(!model.player1Turn, false, true, current0Pos));

          if (model.isGameOver)
          {
            return;
          }
        }
      }

      // withdrawal
      if (unit.currentHp > 0 && unit.combatType == UnitCombatType.Melee && previousUnitPos + unitPos.column + 1 != 0)
      {
        // A surviving melee unit that moved walks back by its total offset from home. A column-1
        // unit (-2) that ended at the hero (2) moves back 4. The sum previousUnitPos + column + 1
        // is zero only if the unit never left its own spot.
        if (log != null)
        {
          log.AddLog(new BattleLogEvent(BattleEventType.UnitMovesBack, previousUnitPos + unitPos.column + 1, model.player1Turn, unitPos));
        }
      }
    }

    /// <summary>
    /// Damages one hero. A DivineShield ability cancels the whole hit and is removed even when the
    /// damage is already 0. HP is not clamped and may go negative. At 0 or below the game ends with
    /// the other side as winner. The two branches differ only in which hero and which winner value
    /// they use.
    /// </summary>
    private static void DamageHero(GameModel model, bool player1HeroDamaged, int damage,
        BattleLogging log, BattleLogEventSequence damageEventSequence = null, string attackSpecialAnimationEffect = "")
    {
      if (player1HeroDamaged)
      {
        //divine shield - hero
        UnitAbility divineShield = Hero.GetAbility(model.player1Hero, UnitAbilityType.DivineShield);
        if (divineShield != null)
        {
          damage = 0;
          Hero.RemoveAbility(model.player1Hero, (int) UnitAbilityType.DivineShield);
          if (log != null)
          {
            log.AddLog(new BattleLogEvent(BattleEventType.HeroLoosesAbility, (int) UnitAbilityType.DivineShield, player1HeroDamaged,
                FieldPosition.NullObject, FieldPosition.NullObject, 1));
          }
        }

        model.player1Hero.currentHp -= damage;

        if (log != null && damage > 0)
        {
          if (model.player1Hero.isUnit)
          {
            UnitInfo unitHero = BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, model.player1Hero.id);
            log.AddLog(new BattleLogEvent(BattleEventType.UnitDamagedSound, (int) unitHero.race * 2 + (unitHero.soundsData.boySounds ? 0 : 1),
                model.player1Turn, FieldPosition.NullObject, FieldPosition.NullObject, 0, 0, null, unitHero.soundsData.damagedSoundSpecial));
          }
          else
          {
            log.AddLog(new BattleLogEvent(BattleEventType.UnitDamagedSound, (int) model.player1Hero.race,
                model.player1Turn, FieldPosition.NullObject, FieldPosition.NullObject, 1));
          }

          log.AddLog(new BattleLogEvent(BattleEventType.HeroDamaged, damage, true, FieldPosition.NullObject, FieldPosition.NullObject, 0, 0, damageEventSequence, attackSpecialAnimationEffect));
        }

        // Game over is set here, not by callers, which check model.isGameOver after calling.
        if (model.player1Hero.currentHp <= 0)
        {
          model.isGameOver = true;
          model.player1Wins = false;
        }
      }
      else
      {
        //divine shield
        UnitAbility divineShield = Hero.GetAbility(model.player2Hero, UnitAbilityType.DivineShield);
        if (divineShield != null)
        {
          damage = 0;
          Hero.RemoveAbility(model.player2Hero, (int) UnitAbilityType.DivineShield);
          if (log != null)
          {
            log.AddLog(new BattleLogEvent(BattleEventType.HeroLoosesAbility, (int) UnitAbilityType.DivineShield, player1HeroDamaged,
                FieldPosition.NullObject, FieldPosition.NullObject, 1));
          }
        }

        model.player2Hero.currentHp -= damage;

        if (log != null && damage > 0)
        {
          if (model.player2Hero.isUnit)
          {
            UnitInfo unitHero = BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, model.player2Hero.id);
            log.AddLog(new BattleLogEvent(BattleEventType.UnitDamagedSound, (int) unitHero.race * 2 + (unitHero.soundsData.boySounds ? 0 : 1),
                model.player1Turn, FieldPosition.NullObject, FieldPosition.NullObject, 0, 0, null, unitHero.soundsData.damagedSoundSpecial));
          }
          else
          {
            log.AddLog(new BattleLogEvent(BattleEventType.UnitDamagedSound, (int)model.player2Hero.race,
                model.player1Turn, FieldPosition.NullObject, FieldPosition.NullObject, 1));
          }

          log.AddLog(new BattleLogEvent(BattleEventType.HeroDamaged, damage, false, FieldPosition.NullObject, FieldPosition.NullObject, 0, 0, damageEventSequence, attackSpecialAnimationEffect));
        }

        if (model.player2Hero.currentHp <= 0)
        {
          model.isGameOver = true;
          model.player1Wins = true;
        }
      }
    }

    /// <summary>
    /// Places a unit for one side and then runs the entry steps in this order: grid write, spawn
    /// and stat events, a DisposableBoost rune under the cell, the DivineShield display, the new
    /// unit's auras spreading, existing auras reaching the new unit, and finally
    /// UnitEnterBattlefield triggers for player 1's side and then player 2's. A cell that cannot
    /// take the unit makes the call do nothing.
    /// </summary>
    private static void SummonUnit(GameModel model, bool player1Summons, UnitInfo unit,
        FieldPosition unitPos, BattleLogging log,
        BattleLogEventSequence eventSequence = null, bool useVisualEffect = true)
    {
      if (!GameModel.CanUnitBePlaced(model, unit.combatType, unitPos, player1Summons))
      {
        return;
      }

      GameModel.SetUnit(model, unit, player1Summons, unitPos);

      // hasThorns and hasBlock are passed as the two extra values of the SetUnitHp event.
      int hasThorns = UnitInfo.GetAbility(unit, UnitAbilityType.Thorns) != null ? 3 : 0;
      int hasBlock = UnitInfo.GetAbility(unit, UnitAbilityType.Block) != null ? 2 : 0;

      if (log != null)
      {
        log.AddLog(new BattleLogEvent(BattleEventType.SpawnUnit, unit.id, player1Summons,
            unitPos, FieldPosition.NullObject, useVisualEffect ? 1 : 0, 0, eventSequence, unit.customSpawnAnimation));
        log.AddLog(new BattleLogEvent(BattleEventType.SetUnitHp, unit.baseHp, player1Summons,
            unitPos, FieldPosition.NullObject, hasThorns, hasBlock, eventSequence));
        log.AddLog(new BattleLogEvent(BattleEventType.SetUnitLevel, unit.level, player1Summons, unitPos));

        if (unit.combatType != UnitCombatType.Building)
        {
          // Only one attack marker is reported, taken in the priority order piercing, splash,
          // poison, vampirism, additional strike. A unit with none of them reports 0.
          int hasAdditionalStrikeVampirismOrPoison = UnitInfo.GetAbility(unit, UnitAbilityType.PiercingDamage) != null ?
            12 : (UnitInfo.GetAbility(unit, UnitAbilityType.SplashDamage) != null ? 13 :
              (UnitInfo.GetAbility(unit, UnitAbilityType.PoisonAttack) != null ? 8 :
                (UnitInfo.GetAbility(unit, UnitAbilityType.Vampirism) != null ? 6 :
                  (UnitInfo.GetAbility(unit, UnitAbilityType.AdditionalStrike) != null ? 5 : 0))));
          log.AddLog(new BattleLogEvent(BattleEventType.SetUnitAttack, unit.baseAttack, player1Summons,
              unitPos, FieldPosition.NullObject, (int) unit.combatType, hasAdditionalStrikeVampirismOrPoison, eventSequence));
        }
      }

      // a boost rune could be below the summoned unit - apply it
      RuneInfo runeUnder = GameModel.GetRune(model, player1Summons, unitPos);
      // A boost rune acts the moment a unit lands on it and is used up in ApplyRuneEffect.
      // Pentagramm runes are left to the start-of-turn pass.
      if (runeUnder != null && runeUnder.type == RuneType.DisposableBoost)
      {
        ApplyRuneEffect(model, player1Summons, unitPos, log);
      }

      //special abilities - active
      // defence bonus
      if (UnitInfo.GetAbility(unit, UnitAbilityType.DivineShield) != null && log != null)
      {
        log.AddLog(new BattleLogEvent(BattleEventType.UnitGetsAbility, (int) UnitAbilityType.DivineShield,
            player1Summons, unitPos, FieldPosition.NullObject, 1));
      }

      // aura summon - in any case (trigger, start of turn, summon or move) - we check
      // player's own units and opponent's units - so they are always going to be symmetric
      List<UnitAbility> permanentBonusesList = UnitInfo.GetPermanentBonuses(unit);

      // Each permanent bonus of the new unit is passed to the permanent effects manager before
      // ProcessUnitSummonOrSilence lets the effects already on the field reach the new unit.
      foreach (UnitAbility bonus in permanentBonusesList)
      {
        PermanentEffectsManager.ProcessEffectOwnerSummon(model.permanentEffectsManager,
            model, log, new SingleTarget(player1Summons, false, true, unitPos), bonus);
      }

      PermanentEffectsManager.ProcessUnitSummonOrSilence(model.permanentEffectsManager,
          model, log, new SingleTarget(player1Summons, false, true, unitPos));

      // trigger
      ProcessTriggers(true, model, TriggerType.UnitEnterBattlefield, log, new SingleTarget(player1Summons, false, true, unitPos), new SingleTarget());
      ProcessTriggers(false, model, TriggerType.UnitEnterBattlefield, log, new SingleTarget(player1Summons, false, true, unitPos), new SingleTarget());

      if (model.isGameOver)
      {
        return;
      }
    }

    /// <summary>
    /// Writes the rune with GameModel.SetRune. The logged event type separates DisposableBoost
    /// runes from every other rune type.
    /// </summary>
    private static void SummonRune(GameModel model, bool player1Summons, RuneInfo rune,
        FieldPosition runePos, BattleLogging log, BattleLogEventSequence eventSequence = null)
    {
      GameModel.SetRune(model, rune, player1Summons, runePos);

      if (log != null)
      {
        log.AddLog(new BattleLogEvent(rune.type == RuneType.DisposableBoost ? BattleEventType.SpawnRune : BattleEventType.SpawnPermanentRune,
            (int) rune.abilityType, player1Summons, runePos, FieldPosition.NullObject, rune.runeNumericValue, 0, eventSequence));
      }
    }

    /// <summary>
    /// Gives the unit standing on a rune an ability of the rune's type and value, and needs both
    /// unit and rune present. Attack abilities are not given to buildings, yet a DisposableBoost
    /// rune is still used up. If a negative HpBonus leaves HP at 0 or below, the unit dies before
    /// the rune is removed.
    /// </summary>
    private static void ApplyRuneEffect(GameModel model, bool player1Rune, 
        FieldPosition runePos, BattleLogging log)
    {
      RuneInfo rune = GameModel.GetRune(model, player1Rune, runePos);
      UnitInfo unit = GameModel.GetUnit(model, player1Rune, runePos);

      if (unit == null || rune == null)
      {
        return;
      }

      UnitAbility newAbilityForCardOnTop = new UnitAbility(rune.abilityType.ToString(), rune.abilityType, 
          (int) rune.abilityType, rune.runeNumericValue);

      // attack related runes do not affect buildings
      bool isInvalid = ((newAbilityForCardOnTop.abilityType == UnitAbilityType.AdditionalStrike ||
      newAbilityForCardOnTop.abilityType == UnitAbilityType.AttackBonus ||
      newAbilityForCardOnTop.abilityType == UnitAbilityType.PiercingDamage ||
      newAbilityForCardOnTop.abilityType == UnitAbilityType.PoisonAttack ||
      newAbilityForCardOnTop.abilityType == UnitAbilityType.SplashDamage ||
      newAbilityForCardOnTop.abilityType == UnitAbilityType.Vampirism) 
      && unit.combatType == UnitCombatType.Building);

      if (!isInvalid)
      {
        // The int returned by UnitInfo.AddAbility is passed on as the extra value of the
        // UnitGetsAbility event.
        int wasAbilityAdded = UnitInfo.AddAbility(unit, newAbilityForCardOnTop);

        if (log != null)
        {
          log.AddLog(new BattleLogEvent(BattleEventType.UnitGetsAbility, (int) rune.abilityType,
              player1Rune, runePos, FieldPosition.NullObject, wasAbilityAdded));
        }
      }

      // damage can kill the unit
      if (newAbilityForCardOnTop.abilityType == UnitAbilityType.HpBonus && newAbilityForCardOnTop.numericValue < 0
          && unit.currentHp <= 0)
      {
        ProcessUnitDeath(model, log, unit, player1Rune, runePos);
      }

      if (rune.type == RuneType.DisposableBoost)
      {
        // Only DisposableBoost runes are cleared from the grid after use.
        GameModel.SetRune(model, null, player1Rune, runePos);

        if (log != null)
        {
          log.AddLog(new BattleLogEvent(BattleEventType.DestroyRune, (int) rune.abilityType, player1Rune, runePos));
        }
      }
    }

    /// <summary>
    /// Applies one ability of the defending hero to a unit's strike, changing attackValue through
    /// ref. A null ability is ignored. DivineShield and Block act only on a positive value, and
    /// Block subtracts its value but leaves at least 1. Thorns hits a melee attacker back with its
    /// value. Other ability types do nothing here.
    /// </summary>
    private static void ApplySpecialAbilityOnAttackHero(UnitAbility ability, GameModel model, BattleLogging log,
        UnitInfo unit, Hero attackedHero, FieldPosition unitPos, ref int attackValue)
    {
      if (ability == null)
      {
        return;
      }

      switch (ability.abilityType)
      {
        case UnitAbilityType.DivineShield:
          if (attackValue <= 0)
          {
            return;
          }

          attackValue = 0;
          break;
        case UnitAbilityType.Block:
          if (attackValue <= 0)
          {
            return;
          }

          attackValue -= ability.numericValue;
          if (attackValue <= 0)
          {
            attackValue = 1;
          }
          break;
        case UnitAbilityType.Thorns:
          if (unit.combatType != UnitCombatType.Melee)
          {
            return;
          }

          // The thorn damage goes to the attacker on the side that is on turn, at its own cell,
          // and can kill it.
          DamageUnit(model, log, unit, model.player1Turn, unitPos, ability.numericValue);
          break;
        default:
          break;
      }
    }

    /// <summary>
    /// Resolves one ability during a strike of one unit on another, changing attackValue through
    /// ref where needed. ProcessAttack calls it before the damage for Flying, DivineShield and
    /// Block, and after it for the rest. The sequence argument groups splash and piercing hits with
    /// the main hit.
    /// </summary>
    private static void ApplySpecialAbilityOnAttackUnit(UnitAbility ability, GameModel model, BattleLogging log,
        UnitInfo unit, UnitInfo attackedUnit, FieldPosition unitPos, FieldPosition targetPos,
        BattleLogEventSequence battleLogEventSequence, ref int attackValue)
    {
      if (ability == null)
      {
        return;
      }

      switch (ability.abilityType)
      {
        case UnitAbilityType.Flying:
          // Flying only dodges melee attackers. Ranged attackers hit flyers normally.
          if (unit.combatType != UnitCombatType.Melee)
          {
            return;
          }

          attackValue = 0;
          if (log != null)
          {
            log.AddLog(new BattleLogEvent(BattleEventType.UnitMissesOnAttack, 0, model.player1Turn, unitPos, FieldPosition.NullObject));
          }
          break;
        case UnitAbilityType.DivineShield:
          if (attackValue <= 0)
          {
            return;
          }

          attackValue = 0;
          break;
        case UnitAbilityType.Block:
          if (attackValue <= 0)
          {
            return;
          }

          attackValue -= ability.numericValue;
          if (attackValue <= 0)
          {
            attackValue = 1;
          }
          break;
        case UnitAbilityType.PoisonAttack:
          // Poison is not attached to a target that the main hit has already killed.
          if (attackedUnit.currentHp <= 0)
          {
            return;
          }

          UnitInfo.AddAbility(attackedUnit, new UnitAbility(UnitAbilityType.Poisoned.ToString(), UnitAbilityType.Poisoned,
              abilityId: (int) UnitAbilityType.Poisoned, numericValue: ability.numericValue));

          if (log != null)
          {
            log.AddLog(new BattleLogEvent(BattleEventType.UnitBecomesPoisoned, (int) UnitAbilityType.Poisoned, !model.player1Turn, targetPos, FieldPosition.NullObject));
          }
          break;
        case UnitAbilityType.Vampirism:
          // Vampirism heals the attacker by the ability value, capped at max HP. For example, 4 of
          // 6 HP with Vampirism 3 becomes 6 and logs 2. Heal triggers fire only if HP actually
          // rose.
          int hpMaximum = UnitInfo.GetMaxHp(unit);
          int unitHpBeforeVampirism = unit.currentHp;

          unit.currentHp = (unit.currentHp + ability.numericValue > hpMaximum) ? hpMaximum : (unit.currentHp + ability.numericValue);

          if (unitHpBeforeVampirism < unit.currentHp)
          {
            if (log != null)
            {
              log.AddLog(new BattleLogEvent(BattleEventType.UnitGetsHealed, (unit.currentHp - unitHpBeforeVampirism), model.player1Turn, unitPos, FieldPosition.NullObject));
            }

            SingleTarget healedUnit = new SingleTarget(model.player1Turn, false, true, unitPos);
            // ability heal trigger - hero first
            ProcessTriggers(true, model, TriggerType.AbilityActivated, log, 
                healedUnit, new SingleTarget(), "Heal");
            ProcessTriggers(false, model, TriggerType.AbilityActivated, log, 
                healedUnit, new SingleTarget(), "Heal");
          }
          break;
        case UnitAbilityType.Thorns:
          // Thorns returns damage only to melee attackers. The ThornsRight or ThornsLeft animation
          // depends on which side is on turn.
          if (unit.combatType != UnitCombatType.Melee)
          {
            return;
          }

          if (log != null)
          {
            // uses thorns animation - slightly different for left and right units
            log.AddLog(new BattleLogEvent(BattleEventType.UnitUsesAbility,
                0, !model.player1Turn, targetPos, FieldPosition.NullObject, 0, 0, null,
                model.player1Turn ? "ThornsRight" : "ThornsLeft"));
          }
          DamageUnit(model, log, unit, model.player1Turn, unitPos, ability.numericValue);
          break;
        case UnitAbilityType.SplashDamage:
          // Splash hits the eight cells around the target in the defender's grid, not the target
          // itself. A target at row 1, column 0 splashes (0,0), (0,1), (1,1), (2,0) and (2,1).
          for (int row = 0; row < 4; ++row)
          {
            for (int column = 0; column < 3; ++column)
            {
              if ((Math.Abs(targetPos.row - row) == 0 && Math.Abs(targetPos.column - column) == 1)
                  || (Math.Abs(targetPos.row - row) == 1 && Math.Abs(targetPos.column - column) <= 1))
              {
                FieldPosition pos = new FieldPosition(row, column);
                UnitInfo unitSplashed = GameModel.GetUnit(model, !model.player1Turn, pos);

                if (unitSplashed != null)
                {
                  DamageUnit(model, log, unitSplashed, !model.player1Turn, pos, ability.numericValue, battleLogEventSequence);
                }
              }
            }
          }
          break;
        case UnitAbilityType.PiercingDamage:
          FieldPosition piercedPos;

          // Piercing hits every unit behind the target in the same row, so a target in column 0
          // also damages the units in columns 1 and 2.
          for (int column = targetPos.column + 1; column < 3; ++column)
          {
            piercedPos = new FieldPosition(targetPos.row, column);
            UnitInfo unitPierced = GameModel.GetUnit(model, !model.player1Turn, piercedPos);

            if (unitPierced != null)
            {
              DamageUnit(model, log, unitPierced, !model.player1Turn, piercedPos, ability.numericValue, battleLogEventSequence);
            }
          }
          break;
        default:
          break;
      } // end switch

    } // end of function

    /// <summary>
    /// Handles the upkeep abilities of one unit: Regeneration heals by its value up to max HP and
    /// fires Heal triggers only on a real gain, and Poisoned logs the poison and deals its value
    /// through DamageUnit. Start of turn calls it for poison and end of turn for regeneration, and
    /// a null ability is ignored.
    /// </summary>
    private static void ApplySpecialSingleUnitAbility(UnitAbility ability, GameModel model, BattleLogging log,
        bool player1Unit, UnitInfo unit, FieldPosition unitPos)
    {
      if (ability == null)
      {
        return;
      }
      switch (ability.abilityType)
      {
        case UnitAbilityType.Regeneration:
          int hpMaximum = UnitInfo.GetMaxHp(unit);
          int unitHpBeforeRegen = unit.currentHp;

          unit.currentHp = (unit.currentHp + ability.numericValue > hpMaximum) ? hpMaximum : (unit.currentHp + ability.numericValue);

          if (unitHpBeforeRegen < unit.currentHp)
          {
            if (log != null)
            {
              log.AddLog(new BattleLogEvent(BattleEventType.UnitGetsHealed, (unit.currentHp - unitHpBeforeRegen), player1Unit, unitPos, FieldPosition.NullObject));
            }

            SingleTarget healedUnit = new SingleTarget(player1Unit, false, true, unitPos);
            // ability heal trigger
            ProcessTriggers(true, model, TriggerType.AbilityActivated, log, healedUnit, new SingleTarget(), "Heal");
            ProcessTriggers(false, model, TriggerType.AbilityActivated, log, healedUnit, new SingleTarget(), "Heal");
          }
          break;
        case UnitAbilityType.Poisoned:
          if (log != null)
          {
            log.AddLog(new BattleLogEvent(BattleEventType.UnitDamagedByPoison, 0, player1Unit, unitPos, FieldPosition.NullObject));
          }
          DamageUnit(model, log, unit, player1Unit, unitPos, ability.numericValue);
          break;
        default:
          break;
      } // end switch
    } // end of function


    /// <summary>
    /// DivineShield absorbs the whole hit and is removed, whatever the damage value. HP left at 0
    /// or below leads to ProcessUnitDeath. Otherwise the sound and damage events are logged only if
    /// the damage is positive. For example, 3 HP taking 3 dies, while with a shield the unit takes
    /// 0 and keeps 3.
    /// </summary>
    private static void DamageUnit(GameModel model, BattleLogging log, 
        UnitInfo unitDamaged, bool player1Unit, FieldPosition unitPos, 
        int damage, BattleLogEventSequence eventSequence = null,
        string hasOwnAnimation = "")
    {
      UnitAbility divineShield = UnitInfo.GetAbility(unitDamaged, UnitAbilityType.DivineShield);
      if (divineShield != null)
      {
        damage = 0;
        UnitInfo.RemoveAbility(unitDamaged, (int) UnitAbilityType.DivineShield);
        if (log != null)
        {
          log.AddLog(new BattleLogEvent(BattleEventType.UnitLoosesAbility, (int) UnitAbilityType.DivineShield,
              player1Unit, unitPos, FieldPosition.NullObject, 1));
        }
        // visual effect is inside the controller for attack event in case we damage the main attack target
      }

      unitDamaged.currentHp -= damage;

      if (unitDamaged.currentHp <= 0)
      {
        ProcessUnitDeath(model, log, unitDamaged, player1Unit, unitPos, eventSequence, hasOwnAnimation);
        if (model.isGameOver)
        {
          return;
        }
      }
      else if (log != null && damage > 0)
      {
        log.AddLog(new BattleLogEvent(BattleEventType.UnitDamagedSound, 
            (int) unitDamaged.race * 2 + (unitDamaged.soundsData.boySounds ? 0 : 1),
            model.player1Turn, FieldPosition.NullObject, FieldPosition.NullObject, 0, 0, null, unitDamaged.soundsData.damagedSoundSpecial));
        log.AddLog(new BattleLogEvent(BattleEventType.UnitDamaged, damage, player1Unit, unitPos, FieldPosition.NullObject, 0, 0, eventSequence, hasOwnAnimation));
      }
    } // end of function

    /// <summary>
    /// The unit is removed from its grid first, so later targeting and ProcessTriggers no longer
    /// see it. Because of that, the dead unit's own UnitDeath triggers run separately through
    /// ProcessOneUnitTriggers at its old cell. After that the UnitDeath triggers of the heroes and
    /// remaining units of player 1's side and then player 2's side run.
    /// </summary>
    private static void ProcessUnitDeath(GameModel model, BattleLogging log, UnitInfo unit, 
        bool player1Unit, FieldPosition unitPos, BattleLogEventSequence eventSequence = null, 
        string attackSpecialAnimationEffect = "")
    {
      GameModel.SetUnit(model, null, player1Unit, unitPos);

      if (log != null)
      {
        log.AddLog(new BattleLogEvent(BattleEventType.UnitDeathSound, (int)unit.race * 2 + (unit.soundsData.boySounds ? 0 : 1),
            model.player1Turn, FieldPosition.NullObject, FieldPosition.NullObject, 0, 0, null, unit.soundsData.deathSoundSpecial));
        log.AddLog(new BattleLogEvent(BattleEventType.UnitDies, 0, player1Unit, unitPos, FieldPosition.NullObject, 0, 0, eventSequence, attackSpecialAnimationEffect));
      }

      // aura removal on death
      List<UnitAbility> permanentBonusesList = UnitInfo.GetPermanentBonuses(unit);

      // ProcessEffectOwnerDieOrSilence is called once for each permanent bonus the unit had, with
      // the dead unit's cell as owner. A unit without such bonuses makes no call.
      for (int i = 0; i < permanentBonusesList.Count; i++)
      {
        PermanentEffectsManager.ProcessEffectOwnerDieOrSilence(model.permanentEffectsManager,
            model, log, new SingleTarget(player1Unit, false, true, unitPos));
      }

      // trigger
      ProcessOneUnitTriggers(
          player1Unit, model, TriggerType.UnitDeath, log,
          new SingleTarget(player1Unit, false, true, unitPos), 
          new SingleTarget(), unitPos, unit); 
      ProcessTriggers(true, model, TriggerType.UnitDeath, log, 
          new SingleTarget(player1Unit, false, true, unitPos), new SingleTarget());  
      ProcessTriggers(false, model, TriggerType.UnitDeath, log, 
          new SingleTarget(player1Unit, false, true, unitPos), new SingleTarget());
    }

    /// <summary>
    /// This is the common path for spells, triggers and start bonuses: check the condition, resolve
    /// targets, optionally log one ability animation, apply the effect to each target, and then
    /// fire AbilityActivated triggers (player 1's side first) for the effect tag, plus once more
    /// with "Heal" for heal effects. With no targets nothing is applied and no activation triggers
    /// fire.
    /// </summary>
    public static void ApplyGeneralAbilityEffect(GameModel model, AbilityEffect effect, 
        BattleLogging log, SingleTarget spellOrAbilitySource, SingleTarget triggerOrSpellTarget, 
        SingleTarget triggerSource, int abilityAnimation = -1, 
        bool useVisualEffects = true, string hasOwnAnimation = "", string additionalGlobalAnimation = "")
    {
      if (!CheckEffectCondition(model, effect, spellOrAbilitySource, triggerOrSpellTarget, triggerSource))
      {
        return;
      }
      // ProcessTargeting also stores its last result in model.lastTarget, which later effects can
      // reuse through TargetingType.LastTarget.
      List<SingleTarget> targets = ProcessTargeting(model, effect.target, spellOrAbilitySource, triggerOrSpellTarget, triggerSource);

      BattleLogEventSequence eventSequence = null;
      //animationEventSequence
      if (effect.animationEventSequence && targets.Count > 1)
      {
        // Effects flagged animationEventSequence share one sequence only when they hit more than
        // one target.
        eventSequence = new BattleLogEventSequence();
      }

      // special damage effects - if the effectValueMultiplicationTargeting is not set or it is nullObject targeting
      if (effect.effectValueMultiplicationTargeting == null || effect.effectValueMultiplicationTargeting.mainTarget == MainTarget.None)
      {
        // first play the animation, then all events for the spell
        if (targets.Count > 0 && log != null && abilityAnimation > 0)
        {
          // The animation number must be positive, so the default -1 and 0 log nothing. The extra
          // value is -1 when a global animation name is attached.
          log.AddLog(new BattleLogEvent(BattleEventType.UnitUsesAbility, abilityAnimation,
              spellOrAbilitySource.belongsToPlayer1, spellOrAbilitySource.position, FieldPosition.NullObject,
              additionalGlobalAnimation != string.Empty ? -1 : 0, 0, null, additionalGlobalAnimation));
        }

        foreach (SingleTarget target in targets)
        {
          ApplyGeneralEffectToSingleTarget(model, target, effect, log, eventSequence, useVisualEffects, hasOwnAnimation);
        }

        if (targets.Count > 0 && effect.effectTag != string.Empty)
        {
          // ability heal trigger - hero check is inside the method
          ProcessTriggers(true, model, TriggerType.AbilityActivated, log, spellOrAbilitySource, new SingleTarget(), effect.effectTag);
          ProcessTriggers(false, model, TriggerType.AbilityActivated, log, spellOrAbilitySource, new SingleTarget(), effect.effectTag);
        }

        if (targets.Count > 0 && effect.effectType == AbilityEffectType.Heal)
        {
          // ability heal trigger - hero check is inside the method
          ProcessTriggers(true, model, TriggerType.AbilityActivated, log, spellOrAbilitySource, new SingleTarget(), "Heal");
          ProcessTriggers(false, model, TriggerType.AbilityActivated, log, spellOrAbilitySource, new SingleTarget(), "Heal");
        }
      }
      else
      {
        // calculate the multiplicator for the effect value. Targeting could have more targets as main targets
        List<SingleTarget> effectValueTargets = ProcessTargeting(model, effect.effectValueMultiplicationTargeting,
            spellOrAbilitySource, triggerOrSpellTarget, triggerSource);

        // In the scaled variant, the value is multiplied by the number of targets the
        // multiplication targeting finds: 2 damage with 3 matching allies becomes 6. The new
        // effect has no multiplication targeting of its own. A product of 0 skips everything, even
        // the animation and triggers. This targeting runs after the main one, so model.lastTarget
        // ends as its last counted target.
        AbilityEffect effectWithMultipliedValue = new AbilityEffect(effect.effectName, effect.effectType,
            effect.effectIdValue, effect.effectNumericValue * effectValueTargets.Count,
            effect.effectDuration, effect.target, Targeting.NullObject, effect.effectTag);

        if (effectWithMultipliedValue.effectNumericValue != 0)
        {
          if (targets.Count > 0 && log != null && abilityAnimation > 0)
          {
            log.AddLog(new BattleLogEvent(BattleEventType.UnitUsesAbility, abilityAnimation,
                spellOrAbilitySource.belongsToPlayer1, spellOrAbilitySource.position, FieldPosition.NullObject,
                additionalGlobalAnimation != string.Empty ? -1 : 0, 0, null, additionalGlobalAnimation));
          }

          foreach (SingleTarget target in targets)
          {
            ApplyGeneralEffectToSingleTarget(model, target, effectWithMultipliedValue, log, eventSequence, useVisualEffects, hasOwnAnimation);
          }

          if (targets.Count > 0 && effect.effectTag != string.Empty)
          {
            // ability heal trigger - hero check is inside the method
            ProcessTriggers(true, model, TriggerType.AbilityActivated, log, spellOrAbilitySource, new SingleTarget(), effect.effectTag);
            ProcessTriggers(false, model, TriggerType.AbilityActivated, log, spellOrAbilitySource, new SingleTarget(), effect.effectTag);
          }

          if (targets.Count > 0 && effect.effectType == AbilityEffectType.Heal)
          {
            // ability heal trigger - hero check is inside the method
            ProcessTriggers(true, model, TriggerType.AbilityActivated, log, spellOrAbilitySource, new SingleTarget(), "Heal");
            ProcessTriggers(false, model, TriggerType.AbilityActivated, log, spellOrAbilitySource, new SingleTarget(), "Heal");
          }
        }
      }
    }

    /// <summary>
    /// Applies one effect to one resolved target. The target is a unit when target.isUnit is set,
    /// looked up on the grid again now. It is a hero when target.isHero is set. Otherwise it is an
    /// empty place, which the summon, rune and transmute cases use. Effects that need a unit or
    /// hero do nothing for other target kinds.
    /// </summary>
    public static void ApplyGeneralEffectToSingleTarget(GameModel model, SingleTarget target,
        AbilityEffect effect, BattleLogging log, BattleLogEventSequence eventSequence = null, 
        bool useVisualEffects = true, string hasOwnAnimation = "")
    {
      // on own animation can be bound to target, even if it derived from the specific related ability
      hasOwnAnimation = effect.hasOwnAnimation ? effect.ownAnimationName : hasOwnAnimation;

      UnitInfo unitTarget = null;
      Hero heroTarget = null;

      if (target.isUnit)
      {
        unitTarget = GameModel.GetUnit(model, target.belongsToPlayer1, target.position);
      }
      else if (target.isHero)
      {
        heroTarget = target.belongsToPlayer1 ? model.player1Hero : model.player2Hero;
      }

      switch (effect.effectType)
      {
        case AbilityEffectType.None:
          break;
        case AbilityEffectType.Kill:
          if (target.isUnit)
          {
            ProcessUnitDeath(model, log, unitTarget, target.belongsToPlayer1, target.position, eventSequence);
          }
          break;
        case AbilityEffectType.Damage:
          if (target.isUnit)
          {
            // The animation name passed on is the effect's or the caller's own animation when
            // there is one, and the effect tag otherwise.
            DamageUnit(model, log, unitTarget, target.belongsToPlayer1, target.position, effect.effectNumericValue, eventSequence, 
                hasOwnAnimation != string.Empty ? hasOwnAnimation : effect.effectTag);
          }
          else if (target.isHero)
          {
            DamageHero(model, target.belongsToPlayer1, effect.effectNumericValue, log, 
                eventSequence, hasOwnAnimation != string.Empty ? hasOwnAnimation : effect.effectTag);
          }
          break;
        case AbilityEffectType.Heal:
          if (target.isUnit)
          {
            int hpMaximum = UnitInfo.GetMaxHp(unitTarget);
            int unitHpBeforeHealing = unitTarget.currentHp;

            // Unit healing is capped at GetMaxHp, and the logged amount is the real gain. For
            // example, 5 of 8 HP healed by 6 ends at 8 and logs 3.
            unitTarget.currentHp = (unitTarget.currentHp + effect.effectNumericValue > hpMaximum) ? hpMaximum : (unitTarget.currentHp + effect.effectNumericValue);

            if (unitHpBeforeHealing < unitTarget.currentHp)
            {
              if (log != null)
              {
                log.AddLog(new BattleLogEvent(BattleEventType.UnitGetsHealed,
                    unitTarget.currentHp - unitHpBeforeHealing, target.belongsToPlayer1,
                    target.position, FieldPosition.NullObject, 0, 0, eventSequence));
              }
            }
          }
          else if (target.isHero)
          {
            // we are don't compare heroHP wiith HP max here
            heroTarget.currentHp = heroTarget.currentHp + effect.effectNumericValue;
            if (log != null)
            {
              log.AddLog(new BattleLogEvent(BattleEventType.HeroGetsHealed, effect.effectNumericValue,
                  target.belongsToPlayer1, FieldPosition.NullObject, FieldPosition.NullObject, 0, 0, eventSequence));
            }
          }
          break;
        case AbilityEffectType.AddAbility:
          // The ability is taken from basic balance data by effectIdValue. The UnitAbility.Copy
          // result gets the effect's value. A non-zero effectDuration replaces its remaining
          // turns, and a nested effect also takes the effect's value.
          UnitAbility abilityToAdd = UnitAbility.Copy(BasicBalanceData.GetUnitAbilityById(BalanceInfo.basicBalanceData, effect.effectIdValue));
          abilityToAdd.numericValue = effect.effectNumericValue;

          // if a duration is specified in the effect - use this value
          if (effect.effectDuration != 0)
          {
            abilityToAdd.abilityRemainingTurns = effect.effectDuration;
          }

          if (abilityToAdd.effect != null && abilityToAdd.effect.effectType != AbilityEffectType.None)
          {
            abilityToAdd.effect.effectNumericValue = effect.effectNumericValue;
          }

          if (target.isUnit)
          {
            // it is not allowed to add attack related ability to buildings
            bool isTriggerAbility = (abilityToAdd.abilityType == UnitAbilityType.AdditionalStrike ||
            abilityToAdd.abilityType == UnitAbilityType.AttackBonus ||
            abilityToAdd.abilityType == UnitAbilityType.PiercingDamage ||
            abilityToAdd.abilityType == UnitAbilityType.PoisonAttack ||
            abilityToAdd.abilityType == UnitAbilityType.SplashDamage ||
            abilityToAdd.abilityType == UnitAbilityType.Vampirism) 
            && unitTarget.combatType == UnitCombatType.Building;

            // Attack-type abilities are refused for buildings, the same as in ApplyRuneEffect.
            // Heroes accept any ability.
            if (!isTriggerAbility)
            {
              int wasAbilityAdded = UnitInfo.AddAbility(unitTarget, abilityToAdd);

              // An ability added with value 0 still takes effect but is not logged.
              if (log != null && effect.effectNumericValue != 0)
              {
                log.AddLog(new BattleLogEvent(BattleEventType.UnitGetsAbility, effect.effectIdValue,
                    target.belongsToPlayer1, target.position, FieldPosition.NullObject, wasAbilityAdded, 0, eventSequence, hasOwnAnimation));
              }

              // hp bonus can kill the unit
              if (abilityToAdd.abilityType == UnitAbilityType.HpBonus && abilityToAdd.numericValue < 0
                  && unitTarget.currentHp <= 0)
              {
                // After a negative HpBonus is added, HP at 0 or below counts as death, the same as
                // in ApplyRuneEffect.
                ProcessUnitDeath(model, log, unitTarget, target.belongsToPlayer1, target.position, eventSequence);
              }
            }
          }
          else if (target.isHero)
          {
            Hero.AddAbility(heroTarget, abilityToAdd);
            if (log != null)
            {
              log.AddLog(new BattleLogEvent(BattleEventType.HeroGetsAbility, effect.effectIdValue, target.belongsToPlayer1,
                target.position, FieldPosition.NullObject, effect.effectNumericValue, 0, eventSequence, hasOwnAnimation));
            }
          }
          break;
        case AbilityEffectType.RemoveAbilities:
          // This is silence. The unit's auras are withdrawn and all its abilities are removed and
          // logged. If its HP is then 0 or below it dies. Otherwise effects on the field are
          // applied to it again, and UnitLoosesAbilities triggers fire for player 1's side and
          // then player 2's.
          if (target.isUnit)
          {
            // unit specific aura removal
            List<UnitAbility> permanentBonusesList = UnitInfo.GetPermanentBonuses(unitTarget);

            foreach (UnitAbility aura in permanentBonusesList)
            {
              PermanentEffectsManager.ProcessEffectOwnerDieOrSilence(model.permanentEffectsManager,
                  model, log, target);
            }

            List<UnitAbility> removedAbilities = UnitInfo.RemoveAllAbilities(unitTarget);

            if (log != null)
            {
              foreach (UnitAbility removedAbility in removedAbilities)
              {
                log.AddLog(new BattleLogEvent(BattleEventType.UnitLoosesAbility, removedAbility.abilityId, target.belongsToPlayer1,
                    target.position, FieldPosition.NullObject, removedAbility.numericValue, 0, eventSequence));
              }
            }

            // check for death
            if (unitTarget.currentHp <= 0)
            {
              ProcessUnitDeath(model, log, unitTarget, target.belongsToPlayer1, target.position, eventSequence);
            }
            else
            {
              // unit aura application
              PermanentEffectsManager.ProcessUnitSummonOrSilence(model.permanentEffectsManager,
                  model, log, target);

              // unit silence trigger
              ProcessTriggers(true, model, TriggerType.UnitLoosesAbilities, log, target, new SingleTarget());
              ProcessTriggers(false, model, TriggerType.UnitLoosesAbilities, log, target, new SingleTarget());
            }
          }
          break;
        case AbilityEffectType.SummonCreature:
          // summon on occupied position or for hero directly is not allowed
          if (!target.isUnit && !target.isHero)
          {
            //copy unit - level set by the effect, all abilities are set by the basic unit data
            if (BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, effect.effectIdValue) == null)
            {
              return;
            }
            // The level comes from effectNumericValue. Per-unit balance data is loaded onto the
            // copy when the unitsBalanceData table has the id, and an unknown id in basic balance
            // data ends the call before anything changes.
            UnitInfo summonedUnit = UnitInfo.DeepCopyFromBasicBalance(BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, effect.effectIdValue));

            summonedUnit.level = effect.effectNumericValue;

            if (BalanceInfo.unitsBalanceData.Units.ContainsKey(effect.effectIdValue))
            {
              UnitInfo.LoadBalanceDataForUnit(summonedUnit, BalanceInfo.unitsBalanceData.Units[effect.effectIdValue]);
            }

            SummonUnit(model, target.belongsToPlayer1, summonedUnit, target.position, 
                log, eventSequence, useVisualEffects);
          }
          break;
        case AbilityEffectType.SummonPentagrammRune:
          // Rune effects use effectIdValue as the rune's ability type and effectNumericValue as
          // its value.
          RuneInfo pentagramm = new RuneInfo(RuneType.Pentagramm, (UnitAbilityType) effect.effectIdValue, effect.effectNumericValue);
          SummonRune(model, target.belongsToPlayer1, pentagramm, target.position, log, eventSequence);
          break;
        case AbilityEffectType.SummonRune:
          RuneInfo boost = new RuneInfo(RuneType.DisposableBoost, (UnitAbilityType)  effect.effectIdValue, effect.effectNumericValue);
          SummonRune(model, target.belongsToPlayer1, boost, target.position, log, eventSequence);
          break;
        // Puts a level-1 unit of the given id on the target cell by writing the grid directly,
        // replacing whatever stood there. Unlike SummonUnit it runs no placement check, no rune or
        // aura handling and no enter triggers, and an unknown id leaves the cell as it was.
        case AbilityEffectType.Transmute:
          //copy unit - Unit under target will be removed anyway
          if (BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, effect.effectIdValue) == null)
          {
            return;
          }
          UnitInfo unitToTransformInto = UnitInfo.DeepCopyFromBasicBalance(BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, effect.effectIdValue));
          unitToTransformInto.level = 1;

          if (BalanceInfo.unitsBalanceData.Units.ContainsKey(effect.effectIdValue))
          {
            // Hp, defence, attack
            UnitInfo.LoadBalanceDataForUnit(unitToTransformInto, BalanceInfo.unitsBalanceData.Units[effect.effectIdValue]);
          }

          GameModel.SetUnit(model, unitToTransformInto, target.belongsToPlayer1, target.position);

          int thornsAbility = UnitInfo.GetAbility(unitToTransformInto, UnitAbilityType.Thorns) != null
            ? 3 : 0;
          int blockAbility = UnitInfo.GetAbility(unitToTransformInto, UnitAbilityType.Block) != null
            ? 2 : 0;

          if (log != null)
          {
            log.AddLog(new BattleLogEvent(BattleEventType.UnitTransmutes, effect.effectIdValue, target.belongsToPlayer1,
                target.position, FieldPosition.NullObject, 0, 0, eventSequence));
            log.AddLog(new BattleLogEvent(BattleEventType.SpawnUnit, unitToTransformInto.id,
                target.belongsToPlayer1, target.position, FieldPosition.NullObject, 0, 0, eventSequence));
            log.AddLog(new BattleLogEvent(BattleEventType.SetUnitHp, unitToTransformInto.baseHp, target.belongsToPlayer1,
                target.position, FieldPosition.NullObject, thornsAbility, blockAbility, eventSequence));

            if (unitToTransformInto.combatType != UnitCombatType.Building)
            {
              int hasAdditionalStrikeVampirismOrPoison = UnitInfo.GetAbility(unitToTransformInto, UnitAbilityType.PiercingDamage) != null
                ? 12 : (UnitInfo.GetAbility(unitToTransformInto, UnitAbilityType.SplashDamage) != null
                    ? 13 : (UnitInfo.GetAbility(unitToTransformInto, UnitAbilityType.PoisonAttack) != null
                      ? 8 : (UnitInfo.GetAbility(unitToTransformInto, UnitAbilityType.Vampirism) != null
                        ? 6 : (UnitInfo.GetAbility(unitToTransformInto, UnitAbilityType.AdditionalStrike) != null
                          ? 5 : 0))));
              log.AddLog(new BattleLogEvent(BattleEventType.SetUnitAttack, unitToTransformInto.baseAttack, target.belongsToPlayer1,
                    target.position, FieldPosition.NullObject, (int) unitToTransformInto.combatType, hasAdditionalStrikeVampirismOrPoison, eventSequence));
            }
          }
          break;
        default:
          break;
      }
    }

    // used for the spells and abilities in general
    private static bool CheckEffectCondition(GameModel model, AbilityEffect effect, 
        SingleTarget spellOrAbilitySource, SingleTarget triggerOrSpellTarget, SingleTarget triggerSource)
    {
      // Decides whether an effect applies. No condition, type None, unhandled condition types and
      // unhandled operators all pass. SpecialConditionMoreEnemies passes when the source's
      // opponent has more units than the source's own side: 3 against 2 passes, 2 against 2 fails.
      if (effect.effectCondition == null)
      {
        return true;
      }

      if (effect.effectCondition.conditionType == EffectConditionType.None)
      {
        return true;
      }

      if (effect.effectCondition.conditionType == EffectConditionType.SpecialConditionMoreEnemies)
      {
        return GameModel.GetUnitCount(model, !spellOrAbilitySource.belongsToPlayer1) > GameModel.GetUnitCount(model, spellOrAbilitySource.belongsToPlayer1);
      }

      if (effect.effectCondition.conditionType == EffectConditionType.GeneralCondition)
      {
        // A general condition missing either operand targeting passes.
        if (effect.effectCondition.operand1Targets == null || effect.effectCondition.operand2Targets == null)
        {
          return true;
        }

        // The operands are compared only by target count: operand1 finding 2 units and operand2
        // finding 3 passes Less. Both lookups go through ProcessTargeting, so they also overwrite
        // model.lastTarget.
        List<SingleTarget> operand1Targets = ProcessTargeting(model, effect.effectCondition.operand1Targets,
            spellOrAbilitySource, triggerOrSpellTarget, triggerSource);
        List<SingleTarget> operand2Targets = ProcessTargeting(model, effect.effectCondition.operand2Targets,
            spellOrAbilitySource, triggerOrSpellTarget, triggerSource);

        switch (effect.effectCondition.conditionOperator)
        {
          case ConditionOperator.Equal:
            return operand1Targets.Count == operand2Targets.Count;
          case ConditionOperator.Greater:
            return operand1Targets.Count > operand2Targets.Count;
          case ConditionOperator.Less:
            return operand1Targets.Count < operand2Targets.Count;
          case ConditionOperator.GreaterOrEqual:
            return operand1Targets.Count >= operand2Targets.Count;
          case ConditionOperator.LessOrEqual:
            return operand1Targets.Count <= operand2Targets.Count;
        }
      }

      return true;
    }

    // the targeting routine requires the mainTarget to be set at least in "abilitySourceInfo"
    // to provide at least primitive targeting for general ability application
    public static List<SingleTarget> ProcessTargeting(GameModel model, Targeting targeting,
        SingleTarget spellOrAbilitySource, SingleTarget triggerOrSpellTarget, SingleTarget triggerSource)
    {
      //find main target
      SingleTarget mainTarget = SingleTarget.NullObject;
      // The main target is one of the three inputs: the ability or spell source, the trigger or
      // spell target, or the trigger source. MainTarget.None returns an empty list, and an
      // unhandled targeting type also yields an empty list.
      switch (targeting.mainTarget)
      {
        case MainTarget.None:
          return new List<SingleTarget>();
        case MainTarget.AbilitySource:
        case MainTarget.SpellSource:
          mainTarget = spellOrAbilitySource;
          break;
        case MainTarget.TriggerTarget:
        case MainTarget.SpellTarget:
          mainTarget = triggerOrSpellTarget;
          break;
        case MainTarget.TriggerSource:
          mainTarget = triggerSource;
          break;
      }

      List<SingleTarget> results = new List<SingleTarget>();

      //construct targeting suiting the special targeting types
      switch (targeting.targetType)
      {
        case TargetingType.AllyWarlord:
          // Warlord targets are heroes picked by side relative to the main target, with no filters
          // applied.
          results.Add(new SingleTarget(mainTarget.belongsToPlayer1, true, false, FieldPosition.NullObject));
          break;
        case TargetingType.EnemyWarlord:
          results.Add(new SingleTarget(!mainTarget.belongsToPlayer1, true, false, FieldPosition.NullObject));
          break;
        case TargetingType.MainTargetOnly:
          results.Add(mainTarget);
          break;
        // LastTarget repeats the final target of the last non-empty targeting, including targeting
        // done for conditions and trigger checks. If none exists, nothing is added.
        case TargetingType.LastTarget:
          if (!SingleTarget.IsNullObject(model.lastTarget))
          {
            results.Add(model.lastTarget);
          }
          break;
        // type multiplication
        case TargetingType.AllUnits: //nonspecial target - iterate over allies and then over enemies
          // AllUnits is built in two passes with the same filters: first the main target's allies
          // without its own cell, then its enemies.
          Targeting normalTargeting = new Targeting(targeting.mainTarget, TargetingType.AllAlliesWithoutMainTarget, targeting.positionFilter,
              targeting.typeFilter, targeting.typeFilterData, targeting.additionalTypeFilter, targeting.additionalTypeFilterData);
          FindMultipleTargets(results, model, normalTargeting, mainTarget);

          Targeting multiplyTargetingEnemy = new Targeting(targeting.mainTarget, TargetingType.AllEnemies, targeting.positionFilter,
              targeting.typeFilter, targeting.typeFilterData, targeting.additionalTypeFilter, targeting.additionalTypeFilterData);
          FindMultipleTargets(results, model, multiplyTargetingEnemy, mainTarget);
          break;

        //simple target + special check
        case TargetingType.AllAlliesIncludingWarlord:
          // The own hero comes first if it passes both type filters, followed by the allied units
          // including the main target's cell.
          SingleTarget hero = new SingleTarget(mainTarget.belongsToPlayer1, true, false, FieldPosition.NullObject);
          if (FilterTargetByType(model, hero, targeting.typeFilter, targeting.typeFilterData) &&
              FilterTargetByType(model, hero, targeting.additionalTypeFilter, targeting.additionalTypeFilterData))
          {
            results.Add(hero);
          }
          FindMultipleTargets(results, model, targeting, mainTarget);
          break;

        //nonspecial targets
        case TargetingType.RandomAlly:
        case TargetingType.RandomEnemy:
        case TargetingType.AllAlliesWithoutMainTarget:
        case TargetingType.AllAlliesIncludingMainTarget:
        case TargetingType.AllEnemies:
        case TargetingType.RandomPlaceAllySide:
        case TargetingType.AllPlacesAllySide:
          FindMultipleTargets(results, model, targeting, mainTarget);
          break;

        default:
          break;
      }

      if (results.Count > 0)
      {
        // The final result becomes model.lastTarget. An empty result leaves the old value in
        // place.
        model.lastTarget = results[results.Count - 1];
      }

      return results;
    }
    #region TARGETING
    /// <summary>
    /// Appends grid targets to results. Ally types look at the main target's side and the others at
    /// the opposite side. Place types collect empty cells and the others occupied cells, and random
    /// types add at most one. Cells are visited row by row, columns 0 to 2, and must pass the
    /// position filter and both type filters.
    /// </summary>
    private static void FindMultipleTargets(List<SingleTarget> results, GameModel model, 
        Targeting targeting, SingleTarget mainTarget)
    {
      // wrong inputs, simple target
      if (targeting.targetType == TargetingType.AllyWarlord || targeting.targetType == TargetingType.EnemyWarlord ||
          targeting.targetType == TargetingType.MainTargetOnly || targeting.targetType == TargetingType.AllUnits
          || targeting.targetType == TargetingType.Any)
      {
        // Single-target types are handled in ProcessTargeting and add nothing here.
        return;
      }

      // preparation
      bool isAlly = (targeting.targetType == TargetingType.AllAlliesWithoutMainTarget
      || targeting.targetType == TargetingType.AllPlacesAllySide
      || targeting.targetType == TargetingType.RandomAlly
      || targeting.targetType == TargetingType.RandomPlaceAllySide
      || targeting.targetType == TargetingType.AllAlliesIncludingMainTarget
      || targeting.targetType == TargetingType.AllAlliesIncludingWarlord);

      bool isRandom = (targeting.targetType == TargetingType.RandomPlaceAllySide ||
          targeting.targetType == TargetingType.RandomAlly || targeting.targetType == TargetingType.RandomEnemy);

      bool isPlace = (targeting.targetType == TargetingType.AllPlacesAllySide ||
          targeting.targetType == TargetingType.RandomPlaceAllySide);

      int targetsCount = -1;
      // count targets first time, for simple targets use the count (unit count until the first hit method returns a value)
      // WARNING: We will calculate the good targets twice in the loop below :-( !
      if (targeting.targetType == TargetingType.RandomPlaceAllySide)
      {
        if (targeting.typeFilter == TargetTypeFilter.None && targeting.positionFilter == TargetPositionFilter.All)
        {
          // For an unfiltered random place, the candidate count is the 12 cells minus the side's
          // units, so 4 units leave 8.
          targetsCount = (4 * 3) - GameModel.GetUnitCount(model, mainTarget.belongsToPlayer1);
        }
        else
        {
          List<SingleTarget> preparedResults = new List<SingleTarget>();
          Targeting preparedTargeting = new Targeting(targeting.mainTarget, TargetingType.AllPlacesAllySide, targeting.positionFilter,
              targeting.typeFilter, targeting.typeFilterData, targeting.additionalTypeFilter, targeting.additionalTypeFilterData);
          // Filtered random cases count their candidates with a recursive, non-random search using
          // the same filters and main target.
          FindMultipleTargets(preparedResults, model, preparedTargeting, mainTarget);
          targetsCount = preparedResults.Count;
        }
      }
      else if (targeting.targetType == TargetingType.RandomAlly || targeting.targetType == TargetingType.RandomEnemy)
      {
        if (targeting.typeFilter == TargetTypeFilter.None && targeting.positionFilter == TargetPositionFilter.All)
        {
          // For an unfiltered random unit, the count is the unit count of the chosen side.
          targetsCount = GameModel.GetUnitCount(model, (isAlly ? mainTarget.belongsToPlayer1 : !mainTarget.belongsToPlayer1));
        }
        else
        {
          List<SingleTarget> preparedResults = new List<SingleTarget>();
          Targeting preparedTargeting = new Targeting(targeting.mainTarget, (isAlly ? TargetingType.AllAlliesWithoutMainTarget :
              TargetingType.AllEnemies), targeting.positionFilter, targeting.typeFilter, targeting.typeFilterData, 
              targeting.additionalTypeFilter, targeting.additionalTypeFilterData);
          FindMultipleTargets(preparedResults, model, preparedTargeting, mainTarget);
          targetsCount = preparedResults.Count;
        }
      }

      // this we will return - random ally and no good target - return, all other targeting types have this situation
      // covered with internal foreach
      if (isRandom && targetsCount == 0)
      {
        // With no candidate, nothing is added and no random number is drawn.
        return;
      }

      int randomLuck = 0; // even first random target can have a value of 0 if the targetsCount is 1!
      if (isRandom)
      {
        // randomLuck picks the n-th qualifying cell, counted from 0 in scan order. With 3
        // candidates, a draw of 2 selects the third.
        randomLuck = GameModel.RandomRange(model, 0, targetsCount);
      }

      for (int row = 0; row < 4; row++)
      {
        for (int column = 0; column < 3; column++)
        {
          // Ally types other than the two Including ones leave out the main target's own cell when
          // it has a position.
          if (isAlly && targeting.targetType != TargetingType.AllAlliesIncludingMainTarget &&
              targeting.targetType != TargetingType.AllAlliesIncludingWarlord &&
              !FieldPosition.IsNullObject(mainTarget.position) && mainTarget.position.row == row
              && mainTarget.position.column == column)
          {
            continue;
          }

          FieldPosition pos = new FieldPosition(row, column);

          bool isAllyFinal = isAlly ? mainTarget.belongsToPlayer1 : !mainTarget.belongsToPlayer1;
          UnitInfo currentUnit = GameModel.GetUnit(model, isAllyFinal, pos);

          // the checks for good target
          if (currentUnit == null != isPlace)
          {
            // This is parsed as (currentUnit == null) != isPlace: place searches keep empty cells,
            // and unit searches keep occupied ones.
            continue;
          }

          // Place targets get isUnit false, which the SummonCreature case requires.
          SingleTarget current = new SingleTarget(isAllyFinal, false, !isPlace, pos);

          if (FilterTargetByGeometry(current, targeting.positionFilter, mainTarget) &&
              FilterTargetByType(model, current, targeting.typeFilter, targeting.typeFilterData) &&
              FilterTargetByType(model, current, targeting.additionalTypeFilter, targeting.additionalTypeFilterData))
          {
            if (isRandom)
            {
              if (randomLuck == 0)
              {
                results.Add(current);
                return;
              }
              else
              {
                randomLuck--;
              }
            }
            else
            {
              results.Add(current);
            }
          }
        }
      }
    }

    /// <summary>
    /// Filters a candidate by position relative to the main target. Heroes always pass, and a main
    /// target without a position passes only All. Near on the same side is the 3x3 block around it.
    /// Across sides it means both in column 0 with rows at most one apart, so main (1,0) is near
    /// enemy (0,0), (1,0) and (2,0). Behind means higher columns in the same row and side, and in
    /// front means lower columns.
    /// </summary>
    public static bool FilterTargetByGeometry(SingleTarget itemToFilter, TargetPositionFilter filter, SingleTarget mainTarget)
    {
      if (itemToFilter.isHero)
      {
        return true; // because filters are position filters
      }
      else if (FieldPosition.IsNullObject(mainTarget.position) && filter != TargetPositionFilter.All)
      {
        return false;
      }

      switch (filter)
      {
        case TargetPositionFilter.All:
          return true;
        case TargetPositionFilter.Near:
          if (mainTarget.belongsToPlayer1 == itemToFilter.belongsToPlayer1)
          {
            return Math.Abs(itemToFilter.position.column - mainTarget.position.column) <= 1 && (Math.Abs(itemToFilter.position.row
                - mainTarget.position.row) <= 1);
          }
          else
          {
            return (itemToFilter.position.column == 0 && mainTarget.position.column == 0)
                && Math.Abs(itemToFilter.position.row - mainTarget.position.row) <= 1;
          }
        case TargetPositionFilter.InVerticalLine:
          return itemToFilter.belongsToPlayer1 == mainTarget.belongsToPlayer1 && itemToFilter.position.column == mainTarget.position.column;
        case TargetPositionFilter.InHorizontalLine:
          return itemToFilter.position.row == mainTarget.position.row;
        case TargetPositionFilter.BehindMainTarget:
          return (mainTarget.belongsToPlayer1 == itemToFilter.belongsToPlayer1 && itemToFilter.position.row == mainTarget.position.row
              && itemToFilter.position.column == (mainTarget.position.column + 1));
        case TargetPositionFilter.AllBehindMainTarget:
          return (mainTarget.belongsToPlayer1 == itemToFilter.belongsToPlayer1 && itemToFilter.position.row == mainTarget.position.row
              && itemToFilter.position.column > mainTarget.position.column);
        case TargetPositionFilter.InFrontOfMainTarget:
          return (mainTarget.belongsToPlayer1 == itemToFilter.belongsToPlayer1 && itemToFilter.position.row == mainTarget.position.row
              && itemToFilter.position.column + 1 == mainTarget.position.column);
        case TargetPositionFilter.AllInFrontOfMainTarget:
          return (mainTarget.belongsToPlayer1 == itemToFilter.belongsToPlayer1 && itemToFilter.position.row == mainTarget.position.row
              && itemToFilter.position.column < mainTarget.position.column);
        default:
          return true;
      }
    }

    /// <summary>
    /// Filters a candidate by type, and None always passes. Heroes support only IsInjured,
    /// HasAbilityOfType and HasNoAbilityOfType, and any other filter rejects them. Empty places
    /// check only HasNoRunesAndUnits and SuitsForCombatType and pass every other filter. A unit
    /// target on an empty cell fails.
    /// </summary>
    private static bool FilterTargetByType(GameModel model, SingleTarget itemToFilter, TargetTypeFilter filter, int typeFilterData)
    {
      if (filter == TargetTypeFilter.None)
      {
        return true;
      }

      // hero might be target - make filters
      if (itemToFilter.isHero)
      {
        Hero heroToFilter = itemToFilter.belongsToPlayer1 ? model.player1Hero : model.player2Hero;

        switch (filter)
        {
          case TargetTypeFilter.IsInjured:
            // IsInjured compares HP with GetMaxHp. Hero healing has no cap, so a hero healed above
            // max does not count as injured.
            int heroMaxHp = Hero.GetMaxHp(heroToFilter);
            return heroToFilter.currentHp < heroMaxHp;
          case TargetTypeFilter.HasAbilityOfType:
            if (Hero.GetAbility(heroToFilter, (UnitAbilityType) typeFilterData) == null)
            {
              return false;
            }
            break;
          case TargetTypeFilter.HasNoAbilityOfType:
            if (Hero.GetAbility(heroToFilter, (UnitAbilityType) typeFilterData) != null)
            {
              return false;
            }
            break;
          default:
            return false;
        }
      }
      // for runes we should consider only special conditions
      if (!itemToFilter.isUnit)
      {
        // HasNoRunesAndUnits rejects a place holding either a rune or a unit.
        if (filter == TargetTypeFilter.HasNoRunesAndUnits)
        {
          if (GameModel.GetRune(model, itemToFilter.belongsToPlayer1, itemToFilter.position) != null
              || GameModel.GetUnit(model, itemToFilter.belongsToPlayer1, itemToFilter.position) != null)
          {
            return false;
          }
        }
        else if (filter == TargetTypeFilter.SuitsForCombatType)
        {
          // Melee units may not go in column 2 and ranged units not in column 0. Any other combat
          // type fits every column.
          switch ((UnitCombatType) typeFilterData)
          {
            case UnitCombatType.Melee:
              if (itemToFilter.position.column == 2)
              {
                return false;
              }
              break;
            case UnitCombatType.Ranged:
              if (itemToFilter.position.column == 0)
              {
                return false;
              }
              break;
            default:
              break;
          }
        }
      }
      // existing unit - full check
      else
      {
        UnitInfo unitToFilter = GameModel.GetUnit(model, itemToFilter.belongsToPlayer1, itemToFilter.position);

        if (unitToFilter == null)
        {
          return false;
        }

        switch (filter)
        {
          case TargetTypeFilter.IsInjured:
            int unitMaxHp = UnitInfo.GetMaxHp(unitToFilter);
            return unitToFilter.currentHp < unitMaxHp;
          case TargetTypeFilter.IsRace:
            if (unitToFilter.race != (Race) typeFilterData)
            {
              return false;
            }
            break;
          case TargetTypeFilter.HasCombatType:
            if (unitToFilter.combatType != (UnitCombatType) typeFilterData)
            {
              return false;
            }
            break;
          case TargetTypeFilter.HasNoCombatType:
            if (unitToFilter.combatType == (UnitCombatType) typeFilterData)
            {
              return false;
            }
            break;
          case TargetTypeFilter.HasSize:
            if (unitToFilter.size != (UnitSize) typeFilterData)
            {
              return false;
            }
            break;
          case TargetTypeFilter.HasAbilityOfType:
            if (UnitInfo.GetAbility(unitToFilter, (UnitAbilityType) typeFilterData) == null)
            {
              return false;
            }
            break;
          case TargetTypeFilter.HasNoAbilityOfType:
            if (UnitInfo.GetAbility(unitToFilter, (UnitAbilityType) typeFilterData) != null)
            {
              return false;
            }
            break;
          default:
            break;
        }
      }

      return true;
    }
    #endregion

    #region TRIGGERING
    /// <summary>
    /// Decides whether the event that fired matches a trigger's targeting. Missing targeting or
    /// MainTarget.None never matches, and TargetingType.Any always matches. Only TriggerSource or
    /// TriggerTarget main targets can match. With no position or type filter, the simple types are
    /// answered directly from side, hero and unit flags and identity.
    /// </summary>
    private static bool TriggerSourceFits(SingleTarget triggerSource, SingleTarget triggerTarget, SingleTarget abilitySource,
        GameModel model, Targeting triggerTargeting)
    {
      // wrong input or nothing needed
      if (triggerTargeting == null || triggerTargeting.mainTarget == MainTarget.None)
      {
        return false;
      }

      if (triggerTargeting.targetType == TargetingType.Any)
      {
        return true;
      }

      // only two possibilities left
      if (triggerTargeting.mainTarget != MainTarget.TriggerSource && triggerTargeting.mainTarget != MainTarget.TriggerTarget)
      {
        return false;
      }

      SingleTarget mainTarget = (triggerTargeting.mainTarget == MainTarget.TriggerSource) ? triggerSource : triggerTarget;

      //simplest case - positionFilter = all, typeFilter = none
      if (triggerTargeting.positionFilter == TargetPositionFilter.All && triggerTargeting.typeFilter == TargetTypeFilter.None)
      {
        switch (triggerTargeting.targetType)
        {
          case TargetingType.AllyWarlord:
            return mainTarget.isHero && mainTarget.belongsToPlayer1 == abilitySource.belongsToPlayer1;
          case TargetingType.EnemyWarlord:
            return mainTarget.isHero && mainTarget.belongsToPlayer1 != abilitySource.belongsToPlayer1;
          case TargetingType.AllAlliesWithoutMainTarget:
            // This matches a unit event on the owner's side whose source is not the owner itself.
            return triggerSource.isUnit && mainTarget.belongsToPlayer1 == abilitySource.belongsToPlayer1
                && !SingleTarget.ValueEqual(triggerSource, abilitySource);
          case TargetingType.AllAlliesIncludingMainTarget:
            return mainTarget.isUnit && mainTarget.belongsToPlayer1 == abilitySource.belongsToPlayer1;
          case TargetingType.AllAlliesIncludingWarlord:
            return (mainTarget.isUnit || mainTarget.isHero) && mainTarget.belongsToPlayer1 == abilitySource.belongsToPlayer1;
          case TargetingType.AllEnemies:
            return triggerSource.isUnit && mainTarget.belongsToPlayer1 != abilitySource.belongsToPlayer1;
          case TargetingType.AllUnits:
            return triggerSource.isUnit; //here anytime there is an ally or an enemy
          case TargetingType.MainTargetOnly:
            return mainTarget.isUnit && SingleTarget.ValueEqual(mainTarget, abilitySource);
          default:
            break;
        }
      }

      //more complex cases
      List<SingleTarget> triggerTargets = ProcessTargeting(model, triggerTargeting, triggerSource, triggerTarget, abilitySource);

      // Filtered cases build the target set with the inputs reordered, so the trigger owner fills
      // ProcessTargeting's trigger-source slot. A TriggerSource main target therefore measures
      // positions from the owner. The trigger matches when the actual event object is in that set:
      // AllAlliesWithoutMainTarget with Near catches a unit summoned next to the owner. This
      // lookup also updates model.lastTarget.
      foreach (SingleTarget trigger in triggerTargets)
      {
        if (SingleTarget.ValueEqual(trigger, mainTarget))
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Runs every trigger of one type for one side: the hero first, then the units row by row. It
    /// stops after the unit whose trigger ended the game. Callers usually call it for player 1's
    /// side and then for player 2's.
    /// </summary>
    private static void ProcessTriggers(bool player1Triggers, GameModel model,TriggerType triggerType, 
        BattleLogging log, SingleTarget triggerSource, SingleTarget triggerTarget, string activatedEffectTag = "")
    {
      // hero trigger
      ProcessHeroTriggers(player1Triggers, model, triggerType, log, triggerSource, triggerTarget,
          player1Triggers ? model.player1Hero : model.player2Hero, activatedEffectTag);

      // creature trigger
      for (int row = 0; row < 4; row++)
      {
        for (int column = 0; column < 3; column++)
        {
          FieldPosition pos = new FieldPosition(row, column);
          // Units are read at visit time, so one killed by an earlier trigger is skipped and one
          // summoned into a later cell is still checked.
          UnitInfo unit = GameModel.GetUnit(model, player1Triggers, pos);
          if (unit == null)
          {
            continue;
          }

          ProcessOneUnitTriggers(player1Triggers, model, triggerType, log, triggerSource,
              triggerTarget, pos, unit, activatedEffectTag);

          if (model.isGameOver)
          {
            return;
          }
        }
      }
    }

    private static void ProcessOneUnitTriggers(bool player1Triggers, GameModel model, 
        TriggerType triggerType, BattleLogging log, 
        SingleTarget triggerSource, SingleTarget triggerTarget, FieldPosition unitPos, 
        UnitInfo unit, string activatedEffectTag = "")
    {
      // For AbilityActivated, only triggers whose tag equals the activated tag fire, so a "Heal"
      // watcher ignores "Fatigue". StartOfTurn and EndOfTurn triggers skip TriggerSourceFits,
      // leaving only the effect condition to stop them.
      foreach (UnitAbility trigger in UnitInfo.GetTriggersOfType(unit, triggerType))
      {
        // in ability heal case we watch the tag - it should be equal - only triggers that tracks
        // this heal can be activated
        if (triggerType == TriggerType.AbilityActivated && trigger.triggering.activatedEffectTag != activatedEffectTag)
        {
          continue;
        }

        // The unit holding the trigger is the ability source, and its effect targets are resolved
        // from its cell.
        SingleTarget abilitySource = new SingleTarget(player1Triggers, false, true, unitPos);

        // checking for suitable triggerSource - source necessary, because of the abilitySource always necessary
        // when the triggering works for triggerTarget
        if (triggerType != TriggerType.StartOfTurn && triggerType != TriggerType.EndOfTurn
            && !TriggerSourceFits(triggerSource, triggerTarget, abilitySource, model, trigger.triggering.target))
        {
          continue;
        }

        if (trigger.triggering.specialAnimationOnSourceTarget && log != null)
        {
          log.AddLog(new BattleLogEvent(BattleEventType.UnitUsesAbility,
              0, abilitySource.belongsToPlayer1, abilitySource.position, FieldPosition.NullObject, 1, 0, null,
              trigger.triggering.specialAnimationName));
        }

        // The below bind of global animation bind works only if there is a target for the trigger - only one target!
        if (trigger.triggering.additionalGlobalAnimation && trigger.triggering.additionalGlobalAnimationBindToSource)
        {
          // A global animation bound to the source is logged only when the effect has at least one
          // receiver, and this extra lookup also updates model.lastTarget. In that case an empty
          // name is passed below, so the animation is not logged a second time.
          List<SingleTarget> receivers = ProcessTargeting(model, trigger.effect.target, abilitySource, triggerTarget, triggerSource);
          if (log != null && receivers.Count > 0)
          {
            log.AddLog(new BattleLogEvent(BattleEventType.UnitUsesAbility, 0,
                abilitySource.belongsToPlayer1, abilitySource.position, FieldPosition.NullObject, -1, 1, null,
                trigger.triggering.additionalGlobalAnimationName));
          }
        }

        // Triggered effects always use visual effects and pass on the trigger's animation number
        // and the effect's own animation name.
        ApplyGeneralAbilityEffect(model, trigger.effect, log, abilitySource,
            triggerTarget, triggerSource, trigger.unitAbilityAnimationNumber, true, trigger.effect.ownAnimationName,
            trigger.triggering.additionalGlobalAnimationBindToSource ? string.Empty : trigger.triggering.additionalGlobalAnimationName);
      }
    }

    private static void ProcessHeroTriggers(bool player1Triggers, GameModel model,
        TriggerType triggerType, BattleLogging log, 
        SingleTarget triggerSource, SingleTarget triggerTarget, 
        Hero hero, string activatedEffectTag = "")
    {
      // Uses the same tag and source checks as for units, with the hero as ability source at no
      // position. The fatigue trigger from ProcessStartOfTurn is resolved here.
      foreach (UnitAbility trigger in Hero.GetTriggersOfType(hero, triggerType))
      {
        if (triggerType == TriggerType.AbilityActivated && trigger.triggering.activatedEffectTag != activatedEffectTag)
        {
          continue;
        }

        SingleTarget abilitySource = new SingleTarget(player1Triggers, true, false, FieldPosition.NullObject);

        // checking for suitable triggerSource - last source has no triggering of its own
        if (triggerType != TriggerType.StartOfTurn && triggerType != TriggerType.EndOfTurn
            && !TriggerSourceFits(triggerSource, triggerTarget, abilitySource, model, trigger.triggering.target))
        {
          continue;
        }

        ApplyGeneralAbilityEffect(model, trigger.effect, log, abilitySource,
          triggerTarget, triggerSource, trigger.unitAbilityAnimationNumber, true, trigger.effect.ownAnimationName);
      }
    }
    #endregion
  }
}
