/*
 * Holds the player's metagame profile as a process-wide singleton and keeps two reactive currency
 * values in step with the serialized profile data. FromJson replaces the singleton from a JSON
 * string, carries over some session-local progress from the previous instance, and rolls back on
 * any failure. SetDefault installs a fixed profile instead, and both of these set
 * GeneralGonfig.playerProfileLoaded. Gold and crystals change through AddGold and AddCrystals,
 * which update the stored count and its observable together. AddExperience walks level thresholds
 * up to a cap of 30 and reports through two static events, while static properties build preset
 * decks and heroes anew on each read.
 */
using System;
using System.Linq;
using ApexSerialization;
using Cards.Metagame.Chests;
using DG.Tweening;
using UniRx;
using UnityEngine;

namespace Cards.Metagame
{
	/// <summary>
	/// Serializable so JsonUtility can fill the public fields; the reactive currency properties are
	/// filled from profileData after loading, and honor is not read from JSON.
	/// </summary>
	[Serializable]
	public class PlayerProfile
	{
		/// <summary>
		/// Level cap: AddExperience does nothing once profileData.level equals this, and it zeroes
		/// experience when a gain reaches it.
		/// </summary>
		private const int MAX_LEVEL = 30;
		
		/// <summary>
		/// Starts at -1, and FromJson rejects any loaded profile whose value is negative, so a
		/// valid load must carry a non-negative id.
		/// </summary>
		public int humanId = -1;
		public int battles;
		public int clan;
		public int mmr;
		public int rating;
		public int ver;
		public int fb;
		public int vk;
		/// <summary>
		/// Serialized state that most members read and write; on an instance created through
		/// Instance it stays null until FromJson or SetDefault replaces that instance, so members
		/// that dereference it need one of those to have run.
		/// </summary>
		public ProfileData profileData;
		public PublicProfileData publicProfileData;

		/// <summary>
		/// Observable mirror of profileData.gold; FromJson and SetDefault copy the stored value in,
		/// and AddGold adds to both so subscribers see each change.
		/// </summary>
		public ReactiveProperty<int> Gold { get; private set; }
		/// <summary>
		/// Mirror of profileData.crystals, kept equal by FromJson, SetDefault and AddCrystals.
		/// </summary>
		public ReactiveProperty<int> Crystals { get; private set; }

		/// <summary>
		/// Reads or replaces the hero at profileData.currentHeroNum in profileData.heroes.
		/// </summary>
		public Model.Hero CurrentHero
		{
			get
			{
				// Returns null rather than throwing when the array is missing or the index is at
				// or past its end, e.g. index 2 with two heroes.
				if (profileData.heroes == null || profileData.heroes.Length <= profileData.currentHeroNum)
					return null;
				return profileData.heroes[profileData.currentHeroNum];
			}
			set
			{
				// Under the same condition a write is silently dropped.
				if (profileData.heroes == null || profileData.heroes.Length <= profileData.currentHeroNum)
					return;
				profileData.heroes[profileData.currentHeroNum] = value;
			}
		}

		/// <summary>
		/// League and Stars both come from the current selfRating through MetagameHelper, while
		/// MaxLeague uses maxSelfRating.
		/// </summary>
		public int League => MetagameHelper.GetLeague(profileData.selfRating);

		public int Stars => MetagameHelper.GetStars(profileData.selfRating);

		public int MaxLeague => MetagameHelper.GetLeague(profileData.maxSelfRating);

		/// <summary>
		/// Only the reactive wrappers are created here, starting at 0; profileData stays null.
		/// </summary>
		public PlayerProfile()
		{
			Gold = new ReactiveProperty<int>();
			Crystals = new ReactiveProperty<int>();
		}

