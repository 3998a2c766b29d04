/*
 * Builds the computer opponent for one campaign chapter, scaled to the player. It reads the
 * chapter from the static campaignsData, which must be assigned first. It derives a hero level
 * bonus and a card level from the player's hero level and deck, then assembles a Hero with the
 * chapter's cards and abilities.
 */
using System;
using Cards.Metagame;
using Cards.Model;
using UnityEngine;

namespace Cards.Metagame
{
    public static class CampaignController
    {
        public static CampaignsData campaignsData;

        public static Hero GetOpponentForCampaign(int campaignNumber, int chapterNumber, int playerHeroLevel, CardCollection playerDeck)
        {
            // campaignNumber and chapterNumber are zero-based array positions, not the campaignId
            // or chapterNumber field values.
            CampaignChapter campaignChapter = campaignsData.campaigns[campaignNumber].chapters[chapterNumber];
            OpponentForCampaign opponent = campaignChapter.opponent;

            // Math.Round rounds halves to even. At speed 0.5, level 7 gives 3.5, rounded to 4,
            // while level 5 gives 2.5, rounded to 2.
            int heroLevelBonus = (int)Math.Round(campaignChapter.autolevelSpeed * playerHeroLevel);

            int lvlSum = 0;
            for (int i = 0; i < playerDeck.UnitCards.Length; i++)
            {
                lvlSum += playerDeck.UnitCards[i].level;
            }
            for (int i = 0; i < playerDeck.SpellCards.Length; i++)
            {
                lvlSum += playerDeck.SpellCards[i].level * 2;
            }

            // This is the average card level with spells counted twice, truncated by integer
            // division. For example, units at levels 3 and 3 plus one spell at level 6 give 18 / 4
            // = 4. The speed is then added after truncation, so 1.9 adds 1.
            lvlSum /= (playerDeck.UnitCards.Length + 2 * playerDeck.SpellCards.Length);
            int cardLevelBonus = lvlSum + (int)campaignChapter.autolevelSpeed;

            CardCollection heroDeck = new CardCollection();

            for (int i = 0; i < opponent.cards.Length; i++)
            {
                // Each id is tried as a unit first, then as a spell; ids that match neither are
                // left out of the deck.
                UnitInfo unitInfo = BasicBalanceData.GetUnitById(BalanceInfo.basicBalanceData, opponent.cards[i]);
                if (unitInfo != null)
                {
                    CardCollection.AddCard(heroDeck, new Card(unitInfo.unitName, unitInfo.id, unitInfo.race, unitInfo.rarity, cardLevelBonus, 0, CardType.Unit, null, null));
                }
                else
                {
                    SpellInfo spellInfo = BasicBalanceData.GetSpellById(BalanceInfo.basicBalanceData, opponent.cards[i]);
                    if (spellInfo != null)
                        CardCollection.AddCard(heroDeck, new Card(spellInfo.spellName, spellInfo.id, spellInfo.race, spellInfo.rarity, cardLevelBonus, 0, CardType.Spell, null, null));
                }
            }

            // Each bonus level adds 5 hp, and the bonus also becomes the hero's level.
            Hero heroFormCampaign = new Hero(opponent.name, opponent.id, opponent.hp + heroLevelBonus * 5, Race.Other, heroLevelBonus, heroDeck);

            heroFormCampaign.isUnit = opponent.isUnit;

            heroFormCampaign.abilities = new System.Collections.Generic.List<UnitAbility>();
            
            for (int i = 0; i < opponent.heroAbilitiesData.Length; i++)
            {
                UnitAbility unitAbility = BasicBalanceData.GetUnitAbilityById(BalanceInfo.basicBalanceData, opponent.heroAbilitiesData[i].abilityId);
                if (unitAbility != null)
                {
                    // The chapter's value overrides the ability's numeric value and, when the
                    // ability has an effect, the effect's value too.
                    unitAbility.numericValue = opponent.heroAbilitiesData[i].abilityValue;
                    if(unitAbility.effect != null)
                        unitAbility.effect.effectNumericValue = unitAbility.numericValue;
                    Hero.AddAbility(heroFormCampaign, unitAbility);
                }
            }

            return heroFormCampaign;
        }
    }
}
