/*
 * A single persistent manager plays background music on one AudioSource and sound effects on a
 * second one, and stores a mute flag for each in PlayerPrefs. The first instance survives scene
 * loads, and any later copy destroys itself in Awake. Music changes go through StartMusicFade,
 * which records the current volume and a countdown. Update lowers the volume until the countdown
 * ends, then swaps the looping clip, or for win and lose plays the clip once, and restores the
 * volume. PlaySound turns battle events into clips fetched from the sounds handler.
 */
using Cards.Model;
using DG.Tweening;
using Newtonsoft.Json;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance => _instance;

    private static AudioManager _instance;

    [SerializeField] private AudioClip _menuMusic;
    [SerializeField] private AudioClip _battleMusic;
    [SerializeField] private AudioClip _winMusic;
    [SerializeField] private AudioClip _loseMusic;
    [SerializeField] private AudioClip _newTurnSound;
    [SerializeField] private AudioClip _cardSwipeSound;
    [SerializeField] private AudioClip _cardInSound;
    [SerializeField] private AudioClip _battleStartSound;
    [SerializeField] private AudioClip _chestInSound;
    [SerializeField] private AudioClip _unitAppearsSound;
    [SerializeField] private AudioSource _loopMusicSource;
    [SerializeField] private AudioSource _soundsSource;
    [SerializeField] private Cards.SoundsHandler _soundsHandler;

    /// <summary>
    /// Seconds left in the current music fade; a positive value means a fade is running.
    /// </summary>
    private float _musicFadeDt;
    /// <summary>
    /// Clip to start when the fade ends; it is cleared after the switch.
    /// </summary>
    private AudioClip _toEnable;
    /// <summary>
    /// When true, the end of the fade plays _toEnable once instead of looping it; it is reset after
    /// use.
    /// </summary>
    private bool _oneShot;
    /// <summary>
    /// Volume captured when the fade starts and restored after the new clip begins.
    /// </summary>
    private float _prevVolume;
    /// <summary>
    /// PlayerPrefs keys: index 0 is music and index 1 is sounds; a stored 1 means on and 0 means
    /// off.
    /// </summary>
    private readonly string[] _audioKeys = new string[] { "_music", "_sounds" };

    private void Awake()
    {
        // A later copy removes itself at once, so only the first instance plays audio and answers
        // Instance.
        if (_instance != null)
        {
            DestroyImmediate(gameObject);
            return;
        }

        _instance = this;
        _loopMusicSource.clip = _menuMusic;
        DontDestroyOnLoad(gameObject);

        // Missing keys are written as 1, so both channels start unmuted on first launch.
        if (!PlayerPrefs.HasKey(_audioKeys[0]))
        {
            PlayerPrefs.SetInt(_audioKeys[0], 1);
            PlayerPrefs.Save();
        }

        if (!PlayerPrefs.HasKey(_audioKeys[1]))
        {
            PlayerPrefs.SetInt(_audioKeys[1], 1);
            PlayerPrefs.Save();
        }

        // Mute state is applied from the stored flags, which now always exist.
        _loopMusicSource.mute = PlayerPrefs.GetInt(_audioKeys[0]) == 0;
        _soundsSource.mute = PlayerPrefs.GetInt(_audioKeys[1]) == 0;
    }

    private void Update()
    {
        if (_musicFadeDt > 0)
        {
            _musicFadeDt -= Time.deltaTime;
            // Volume falls linearly with the remaining time: a 1 s fade goes from full volume to
            // 0, while a 0.3 s fade starts at about 30% of the old volume.
            _loopMusicSource.volume = _prevVolume * _musicFadeDt;
            if (_musicFadeDt <= 0)
            {
                if (_oneShot)
                {
                    _oneShot = false;
                    _loopMusicSource.Stop();
                    // The stopped loop source plays the clip once at the saved volume, so the win
                    // or lose clip does not repeat.
                    _loopMusicSource.PlayOneShot(_toEnable, _prevVolume);
                }
                else
                {
                    _loopMusicSource.clip = _toEnable;
                    _loopMusicSource.Play();
                }
                _loopMusicSource.volume = _prevVolume;
                _toEnable = null;
            }
        }
    }

    public bool[] GetSources()
    {
        // Order matches _audioKeys: music first, then sounds; true means unmuted.
        return new bool[] { !_loopMusicSource.mute, !_soundsSource.mute };
    }

    public bool SetMusicActive(bool active)
    {
        // The setting is saved at once and the argument is returned unchanged.
        _loopMusicSource.mute = !active;
        PlayerPrefs.SetInt(_audioKeys[0], active ? 1 : 0);
        PlayerPrefs.Save();
        return active;
    }

    public bool SetSoundsActive(bool active)
    {
        _soundsSource.mute = !active;
        PlayerPrefs.SetInt(_audioKeys[1], active ? 1 : 0);
        PlayerPrefs.Save();
        return active;
    }

    public void EnableBattleMusic()
    {
        _toEnable = _battleMusic;
        StartMusicFade();
    }

    public void EnableMenuMusic()
    {
        _toEnable = _menuMusic;
        StartMusicFade();
    }

    public void EnableWinMusic()
    {
        _toEnable = _winMusic;
        _oneShot = true;
        StartMusicFade(0.3f);
    }

    public void EnableLoseMusic()
    {
        _toEnable = _loseMusic;
        _oneShot = true;
        StartMusicFade(0.3f);
    }

    /// <summary>
    /// Each effect plays with PlayOneShot on the sounds source, so effects can overlap, and muting
    /// sounds silences them.
    /// </summary>
    public void RunBattleStartSound()
    {
        _soundsSource.PlayOneShot(_battleStartSound);
    }

    public void RunCardSwipeSound()
    {
        _soundsSource.PlayOneShot(_cardSwipeSound);
    }

    public void RunCardInSound()
    {
        _soundsSource.PlayOneShot(_cardInSound);
    }

    public void RunChestInSound()
    {
        _soundsSource.PlayOneShot(_chestInSound);
    }

    public void RunNewTurnSound()
    {
        _soundsSource.PlayOneShot(_newTurnSound);
    }

    public void RunUnitAppearsSound()
    {
        _soundsSource.PlayOneShot(_unitAppearsSound);
    }

    private void StartMusicFade(float fadeDt = 1f)
    {
        _prevVolume = _loopMusicSource.volume;
        _musicFadeDt = fadeDt;
    }

    public void PlaySound(BattleEventType e, int first, int second, int third, string text)
    {
        // The text "none" suppresses any sound, and any other non-empty text names a special sound
        // that overrides the event type; only empty text reaches the event lookup below.
        if (text == "none")
        {
            return;
        }
        else if (text != string.Empty)
        {
            _soundsSource.PlayOneShot(_soundsHandler.GetSpecialSound(text));
            return;
        }

        AudioClip clip = null;

        if (e == BattleEventType.UnitAttacksSound)
        {
            clip = _soundsHandler.GetAttackSound(first, second);
            // A clip that the handler does not supply stays null and plays nothing, as does any
            // event type not listed here.
            if (clip != default)
            {
                _soundsSource.PlayOneShot(clip);
            }
        }
        else if (e == BattleEventType.UnitRangedAttackSound)
        {
            clip = _soundsHandler.GetRangedAttackSound(first);
            if (clip != default)
            {
                _soundsSource.PlayOneShot(clip);
            }
        }
        else if (e == BattleEventType.UnitDamagedSound)
        {
            // A second value of 0 picks the regular hit sound, and any other value picks the hero
            // hit sound.
            if (second == 0)
            {
                clip = _soundsHandler.GetHitSound(first);
            }
            else
            {
                clip = _soundsHandler.GetHeroHitSound(first);
            }

            if (clip != default)
            {
                _soundsSource.PlayOneShot(clip);
            }
        }
        else if (e == BattleEventType.UnitDeathSound)
        {
            clip = _soundsHandler.GetDeathSound(first);
            if (clip != default)
            {
                _soundsSource.PlayOneShot(clip);
            }
        }
        else if (e == BattleEventType.UnitUsesAbilitySound)
        {
            // Only a nonzero second value fetches a hero cast sound; otherwise clip stays null and
            // nothing plays.
            if (second != 0)
            {
                clip = _soundsHandler.GetHeroCastSound(first);
            }

            if (clip != default)
            {
                _soundsSource.PlayOneShot(clip);
            }
        }
        else if (e == BattleEventType.SpellSound)
        {
            clip = _soundsHandler.GetSpellSound(first);
            if (clip != default)
            {
                _soundsSource.PlayOneShot(clip);
            }
        }
    }
}
