/*
 * Drives the settings popup: music and sound toggles, a language picker, a version label and, in
 * battle scenes outside the tutorial, speed, skip-turn, surrender and auto-win buttons. Start
 * wires every button once. Toggle opens or closes the popup, and on opening it reloads the audio
 * and language state so the controls match it. Each battle or tutorial action closes the popup
 * before it acts.
 */
namespace Cards.UI {
    using System.Collections.Generic;
    using Cards.Visualization;
    using Lean.Localization;
    using TMPro;
    using UnityEngine;
    using UnityEngine.UI;

    public class SettingsMenu : MonoBehaviour {
        [SerializeField] ToggleButton _music;
        [SerializeField] ToggleButton _sounds;
        [SerializeField] Button _language;
        [SerializeField] GameObject _languages;
        /// <summary>
        /// Set in the main scene, where the battle panel stays hidden.
        /// </summary>
        [SerializeField] bool _mainScene;

        //module panel
        [SerializeField] GameObject _battlePanel;
        [SerializeField] Button _incrSpeed;
        [SerializeField] Button _skipTurn;
        [SerializeField] Button _surrender;
        [SerializeField] Button _autoWin;

        [SerializeField] Button _skipTutor;

        [SerializeField] TMP_Text _versionText;

        [SerializeField]
        List<Button> _languageButtons = new List<Button>();
        /// <summary>
        /// Runs parallel to _languageButtons: the button at index i selects the name at index i,
        /// and Toggle reverses that mapping. Both lists must therefore keep the same order, and
        /// CurrentLanguage must be one of these names.
        /// </summary>
        readonly List<string> _languageNames = new List<string>() {
            "Russian",
            "English",
            "German",
            "French",
            "Spanish",
            "Portuguese",
            "Italian",
            "Japanese",
            "Korean",
            "Indonesian",
            "Arabic"
        };

        void Start() {
            _battlePanel.SetActive(!_mainScene && !TutorialLogic.IsTutorial);

            if (TutorialLogic.IsTutorial) {
                _skipTutor.gameObject.SetActive(true);

                // Closes the popup, ends the tutorial, resets the game if a GameController exists,
                // then hides the skip button.
                _skipTutor.onClick.AddListener(
                    delegate { Toggle(); TutorialLogic.TerminateTutorial(); if (GameController.Instance != null) { GameController.Instance.ResetGame("Tutorial terminated!"); }; _skipTutor.gameObject.SetActive(false); }
                );
            }

            if (!_mainScene && !TutorialLogic.IsTutorial) {
                // Full opacity marks one animation-speed state and half opacity the other; the
                // click handler repaints the button from the bool that ChangeAnimationsSpeed
                // returns.
                _incrSpeed.image.color = new Color(1f, 1f, 1f, (BattleVisualizer.Instance.GetAnimationsSpeed()) ? 1f : 0.5f);

                _incrSpeed.onClick.AddListener(
                    delegate { Toggle(); _incrSpeed.image.color = new Color(1f, 1f, 1f, (BattleVisualizer.Instance.ChangeAnimationsSpeed()) ? 1f : 0.5f); }
                );

                _skipTurn.onClick.AddListener(
                    delegate { Toggle(); BattleInput.Instance.SkipTurn(); }
                );

                _surrender.onClick.AddListener(
                    delegate { Toggle(); GameController.Instance.LeaveGame(); }
                );

                _autoWin.onClick.AddListener(
                    delegate { Toggle(); GameController.Instance.AutoWin(); }
                );
            }

            // Hands the toggle button a callback that applies its IsActive state to the
            // AudioManager.
            _music.Button.onClick.AddListener(
                delegate { _music.Toggle(() => { return AudioManager.Instance.SetMusicActive(_music.IsActive); }); }
            );

            _sounds.Button.onClick.AddListener(
                delegate { _sounds.Toggle(() => { return AudioManager.Instance.SetSoundsActive(_sounds.IsActive); }); }
            );

            _language.onClick.AddListener(
                delegate { _languages.SetActive(!_languages.activeSelf); }
            );

            // Looks up the index with IndexOf at click time, so each button maps to its position
            // in the serialized list.
            foreach (Button button in _languageButtons) {
                button.onClick.AddListener(
                    delegate { SetLanguage(_languageButtons.IndexOf(button)); }
                );
            }

            _versionText.text = "v."+BuildVersionsConfig.Instance.GetVersion();
        }

        public void Toggle() {
            if (!gameObject.activeSelf) {
                // Reads sources[0] as music and sources[1] as sounds.
                bool[] sources = AudioManager.Instance.GetSources();
                _music.SetActive(sources[0]);
                _sounds.SetActive(sources[1]);
                _language.image.sprite = _languageButtons[_languageNames.IndexOf(LeanLocalization.CurrentLanguage)].image.sprite;
            }
            // Collapses the language list on every call, whether the popup is opening or closing.
            _languages.SetActive(false);

            gameObject.SetActive(!gameObject.activeSelf);
        }

        void SetLanguage(int index) {
            _language.image.sprite = _languageButtons[index].image.sprite;
            LeanLocalization.CurrentLanguage = _languageNames[index];
            _languages.SetActive(false);
        }
    }
}
