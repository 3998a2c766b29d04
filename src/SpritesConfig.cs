/*
 * Holds sprite tables for cards, frames, icons, chests and offers as a ScriptableObject that is
 * loaded on first use from Resources at Configs/SpritesConfig. Most getters index an array by an
 * enum's integer value or a plain index, so array order in the asset must follow the enum order.
 * Card sprites are looked up by sprite name through a dictionary built once when the instance
 * loads. Special offers and chests are found by a linear search over their entries.
 */
using System.Collections.Generic;
using Cards.Metagame.Chests;
using UnityEngine;

[CreateAssetMenu(fileName = "SpritesConfig", menuName = "CardsGameModel/SpritesConfig")]
public class SpritesConfig : ScriptableObject
{
    /// <summary>
    /// Filled lazily by Instance and reused afterwards.
    /// </summary>
    private static SpritesConfig _instance;

    [SerializeField]
    private Sprite[] _spellFrames;
    [SerializeField]
    private Sprite[] _unitFrames;
    [SerializeField]
    private Sprite[] _cards;
    [SerializeField]
    private Sprite[] _unitCombatTypes;
    [SerializeField]
    private Sprite[] _cardTypes;
    [SerializeField]
    private Sprite[] _abilityIcons;
    [SerializeField]
    private Sprite[] _heros;
    [SerializeField]
    private Sprite[] _upgradeIcons;
    [SerializeField]
    private Sprite[] _rarityIcons;
    [SerializeField]
    private Sprite[] _currencyIcons;
    [SerializeField]
    private Sprite[] _cardMasks;
    [SerializeField]
    private Sprite[] _currencyBackgrounds;
    [SerializeField]
    private Sprite[] _frameBacks;
    [SerializeField]
    private Sprite _standardLevel;
    [SerializeField]
    private Sprite _levelUp;
    [SerializeField]
    private Sprite[] _specialShopItems;
    [SerializeField]
    private Sprite[] _raceFlags;
    [SerializeField]
    private ChestSprites[] _chests;
    [SerializeField]
    private Sprite[] _leaguesSprites;
    [SerializeField]
    private Sprite[] _raceCoatOfArms;
    [SerializeField]
    private SpecialOfferSprites[] _specialOfferSprites;

    /// <summary>
    /// Maps the listed shop item ids to positions in _specialShopItems; an id that isn't listed has
    /// no sprite.
    /// </summary>
    private Dictionary<int, int> SpecialShopItemNumById = new Dictionary<int, int>() {
        { 89 , 0 },
        { 90 , 1 },
        { 91 , 2 },
        { 92 , 3 },
        { 94 , 4 },
        { 95 , 5 },
        { 96 , 6 }
    };

    /// <summary>
    /// Filled from _cards by InitCardsDictionary, keyed by each sprite's asset name.
    /// </summary>
    private Dictionary<string, Sprite> _cardsDictionary = new Dictionary<string, Sprite>();

