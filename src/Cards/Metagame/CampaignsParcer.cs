/*
 * Turns CSV text from two sheets into campaign data. ParseCampaignsList makes one Campaign per
 * row, and ParseCampaignChapter fills the chapters of a given campaign. Both skip the first line
 * and run each row through RemoveQuotesFromCsvString before splitting on commas, and the column
 * enums below give the field positions. A chapter spans several rows: a numbered row opens a new
 * chapter and reads the opponent, deck and abilities, and every row adds three player and three
 * opponent start-bonus ids. Numeric fields that fail to parse become -1, or 0 for the autolevel
 * speed.
 */
using Cards;
using Cards.Metagame;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Cards.Metagame
{
    public class CampaignsParcer
    {
        /// <summary>
        /// Field positions within a row of the campaigns sheet; each row needs at least five
        /// fields, or the indexing throws.
        /// </summary>
        private enum CampaignColumns
        {
            Id = 0,
            Name = 1,
            Access = 2,
            Prize = 3,
            Description = 4
        }

        /// <summary>
        /// Field positions within a row of the chapter sheet. The player start columns run from 2
        /// down to 0, while the opponent start columns run from 0 up to 2.
        /// </summary>
        private enum CampaignChapterColumns
        {
            Number = 0,
            OpponentName = 1,
            OpponentHeroId = 2,
            OpponentHp = 3,
            OpponentDeck = 4,
            AutolevelSpeed = 5,
            OpponentHeroAbilityIds = 6,
            OpponentHeroAbilityValues = 7,
            Prize = 8,
            GenerateStartBonuses = 9,
            PlayerStart2 = 10,
            PlayerStart1 = 11,
            PlayerStart0 = 12,
            OpponentStart0 = 13,
            OpponentStart1 = 14,
            OpponentStart2 = 15
        }

        public static Campaign[] ParseCampaignsList(string campaignsSheetData)
        {
            List<Campaign> campaigns = new List<Campaign>();

            StringReader reader = new StringReader(campaignsSheetData);
            string line = reader.ReadLine(); //Порция данных здесь нам не нужна. Пока пропускаем ее.

            int intResult = 0;

            while ((line = reader.ReadLine()) != null)
            {
                // Quotes are stripped from each comma-separated piece separately, so a quoted
                // value that contains a comma still splits into several fields.
                line = StringUtils.RemoveQuotesFromCsvString(line);
                string[] parts = line.Split(',');

                Campaign campaign = new Campaign();
                // A failed parse gives an id of -1 instead of stopping the import.
                campaign.campaignId = int.TryParse(parts[(int)CampaignColumns.Id], out intResult) ? intResult : -1;
                campaign.prizeId = int.TryParse(parts[(int)CampaignColumns.Prize], out intResult) ? intResult : -1;
                campaign.campaignName = parts[(int)CampaignColumns.Name];
                campaign.access = new CampaignAccess();
                campaign.access.accessLabel = parts[(int)CampaignColumns.Access];
                campaign.description = parts[(int)CampaignColumns.Description];

                campaigns.Add(campaign);
            }

            return campaigns.ToArray();
        }

        public static void ParseCampaignChapter(Campaign campaign, string chaptersSheetData)
        {
            List<CampaignChapter> campaignChapters = new List<CampaignChapter>();

            StringReader reader = new StringReader(chaptersSheetData);
            string line = reader.ReadLine(); //Порция данных здесь нам не нужна. Пока пропускаем ее.

            int intResult = 0;
            float floatResult = 0;

            int chapterCounter = 0;

            CampaignChapter campaignChapter = null;

            while ((line = reader.ReadLine()) != null)
            {
                line = StringUtils.RemoveQuotesFromCsvString(line);
                string[] parts = line.Split(',');

                // After quote removal, a field of exactly two quote characters stays as it is,
                // because only fields longer than two are stripped. Such a field therefore counts
                // as empty here.
                if (!string.IsNullOrEmpty(parts[(int)CampaignChapterColumns.Number]) && parts[(int)CampaignChapterColumns.Number] != "\"\"")
                {
                    // Applies the same normalization to the rest of the row, but only on rows that
                    // open a chapter.
                    for (int i = 0; i < parts.Length; i++)
                    {
                        if (!string.IsNullOrEmpty(parts[i]) && parts[i] == "\"\"")
                        {
                            parts[i] = string.Empty;
                        }
                    }

                    // The previous chapter is complete once the next numbered row appears; the
                    // last chapter is added after the loop.
                    if (campaignChapter != null)
                    {
                        campaignChapters.Add(campaignChapter);
                    }
                    campaignChapter = new CampaignChapter();
                    campaignChapter.chapterNumber = int.TryParse(parts[(int)CampaignChapterColumns.Number], out intResult) ? intResult : -1;
                    // With the invariant culture, "0.5" parses the same on any device locale; a
                    // failed parse gives speed 0.
                    campaignChapter.autolevelSpeed = float.TryParse(parts[(int)CampaignChapterColumns.AutolevelSpeed], NumberStyles.Float, CultureInfo.InvariantCulture, out floatResult) ? floatResult : 0;
                    campaignChapter.prizeId = int.TryParse(parts[(int)CampaignChapterColumns.Prize], out intResult) ? intResult : -1;
                    // Only the exact lowercase text "yes" turns field generation on.
                    campaignChapter.generateField = parts[(int)CampaignChapterColumns.GenerateStartBonuses] == "yes";
                    campaignChapter.opponent = new OpponentForCampaign();

                    List<HeroAbilityData> opponentHeroAbilitiesData = new List<HeroAbilityData>();

                    campaignChapter.opponent.name = parts[(int)CampaignChapterColumns.OpponentName];
                    string opponentId = parts[(int)CampaignChapterColumns.OpponentHeroId];
                    // The id field carries a "Unit" or "Hero" tag, and Substring(5) drops the
                    // first five characters, so "Unit_7" becomes "7". When neither tag is present,
                    // the error is logged and the raw text is parsed as it is.
                    if (opponentId.Contains("Unit"))
                    {
                        opponentId = opponentId.Substring(5);
                        campaignChapter.opponent.isUnit = true;
                    }
                    else if (opponentId.Contains("Hero"))
                    {
                        opponentId = opponentId.Substring(5);
                        campaignChapter.opponent.isUnit = false;
                    }
                    else
                    {
                        Debug.LogError("Invalid opponent hero!");
                    }
                    campaignChapter.opponent.id = int.TryParse(opponentId, out intResult) ? intResult : -1;
                    campaignChapter.opponent.hp = int.TryParse(parts[(int)CampaignChapterColumns.OpponentHp], out intResult) ? intResult : -1;

                    //Parse opponent unit`s ability
                    string[] abilityIds = parts[(int)CampaignChapterColumns.OpponentHeroAbilityIds].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
                    string[] abilityValues = parts[(int)CampaignChapterColumns.OpponentHeroAbilityValues].Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

                    // Ids and values are paired by position, so a count mismatch stops the whole
                    // parse with an exception.
                    if (abilityIds.Length != abilityValues.Length)
                    {
                        throw new Exception("Ability ids count is not equal to ability values count");
                    }

                    for (int i = 0; i < abilityIds.Length; i++)
                    {
                        int id = int.TryParse(abilityIds[i], out intResult) ? intResult : -1;
                        int value = int.TryParse(abilityValues[i], out intResult) ? intResult : -1;
                        opponentHeroAbilitiesData.Add(new HeroAbilityData(id, value));
                    }

                    campaignChapter.opponent.heroAbilitiesData = opponentHeroAbilitiesData.ToArray();
                    

                    string[] idStrings = parts[(int)CampaignChapterColumns.OpponentDeck].Split(';');

                    // This only logs, and a short deck is still stored. An empty field splits into
                    // one empty string and so gives one card id of -1.
                    if (idStrings.Length < 4)
                    {
                        Debug.LogError("Too few cards in opponents deck!");
                    }

                    List<int> deckIds = new List<int>();

                    for (int i = 0; i < idStrings.Length; i++)
                    {
                        int id = int.TryParse(idStrings[i], out intResult) ? intResult : -1;
                        deckIds.Add(id);
                    }

                    campaignChapter.opponent.cards = deckIds.ToArray();

                    // Resets the row counter so the chapter's first row fills bonus slots 0 to 2.
                    chapterCounter = 0;
                }

                // Row n of a chapter fills slots 3n to 3n+2; for example, the second row writes
                // slots 3, 4 and 5. Player slot 3n takes column PlayerStart0, the rightmost player
                // column. The 12-slot arrays hold four rows, and the first data row must carry a
                // chapter number.
                campaignChapter.playerAdditionalStartBonusIds[chapterCounter * 3] = int.TryParse(parts[(int)CampaignChapterColumns.PlayerStart0], out intResult) ? intResult : -1;
                campaignChapter.playerAdditionalStartBonusIds[chapterCounter * 3 + 1] = int.TryParse(parts[(int)CampaignChapterColumns.PlayerStart1], out intResult) ? intResult : -1;
                campaignChapter.playerAdditionalStartBonusIds[chapterCounter * 3 + 2] = int.TryParse(parts[(int)CampaignChapterColumns.PlayerStart2], out intResult) ? intResult : -1;
                campaignChapter.opponentAdditionalStartBonusIds[chapterCounter * 3] = int.TryParse(parts[(int)CampaignChapterColumns.OpponentStart0], out intResult) ? intResult : -1;
                campaignChapter.opponentAdditionalStartBonusIds[chapterCounter * 3 + 1] = int.TryParse(parts[(int)CampaignChapterColumns.OpponentStart1], out intResult) ? intResult : -1;
                campaignChapter.opponentAdditionalStartBonusIds[chapterCounter * 3 + 2] = int.TryParse(parts[(int)CampaignChapterColumns.OpponentStart2], out intResult) ? intResult : -1;

                chapterCounter++;
            }

            if (campaignChapter != null)
            {
                campaignChapters.Add(campaignChapter);
            }

            // Replaces any chapters the campaign already had.
            campaign.chapters = campaignChapters.ToArray();
        }
    }
}
