/*
 * Declares the data shapes shared by the card game: [System.Serializable] structs that Unity can
 * fill from inspector fields or serialized assets, and enums naming battle states, battle event
 * kinds, unit abilities, targeting and filtering rules, and card and chest kinds. The structs
 * cover tutorial dialogs, steps and battles, sound banks and store purchases. Apart from the
 * IBotLogic contract none of it carries logic; the code that reads these values gives each field
 * its meaning. Several enums pin explicit numbers or skip values, so the stored integers, not only
 * the names, tie saved or authored data to each member.
 */
using System.Collections.Generic;
using Cards.Model;
using UnityEngine.Purchasing;
using Cards.Metagame.Chests;
using UnityEngine;

namespace Cards
{
    [System.Serializable]
    public struct DialogData
    {
        public bool isAlternative;
        public int orderInLayer;
        public string enemyName;
        /// <summary>
        /// phrase and isEnemyPhrase are two independent arrays; nothing in the struct keeps their
        /// lengths equal, so any index-by-index pairing rests on the authored data alone.
        /// </summary>
        public string[] phrase;
        public bool[] isEnemyPhrase;
    }

    [System.Serializable]
    public struct Condition
    {
        public ConditionType conditionType;
        /// <summary>
        /// Holds a string, an int and a bool value side by side; the struct itself does not say
        /// which of them a given ConditionType uses.
        /// </summary>
        public string stringValue;
        public int intValue;
        public bool boolValue;
    }

    [System.Serializable]
    public struct OpenPanelData
    {
        public int windowsIndex;
        public int card;
        public string name;
        public int column;
        public int row;
        public string additionalMenuToDisable;
        public bool isOverrideSorting;
    }

    [System.Serializable]
    public struct StepData
    {
        public int card;
        public int column;
        public int row;
        public int cardId;
        public bool isSpecialPopup;
    }

    [System.Serializable]
    public struct TutorialChestContentData
    {
        public bool isGnerateBattleChest;
        public int gold;
        public int crystals;
        /// <summary>
        /// cards and cardsCount are separate arrays with no length check here; matching them up is
        /// left to whoever reads the struct.
        /// </summary>
        public int[] cards;
        public int[] cardsCount;
    }

    [System.Serializable]
    public struct OpponentForTutorial
    {
        public string name;
        public bool isUnit;
        public int id;
        public int hp;
        public int[] cards;
    }

    [System.Serializable]
    public struct PlayerForTutorial
    {
        public int[] cards;
    }

    [System.Serializable]
    public struct TutorialBattleData
    {
        public PlayerForTutorial player;
        public OpponentForTutorial opponent;

        public bool pseudoRandom;
        public bool playerTurnFirst;
        public bool specialBotLogic;
        public bool generateField;

        public int unitCardsInHand;
        public int spellCardsInHand;
        public int[] playerAdditionalStartBonusIds;
        public int[] opponentAdditionalStartBonusIds;
    }

    public enum Servers { Local, Dev, QA, ProxyQA, ProxyDev, Prod, ProxyProd }

    /// <summary>
    /// GameInactive is the first member and so has value 0, which means a BattleState field that
    /// was never assigned reads as GameInactive.
    /// </summary>
    public enum BattleState
    {
        GameInactive,
        WaitingForStartingGame,
        WaitingForPlayerCommands,
        WaitingForVerification,
        WaitingForVerificationAfterShowingAnimations,
        ShowingAnimation,
        WaitingForBattleResult
    }

    [System.Serializable]
    public struct RaceSounds
    {
        /// <summary>
        /// One GenderSounds bank per race; Race has a fourth member, Other, which gets no field
        /// here.
        /// </summary>
        public GenderSounds Order;
        public GenderSounds Chaos;
        public GenderSounds Nature;
    }    
    
    [System.Serializable]
    public struct GenderSounds
    {
        public AudioClip[] Boy;
        public AudioClip[] Girl;
    }   

    [System.Serializable]
    public struct RangedAttackSounds
    {
        public AudioClip[] BowSound;
        public AudioClip[] MagicSound;
        public AudioClip[] FireSound;
        public AudioClip[] DeathSound;
        public AudioClip[] SiegeSound;
    }   
    
    [System.Serializable]
    public struct AttackSounds
    {
        public AudioClip[] Flesh;
        public AudioClip[] Steel;
        public AudioClip[] Wood;
    }