    public static SpritesConfig Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Resources.Load<SpritesConfig>(ResourcePath);
                if (_instance == null)
                {
                    Debug.LogError("No SpritesConfig.asset");
                }
                // The card lookup is built only on this first load, not on later accesses.
                _instance.InitCardsDictionary();
            }
            return _instance;
        }
    }

    private static string ResourcePath{ get{ return "Configs/SpritesConfig";} }

    public Sprite StandardLevel
    {
        get
        {
            return _standardLevel;
        }
    }

    public Sprite LevelUp
    {
        get
        {
            return _levelUp;
        }
    }

    private void InitCardsDictionary()
    {
        // Two sprites with the same name make Dictionary.Add throw ArgumentException, so card
        // sprite names must be unique.
        for (int i = 0; i < _cards.Length; i++)
        {
            _cardsDictionary.Add(_cards[i].name, _cards[i]);
        }
    }

    public Sprite GetSpellFrame(Cards.Model.CardRarity cardRarity)
    {
        var index = (int)cardRarity;
        // Returns null when the rarity has no frame; for example, rarity value 3 with a
        // three-entry array gives null.
        return index >= _spellFrames.Length ? null : _spellFrames[index];
    }

    public Sprite GetUnitFrame(Cards.Model.CardRarity cardRarity)
    {
        var index = (int)cardRarity;
        return index >= _unitFrames.Length ? null : _unitFrames[index];
    }

    public Sprite GetCard(string name)
    {
        Sprite result;
        // An unknown name gives null rather than an exception.
        return _cardsDictionary.TryGetValue(name, out result) ? result : null;
    }

    public Sprite GetUnitType(Cards.Model.UnitCombatType unitCombatType)
    {
        // Indexes by enum value with no bounds check, so the array order must match
        // UnitCombatType.
        return _unitCombatTypes[(int)unitCombatType];
    }

    public Sprite GetCardType(Cards.Model.CardType cardType)
    {
        return _cardTypes[(int)cardType];
    }

    public Sprite GetAbilityIcon(int iconId)
    {
        return _abilityIcons[iconId];
    }

    public Sprite GetHeroIcon(int index)
    {
        return _heros[index];
    }

    public Sprite GetUpgradeIcon(int index)
    {
        // An index past the end falls back to the last icon: with 4 icons, index 7 becomes 3.
        if(index > _upgradeIcons.Length - 1)
        {
            index = _upgradeIcons.Length - 1;
        }
        return _upgradeIcons[index];
    }

    public Sprite GetRarityIcon(Cards.Model.CardRarity cardRarity)
    {
        return _rarityIcons[(int)cardRarity];
    }

    public Sprite GetCurrencyIcon(Cards.UI.CurrencyType currencyType)
    {
        return _currencyIcons[(int)currencyType];
    }

    public Sprite GetMask(Cards.Model.CardType cardType)
    {
        return _cardMasks[(int)cardType];
    }

    public Sprite GetCurrencyBackground(Cards.UI.CurrencyType currencyType)
    {
        return _currencyBackgrounds[(int)currencyType];
    }

    public Sprite GetFrameBack(Cards.Model.CardType cardType)
    {
        return _frameBacks[(int)cardType];
    }

    public Sprite GetSpecialShopItem(int itemId)
    {
        // Returns null unless the id is mapped and the array is long enough to hold its position.
        if(SpecialShopItemNumById.ContainsKey(itemId) && _specialShopItems.Length > SpecialShopItemNumById[itemId])
        {
            return _specialShopItems[SpecialShopItemNumById[itemId]];
        }
        return null;
    }

    public Sprite GetSpecialOfferSprite(int itemId, bool bigSprite)
    {
        // The first entry with a matching chestId wins, and bigSprite picks its big or small
        // sprite.
        for (int i = 0; i < _specialOfferSprites.Length; i++)
        {
            if(_specialOfferSprites[i].chestId == itemId)
            {
                return bigSprite ? _specialOfferSprites[i].bigSprite : _specialOfferSprites[i].smallSprite;
            }
        }
        return null;
    }

    public Sprite GetSpecialOfferPreview(int itemId)
    {
        for (int i = 0; i < _specialOfferSprites.Length; i++)
        {
            if (_specialOfferSprites[i].chestId == itemId)
            {
                return _specialOfferSprites[i].shopPreviewSprite;
            }
        }
        return null;
    }

    public Sprite GetRaceFlag(int race)
    {
        return _raceFlags[race];
    }

    public Sprite GetRaceCoatOfArms(int race)
    {
        return _raceCoatOfArms[race];
    }

    public Sprite GetChest(ChestType chestType, Cards.Model.CardRarity rarity, bool opened = false)
    {
        for (int i = 0; i < _chests.Length; i++)
        {
            // Chest type and rarity must both match.
            if(chestType == _chests[i].chestType && rarity == _chests[i].rarity)
                return opened ? _chests[i].Opened : _chests[i].Closed;
        }
        // Without a match, the first entry's sprite is returned, so _chests needs at least one
        // entry.
        return opened ? _chests[0].Opened : _chests[0].Closed;
    }

    public Sprite GetLeague(int index)
    {
        // Returns null for an index beyond the array.
        return _leaguesSprites.Length > index ? _leaguesSprites[index] : null;
    }
}