		/// <summary>
		/// Replaced wholesale by FromJson and SetDefault rather than changed in place, so
		/// references taken earlier, including subscriptions to the old Gold or Crystals, stay
		/// attached to the old object.
		/// </summary>
		private static PlayerProfile _instance = null;
        /// <summary>
        /// Lazily creates an empty profile on first access if none has been installed.
        /// </summary>
        public static PlayerProfile Instance =>
	        _instance ?? (_instance = new PlayerProfile());

		/// <summary>
		/// Installs the parsed profile and returns true when parsing succeeds and humanId is
		/// non-negative; otherwise restores the previous singleton, which may be null, and returns
		/// false.
		/// </summary>
		public static bool FromJson(string json)
		{
			// Kept so a rejected or failed load can put it back and so session-local values can be
			// merged from it.
			var old = _instance;
			try
			{
				// Any exception from parsing or the steps below lands in the catch and rolls back.
				_instance = JsonUtility.FromJson<PlayerProfile>(json);
				// Pushes the loaded counts into the observables so anything bound to Gold and
				// Crystals matches the new data.
				_instance.Gold.Value = _instance.profileData.gold;
				_instance.Crystals.Value = _instance.profileData.crystals;
				// The cached tutorial step is the server's, as loaded, before the local step is
				// merged in below.
				int loadedTutorialStep = _instance.profileData.currentTutorialStep;

				// A positive win count on the previous instance overrides the loaded one, so a
				// reload mid-session keeps the count; zero on the old side leaves the loaded
				// value.
				if (old != null && old.profileData != null && old.profileData.currentSessionWinsCount > 0)
				{
					_instance.profileData.currentSessionWinsCount = old.profileData.currentSessionWinsCount;
				}
				
				// Tutorial progress only moves forward: local 5 and loaded 3 keeps 5, local 2 and
				// loaded 3 keeps 3.
				if (old != null && old.profileData != null && old.profileData.currentTutorialStep > _instance.profileData.currentTutorialStep)
				{
					_instance.profileData.currentTutorialStep = old.profileData.currentTutorialStep;
				}
				
				// Checked after the merges, which only copy from old into the new object, so on
				// rejection old is put back unchanged.
				if(_instance.humanId < 0)
				{
					_instance = old;
					return false;
				}

				// It is cached once the load is accepted.
				TutorialLogic.SetCachedStep(loadedTutorialStep);
            }
			catch
			{
				// Also undoes the assignment at the top of the try when a later step threw.
				_instance = old;
				return false;
			}
			
			// Reached only on the success path; a failed load leaves the flag as it was.
			GeneralGonfig.playerProfileLoaded = true;
			
			return true;
		}
		
		/// <summary>
		/// Installs a fresh profile built from fixed values, reading no stored data, and marks the
		/// profile as loaded.
		/// </summary>
		public static void SetDefault()
		{
			_instance = new PlayerProfile();
			// The hero array holds new copies of the two tutorial heroes, the chest array is
			// empty, and the last argument is a fresh DefaultTutorialDeck.
			_instance.profileData =
				new ProfileData("DefaultHero", 1, 0, new[] { DefaultHeroTutorialOrder, DefaultHeroTutorialChaos}, 0, 1000, 100, new Chest[0], null, DefaultTutorialDeck);
			// Same syncing as in FromJson, so the observables start equal to the stored values.
			_instance.Gold.Value = _instance.profileData.gold;
			_instance.Crystals.Value = _instance.profileData.crystals;
            
			GeneralGonfig.playerProfileLoaded = true;
		}

		/// <summary>
		/// Adds the same delta, positive or negative, to the stored field and to the observable, so
		/// the two stay equal as long as they were equal before.
		/// </summary>
		public void AddGold(int gold)
		{
			profileData.gold += gold;
			// Setting Value makes UniRx notify Gold's subscribers when the value changes.
			Gold.Value += gold;
		}

		/// <summary>
		/// Same pattern as AddGold, for crystals.
		/// </summary>
		public void AddCrystals(int crystals)
		{
			profileData.crystals += crystals;
			Crystals.Value += crystals;
		}

