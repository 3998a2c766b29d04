/*
 * Describes one possible chest reward as a type plus a min–max amount range, optionally with a
 * card rarity and a specific card's id and name. FromChestSettings turns a ChestSettings record
 * into a list of such lots in a fixed order: crystals, gold, common, rare, epic and legendary
 * cards, then special cards.
 */
using System.Collections.Generic;
using Cards.Model;
using Cards.Networking;

public class ContentLot
{
    public LotType lotType;
    public CardRarity cardRarity;
    public string name;
    public int id;
    public int min;
    public int max;

    /// <summary>
    /// Fields not set by a constructor keep their defaults: id 0, name null and the rarity enum's
    /// default value.
    /// </summary>
    public ContentLot(LotType lotType, int min, int max)
    {
        this.lotType = lotType;
        this.min = min;
        this.max = max;
    }

    public ContentLot(LotType lotType, CardRarity cardRarity, int min, int max)
    {
        this.lotType = lotType;
        this.cardRarity = cardRarity;
        this.min = min;
        this.max = max;
    }

    public ContentLot(LotType lotType, CardRarity cardRarity, int id, string name, int min, int max)
    {
        this.lotType = lotType;
        this.cardRarity = cardRarity;
        this.id = id;
        this.name = name;
        this.min = min;
        this.max = max;
    }

    public static List<ContentLot> FromChestSettings(ChestSettings settings)
    {
        List<ContentLot> result = new List<ContentLot>();
        // A currency lot is added when either bound is non-zero; all zero means the chest holds
        // none.
        if (settings.crystalMin != 0 || settings.crystalMax != 0)
        {
            result.Add(new ContentLot(LotType.Crystal, settings.crystalMin, settings.crystalMax));
        }

        if (settings.goldMin != 0 || settings.goldMax != 0)
        {
            result.Add(new ContentLot(LotType.Gold, settings.goldMin, settings.goldMax));
        }

        // Whether a rarity lot exists depends on the count fields, while its range is taken from
        // the card fields.
        if (settings.commonCountMin != 0 || settings.commonCountMax != 0)
        {
            result.Add(new ContentLot(LotType.Card, CardRarity.Common, settings.cardCommonMin,
                settings.cardCommonMax));
        }

        if (settings.rareCountMin != 0 || settings.rareCountMax != 0)
        {
            result.Add(new ContentLot(LotType.Card, CardRarity.Rare, settings.cardRareMin, settings.cardRareMax));
        }

        if (settings.epicCountMin != 0 || settings.epicCountMax != 0)
        {
            result.Add(new ContentLot(LotType.Card, CardRarity.Epic, settings.cardEpicMin, settings.cardEpicMax));
        }

        if (settings.legendCountMin != 0 || settings.legendCountMax != 0)
        {
            result.Add(new ContentLot(LotType.Card, CardRarity.Legendary, settings.cardLegendMin,
                settings.cardLegendMax));
        }

        // specialCardsMin and specialCardsMax are read at the same index as specialCardsId, so
        // they need at least as many entries.
        for (int i = 0; i < settings.specialCardsId.Count; i++)
        {
            Card card = CardsController.Instance.GetCardById(settings.specialCardsId[i]);
            // Card.SetName runs before the card's name is copied into the lot.
            Card.SetName(card);
            ContentLot lot = new ContentLot(LotType.SpecialCard, card.rarity, card.id, card.name,
                settings.specialCardsMin[i], settings.specialCardsMax[i]);
            result.Add(lot);
        }

        return result;
    }
}
