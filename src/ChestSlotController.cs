/*
 * Builds a row of child objects under this transform that previews what chest settings can give:
 * card lots by rarity, crystal and gold ranges, and named special cards. Each Set method reads a
 * list of ChestSettings. It instantiates one prefab per lot with its amount or name. Lots of one
 * settings entry are separated by commas, and entries by a localized "or". It then shows this
 * object only if the row has content and returns that visibility. Nothing in the class destroys
 * children, so each call adds to the children already present.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using Cards.Model;
using Cards.Networking;
using TMPro;
using Lean.Localization;

public class ChestSlotController : MonoBehaviour
{
    /// <summary>
    /// Row item used by SetCards: its first child Image gets the rarity icon and its first child
    /// text gets the amount.
    /// </summary>
    [SerializeField] private GameObject _cardPrefab;
    /// <summary>
    /// Prefabs chosen by card rarity in SetSpecialCards; each needs a TMP_Text on its root object,
    /// which receives the card name.
    /// </summary>
    [SerializeField] private GameObject _commonPrefab;
    [SerializeField] private GameObject _rarePrefab;
    [SerializeField] private GameObject _epicPrefab;
    [SerializeField] private GameObject _legendPrefab;
    /// <summary>
    /// Instantiated by SetCrystals and SetGold respectively; a child text receives the range.
    /// </summary>
    [SerializeField] private GameObject _crystalPrefab;
    [SerializeField] private GameObject _goldPrefab;
    /// <summary>
    /// Text item used for the comma and "or" separators.
    /// </summary>
    [SerializeField] private GameObject _textPrefab;

    /// <summary>
    /// Groups card lots by settings index, at most four per entry in the order common, rare,
    /// legendary, epic, then lays the groups out one after another. Returns true when the row ended
    /// up visible.
    /// </summary>
    public bool SetCards(List<ChestSettings> settings)
    {
        Dictionary<int, List<ContentLot>> lots = new Dictionary<int, List<ContentLot>>();
        
        for (int i = 0; i < settings.Count; i++)
        {
            // A lot is added when either count field is nonzero, yet its range comes from the
            // separate cardCommonMin and cardCommonMax fields; the other rarities follow the same
            // pattern.
            if (settings[i].commonCountMin != 0 || settings[i].commonCountMax != 0)
            {
                ContentLot contentLot = new ContentLot(LotType.Card, CardRarity.Common, settings[i].cardCommonMin, settings[i].cardCommonMax);

                // The list for index i is created lazily, so an entry whose counts are all zero
                // never gets a key.
                if (!lots.ContainsKey(i))
                {
                    lots.Add(i, new List<ContentLot>());
                }
                lots[i].Add(contentLot);
            }
            if (settings[i].rareCountMin != 0 || settings[i].rareCountMax != 0)
            {
                ContentLot contentLot = new ContentLot(LotType.Card, CardRarity.Rare, settings[i].cardRareMin, settings[i].cardRareMax);

                if (!lots.ContainsKey(i))
                {
                    lots.Add(i, new List<ContentLot>());
                }
                lots[i].Add(contentLot);
            }
            if (settings[i].legendCountMin != 0 || settings[i].legendCountMax != 0)
            {
                ContentLot contentLot = new ContentLot(LotType.Card, CardRarity.Legendary, settings[i].cardLegendMin, settings[i].cardLegendMax);

                if (!lots.ContainsKey(i))
                {
                    lots.Add(i, new List<ContentLot>());
                }
                lots[i].Add(contentLot);
            }
            if (settings[i].epicCountMin != 0 || settings[i].epicCountMax != 0)
            {
                ContentLot contentLot = new ContentLot(LotType.Card, CardRarity.Epic, settings[i].cardEpicMin, settings[i].cardEpicMax);

                if (!lots.ContainsKey(i))
                {
                    lots.Add(i, new List<ContentLot>());
                }
                lots[i].Add(contentLot);
            }
        }
        // Reads the present keys in ascending order, so an entry with no card lots is skipped.
        List<int> keys = new List<int>(lots.Keys);
        keys.Sort();
        for (int j = 0; j < lots.Count; j++)
        {
            List<ContentLot> contentLotList = lots[keys[j]];
            for (int i = 0; i < contentLotList.Count; i++)
            {
                GameObject card = Instantiate(_cardPrefab, transform);
                // The rarity icon comes from SpritesConfig; the first Image found in the prefab's
                // hierarchy receives it.
                card.GetComponentInChildren<Image>().sprite = SpritesConfig.Instance.GetRarityIcon(contentLotList[i].cardRarity);
                TMP_Text cardAmount = card.GetComponentInChildren<TMP_Text>();
                // Shows a range only when the bounds differ: min 2, max 5 gives "2-5", while min
                // 3, max 3 gives "3".
                cardAmount.text = contentLotList[i].min != contentLotList[i].max ? $"{contentLotList[i].min}-{contentLotList[i].max}" : contentLotList[i].min.ToString();
                // Resizes the text box to the text's preferred width while keeping its height, so
                // the next item in the row sits right after it.
                cardAmount.GetComponent<RectTransform>().sizeDelta = new Vector2(cardAmount.GetPreferredValues().x, cardAmount.GetComponent<RectTransform>().sizeDelta.y);

                // A comma follows every lot except the last of its group; lots A, B and C give A,
                // B, C with no trailing comma.
                if (i < contentLotList.Count - 1)
                {
                    GameObject separator = Instantiate(_textPrefab, transform);
                    TMP_Text text = separator.GetComponentInChildren<TMP_Text>();
                    text.text = ",";
                    separator.GetComponent<RectTransform>().sizeDelta = new Vector2(text.GetPreferredValues().x, text.GetComponent<RectTransform>().sizeDelta.y);
                }
            }

            // Groups are joined by " or " padded with spaces; if the translation lookup returns
            // null the literal "or" is used, so two entries read as group0 or group1.
            if (j < lots.Count - 1)
            {
                GameObject cardsSeparator = Instantiate(_textPrefab, transform);

                TMP_Text cardsSeparatorText = cardsSeparator.GetComponentInChildren<TMP_Text>();

                cardsSeparatorText.text = $" {LeanLocalization.GetTranslationText("or") ?? "or"} ";
                cardsSeparator.GetComponent<RectTransform>().sizeDelta = new Vector2(cardsSeparatorText.GetPreferredValues().x, cardsSeparatorText.GetComponent<RectTransform>().sizeDelta.y);
            }
        }
        
        // Visible only with more than one child, and children that were present before the call
        // count too.
        gameObject.SetActive(transform.childCount > 1);
        return gameObject.activeSelf;
    }

    /// <summary>
    /// Merges all entries into one range: the largest crystalMax and the smallest crystalMin, which
    /// may come from different entries. Entries (10, 20) and (5, 15) give 5-20.
    /// </summary>
    public bool SetCrystals(bool firstCrystalsPurchase, List<ChestSettings> settings)
    {
        int maxCrystals = 0;
        int minCrystals = int.MaxValue;

        for( int i = 0; i < settings.Count;i++)
        {
            if (settings[i].crystalMax > maxCrystals)
            {
                maxCrystals = settings[i].crystalMax;
            }

            if (settings[i].crystalMin < minCrystals)
            {
                minCrystals = settings[i].crystalMin;
            }
        }

        // A first crystal purchase doubles both bounds, turning 5-20 into 10-40.
        if (firstCrystalsPurchase)
        {
            maxCrystals *= 2;
            minCrystals *= 2;
        }
        
        // With no entries, or none with a positive maximum, the object is hidden, nothing is
        // instantiated and false is returned, so the untouched int.MaxValue minimum is never
        // shown.
        gameObject.SetActive(maxCrystals > 0);
        
        if (maxCrystals > 0)
        {
            var crystalsGo = Instantiate(_crystalPrefab, transform);
        
            // Equal bounds show a single number, e.g. 10 and 10 show "10".
            if (minCrystals != maxCrystals)
            {
                crystalsGo.GetComponentInChildren<TMP_Text>().text = $"{minCrystals}-{maxCrystals}";
            }
            else
            {
                crystalsGo.GetComponentInChildren<TMP_Text>().text = $"{maxCrystals}";
            }
        }
        
        return gameObject.activeSelf;
    }

    /// <summary>
    /// Same merge as SetCrystals, applied to goldMin and goldMax without any doubling; entries
    /// (100, 200) and (50, 150) show "50-200".
    /// </summary>
    public bool SetGold(List<ChestSettings> settings)
    {
        int maxGold = 0;
        int minGold = int.MaxValue;
        
        for( int i = 0; i < settings.Count;i++)
        {
            if (settings[i].goldMax > maxGold)
            {
                maxGold = settings[i].goldMax;
            }

            if (settings[i].goldMin < minGold)
            {
                minGold = settings[i].goldMin;
            }
        }
        
        gameObject.SetActive(maxGold > 0);
        
        if (maxGold > 0)
        {
            var goldGo = Instantiate(_goldPrefab, transform);
            
            if (minGold != maxGold)
            {
                goldGo.GetComponentInChildren<TMP_Text>().text = $"{minGold}-{maxGold}";
            }
            else
            {
                goldGo.GetComponentInChildren<TMP_Text>().text = $"{maxGold}";
            }
        }
        
        return gameObject.activeSelf;
    }

    /// <summary>
    /// Builds one lot per special card id. The entry's specialCardsId, specialCardsMin and
    /// specialCardsMax lists are read by the same index, so the min and max lists must be at least
    /// as long as the id list.
    /// </summary>
    public bool SetSpecialCards(List<ChestSettings> settings)
    {
        Dictionary<int, List<ContentLot>> lots = new Dictionary<int, List<ContentLot>>();

        for (int i = 0; i < settings.Count; i++)
        {
            for (int j = 0; j < settings[i].specialCardsId.Count; j++)
            {
                Card card = CardsController.Instance.GetCardById(settings[i].specialCardsId[j]);
                
                // The lot takes rarity, id and name from the card looked up in CardsController,
                // and its range from the matching min and max entries.
                ContentLot contentLot = new ContentLot(LotType.Card, card.rarity, card.id, card.name, settings[i].specialCardsMin[j], settings[i].specialCardsMax[j]);
                
                // As in SetCards, an entry without special cards gets no key and therefore no
                // group.
                if(!lots.ContainsKey(i))
                {
                    lots.Add(i, new List<ContentLot>());
                }
                
                lots[i].Add(contentLot);
            }
        }
        
        List<int> keys = new List<int>(lots.Keys);
        keys.Sort();
        for (int j = 0; j < lots.Count; j++)
        {
            List<ContentLot> contentLotList = lots[keys[j]];
            for (int i = 0; i < contentLotList.Count; i++)
            {
                GameObject card;
                // The card's rarity picks the prefab; any other rarity creates no object for this
                // lot, though the comma after it is still added.
                switch (contentLotList[i].cardRarity)
                {
                    case CardRarity.Common:
                        card = Instantiate(_commonPrefab, transform);
                        break;
                    case CardRarity.Rare:
                        card = Instantiate(_rarePrefab, transform);
                        break;
                    case CardRarity.Epic:
                        card = Instantiate(_epicPrefab, transform);
                        break;
                    case CardRarity.Legendary:
                        card = Instantiate(_legendPrefab, transform);
                        break;
                    default:
                        card = null;
                        break;
                }
                

                if (card != null)
                {
                    // The name goes to a TMP_Text on the prefab's root object, not to a child.
                    card.GetComponent<TMP_Text>().text = contentLotList[i].name;
                }

                if (i < contentLotList.Count - 1)
                {
                    GameObject separator = Instantiate(_textPrefab, transform);
                    TMP_Text text = separator.GetComponentInChildren<TMP_Text>();
                    text.text = ",";
                }
            }

            // Unlike SetCards, separators here get no width adjustment and the "or" has no
            // surrounding spaces.
            if (j < lots.Count - 1)
            {
                GameObject cardsSeparator = Instantiate(_textPrefab, transform);

                cardsSeparator.GetComponentInChildren<TMP_Text>().text = LeanLocalization.GetTranslationText("or") ?? "or";
            }
        }
        
        // Same visibility rule as SetCards.
        gameObject.SetActive(transform.childCount > 1);
        return gameObject.activeSelf;
    }

    /// <summary>
    /// Resolves each id in every entry's settingsIds through BalanceInfo.chestsBalanceData. It
    /// gathers that settings' lots into one flat list in the order crystals, gold, common, rare,
    /// epic, legendary, special cards.
    /// </summary>
    public bool SetOther(List<ChestSettings> settings)
    {
        List<ContentLot> contentLotList = new List<ContentLot>();
        for (int i = 0; i < settings.Count; i++)
        {
            for(int k = 0; k < settings[i].settingsIds.Count; k++)
            {
                ChestSettings currentSettings = BalanceInfo.chestsBalanceData.GetChestSettings(settings[i].settingsIds[k]);
                //CrystalsLots
                if (currentSettings.crystalMin != 0 || currentSettings.crystalMax != 0)
                {
                    contentLotList.Add(new ContentLot(LotType.Crystal, currentSettings.crystalMin, currentSettings.crystalMax));
                }
                //GoldLots
                if (currentSettings.goldMin != 0 || currentSettings.goldMax != 0)
                {
                    contentLotList.Add(new ContentLot(LotType.Gold, currentSettings.goldMin, currentSettings.goldMax));
                }
                //CardLots
                if (currentSettings.commonCountMin != 0 || currentSettings.commonCountMax != 0)
                {
                    contentLotList.Add(new ContentLot(LotType.Card, CardRarity.Common, currentSettings.cardCommonMin, currentSettings.cardCommonMax));
                }
                if (currentSettings.rareCountMin != 0 || currentSettings.rareCountMax != 0)
                {
                    contentLotList.Add(new ContentLot(LotType.Card, CardRarity.Rare, currentSettings.cardRareMin, currentSettings.cardRareMax));
                }
                if (currentSettings.epicCountMin != 0 || currentSettings.epicCountMax != 0)
                {
                    contentLotList.Add(new ContentLot(LotType.Card, CardRarity.Epic, currentSettings.cardEpicMin, currentSettings.cardEpicMax));
                }
                if (currentSettings.legendCountMin != 0 || currentSettings.legendCountMax != 0)
                {
                    contentLotList.Add(new ContentLot(LotType.Card, CardRarity.Legendary, currentSettings.cardLegendMin, currentSettings.cardLegendMax));
                }
                //SpecialCardLots
                for (int j = 0; j < currentSettings.specialCardsId.Count; j++)
                {
                    var card = CardsController.Instance.GetCardById(currentSettings.specialCardsId[j]);
                    ContentLot specialCardsContentLot = new ContentLot(LotType.Card, card.rarity, card.id, card.name, currentSettings.specialCardsMin[j], currentSettings.specialCardsMax[j]);

                    contentLotList.Add(specialCardsContentLot);
                }
            }
        }
        // This method instantiates no children, so visibility depends only on children already
        // under this transform.
        gameObject.SetActive(transform.childCount > 1);
        return gameObject.activeSelf;
    }
}