		/// <summary>
		/// Clamps negative assignments to 0, so setting -5 stores 0; backed by _honor, which
		/// JsonUtility does not fill because it is private and unmarked.
		/// </summary>
		public int Honor
		{
			get { return _honor; }
			set
			{
				_honor = value;
				if (_honor < 0)
					_honor = 0;
			}
		}

		/// <summary>
		/// Every deck property is expression-bodied, so each read builds new CardCollection and
		/// Card objects and no caller shares an instance; the first array holds Unit cards, the
		/// second Spell cards.
		/// </summary>
		private static Model.CardCollection DefaultTutorialDeck => new Model.CardCollection(
			new[]
			{
				new Model.Card("OrderKnight", 14, Model.Race.Order, Model.CardRarity.Rare, 1, 1, Model.CardType.Unit),
				new Model.Card("OrderNun", 18, Model.Race.Order, Model.CardRarity.Common, 1, 1, Model.CardType.Unit),
				new Model.Card("OrderStandardBearer", 17, Model.Race.Order, Model.CardRarity.Common, 1, 1, Model.CardType.Unit),
				new Model.Card("OrderCommanderGirl", 16, Model.Race.Order, Model.CardRarity.Rare, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosSoldier", 4, Model.Race.Chaos, Model.CardRarity.Common, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosBerserker", 3, Model.Race.Chaos, Model.CardRarity.Rare, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosCrossbowman", 15, Model.Race.Chaos, Model.CardRarity.Common, 1, 1, Model.CardType.Unit),
				new Model.Card("NatureScout", 20, Model.Race.Nature, Model.CardRarity.Rare, 1, 1, Model.CardType.Unit)
			},
			new[]
			{
				new Model.Card("WaveOfLight", 10001, Model.Race.Order, Model.CardRarity.Epic, 1, 1, Model.CardType.Spell),
				new Model.Card("Fireball", 10018, Model.Race.Chaos, Model.CardRarity.Epic, 1, 1, Model.CardType.Spell),
				new Model.Card("SummonArcher", 10019, Model.Race.Order, Model.CardRarity.Rare, 1, 1, Model.CardType.Spell)
			}
		);

		/// <summary>
		/// Same eight units as DefaultTutorialDeck with Fireball dropped from the spells;
		/// DefaultHeroTutorialOrder wraps it.
		/// </summary>
		private static Model.CardCollection DefaultTutorialDeckOrder => new Model.CardCollection(
			new[]
			{
				new Model.Card("OrderKnight", 14, Model.Race.Order, Model.CardRarity.Rare, 1, 1, Model.CardType.Unit),
				new Model.Card("OrderNun", 18, Model.Race.Order, Model.CardRarity.Common, 1, 1, Model.CardType.Unit),
				new Model.Card("OrderStandardBearer", 17, Model.Race.Order, Model.CardRarity.Common, 1, 1, Model.CardType.Unit),
				new Model.Card("OrderCommanderGirl", 16, Model.Race.Order, Model.CardRarity.Rare, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosSoldier", 4, Model.Race.Chaos, Model.CardRarity.Common, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosBerserker", 3, Model.Race.Chaos, Model.CardRarity.Rare, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosCrossbowman", 15, Model.Race.Chaos, Model.CardRarity.Common, 1, 1, Model.CardType.Unit),
				new Model.Card("NatureScout", 20, Model.Race.Nature, Model.CardRarity.Rare, 1, 1, Model.CardType.Unit)
			},
			new[]
			{
				new Model.Card("WaveOfLight", 10001, Model.Race.Order, Model.CardRarity.Epic, 1, 1, Model.CardType.Spell),
				new Model.Card("SummonArcher", 10019, Model.Race.Order, Model.CardRarity.Rare, 1, 1, Model.CardType.Spell)
			}
		);
		
		/// <summary>
		/// Same eight units with WaveOfLight dropped from the spells; DefaultHeroTutorialChaos
		/// wraps it.
		/// </summary>
		private static Model.CardCollection DefaultTutorialDeckChaos => new Model.CardCollection(
			new[]
			{
				new Model.Card("OrderKnight", 14, Model.Race.Order, Model.CardRarity.Rare, 1, 1, Model.CardType.Unit),
				new Model.Card("OrderNun", 18, Model.Race.Order, Model.CardRarity.Common, 1, 1, Model.CardType.Unit),
				new Model.Card("OrderStandardBearer", 17, Model.Race.Order, Model.CardRarity.Common, 1, 1, Model.CardType.Unit),
				new Model.Card("OrderCommanderGirl", 16, Model.Race.Order, Model.CardRarity.Rare, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosSoldier", 4, Model.Race.Chaos, Model.CardRarity.Common, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosBerserker", 3, Model.Race.Chaos, Model.CardRarity.Rare, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosCrossbowman", 15, Model.Race.Chaos, Model.CardRarity.Common, 1, 1, Model.CardType.Unit),
				new Model.Card("NatureScout", 20, Model.Race.Nature, Model.CardRarity.Rare, 1, 1, Model.CardType.Unit)
			},
			new[]
			{
				new Model.Card("Fireball", 10018, Model.Race.Chaos, Model.CardRarity.Epic, 1, 1, Model.CardType.Spell),
				new Model.Card("SummonArcher", 10019, Model.Race.Order, Model.CardRarity.Rare, 1, 1, Model.CardType.Spell)
			}
		);

		/// <summary>
		/// Thirteen units and four spells, each built with the same trailing arguments as the
		/// tutorial decks.
		/// </summary>
		private static Model.CardCollection DefaultMixDeck => new Model.CardCollection(
			new[]
			{
				new Model.Card("ChaosDefenseTotem", 25, Model.Race.Chaos, Model.CardRarity.Epic, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosGhoul", 21, Model.Race.Chaos, Model.CardRarity.Rare, 1, 1, Model.CardType.Unit),
				new Model.Card("OrderMinotaur", 6, Model.Race.Order, Model.CardRarity.Epic, 1, 1, Model.CardType.Unit),
				new Model.Card("OrderLightKeeper", 8, Model.Race.Order, Model.CardRarity.Epic, 1, 1, Model.CardType.Unit),
				new Model.Card("OrderBallista", 9, Model.Race.Order, Model.CardRarity.Rare, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosDog", 2, Model.Race.Chaos, Model.CardRarity.Rare, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosCatapult", 7, Model.Race.Chaos, Model.CardRarity.Rare, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosCultMaster", 10, Model.Race.Chaos, Model.CardRarity.Legendary, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosDogRider", 13, Model.Race.Chaos, Model.CardRarity.Epic, 1, 1, Model.CardType.Unit),
				new Model.Card("NatureScout", 20, Model.Race.Nature, Model.CardRarity.Rare, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosLich", 22, Model.Race.Chaos, Model.CardRarity.Legendary, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosFireTotem", 26, Model.Race.Chaos, Model.CardRarity.Common, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosWeakenTotem", 23, Model.Race.Chaos, Model.CardRarity.Common, 1, 1, Model.CardType.Unit)
			},
			new[]
			{
				new Model.Card("WaveOfLight", 10001, Model.Race.Order, Model.CardRarity.Epic, 1, 1, Model.CardType.Spell),
				new Model.Card("Blessing", 10002, Model.Race.Order, Model.CardRarity.Common, 1, 1, Model.CardType.Spell),
				new Model.Card("Luck", 10011, Model.Race.Order, Model.CardRarity.Common, 1, 1, Model.CardType.Spell),
				new Model.Card("Humility", 10004, Model.Race.Order, Model.CardRarity.Common, 1, 1, Model.CardType.Spell)
			}
		);

		/// <summary>
		/// Passes 4 for units and 2 for spells where the tutorial decks pass 1;
		/// DefaultHeroOrderCool wraps it.
		/// </summary>
		private static Model.CardCollection DefaultOrderCoolDeck => new Model.CardCollection(
			new[]
			{
				new Model.Card("OrderMinotaur", 6, Model.Race.Order, Model.CardRarity.Epic, 4, 1, Model.CardType.Unit),
				new Model.Card("OrderLightKeeper", 8, Model.Race.Order, Model.CardRarity.Epic, 4, 1, Model.CardType.Unit),
				new Model.Card("OrderWall", 41, Model.Race.Order, Model.CardRarity.Common, 4, 1, Model.CardType.Unit),
				new Model.Card("OrderBallista", 9, Model.Race.Order, Model.CardRarity.Rare, 4, 1, Model.CardType.Unit),
				new Model.Card("OrderPaladin", 28, Model.Race.Order, Model.CardRarity.Legendary, 4, 1, Model.CardType.Unit),
				new Model.Card("NatureScout", 20, Model.Race.Nature, Model.CardRarity.Rare, 4, 1, Model.CardType.Unit),
				new Model.Card("OrderKnight", 14, Model.Race.Order, Model.CardRarity.Rare, 4, 1, Model.CardType.Unit),
				new Model.Card("OrderMercenary", 35, Model.Race.Order, Model.CardRarity.Rare, 4, 1, Model.CardType.Unit)
			},
			new[]
			{
				new Model.Card("WaveOfLight", 10001, Model.Race.Order, Model.CardRarity.Epic, 2, 1, Model.CardType.Spell),
				new Model.Card("Blessing", 10002, Model.Race.Order, Model.CardRarity.Epic, 2, 1, Model.CardType.Spell),
				new Model.Card("Silence", 10014, Model.Race.Order, Model.CardRarity.Common, 2, 1, Model.CardType.Spell),
				new Model.Card("FireSeal", 10009, Model.Race.Chaos, Model.CardRarity.Rare, 2, 1, Model.CardType.Spell)
			}
		);

		/// <summary>
		/// Eight Order-race units plus four spells; DefaultHeroOrderHealCool wraps it.
		/// </summary>
		private static Model.CardCollection DefaultOrderHealCoolDeck => new Model.CardCollection(
			new[]
			{
				new Model.Card("OrderMinotaur", 6, Model.Race.Order, Model.CardRarity.Epic, 1, 1, Model.CardType.Unit),
				new Model.Card("OrderLightKeeper", 8, Model.Race.Order, Model.CardRarity.Epic, 1, 1, Model.CardType.Unit),
				new Model.Card("OrderHealer", 46, Model.Race.Order, Model.CardRarity.Epic, 1, 1, Model.CardType.Unit),
				new Model.Card("OrderAngel", 27, Model.Race.Order, Model.CardRarity.Legendary, 1, 1, Model.CardType.Unit),
				new Model.Card("OrderPaladin", 28, Model.Race.Order, Model.CardRarity.Legendary, 1, 1, Model.CardType.Unit),
				new Model.Card("OrderPriestess", 30, Model.Race.Order, Model.CardRarity.Epic, 1, 1, Model.CardType.Unit),
				new Model.Card("OrderTent", 42, Model.Race.Order, Model.CardRarity.Rare, 1, 1, Model.CardType.Unit),
				new Model.Card("OrderSwordStatue", 47, Model.Race.Order, Model.CardRarity.Rare, 1, 1, Model.CardType.Unit)
			},
			new[]
			{
				new Model.Card("WaveOfLight", 10001, Model.Race.Order, Model.CardRarity.Epic, 1, 1, Model.CardType.Spell),
				new Model.Card("Blessing", 10002, Model.Race.Order, Model.CardRarity.Epic, 1, 1, Model.CardType.Spell),
				new Model.Card("Silence", 10014, Model.Race.Order, Model.CardRarity.Common, 1, 1, Model.CardType.Spell),
				new Model.Card("Madness", 10006, Model.Race.Chaos, Model.CardRarity.Common, 1, 1, Model.CardType.Spell)
			}
		);

		/// <summary>
		/// Eight Chaos-race units plus four spells; DefaultHeroUndeadCool wraps it.
		/// </summary>
		private static Model.CardCollection DefaultUndeadCoolDeck => new Model.CardCollection(
			new[]
			{
				new Model.Card("ChaosDefenseTotem", 25, Model.Race.Chaos, Model.CardRarity.Epic, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosGhoul", 21, Model.Race.Chaos, Model.CardRarity.Rare, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosCultMaster", 10, Model.Race.Chaos, Model.CardRarity.Legendary, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosDogRider", 13, Model.Race.Chaos, Model.CardRarity.Epic, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosLich", 22, Model.Race.Chaos, Model.CardRarity.Legendary, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosNecromancer", 29, Model.Race.Chaos, Model.CardRarity.Epic, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosObelisk", 44, Model.Race.Chaos, Model.CardRarity.Rare, 1, 1, Model.CardType.Unit),
				new Model.Card("ChaosBerserker", 3, Model.Race.Chaos, Model.CardRarity.Rare, 1, 1, Model.CardType.Unit)
			},
			new[]
			{
				new Model.Card("RaiseDead", 10012, Model.Race.Chaos, Model.CardRarity.Epic, 1, 1, Model.CardType.Spell),
				new Model.Card("Fireball", 10018, Model.Race.Chaos, Model.CardRarity.Epic, 1, 1, Model.CardType.Spell),
				new Model.Card("FireSeal", 10009, Model.Race.Chaos, Model.CardRarity.Rare, 1, 1, Model.CardType.Spell),
				new Model.Card("Silence", 10014, Model.Race.Order, Model.CardRarity.Common, 1, 1, Model.CardType.Spell)
			}
		);

		/// <summary>
		/// Uses the same 4 and 2 values as DefaultOrderCoolDeck; DefaultHeroFireSealCool wraps it.
		/// </summary>
		private static Model.CardCollection DefaultFireSealCoolDeck => new Model.CardCollection(
			new[]
			{
				new Model.Card("ChaosDefenseTotem", 25, Model.Race.Chaos, Model.CardRarity.Epic, 4, 1, Model.CardType.Unit),
				new Model.Card("ChaosCultist", 32, Model.Race.Chaos, Model.CardRarity.Epic, 4, 1, Model.CardType.Unit),
				new Model.Card("ChaosCultMaster", 10, Model.Race.Chaos, Model.CardRarity.Legendary, 4, 1, Model.CardType.Unit),
				new Model.Card("ChaosDogRider", 13, Model.Race.Chaos, Model.CardRarity.Epic, 4, 1, Model.CardType.Unit),
				new Model.Card("ChaosFireMage", 31, Model.Race.Chaos, Model.CardRarity.Rare, 4, 1, Model.CardType.Unit),
				new Model.Card("ChaosFireTotem", 26, Model.Race.Chaos, Model.CardRarity.Common, 4, 1, Model.CardType.Unit),
				new Model.Card("ChaosDarkKnight", 45, Model.Race.Chaos, Model.CardRarity.Epic, 4, 1, Model.CardType.Unit),
				new Model.Card("ChaosCatapult", 7, Model.Race.Chaos, Model.CardRarity.Rare, 4, 1, Model.CardType.Unit)
			},
			new[]
			{
				new Model.Card("Silence", 10014, Model.Race.Order, Model.CardRarity.Common, 2, 1, Model.CardType.Spell),
				new Model.Card("Madness", 10006, Model.Race.Chaos, Model.CardRarity.Common, 2, 1, Model.CardType.Spell),
				new Model.Card("FireSeal", 10009, Model.Race.Chaos, Model.CardRarity.Rare, 2, 1, Model.CardType.Spell),
				new Model.Card("Fireball", 10018, Model.Race.Chaos, Model.CardRarity.Epic, 2, 1, Model.CardType.Spell)
			}
		);

		/// <summary>
		/// Each hero property builds a new Hero around a new deck on every read, so the heroes
		/// placed by SetDefault are held by no other caller.
		/// </summary>
		public static Model.Hero DefaultHeroTutorialOrder => new Model.Hero("HeroOrder", 1, 45, Model.Race.Order, 1, DefaultTutorialDeckOrder);
		
		public static Model.Hero DefaultHeroTutorialChaos => new Model.Hero("HeroChaos", 2, 45, Model.Race.Order, 1, DefaultTutorialDeckChaos);
		
		/// <summary>
		/// The preset heroes pass 70 where the tutorial heroes pass 45, each paired with its own
		/// deck property.
		/// </summary>
		public static Model.Hero DefaultHeroOrderCool => new Model.Hero("HeroOrder", 1, 70, Model.Race.Order, 1, DefaultOrderCoolDeck);

		public static Model.Hero DefaultHeroOrderHealCool => new Model.Hero("HeroOrder", 1, 70, Model.Race.Order, 1, DefaultOrderHealCoolDeck);
		
		public static Model.Hero DefaultHeroUndeadCool => new Model.Hero("HeroChaos", 2, 70, Model.Race.Chaos, 1, DefaultUndeadCoolDeck);
		
		public static Model.Hero DefaultHeroFireSealCool => new Model.Hero("HeroChaos", 2, 70, Model.Race.Chaos, 1, DefaultFireSealCoolDeck);

		/// <summary>
		/// Field behind Honor; only the setter writes it.
		/// </summary>
		private int _honor;

		/// <summary>
		/// The events are static, so handlers stay attached across FromJson and SetDefault
		/// replacing the singleton and hear whichever profile is current.
		/// </summary>
		public delegate void Callback();
		public static event Callback OnExpChanged;
		public static event Callback OnNewLevel;

		/// <summary>
		/// Adds experience and raises the level while the remainder covers the next threshold,
		/// stopping at the cap.
		/// </summary>
		public void AddExperience(int value)
		{
			// At the cap the call returns before any change and neither event fires.
			if (profileData.level == MAX_LEVEL)
				return;
			// Level before the gain, compared at the end to decide whether OnNewLevel fires.
			int level = profileData.level;
			// Threshold for leaving the current level.
			int needed = ExperienceNeeded(profileData.level);
			int exp = profileData.experience + value;
			// Below the threshold the sum is stored and the level stays.
			if (exp >= needed)
			{
				// Each pass spends one threshold: the level goes up and its cost comes off the
				// running experience.
				while (profileData.level < MAX_LEVEL)
				{
					++profileData.level;
					exp -= needed;
					// A remainder of exactly 0 keeps the new level with no experience left over.
					if (exp <= 0)
					{
						// A negative remainder means the last threshold was not covered, so the
						// level and the subtraction are undone; the first pass cannot go negative
						// because exp was at least needed on entry.
						if (exp < 0)
						{
							--profileData.level;
							exp += needed;
						}

						break;
					}

					// At the cap any leftover is discarded and the while condition ends the loop;
					// otherwise the next pass uses the new level's threshold.
					if (profileData.level == MAX_LEVEL)
						exp = 0;
					else
						needed = ExperienceNeeded(profileData.level);
				}

				// The remainder becomes the stored experience for the level the loop ended on.
				profileData.experience = exp;
			}
			else
				profileData.experience = exp;

			// Fires whenever the method gets past the cap check, even when value is 0.
			if (OnExpChanged != null)
				OnExpChanged();

			// Fires once per call, however many levels were gained.
			if (profileData.level > level && OnNewLevel != null)
				OnNewLevel();
		}

		/// <summary>
		/// Returns 0 for any level; AddExperience compares against and subtracts this value.
		/// </summary>
		private static int ExperienceNeeded(int level)
		{
			return 0;
		}
	}
}
