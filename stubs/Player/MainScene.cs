// Stands in for the Main scene: the start-up chain's root objects (GlobalController and what its fields and singletons need).
using Cards;
using Cards.Model;
using Cards.Metagame.Chests;
using Cards.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using static Player.SceneObjects;

namespace Player
{
    public static class MainScene
    {
        public const string BasicBalancePath = "Configs/BasicBalanceData";

        public static void Build()
        {
            var basicBalanceData = Resources.Load<BasicBalanceData>(BasicBalancePath);

            var buildVersions = Root("BuildVersionsConfig");
            var config = buildVersions.AddComponent<BuildVersionsConfig>();
            config.android = new AndroidConfig { version = "1.0.0", versionCode = 1, hmac = new HmacKeys { Local = Program.HmacKey } };

            var eventSystem = Root("EventSystem");
            eventSystem.AddComponent<EventSystem>();

            var gpg = Root("GooglePlayGamesManager");
            gpg.AddComponent<GooglePlayGamesManager>();

            var windows = Root("WindowsCanvas");
            var alert = Texts(Add<Alert>(windows, "Alert", false));
            Tutorial.AddWindows(windows);
            var windowsManager = windows.AddComponent<WindowsManager>();

            var uiRoot = Root("UIManager");
            var uiManager = uiRoot.AddComponent<UIManager>();
            var simpleChest = Texts(Add<SimpleChestController>(uiRoot, "SimpleChest"));
            // Its two chest icons, and its button, which opens a ready chest.
            Set(simpleChest, "_chests", new[] { Add<Image>(simpleChest.gameObject, "Chest0"), Add<Image>(simpleChest.gameObject, "Chest1") });
            ((Button)Get(simpleChest, "_button")).onClick.AddListener(simpleChest.OpenChest);
            Set(uiManager, "_basicBalanceData", basicBalanceData);
            Set(uiManager, "_alert", alert);
            Set(uiManager, "_simpleChestController", simpleChest);

            var menu = Root("MainMenuCanvas");
            var menuFiller = Texts(menu.AddComponent<MainMenuCanvasFiller>());
            var offers = Add<SpecialOffersControllerMainMenu>(menu, "SpecialOffers");
            Set(offers, "_offers", new[] { Add<SpecialOfferMainMenu>(offers.gameObject, "Offer1"), Add<SpecialOfferMainMenu>(offers.gameObject, "Offer2") });
            Set(menuFiller, "_specialOffersController", offers);

            var splash = Root("SplashScreen");
            var splashController = Texts(splash.AddComponent<SplashScreenController>());
            Set(splashController, "splashScreenSprites", new[] { Resources.Load<Sprite>("SplashScreens/Splash1"), Resources.Load<Sprite>("SplashScreens/Splash2") });
            splash.AddComponent<SimpleFader>();

            var tutorial = Root("TutorialLogic");
            tutorial.AddComponent<TutorialLogic>().assetName = "Configs/Tutorial";

            var global = Root("GlobalController");
            var globalController = global.AddComponent<GlobalController>();
            Set(globalController, "splashScreenController", splashController);
            Set(globalController, "_mainMenuCanvasFiller", menuFiller);
            Set(globalController, "basicBalanceData", basicBalanceData);

            ChestsObjects.Build(windows);

            var faderSpawner = Root("ScreenFaderSpawner");
            faderSpawner.AddComponent<ScreenFaderSpawner>();
            var audioSpawner = Root("AudioManagerSpawner");
            audioSpawner.AddComponent<AudioManagerSpawner>();
            Root("GoogleAnalytics").AddComponent<GoogleAnalyticsDummy>().gameObject.SetActive(true);

            MenuScenes.MainMenu(windows, menu);

            // As a loaded scene: every root wakes, in this order, once its references are in place.
            foreach (var root in new[] { buildVersions, eventSystem, gpg, windows, uiRoot, menu, splash, tutorial, global, faderSpawner, audioSpawner })
            {
                // Unity sets no order for Awake across the root objects of a loaded scene, but
                // SetActive(true) on an inactive object wakes its components at once, so here the
                // roots wake one by one in this array's order.
                root.SetActive(true);
            }
        }
    }
}
