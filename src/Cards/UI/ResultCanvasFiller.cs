/*
 * Fills the post-battle result screen once, in Start. It reads victory from GameController and
 * counts the session win. If a battle error message exists, it shows an alert that returns to the
 * menu. Otherwise it sets the league stars and the win or loss canvas, handles the received chest
 * and hides PvP-only objects in tutorial or campaign battles. Tutorial flow waits on timers and on
 * OpenChestPanel's enable or disable events, all held in _compositeDisposable, and ReturnToMenu
 * loads the Campaign or Lobby scene.
 */
using System;
using Cards.Metagame;
using Cards.Metagame.Chests;
using Cards.Networking;
using Lean.Localization;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace Cards.UI
{
    public class ResultCanvasFiller : MonoBehaviour
    {
        [SerializeField] private GameObject[] _onlyPvpStuff;
        
        [SerializeField] private TMPro.TextMeshProUGUI _result;
        [SerializeField] private TMPro.TextMeshProUGUI _league;
        
        [SerializeField] private GameObject[] _stars;

        [SerializeField] private GameObject _received;
        [SerializeField] private ChestSkinChooser _chestImage;
        [SerializeField] private TMPro.TextMeshProUGUI _dontHaveSlotsForChest;
        [SerializeField] private GameObject _instantOpenButton;
        
        [SerializeField] private GameObject _resultCanvas;
        [SerializeField] private GameObject _winCanvas;
        [SerializeField] private GameObject _loseCanvas;
        
        [SerializeField] private Button _continueButton;

        [SerializeField] private Alert _alert;
        
        
        private CompositeDisposable _compositeDisposable;

        private void Start()
        {
            _compositeDisposable = new CompositeDisposable();
            _continueButton.onClick.AddListener(() =>
            {
                TutorialLogic.CheckCondition (NodeType.LoadScene);
                ReturnToMenu();
            });

            _league.text = PlayerProfile.Instance.League.ToString();
            bool victory = GameController.Instance.Victory;
            
            // The session win count is read by RateTheGamePanel.TryToShow, which needs at least 2
            // wins.
            PlayerProfile.Instance.profileData.currentSessionWinsCount += victory ? 1 : 0;
            if (!string.IsNullOrEmpty(BattleConfig.battleErrorMessage))
            {
                // The ?? falls back to the raw message key when no translation is returned.
                _alert.ShowWithCallback(LeanLocalization.GetTranslationText(BattleConfig.battleErrorMessage) ?? BattleConfig.battleErrorMessage, () =>
                {
                    ReturnToMenu();
                }, "OK");
            }
            else
            {
                int offset = 0;
                int count = _stars.Length;

                // From league 19 the two outer stars are hidden and the loop lights only the
                // middle ones; e.g. 5 stars with Stars = 2 give offset 1 and count 3, lighting
                // stars 1 and 2 and turning off star 3.
                if (PlayerProfile.Instance.League >= 19)
                {
                    offset = 1;
                    count = _stars.Length - 2;
                    _stars[0].SetActive(false);
                    _stars[_stars.Length - 1].SetActive(false);
                }

                for (int i = 0; i < count; i++)
                {
                    if (i < PlayerProfile.Instance.Stars)
                    {
                        _stars[i + offset].SetActive(true);
                    }
                    else
                    {
                        _stars[i + offset].SetActive(false);
                    }
                }

                if (TutorialLogic.IsTutorial)
                {
                    _continueButton.interactable = false;
                    // Continue stays disabled for 1 second, then WaitAnimation re-enables it and
                    // starts the tutorial chain.
                    WaitAnimation(1);
                }

                if (victory)
                {
                    _result.text = LeanLocalization.GetTranslationText("VICTORY!") ?? "VICTORY!";
                    _winCanvas.SetActive(true);
                    // With active chests, a campaign win opens the campaign chest directly, a
                    // non-tutorial win shows the received chest, and a tutorial win shows neither.
                    if (PlayerProfile.Instance.profileData.activeChests.Length > 0)
                    {
                        if (BattleConfig.campaignBattle)
                        {
                            ChestController.Instance.OpenChest(NetworkManager.Instance.GetCampaignChest(), ChestType.Campaign);
                        }
                        else if (!TutorialLogic.IsTutorial)
                        {
                            PrepareReceivedObj();
                        }
                    }
                }
                else
                {
                    _result.text = LeanLocalization.GetTranslationText("DEFEAT!") ?? "DEFEAT!";
                    _loseCanvas.SetActive(true);
                }

                if (TutorialLogic.IsTutorial || BattleConfig.campaignBattle)
                {
                    foreach (var go in _onlyPvpStuff)
                    {
                        go.SetActive(false);
                    }
                }

                _resultCanvas.SetActive(true);
            }
        }

        private void PrepareReceivedObj()
        {
            Chest lastChest = PlayerProfile.Instance.profileData.lastChest;

            // A Casual chest is drawn with the Battle skin.
            _chestImage.Initialize(lastChest.chestType == ChestType.Casual ? ChestType.Battle : lastChest.chestType,
                                     lastChest.settingsId);
            _chestImage.gameObject.SetActive(true);

            // The no-slots warning and instant-open button appear only when active chests reach
            // chestsSlotsCount + 2 and the last active chest is not the one just received; e.g.
            // with 4 slots, 6 or more are needed.
            if (PlayerProfile.Instance.profileData.activeChests.Length >= PlayerProfile.Instance.profileData.chestsSlotsCount + 2 &&
                PlayerProfile.Instance.profileData.activeChests[PlayerProfile.Instance.profileData.activeChests.Length - 1].chestId != lastChest.chestId)
            {
                _dontHaveSlotsForChest.gameObject.SetActive(true);
                _instantOpenButton.SetActive(true);
            }

            _received.SetActive(true);
            HideReceivedIfOpenChest();
        }

        public void OpenChestSettingsPanel()
        {
            WindowsManager.Instance.ShowWindow<ChestSettingsPanel>(PlayerProfile.Instance.profileData.lastChest, true);
        }

        private void HideReceivedIfOpenChest()
        {
            // One frame after OpenChestPanel's object is enabled, at end of frame, the received
            // block is hidden.
            var chestContentPanel = WindowsManager.Instance.GetWindow<OpenChestPanel>();
            chestContentPanel.gameObject.OnEnableAsObservable().DelayFrame(1, FrameCountType.EndOfFrame)
                             .Subscribe(x => { _received.SetActive(false); })
                             .AddTo(_compositeDisposable);
        }

        private void WaitAnimation(float clipLength)
        {
            TimeSpan ts = TimeSpan.FromSeconds(clipLength);
            Observable.Timer(ts).Subscribe(x =>
            {
                _continueButton.interactable = true;
                if (TutorialLogic.CheckCondition(NodeType.Chest))
                {
                }

                WaitChestConentHide();
            }).AddTo(_compositeDisposable);
        }

        private void WaitChestConentHide()
        {
            var chestContentPanel = WindowsManager.Instance.GetWindow<OpenChestPanel>();
            // When the chest panel is disabled, tutorial conditions are tried in order Battle,
            // Chest, LoadScene, stopping at the first that returns true.
            chestContentPanel.gameObject.OnDisableAsObservable().DelayFrame(1, FrameCountType.EndOfFrame).Subscribe(x =>
            {
                bool panelShowed = false;
                panelShowed = TutorialLogic.CheckCondition(NodeType.Battle);
                if (!panelShowed)
                {
                    panelShowed = TutorialLogic.CheckCondition(NodeType.Chest);
                }

                if (!panelShowed)
                {
                    TutorialLogic.CheckCondition(NodeType.LoadScene);
                }
            }, exception =>
            {
                // A failure in the stream is only logged, so the tutorial step is skipped.
                DebugLogger.Log("Something wrong with Tutorial dialog panel");
            }).AddTo(_compositeDisposable);
        }

        private void ReturnToMenu()
        {
            // Both branches enable menu music; only the target scene depends on the campaign flag.
            if (BattleConfig.campaignBattle)
            {
                AudioManager.Instance.EnableMenuMusic();
                ScreenFader.Instance.LoadScene("Campaign");
            }
            else
            {
                AudioManager.Instance.EnableMenuMusic();
                ScreenFader.Instance.LoadScene("Lobby");
            }
        }
    }
}
