// Stands in for the Main scene's chest and profile-action objects: the chests panel with its battle chest slots and winner
// chest, the open-chest and nickname windows, rate-the-game, the cheats panel, ads, the store and local notifications.
using Cards;
using Cards.Metagame;
using Cards.Networking;
using Cards.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Player.SceneObjects;

namespace Player
{
    public static class ChestsObjects
    {
        public const int BattleChestSlots = 4;

        /// <summary>
        /// Adds the objects under the Main scene's windows canvas and main menu (still inactive, so they wake with them),
        /// and the roots of the services.
        /// </summary>
        public static void Build(GameObject windows, GameObject menu)
        {
            var panel = Add<ChestsPanel>(menu, "ChestsPanel");
            var slots = new BattleChestController[BattleChestSlots];
            for (int i = 0; i < slots.Length; i++)
            {
                slots[i] = Add<BattleChestController>(panel.gameObject, "BattleChest" + i);
                Set(slots[i], "_chestsPanel", panel);
                Set(slots[i], "_circles", new[] { Resources.Load<Sprite>("Chests/CircleBusy"), Resources.Load<Sprite>("Chests/CircleFree") });
                Set(slots[i], "_skinChooser", SkinChooser(slots[i].gameObject));
            }
            Set(panel, "_battleChestControllers", slots);
            Set(panel, "_winnerChestController", Add<WinnerChestController>(panel.gameObject, "WinnerChest"));

            AddOpenChestPanel(windows);

            if (windows.GetComponentInChildren<NicknamePanel>(true) == null)
            {
                Add<NicknamePanel>(windows, "NicknamePanel", false);
            }

            var rate = Add<RateTheGamePanel>(menu, "RateTheGamePanel");
            var stars = new RectTransform[5];
            for (int i = 0; i < stars.Length; i++)
            {
                stars[i] = (RectTransform)Child(rate.gameObject, "Star" + i).transform;
            }
            Set(rate, "_starTransforms", stars);

            Add<CheatsController>(menu, "CheatsPanel");

            Root("GoogleMobileAdsHelper").AddComponent<GoogleMobileAdsHelper>().gameObject.SetActive(true);
            Root("LocalNotificationsController").AddComponent<LocalNotificationsController>().gameObject.SetActive(true);
            Object.Instantiate(Resources.Load<GameObject>("HelperPrefabs/Purchaser"));
        }

        /// <summary>
        /// OpenChestPanel shows (and credits) a chest's content, a card view for each card, gold and crystals.
        /// </summary>
        public static OpenChestPanel AddOpenChestPanel(GameObject windows)
        {
            var openChest = Add<OpenChestPanel>(windows, "OpenChestPanel", false);
            var cards = new CardViewItem[10];
            var cardTransforms = new Transform[cards.Length];
            for (int i = 0; i < cards.Length; i++)
            {
                cards[i] = Add<CardViewItem>(openChest.gameObject, "Card" + i);
                cardTransforms[i] = cards[i].transform;
            }
            Set(openChest, "_cards", cards);
            Set(openChest, "_cardsTransforms", cardTransforms);
            Set(openChest, "_chestSkinChooser", SkinChooser(openChest.gameObject));
            return openChest;
        }

        static ChestSkinChooser SkinChooser(GameObject parent)
        {
            var chooser = Add<ChestSkinChooser>(parent, "ChestSkin");
            chooser.gameObject.AddComponent<Image>();
            return chooser;
        }
    }
}