    [System.Serializable]
    public struct SpellSound
    {
        public int spellId;
        public AudioClip clip;
    }

    [System.Serializable]
    public struct HeroSoundsData
    {
        public Race heroRace;
        public UnitSoundsData heroSounds;
    }    
    
    public enum UnitAttackSoundType
    {
        Pierce,
        Magic,
        Cut,
        Smash
    }
    
    /// <summary>
    /// None is declared last (value 3), so an unassigned UnitHitSoundType reads as Flesh, not None.
    /// </summary>
    public enum UnitHitSoundType
    {
        Flesh,
        Steel,
        Wood,
        None
    }
    
    public enum UnitRangedAttackSoundType
    {
        /// <summary>
        /// Here None comes first (value 0), so an unassigned UnitRangedAttackSoundType reads as
        /// None, unlike UnitHitSoundType.
        /// </summary>
        None,
        Bow,
        Magic,
        Fire,
        Death,
        Siege
    }
}

namespace Cards.Model
{
    public enum RuneType { DisposableBoost, Pentagramm }
    public enum BattleEventType
    {
        SpawnUnit,
        PlaySpell,
        UnitMovesToAttack,
        UnitAttacks,
        UnitDamaged,
        UnitGetsHealed,
        HeroGetsHealed,
        UnitGetsAbility,       
        HeroGetsAbility,
        UnitUsesAbility,
        UnitDies,
        HeroDamaged,
        HeroDies,
        UnitMovesBack,
        UnitCardAdded,
        UnitCardRemoved,
        SpellCardAdded,
        SpellCardRemoved,
        SetUnitHp,
        SetUnitAttack,
        SetHeroHp,
        AllSpellCardsRemoved,
        UnitLoosesAbility,
        HeroLoosesAbility,
        GameWaiting,
        SimulateBotThinking,
        UnitActivatesAbility,
        UnitWins,
        HeroWins,
        HeroPlaysCard,
        HeroPlaysSpell,
        SetCardAttack,
        SetCardHp,
        NewTurn,
        SetUnitLevel,
        SetCardLevel,
        EndOfTurn,
        StartFatigue,
        SpawnRune,
        SpawnPermanentRune,
        DestroyRune,
        UnitAttacksSound,
        UnitDeathSound,
        UnitDamagedSound,
        UnitRangedAttackSound,
        UnitUsesAbilitySound,
        SpellSound,
        UnitTransmutes,
        UnitDamagedByPoison,
        UnitMissesOnAttack,
        UnitBecomesPoisoned,
        UnitDamagedByMagic
    }
    /// <summary>
    /// Battle and End are pinned to 3 and 4 while Start and PlayerChoice take 0 and 1, so the
    /// integer 2 has no named phase and casting 2 to TurnPhase gives an unnamed value.
    /// </summary>
    public enum TurnPhase { Start, PlayerChoice, Battle = 3, End = 4 }
    public enum NextTurning { PlayerCommandsSet, ShowedAnimations }
    public enum CardRarity { Common, Rare, Epic, Legendary, NotACard }
    public enum Race { Order, Chaos, Nature, Other }
    public enum LotType { Card, Crystal, Gold, SpecialCard }
    public enum StartBonusType { SingleUse, PentagrammRune, Unit, AbilityHero }
    public enum SpellTargetingType
    {
        None,
        Ally,
        Enemy,
        FreePlaceAllySide,
        AnyPlaceAllySide,
        AnyPlaceEnemySide,
        AllyOrEnemy
    }
    public enum UnitAbilityType
    {
        AttackBonus,
        HpBonus,
        Block,
        Thorns,
        Regeneration,
        AdditionalStrike,
        Vampirism,
        Flying,
        PoisonAttack,
        DivineShield,
        Poisoned,
        Frozen,
        PiercingDamage,
        SplashDamage,
        Undead,
        Blind,
        ReduceByAttack,
        /// <summary>
        /// The members above run from AttackBonus = 0 to ReduceByAttack = 16; Trigger and
        /// PermanentBonus are pinned to 20 and 21, leaving 17 to 19 unnamed.
        /// </summary>
        Trigger = 20,
        PermanentBonus = 21,

    }

    public enum TargetTypeFilter
    {
        None,
        IsRace,
        HasCombatType,
        HasNoCombatType,
        HasSize,
        HasAbilityOfType,
        HasNoAbilityOfType,
        SuitsForCombatType,
        HasNoRunesAndUnits,
        IsInjured
    }

