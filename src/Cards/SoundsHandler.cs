/*
 * Picks audio clips for battle events from arrays assigned in the inspector, choosing at random
 * when a slot holds several clips. Special and hero sounds are looked up by name through
 * _specialSoundsNames, a list that OnValidate keeps index-aligned with _specialSounds. Attack,
 * ranged, hit and death sounds are chosen by small integer codes, and spell sounds are found by
 * spell id.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Cards
{
	[CreateAssetMenu(menuName = "CardsGame/SoundsHandler", fileName = "SoundsHandler")]
	public class SoundsHandler : ScriptableObject
	{
		[SerializeField] AttackSounds[] _attackSounds;
		[SerializeField] RaceSounds _hitSounds;
		[SerializeField] RaceSounds _deathSounds;
		[SerializeField] AudioClip[] _specialSounds;
		[SerializeField] RangedAttackSounds _rangedAttackSounds;
		[SerializeField] SpellSound[] _spellSounds;
		[SerializeField] HeroSoundsData[] _heroSoundsData;
		/// <summary>
		/// Parallel to _specialSounds: entry i holds the asset name of clip i. It is rebuilt only
		/// in OnValidate, so it is current only after the asset has been edited in the editor.
		/// </summary>
		[SerializeField, HideInInspector] List<string> _specialSoundsNames = new List<string>();

		void OnValidate()
		{
			_specialSoundsNames.Clear();
			foreach (var sound in _specialSounds)
			{
				_specialSoundsNames.Add(sound.name);
			}
		}

		/// <summary>
		/// hitType 0 gives flesh, 1 steel and 2 wood clips, and any other value returns null. An
		/// attackType past the end of the array also returns null.
		/// </summary>
		public AudioClip GetAttackSound(int attackType, int hitType)
		{
			if (attackType < _attackSounds.Length)
			{
				var sounds = hitType == 0 ? _attackSounds[attackType].Flesh : hitType == 1 ? _attackSounds[attackType].Steel : hitType == 2 ? _attackSounds[attackType].Wood : null;
				if (sounds != null)
				{
					// The integer Random.Range excludes its upper bound, so a three-clip array
					// yields index 0, 1 or 2.
					return sounds[Random.Range(0, sounds.Length)];
				}
			}
			return null;
		}

		public AudioClip GetRangedAttackSound(int attackType)
		{
			// Code 0 means no sound. Codes 1 to 5 map to bow, magic, fire, death and siege.
			var sounds = attackType == 0 ? null : attackType == 1 ? _rangedAttackSounds.BowSound : attackType == 2 ? _rangedAttackSounds.MagicSound : attackType == 3 ? _rangedAttackSounds.FireSound : attackType == 4 ? _rangedAttackSounds.DeathSound : attackType == 5 ? _rangedAttackSounds.SiegeSound : null;
			if (sounds != null && sounds.Length > 0)		
			{
				return sounds[Random.Range(0, sounds.Length)];
			}
			return null;
		}

		/// <summary>
		/// raceGender encodes race and gender together: 0 and 1 are Order, 2 and 3 Chaos, 4 and 5
		/// Nature, with the even code for Boy and the odd code for Girl. Other values give null.
		/// </summary>
		public AudioClip GetHitSound(int raceGender)
		{
			AudioClip[] sounds = null;
			if (raceGender == 0)
			{
				sounds = _hitSounds.Order.Boy;
			}
			if (raceGender == 1)
			{
				sounds = _hitSounds.Order.Girl;
			}
			if (raceGender == 2)
			{
				sounds = _hitSounds.Chaos.Boy;
			}
			if (raceGender == 3)
			{
				sounds = _hitSounds.Chaos.Girl;
			}
			if (raceGender == 4)
			{
				sounds = _hitSounds.Nature.Boy;
			}
			if (raceGender == 5)
			{
				sounds = _hitSounds.Nature.Girl;
			}
			if (sounds != null)
			{
				return sounds[Random.Range(0, sounds.Length)];
			}
			return null;
		}

		public AudioClip GetDeathSound(int raceGender)
		{
			AudioClip[] sounds = null;
			if (raceGender == 0)
			{
				sounds = _deathSounds.Order.Boy;
			}
			if (raceGender == 1)
			{
				sounds = _deathSounds.Order.Girl;
			}
			if (raceGender == 2)
			{
				sounds = _deathSounds.Chaos.Boy;
			}
			if (raceGender == 3)
			{
				sounds = _deathSounds.Chaos.Girl;
			}
			if (raceGender == 4)
			{
				sounds = _deathSounds.Nature.Boy;
			}
			if (raceGender == 5)
			{
				sounds = _deathSounds.Nature.Girl;
			}
			if (sounds != null)
			{
				return sounds[Random.Range(0, sounds.Length)];
			}
			return null;
		}

		/// <summary>
		/// The name must match a clip name in _specialSounds. A value such as "roar1;roar2" splits
		/// into two names, and one is chosen at random.
		/// </summary>
		public AudioClip GetSpecialSound(string soundName)
		{
			var names = soundName.Split(';');
			if (names.Length > 1)
			{
				return _specialSounds[_specialSoundsNames.IndexOf(names[Random.Range(0, names.Length)])];
			}
			return _specialSounds[_specialSoundsNames.IndexOf(soundName)];
		}

		/// <summary>
		/// Returns the special clip of the first entry for this race that has a non-empty damaged
		/// sound. That field can also list names separated by semicolons.
		/// </summary>
		public AudioClip GetHeroHitSound(int heroRace)
		{
			for (int i = 0; i < _heroSoundsData.Length; i++)
			{
				if ((int)(_heroSoundsData[i].heroRace) == heroRace && _heroSoundsData[i].heroSounds != null && !string.IsNullOrEmpty(_heroSoundsData[i].heroSounds.damagedSoundSpecial))
				{
					var names = _heroSoundsData[i].heroSounds.damagedSoundSpecial.Split(';');
					if (names.Length > 1)
					{
						return _specialSounds[_specialSoundsNames.IndexOf(names[Random.Range(0, names.Length)])];
					}
					else
					{
						return _specialSounds[_specialSoundsNames.IndexOf(_heroSoundsData[i].heroSounds.damagedSoundSpecial)];
					}
				}
			}
			return null;
		}

		public AudioClip GetHeroCastSound(int heroRace)
		{
			for (int i = 0; i < _heroSoundsData.Length; i++)
			{
				if ((int)(_heroSoundsData[i].heroRace) == heroRace && _heroSoundsData[i].heroSounds != null && !string.IsNullOrEmpty(_heroSoundsData[i].heroSounds.abilitySound))
				{
					return _specialSounds[_specialSoundsNames.IndexOf(_heroSoundsData[i].heroSounds.abilitySound)];
				}
			}
			return null;
		}

		/// <summary>
		/// Linear search; the first entry with a matching spellId wins.
		/// </summary>
		public AudioClip GetSpellSound(int spellId)
		{
			for (int i = 0; i < _spellSounds.Length; i++)
			{
				if (_spellSounds[i].spellId == spellId)
					return _spellSounds[i].clip;
			}
			return null;
		}
	}
}
