/*
 * Builds the Hero objects for a scripted tutorial battle from TutorialBattleData. The player side
 * keeps the current hero's stats and fills the deck from the listed card ids, preferring cards the
 * player already owns. The opponent side is built entirely from balance data plus its own name, id
 * and hp.
 */
using Cards.Metagame;
using Cards.Model;
using UnityEngine;

namespace Cards
{
    public class TutorialBattleHelper
    {
        public static Hero PrepareHeroForTutorial(TutorialBattleData battleData, bool playerHero)
        {
            if (playerHero)
            {
                PlayerForTutorial playerForTutorial = battleData.player;
                CardCollection cards = new CardCollection();
                for (int i = 0; i < playerForTutorial.cards.Length; i++)
                {
                    // Ids found in the player's pool are taken from there through Card.Copy. Other
                    // ids are built fresh from balance data, trying units first and then spells.
                    if (CardCollection.Contain(PlayerProfile.Instance.profileData.cardPool, playerForTutorial.cards[i]))
                    {
                        CardCollection.AddCard(cards,
                            Card.Copy(CardCollection.GetCard(PlayerProfile.Instance.profileData.cardPool,
                                playerForTutorial.cards[i])));
                    }
                    else
                    {
                        UnitInfo unit = BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, playerForTutorial.cards[i]);

                        if (unit != null)
                        {
                            CardCollection.AddCard(cards, new Card(unit.unitName, unit.id, unit.race, unit.rarity, 1, 0, CardType.Unit));
                        }
                        else
                        {
                            // Any id not found among units is looked up as a spell.
                            SpellInfo spell = BasicBalanceData.GetSpellById(BalanceInfo.basicBalanceData,
                                playerForTutorial.cards[i]);
                            UnityEngine.Debug.Log("SPELL: " + spell + " CARD: " + playerForTutorial.cards[i]);
                            CardCollection.AddCard(cards,
                                new Card(spell.spellName, spell.id, spell.race, spell.rarity, 1, 0, CardType.Spell));
                        }
                    }
                }

                // Only the deck comes from the tutorial data; name, id, base hp, race and level
                // are taken from the player's current hero.
                Hero currentHero = PlayerProfile.Instance.CurrentHero;
                return new Hero(currentHero.name, currentHero.id, currentHero.baseHp, currentHero.race, currentHero.level, cards);
            }
            else
            {
                OpponentForTutorial opponentForTutorial = battleData.opponent;
                CardCollection cards = new CardCollection();
                for (int i = 0; i < opponentForTutorial.cards.Length; i++)
                {
                    // The opponent's cards skip the pool lookup and always come from balance data,
                    // unit first and then spell.
                    UnitInfo unit = BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, opponentForTutorial.cards[i]);
                    if (unit != null)
                    {                        
                        CardCollection.AddCard(cards, new Card(unit.unitName, unit.id, unit.race, unit.rarity, 1, 0, CardType.Unit));
                    }
                    else
                    {
                        SpellInfo spell = BasicBalanceData.GetSpellById(BalanceInfo.basicBalanceData, opponentForTutorial.cards[i]);                        
                        CardCollection.AddCard(cards, new Card(spell.spellName, spell.id, spell.race, spell.rarity, 1, 0, CardType.Spell));
                    }
                }

                // A unit opponent takes its unit's race from balance data. Otherwise id 1 maps to
                // race value 0 and any other id maps to 1; for example, a non-unit opponent with
                // id 2 gets (Race)1.
                Race race = (Race)(opponentForTutorial.isUnit ? (int)BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, opponentForTutorial.id).race : opponentForTutorial.id == 1 ? 0 : 1);

                // The opponent's level is fixed at 0, and isUnit is copied from the tutorial data.
                return new Hero(opponentForTutorial.name, opponentForTutorial.id, opponentForTutorial.hp, race, 0, cards)
                {
                    isUnit = opponentForTutorial.isUnit
                };
            }
        }
    }
}