    public enum ConditionOperator
    {
        Greater,
        Less,
        GreaterOrEqual,
        LessOrEqual,
        Equal
    }

    public enum TriggerType
    {
        None,
        UnitEnterBattlefield,
        StartOfTurn,
        EndOfTurn,
        UnitDeath,
        UnitAttacked,
        HeroAttacked,
        AbilityActivated,
        UnitLoosesAbilities
    }

    public enum EffectConditionType
    {
        None,
        SpecialConditionMoreEnemies,
        GeneralCondition
    }

    public enum MainTarget
    {
        None,
        TriggerSource,
        TriggerTarget,
        SpellTarget,
        AbilitySource,
        SpellSource
    }

    public enum TargetingType
    {
        /// <summary>
        /// Any is -1, so MainTargetOnly is 0 and the rest count up from there, ending with
        /// AllAlliesIncludingWarlord at 12.
        /// </summary>
        Any = -1,
        MainTargetOnly,
        RandomAlly,
        RandomEnemy,
        AllAlliesWithoutMainTarget,
        AllAlliesIncludingMainTarget,
        AllEnemies,
        AllUnits,
        RandomPlaceAllySide,
        AllPlacesAllySide,
        AllyWarlord,
        EnemyWarlord,
        LastTarget,
        AllAlliesIncludingWarlord
    }

    public enum TargetPositionFilter
    {
        All,
        Near,
        InVerticalLine,
        InHorizontalLine,
        /// <summary>
        /// All to InHorizontalLine take 0 to 3; the explicit numbers that follow leave 4, 5 and 8
        /// without a member.
        /// </summary>
        BehindMainTarget = 6,
        InFrontOfMainTarget = 7,
        AllBehindMainTarget = 9,
        AllInFrontOfMainTarget = 10
    }

    /// <summary>
    /// Null is a third card type with value 2, separate from Unit (0) and Spell (1).
    /// </summary>
    public enum CardType { Unit, Spell, Null }
    /// <summary>
    /// UpgradeCardPanel casts these values to int to fetch upgrade icons, so each member's position
    /// (Attack 0, Hp 1, Ability1 2 through Duration3 7) selects an icon.
    /// </summary>
    public enum CardUpgradeType
    {
        Attack,
        Hp,
        Ability1,
        Ability2,
        Ability3,
        Duration1,
        Duration2,
        Duration3,
    }

    public enum AbilityEffectType
    {
        None,
        Damage,
        Heal,
        SummonCreature,
        SummonRune,
        SummonPentagrammRune,
        AddAbility,
        RemoveAbilities,
        Transmute,
        Kill
    }

    [System.Serializable]
    public struct AbilityEffectDataStruct
    {
        public int Id;
        public string Name;
        public int Value;
        public int iconId;
        public int effectDuration;
    }

    public interface IBotLogic
    {
        /// <summary>
        /// Given the current GameModel, a bot returns the list of PlayerCommand values it wants to
        /// issue.
        /// </summary>
        List<PlayerCommand> ProduceCommands(GameModel model);
    }

    // Объявлена для загрузки в юнити
    public struct SpellData
    {
        public int spellId;
        public string name;
        public CardRarity rarity;
        public Race race;
        public string upgradeType;
        public AbilityEffectDataStruct[] Effects;
    }
}

namespace Cards.Metagame
{
    using Chests;

    [System.Serializable]
    public struct Purchase
    {
        public bool isEnabledAsIAP;
        public string id;
        /// <summary>
        /// productType is Unity IAP's ProductType, the kind of store product this purchase is.
        /// </summary>
        public ProductType productType;
        public float priceInDollars;
        /// <summary>
        /// Each result names a chest by kind and id, so one purchase can yield several chests.
        /// </summary>
        public PurchaseResultSimple[] purchaseResults;
        public string purchaseDescription;
    }

    [System.Serializable]
    public struct PurchaseResultSimple
    {
        public ChestType chestType;
        public int chestId;
    }
}

namespace Cards.Metagame.Chests
{
    public enum ChestType
    {
        Simple,
        Battle,
        BattleSuper,
        Winner,
        Donate,
        Season,
        SimplyGold,
        SimplyCrystals,
        Campaign,
        SpecialOffer,
        Casual
    }

    /// <summary>
    /// Declared without an access modifier, so DonateType is internal and visible only inside its
    /// own assembly.
    /// </summary>
    enum DonateType{ Gold, Crystal, Iap}
}
