using System;
using UnityEngine;
using UniRx;
using Cards.Metagame.Chests;
using Cards.Metagame;
using Cards.Model;
using Lean.Localization;


namespace Cards
{
    public class LocalNotificationsController : MonoBehaviour
    {
        private CompositeDisposable _chestNotificationsCompositeDisposable;
        private CompositeDisposable _playerInactiveNotificationsCompositeDisposable;

        private Color32 _notificationColor = new Color32(122, 122, 122, 255);

        private int _chestNotificationId = 0;
        private int _playerInactiveNotificationId = 0;

        private const int HOURS_BEFORE_INACTIVE = 24;
        private const int HOURS_BETWEEN_INACTIVE_NOTIFICATIONS = 48;

        public enum NotificationType
        {
            ChestReadyNotification,
            PlayerInactiveNotification
        }

        private string[] _chestReadyTitles = new string[] { "PromoChestTitle1", "PromoChestTitle2", "PromoChestTitle3", "PromoChestTitle4" };
        private string[] _chestReadyMessages = new string[] { "PromoChestText1", "PromoChestText2", "PromoChestText3", "PromoChestText4" };

        private string[] _playerInactiveTitles = new string[] { "PromoMissUTitle1", "PromoMissUTitle2", "PromoMissUTitle3" };
        private string[] _playerInactiveMessages = new string[] { "PromoMissUText1", "PromoMissUText2", "PromoMissUText3" };

        private static LocalNotificationsController _instance = null;
        public static LocalNotificationsController Instance { get { return _instance; } }

        void Awake()
        {
            if (_instance != null)
            {
                Destroy(this.gameObject);
                return;
            }

            _instance = this;
            DontDestroyOnLoad(this);

            _chestNotificationsCompositeDisposable = new CompositeDisposable();
            _playerInactiveNotificationsCompositeDisposable = new CompositeDisposable();

        }

        public void ClearScheduledNotifications(bool clearChestNotifications, bool clearPlayerInactiveNotifications)
        {
            if (clearChestNotifications)
            {
#if UNITY_ANDROID || UNITY_IOS
                LocalNotification.CancelNotification(_chestNotificationId);
#endif
            }

            if (clearPlayerInactiveNotifications)
            {
#if UNITY_ANDROID || UNITY_IOS
                LocalNotification.CancelNotification(_playerInactiveNotificationId);
#endif
            }

        }

        public void ScheduleNotification(NotificationType notificationType)
        {
            string[] titles = null;
            string[] messages = null;

            if (notificationType == NotificationType.ChestReadyNotification)
            {
                titles = _chestReadyTitles;
                messages = _chestReadyMessages;
            }
            else if (notificationType == NotificationType.PlayerInactiveNotification)
            {
                titles = _playerInactiveTitles;
                messages = _playerInactiveMessages;
            }

            if (titles == null || messages == null || titles.Length <= 0 || messages.Length <= 0 || titles.Length != messages.Length) return;

            int random = UnityEngine.Random.Range(0, titles.Length);

            string title = (LeanLocalization.GetTranslationText(titles[random]) == null) ? titles[random] : LeanLocalization.GetTranslationText(titles[random]);
            string message = (LeanLocalization.GetTranslationText(messages[random]) == null) ? messages[random] : LeanLocalization.GetTranslationText(messages[random]);

            if (notificationType == NotificationType.ChestReadyNotification)
            {
#if UNITY_ANDROID || UNITY_IOS
                LocalNotification.CancelNotification(_chestNotificationId);
                _chestNotificationId++;
#endif
                for (int i = 0; i < PlayerProfile.Instance.profileData.activeChests.Length; i++)
                {
                    Chest tempChest = PlayerProfile.Instance.profileData.activeChests[i];

                    if (tempChest.chestType == ChestType.Battle || tempChest.chestType == ChestType.BattleSuper)
                    {
                        if (tempChest.startOpeningTime == 0)
                            continue;

                        var timeRemain = GameHelper.ParseDateTime(tempChest.startOpeningTime).AddMilliseconds(BalanceInfo.chestsBalanceData.GetChestSettings(tempChest.settingsId).openTime).Subtract(ServerTime.Instance.Now()).TotalSeconds;

                        if (timeRemain > 0)
                        {
#if UNITY_ANDROID || UNITY_IOS
                            _chestNotificationId = LocalNotification.SendNotification(_chestNotificationId, TimeSpan.FromSeconds(timeRemain), title, message, _notificationColor);
#endif

                        }

                        break;
                    }
                }

            }
            else if (notificationType == NotificationType.PlayerInactiveNotification)
            {
#if UNITY_ANDROID || UNITY_IOS
                LocalNotification.CancelNotification(_playerInactiveNotificationId);
                // Counts down while the chest's id counts up, so the two notifications never share an id.
                _playerInactiveNotificationId--;
#endif
#if UNITY_ANDROID || UNITY_IOS
                _playerInactiveNotificationId = LocalNotification.SendNotification(_playerInactiveNotificationId, TimeSpan.FromHours(HOURS_BEFORE_INACTIVE), title, message, _notificationColor);
#endif
            }

        }

        private bool AnyChestReady()
        {
            for (int i = 0; i < PlayerProfile.Instance.profileData.activeChests.Length; i++)
            {
                Chest tempChest = PlayerProfile.Instance.profileData.activeChests[i];

                if (tempChest.chestType == ChestType.Battle || tempChest.chestType == ChestType.BattleSuper)
                {
                    if (tempChest.startOpeningTime == 0)
                        continue;

                    var timeRemain = GameHelper.ParseDateTime(tempChest.startOpeningTime).AddMilliseconds(BalanceInfo.chestsBalanceData.GetChestSettings(tempChest.settingsId).openTime).Subtract(ServerTime.Instance.Now()).TotalSeconds;

                    if (timeRemain <= 0)
                        return true;
                    else
                        return false;

                }
            }

            return false;

        }

        private void SaveNotificationIds()
        {
            PlayerPrefs.SetInt("chestNotificationId", _chestNotificationId);
            PlayerPrefs.SetInt("playerInactiveNotificationId", _playerInactiveNotificationId);
        }

        private void LoadNotificationIds()
        {
            _chestNotificationId = PlayerPrefs.GetInt("chestNotificationId", _chestNotificationId);
            _playerInactiveNotificationId = PlayerPrefs.GetInt("playerInactiveNotificationId", _playerInactiveNotificationId);
        }

        private void OnApplicationPause(bool pause)
        {
            if (pause)
            {
                ScheduleNotification(NotificationType.PlayerInactiveNotification);

                try
                {
                    ScheduleNotification(NotificationType.ChestReadyNotification);
                }
                catch (Exception e)
                {

                }

                SaveNotificationIds();
            }
            else
            {
                LoadNotificationIds();

                ClearScheduledNotifications(true, true);

            }

        }

    }
}
