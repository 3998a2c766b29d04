/*
 * Keeps a hero's unit and spell cards as two ordered arrays that are reallocated on every add or
 * remove, and records the ids of the last three unit cards removed. AddUnitFromDeckToHand and
 * AddSpellFromDeckToHand copy a random deck card not yet in the hand into the hand. The unit draw
 * also skips the recorded ids, so a unit card just removed cannot come straight back.
 * ChangeCardsIfTurnPass combines these: it removes one hand card, which updates that record, then
 * draws a replacement and writes battle log events. Other helpers build opening hands, attach
 * balance data to cards by id, look cards up and compare two collections index by index for
 * verification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Apex.Serialization;
using UnityEngine;

namespace Cards.Model
{
    /// <summary>
    /// NOTE:
    /// This class holds sequence in which numbers of cards in the CardCollection are important!
    /// </summary>
    [System.Serializable]
    public class CardCollection
    {
        public static readonly int FULL_DECK_SIZE = 8;

        public Card[] UnitCards;
        public Card[] SpellCards;

        /// <summary>
        /// Removal history for unit cards, newest first, where -1 marks an empty slot.
        /// RemoveUnitCard shifts the values down, and AddUnitFromDeckToHand excludes these ids from
        /// draws.
        /// </summary>
        public int lastUnitCardId = -1;
        public int secondLastUnitCardId = -1;
        public int thirdLastUnitCardId = -1;
        /// <summary>
        /// Reset to -1 by RemoveAllSpellCards and carried over by DeepCopy; RemoveSpellCard does
        /// not update it.
        /// </summary>
        public int lastSpellCardId = -1;

        public CardCollection()
        {
            UnitCards = new Card[0];
            SpellCards = new Card[0];
            lastUnitCardId = -1;
            secondLastUnitCardId = -1;
            thirdLastUnitCardId = -1;
            lastSpellCardId = -1;
        }

        /// <summary>
        /// Both arrays must be non-null. The collection gets its own arrays, so its later adds and
        /// removes leave the caller's arrays alone, while the Card objects themselves are shared.
        /// </summary>
        public CardCollection(Card[] unitCards, Card[] spellCards)
        {
            UnitCards = new Card[unitCards.Length];
            SpellCards = new Card[spellCards.Length];

            for (int i = 0; i < unitCards.Length; i++)
            {
                UnitCards[i] = unitCards[i];
            }

            for (int i = 0; i < spellCards.Length; i++)
            {
                SpellCards[i] = spellCards[i];
            }

            lastUnitCardId = -1;
            secondLastUnitCardId = -1;
            thirdLastUnitCardId = -1;
            lastSpellCardId = -1;
        }

        /// <summary>
        /// Returns null for null input. New arrays are allocated but they hold the same Card
        /// objects as other, so resizing one collection leaves the other intact while edits to a
        /// card's fields show in both. The removal history is copied only when copyLastCards is
        /// true; otherwise it stays at -1.
        /// </summary>
        public static CardCollection DeepCopy(CardCollection other, bool copyAge = false, bool copyLastCards = false)
        {
            if (other == null)
                return null;
            CardCollection collection = new CardCollection();
            collection.UnitCards = new Card[other.UnitCards.Length];
            collection.SpellCards = new Card[other.SpellCards.Length];

            if (copyAge)
            {
                for (int i = 0; i < other.UnitCards.Length; i++)
                {
                    collection.UnitCards[i] = other.UnitCards[i];
                }
                for (int i = 0; i < other.SpellCards.Length; i++)
                {
                    collection.SpellCards[i] = other.SpellCards[i];
                }
            }
            else
            {
                for (int i = 0; i < other.UnitCards.Length; i++)
                {
                    collection.UnitCards[i] = other.UnitCards[i];
                }
                for (int i = 0; i < other.SpellCards.Length; i++)
                {
                    collection.SpellCards[i] = other.SpellCards[i];
                }
            }

            if (copyLastCards)
            {
                collection.lastUnitCardId = other.lastUnitCardId;
                collection.secondLastUnitCardId = other.secondLastUnitCardId;
                collection.thirdLastUnitCardId = other.thirdLastUnitCardId;
                collection.lastSpellCardId = other.lastSpellCardId;
            }
            return collection;
        }
        
        /// <summary>
        /// An index at or past the end, or a null array, is ignored without change. A negative
        /// index is not checked and must not be passed. After the older history entries shift down,
        /// dropping the oldest, the removed card's id becomes lastUnitCardId.
        /// </summary>
        public static void RemoveUnitCard(CardCollection collection, int number)
        {
            if (collection.UnitCards == null || collection.UnitCards.Length <= number)
                return;

            collection.thirdLastUnitCardId = collection.secondLastUnitCardId;
            collection.secondLastUnitCardId = collection.lastUnitCardId;
            collection.lastUnitCardId = collection.UnitCards[number].id;

            Card[] oldArray = collection.UnitCards;
            collection.UnitCards = new Card[collection.UnitCards.Length - 1];
            for (int i = 0; i < oldArray.Length; i++)
            {
                if (i == number)
                    continue;
                // Elements before the removed slot keep their index and later ones move down by
                // one: removing index 1 from [A, B, C] copies A to 0 and C to 1.
                int index = number > i ? i : i - 1;
                collection.UnitCards[index] = oldArray[i];
            }
        }

        /// <summary>
        /// Same removal as RemoveUnitCard, but no history is recorded for spells.
        /// </summary>
        public static void RemoveSpellCard(CardCollection collection, int number)
        {
            if (collection.SpellCards == null || collection.SpellCards.Length <= number)
                return;

            Card[] oldArray = collection.SpellCards;
            collection.SpellCards = new Card[collection.SpellCards.Length - 1];
            for (int i = 0; i < oldArray.Length; i++)
            {
                if (i == number)
                    continue;
                int index = number > i ? i : i - 1;
                collection.SpellCards[index] = oldArray[i];
            }
        }

        public static void RemoveAllSpellCards(CardCollection collection)
        {
            collection.SpellCards = new Card[0];
            collection.lastSpellCardId = -1;
        }

        /// <summary>
        /// If a card with the same id is already present, only its cardCount is added to the stored
        /// card and the passed object is not kept. Otherwise the passed object itself is appended
        /// at the end. Cards of any type other than Unit or Spell are ignored, and a null array is
        /// treated as empty.
        /// </summary>
        public static void AddCard(CardCollection collection, Card card)
        {
            if (card.cardType == CardType.Unit)
            {
                if (collection.UnitCards == null)
                    collection.UnitCards = new Card[0];
                for (int i = 0; i < collection.UnitCards.Length; i++)
                {
                    if (collection.UnitCards[i].id == card.id)
                    {
                        collection.UnitCards[i].cardCount += card.cardCount;
                        Card.ChangeLevel(collection.UnitCards[i]);
                        return;
                    }
                }
                Card[] old = collection.UnitCards;
                collection.UnitCards = new Card[collection.UnitCards.Length + 1];
                for (int i = 0; i < old.Length; i++)
                {
                    collection.UnitCards[i] = old[i];
                }
                collection.UnitCards[collection.UnitCards.Length - 1] = card;
            }
            else if (card.cardType == CardType.Spell)
            {
                if (collection.SpellCards == null)
                    collection.SpellCards = new Card[0];
                for (int i = 0; i < collection.SpellCards.Length; i++)
                {
                    if (collection.SpellCards[i].id == card.id)
                    {
                        collection.SpellCards[i].cardCount += card.cardCount;
                        Card.ChangeLevel(collection.SpellCards[i]);
                        return;
                    }
                }
                Card[] old = collection.SpellCards;
                collection.SpellCards = new Card[collection.SpellCards.Length + 1];
                for (int i = 0; i < old.Length; i++)
                {
                    collection.SpellCards[i] = old[i];
                }
                collection.SpellCards[collection.SpellCards.Length - 1] = card;
            }
        }

        /// <summary>
        /// Works on the active hero's hand and deck, and returns the added card, or null when
        /// nothing could be drawn.
        /// </summary>
        public static Card AddUnitFromDeckToHand(GameModel model)
        {
            CardCollection handCollection = GameModel.GetActiveHero(model).hand;
            CardCollection deckCollection = GameModel.GetActiveHero(model).deck;

            // Deck units minus hand units minus filled history slots. This equals the number of
            // eligible deck cards when the hand cards and the recorded ids are distinct cards of
            // the deck. Example: 8 deck cards, 4 in hand and 3 recorded ids give 1.
            int numberOfAllowedCardsLeft = deckCollection.UnitCards.Length - (handCollection.UnitCards.Length 
                                                     + (handCollection.lastUnitCardId == -1 ? 0 : 1) 
                                                     + (handCollection.secondLastUnitCardId == -1 ? 0 : 1)
                                                     + (handCollection.thirdLastUnitCardId == -1 ? 0 : 1));
            
            // No card is drawn this time, but the history is shortened so a later call can
            // succeed. With all three slots filled, secondLast and thirdLast are cleared and last
            // stays. With only last and secondLast filled, secondLast is cleared. With only last
            // filled, last is cleared.
            if (numberOfAllowedCardsLeft <= 0)
            {
                if (handCollection.secondLastUnitCardId == -1)
                    handCollection.lastUnitCardId = -1;
                else
                    handCollection.secondLastUnitCardId = -1;

                if (handCollection.thirdLastUnitCardId == -1)
                    handCollection.secondLastUnitCardId = -1;
                else
                    handCollection.thirdLastUnitCardId = -1;

                return null;
            }
            // Position of the chosen card among the eligible deck cards, counted from zero in deck
            // order.
            int number = GameModel.RandomRange(model, 0, numberOfAllowedCardsLeft);

            int variant = 0;
            for (int i = 0; i < deckCollection.UnitCards.Length; i++)
            {
                Card card = deckCollection.UnitCards[i];
                bool check = false;
                for (int j = 0; j < handCollection.UnitCards.Length; j++)
                {
                    if (handCollection.UnitCards[j].id == card.id)
                    {
                        check = true;
                        break;
                    }
                }
                // A card is eligible when its id is not already in the hand and is not among the
                // three recorded ids. variant counts the eligible cards seen so far until it
                // reaches number.
                if (handCollection.lastUnitCardId != card.id 
                    && handCollection.secondLastUnitCardId != card.id
                    && handCollection.thirdLastUnitCardId != card.id
                    && !check)
                {
                    if (variant == number)
                    {
                        // The unit info is deep-copied so that changes to the hand card during
                        // battle do not reach the deck card. Since the id is not in the hand,
                        // AddCard appends it as the last unit card.
                        Card cardToAdd = Card.Copy(card);
                        cardToAdd.unitInfo = UnitInfo.DeepCopy(card.unitInfo);
                        AddCard(handCollection, cardToAdd);
                        return cardToAdd;
                    }
                    else
                    {
                        variant++;
                    }
                }
            }
            // Reached when fewer than number + 1 eligible cards exist.
            return null;
        }

        /// <summary>
        /// Same draw as AddUnitFromDeckToHand without the history exclusion, so any deck spell
        /// whose id is not in the hand can be picked. Returns null for an empty spell deck or when
        /// the hand holds as many spells as the deck.
        /// </summary>
        public static Card AddSpellFromDeckToHand(GameModel model)
        {
            CardCollection handCollection = GameModel.GetActiveHero(model).hand;
            CardCollection deckCollection = GameModel.GetActiveHero(model).deck;

            if (deckCollection.SpellCards.Length == 0)
                return null;

            int numberOfAllowedCardsLeft = deckCollection.SpellCards.Length - handCollection.SpellCards.Length;
            if (numberOfAllowedCardsLeft == 0)
                return null;
            int number = GameModel.RandomRange(model, 0, numberOfAllowedCardsLeft);

            int variant = 0;
            for (int i = 0; i < deckCollection.SpellCards.Length; i++)
            {
                Card card = deckCollection.SpellCards[i];
                bool check = false;
                for (int j = 0; j < handCollection.SpellCards.Length; j++)
                {
                    if (handCollection.SpellCards[j].id == card.id)
                    {
                        check = true;
                        break;
                    }
                }
                if (!check)
                {
                    if (variant == number)
                    {
                        Card cardToAdd = Card.Copy(card);
                        // Spell info is deep-copied so the hand card is independent of the deck
                        // card.
                        cardToAdd.spellInfo = SpellInfo.DeepCopy(card.spellInfo);
                        AddCard(handCollection, cardToAdd);
                        return cardToAdd;
                    }
                    else
                    {
                        variant++;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// For the active hero, replaces one unit card and then, if the hand has any spells, one
        /// spell card. A first pass counts the cards tied at the highest timesDrawn value, and
        /// cardToChange picks one of them at random. A second pass walks the hand, counting ties
        /// again until it reaches that card. An empty unit hand skips the unit part. log may be
        /// null, in which case nothing is logged.
        /// </summary>
        public static void ChangeCardsIfTurnPass(GameModel model, BattleLogging log)
        {
            CardCollection hand = GameModel.GetActiveHero(model).hand;
            int maxTimesDrawn = 0;
            int cardsWithMaxTimesDrawn = 0;
            for (int i = 0; i < hand.UnitCards.Length; i++)
            {
                int timesDrawn = 0;

                if (timesDrawn == maxTimesDrawn)
                    cardsWithMaxTimesDrawn++;
                else if (timesDrawn > maxTimesDrawn)
                {
                    maxTimesDrawn = timesDrawn;
                    cardsWithMaxTimesDrawn = 1;
                }
            }
            if (cardsWithMaxTimesDrawn > 0)
            {
                int cardToChange = GameModel.RandomRange(model, 0, cardsWithMaxTimesDrawn);
                cardsWithMaxTimesDrawn = 0;
                for (int i = 0; i < hand.UnitCards.Length; i++)
                {
                    int counter = 0;

                    if (counter == maxTimesDrawn)
                    {
                        if (cardsWithMaxTimesDrawn == cardToChange)
                        {
                            // Removing first pushes this card's id into the unit history, so the
                            // following draw cannot return the same card. The removal event logs
                            // the hand index; the add event logs the card id.
                            RemoveUnitCard(hand, i);
                            if(log!=null)
                                log.AddLog(new BattleLogEvent(BattleEventType.UnitCardRemoved, i, model.player1Turn, default(FieldPosition), default(FieldPosition)));
                            // May return null when no eligible card is left, in which case only
                            // the removal is logged.
                            Card card = AddUnitFromDeckToHand(model);
                            if (card != null && card.cardType == CardType.Unit)
                            {
                                if (log != null)
                                {
                                    // The stat events use hand.UnitCards.Length - 1 because
                                    // AddCard appended the new card at the end. For example, with
                                    // 4 cards, removing one and drawing one leaves the new card at
                                    // index 3.
                                    log.AddLog(new BattleLogEvent(BattleEventType.UnitCardAdded, card.id, model.player1Turn, FieldPosition.NullObject, FieldPosition.NullObject, card.unitInfo.id, (int)card.unitInfo.combatType));
                                    // set hp
                                    log.AddLog(new BattleLogEvent(BattleEventType.SetCardHp, hand.UnitCards.Length - 1, model.player1Turn, FieldPosition.NullObject, FieldPosition.NullObject, card.unitInfo.baseHp));
                                    // set attack
                                    log.AddLog(new BattleLogEvent(BattleEventType.SetCardAttack, hand.UnitCards.Length - 1, model.player1Turn, FieldPosition.NullObject, FieldPosition.NullObject, card.unitInfo.baseAttack));
                                    // set level
                                    log.AddLog(new BattleLogEvent(BattleEventType.SetCardLevel, hand.UnitCards.Length - 1, model.player1Turn, FieldPosition.NullObject, FieldPosition.NullObject, card.level));
                                }
                            }
                            // Stops after one replacement, because the hand array has been
                            // replaced and the loop index no longer matches it.
                            break;
                        }
                        else
                        {
                            cardsWithMaxTimesDrawn++;
                        }
                    }
                }
            }
            // Spells are only considered when the hand already holds some.
            if (hand.SpellCards.Length > 0)
            {
                maxTimesDrawn = 0;
                cardsWithMaxTimesDrawn = 0;
                for (int i = 0; i < hand.SpellCards.Length; i++)
                {
                    int timesDrawn = 0;

                    if (timesDrawn == maxTimesDrawn)
                        cardsWithMaxTimesDrawn++;
                    else if (timesDrawn > maxTimesDrawn)
                    {
                        maxTimesDrawn = timesDrawn;
                        cardsWithMaxTimesDrawn = 1;
                    }
                }
                if (cardsWithMaxTimesDrawn > 0)
                {
                    int cardToChange = GameModel.RandomRange(model, 0, cardsWithMaxTimesDrawn);
                    cardsWithMaxTimesDrawn = 0;
                    for (int i = 0; i < hand.SpellCards.Length; i++)
                    {
                        int counter = 0;

                        if (counter == maxTimesDrawn)
                        {
                            if (cardsWithMaxTimesDrawn == cardToChange)
                            {
                                // Same remove, draw and log sequence as for units, but with no
                                // spell history, so the removed spell may be drawn straight back.
                                RemoveSpellCard(hand, i);
                                if (log != null)
                                    log.AddLog(new BattleLogEvent(BattleEventType.SpellCardRemoved, i, model.player1Turn, default(FieldPosition), default(FieldPosition)));
                                Card card = AddSpellFromDeckToHand(model);
                                if (card != null && card.cardType == CardType.Spell)
                                {
                                    if (log != null)
                                    {
                                        log.AddLog(new BattleLogEvent(BattleEventType.SpellCardAdded, card.id, model.player1Turn, FieldPosition.NullObject, FieldPosition.NullObject, card.spellInfo.id));
                                        // The level event indexes the last spell slot, where
                                        // AddCard placed the new spell.
                                        log.AddLog(new BattleLogEvent(BattleEventType.SetCardLevel, hand.SpellCards.Length - 1, model.player1Turn, FieldPosition.NullObject, FieldPosition.NullObject, card.level, 1));
                                    }
                                }
                                break;
                            }
                            else
                            {
                                cardsWithMaxTimesDrawn++;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds a new collection of up to unitsNum unit cards and spellsNum spell cards, picked
        /// at random without repeats. The deck is copied first so removals only shrink the copy's
        /// arrays, but the picked Card objects are still the deck's own. The result's history stays
        /// at -1 because RemoveUnitCard records on the copy.
        /// </summary>
        public static CardCollection GenerateHand(CardCollection deck, GameModel model, int unitsNum = 4, int spellsNum = 0)
        {
            CardCollection result = new CardCollection();
            CardCollection deckCopy = CardCollection.DeepCopy(deck);
            // Capped at the deck size: a deck of 3 units with unitsNum 4 gives an array of 3, and
            // the loop stops once the copy is empty.
            result.UnitCards = new Card[unitsNum > deckCopy.UnitCards.Length ? deckCopy.UnitCards.Length : unitsNum];
            result.SpellCards = new Card[spellsNum > deckCopy.SpellCards.Length ? deckCopy.SpellCards.Length : spellsNum];

            for (int i = 0; i < unitsNum && deckCopy.UnitCards.Length > 0; i++)
            {
                int rand = GameModel.RandomRange(model, 0, deckCopy.UnitCards.Length);
                result.UnitCards[i] = deckCopy.UnitCards[rand];
                // Removing the picked card from the copy prevents picking it twice.
                RemoveUnitCard(deckCopy, rand);
            }

            for (int i = 0; i < spellsNum && deckCopy.SpellCards.Length > 0; i++)
            {
                int rand = GameModel.RandomRange(model, 0, deckCopy.SpellCards.Length);
                result.SpellCards[i] = deckCopy.SpellCards[rand];
                RemoveSpellCard(deckCopy, rand);
            }

            return result;
        }

        /// <summary>
        /// Replaces every card's info with a fresh copy of the basic balance entry for its id, then
        /// sets the info level to the card's level.
        /// </summary>
        public static void LoadBasicBalanceData(CardCollection collection)
        {
            for (int i = 0; i < collection.UnitCards.Length; i++)
            {
                collection.UnitCards[i].unitInfo = UnitInfo.DeepCopyFromBasicBalance(BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, collection.UnitCards[i].id));
                collection.UnitCards[i].unitInfo.level = collection.UnitCards[i].level;
            }

            for (int i = 0; i < collection.SpellCards.Length; i++)
            {
                collection.SpellCards[i].spellInfo = SpellInfo.DeepCopyFromBasicBalance(BasicBalanceData.GetSpellById(BalanceInfo.basicBalanceData, collection.SpellCards[i].id));
                collection.SpellCards[i].spellInfo.level = collection.SpellCards[i].level;
            }
        }

        /// <summary>
        /// Dictionary keys are not assumed to be card ids. Each card scans every entry and applies
        /// each one whose unitId or spellId matches, in dictionary enumeration order. The data is
        /// applied onto the card's current info object, which LoadBasicBalanceData sets up.
        /// </summary>
        public static void LoadBalanceDataArrays(CardCollection collection, Dictionary<int, UnitData> unitBalanceData, Dictionary<int, SpellData> spellBalanceData)
        {
            for (int i = 0; i < collection.UnitCards.Length; i++)
            {
                foreach (int key in unitBalanceData.Keys)
                {
                    if (unitBalanceData[key].unitId == collection.UnitCards[i].id)
                    {
                        UnitInfo.LoadBalanceDataForUnit(collection.UnitCards[i].unitInfo, unitBalanceData[key]);
                    }
                }
            }

            for (int i = 0; i < collection.SpellCards.Length; i++)
            {
                foreach (int key in spellBalanceData.Keys)
                {
                    if (spellBalanceData[key].spellId == collection.SpellCards[i].id)
                    {
                        SpellInfo.LoadBalanceDataForSpell(collection.SpellCards[i].spellInfo, spellBalanceData[key]);
                    }
                }
            }
        }
        
        /// <summary>
        /// Cards are compared by index, so the same cards in a different order are unequal. On a
        /// card mismatch the index is appended to the field name that Card.ValueEqual wrote; for
        /// example, 'level' becomes 'levelin UnitCards[2]'.
        /// </summary>
        public static bool ValueEqual(CardCollection collection1, CardCollection collection2, GameModelVerificationResponse verificationResponse)
        {
            if (collection1 == null && collection2 == null)
                return true;
            if (collection1 == null || collection2 == null)
                return false;
            if (collection1.UnitCards == null && collection2.UnitCards == null)
                return true;
            if (collection1.UnitCards == null || collection2.UnitCards == null)
                return false;
            if (collection1.UnitCards.Length != collection2.UnitCards.Length)
            {
                verificationResponse.response = "UnitCards.Length";
                return false;
            }
            for (int i = 0; i < collection1.UnitCards.Length; i++)
            {
                if (!Card.ValueEqual(collection1.UnitCards[i], collection2.UnitCards[i], verificationResponse))
                {
                    verificationResponse.response += "in UnitCards[" + i.ToString() + ']';
                    return false;
                }
            }

            if (collection1.SpellCards == null && collection2.SpellCards == null)
                return true;
            if (collection1.SpellCards == null || collection2.SpellCards == null)
                return false;
            if (collection1.SpellCards.Length != collection2.SpellCards.Length)
            {
                verificationResponse.response = "SpellCards.Length";
                return false;
            }
            for (int i = 0; i < collection1.SpellCards.Length; i++)
            {
                if (!Card.ValueEqual(collection1.SpellCards[i], collection2.SpellCards[i], verificationResponse))
                {
                    verificationResponse.response += "in SpellCards[" + i.ToString() + ']';
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Reports null or length mismatches for each array, and otherwise one fragment per
        /// differing index, each wrapping Card.StringDiff. A fresh response object is passed
        /// because only the boolean result is needed. Returns an empty string when nothing differs.
        /// </summary>
        public static string StringDiff(CardCollection collection1, CardCollection collection2, string separator)
        {
            if (collection1 == null && collection2 == null)
                return string.Empty;
            if (collection1 == null)
                return "'diff':'null" + separator + "notnull'";
            if (collection2 == null)
                return "'diff':'notnull" + separator + "null'";

            List<string> differences = new List<string>();

            if (collection1.UnitCards != null || collection2.UnitCards != null)
            {
                if (collection1.UnitCards == null)
                    differences.Add("'UnitCards':'null" + separator + "notnull'");
                else if (collection2.UnitCards == null)
                    differences.Add("'UnitCards':'notnull" + separator + "null'");
                else if (collection1.UnitCards.Length != collection2.UnitCards.Length)
                    differences.Add("'UnitCards.Length':'" + collection1.UnitCards.Length.ToString() + separator + collection2.UnitCards.Length.ToString() + "'");
                else
                {
                    for (int i = 0; i < collection1.UnitCards.Length; i++)
                    {
                        if (!Card.ValueEqual(collection1.UnitCards[i], collection2.UnitCards[i], new GameModelVerificationResponse()))
                            differences.Add("'UnitCards[" + i.ToString() + "]':{ " + Card.StringDiff(collection1.UnitCards[i], collection2.UnitCards[i], separator) + "}");
                    }
                }
            }

            if (collection1.SpellCards != null || collection2.SpellCards != null)
            {
                if (collection1.SpellCards == null)
                    differences.Add("'SpellCards':'null" + separator + "notnull'");
                else if (collection2.SpellCards == null)
                    differences.Add("'SpellCards':'notnull" + separator + "null'");
                else if (collection1.SpellCards.Length != collection2.SpellCards.Length)
                    differences.Add("'SpellCards.Length':'" + collection1.SpellCards.Length.ToString() + separator + collection2.SpellCards.Length.ToString() + "'");
                else
                {
                    for (int i = 0; i < collection1.SpellCards.Length; i++)
                    {
                        if (!Card.ValueEqual(collection1.SpellCards[i], collection2.SpellCards[i], new GameModelVerificationResponse()))
                            differences.Add("'SpellCards[" + i.ToString() + "]':{ " + Card.StringDiff(collection1.SpellCards[i], collection2.SpellCards[i], separator) + "}");
                    }
                }
            }

            return string.Join(",", differences.ToArray());
        }

        /// <summary>
        /// True when the id appears among either the unit cards or the spell cards.
        /// </summary>
        public static bool Contain(CardCollection collection, int cardId)
        {
            bool containsUnit = false;
            for (int i = 0; i < collection.UnitCards.Length; i++)
            {
                if (collection.UnitCards[i].id == cardId)
                {
                    containsUnit = true;
                    break;
                }
            }

            bool containsSpell = false;
            for (int i = 0; i < collection.SpellCards.Length; i++)
            {
                if (collection.SpellCards[i].id == cardId)
                {
                    containsSpell = true;
                    break;
                }
            }

            return containsUnit || containsSpell;
        }

        /// <summary>
        /// Searches the unit cards first, so a unit wins over a spell with the same id. Returns the
        /// stored object itself, not a copy, or null when the id is absent.
        /// </summary>
        public static Card GetCard(CardCollection collection, int cardId)
        {
            Card result = null;
            for (int i = 0; i < collection.UnitCards.Length; i++)
            {
                if (collection.UnitCards[i].id == cardId)
                {
                    result = collection.UnitCards[i];
                    break;
                }
            }
            if (result != null)
                return result;

            for (int i = 0; i < collection.SpellCards.Length; i++)
            {
                if (collection.SpellCards[i].id == cardId)
                {
                    result = collection.SpellCards[i];
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Copies level and cardCount onto the first stored card with the same id, and any type
        /// other than Unit is looked up among the spells. Does nothing when no card matches.
        /// </summary>
        public static void UpdateCardInfo(CardCollection collection, Card card)
        {
            if (card.cardType == CardType.Unit)
            {
                for (int i = 0; i < collection.UnitCards.Length; i++)
                {
                    if (collection.UnitCards[i].id == card.id)
                    {
                        collection.UnitCards[i].level = card.level;
                        collection.UnitCards[i].cardCount = card.cardCount;
                        break;
                    }
                }
            }
            else
            {
                for (int i = 0; i < collection.SpellCards.Length; i++)
                {
                    if (collection.SpellCards[i].id == card.id)
                    {
                        collection.SpellCards[i].level = card.level;
                        collection.SpellCards[i].cardCount = card.cardCount;
                        break;
                    }
                }
            }
        }
    }
}
