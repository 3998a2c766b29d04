// The host: does what Unity's player does for this game — sets the server setting, loads the first scene, runs frames,
// prints the log — and stops after the work its command line names.
using System;
using System.Collections.Generic;
using System.IO;
using Cards;
using Cards.UI;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class Program
    {
        /// <summary>
        /// What `--until NAME` waits for.
        /// </summary>
        public static readonly Dictionary<string, Func<bool>> Targets = new Dictionary<string, Func<bool>>
        {
            { "loading", () => GlobalController.Instance != null && GlobalController.Instance.loadingFinished },
            { "menu", MenuFilled },
            { "tutorial", Tutorial.Follow },
            { "chest", ChestsObjects.Follow() },
            { "chest-started", ChestsObjects.Follow(true) },
        };

        public static int Main(string[] args)
        {
            MenuScenes.Register();
            string until = "menu";
            int frames = 30 * 60;
            bool server = true;
            bool serverAfterAlert = false;
            string battle = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--until": until = args[++i]; break;
                    case "--frames": frames = int.Parse(args[++i]); break;
                    case "--new-account": PlayerPrefs.DeleteAll(); PlayerPrefs.Save(); break;
                    case "--no-server": server = false; break;
                    case "--server-after-alert": server = false; serverAfterAlert = true; break;
                    case "--battle": battle = args[++i]; break;
                    case "--win": Finger.AutoWin = true; break;
                    case "--surrender": Finger.Surrender = true; break;
                    default:
                        Console.WriteLine("usage: Player [--until " + string.Join("|", Targets.Keys) + "] [--frames N] [--new-account] [--no-server|--server-after-alert] [--battle " + BattleScenes.Usage + " [--win|--surrender]]");
                        return 2;
                }
            }
            if (!Targets.ContainsKey(until))
            {
                Console.WriteLine("Player: unknown --until " + until);
                return 2;
            }

            if (!server)
            {
                EngineLoop.OnFrame += () => StartServerOnAlert(serverAfterAlert);
            }
            // The game server's stand-in on 127.0.0.1:8000, in this process (--no-server when it runs on its own).
            using (var host = server ? StartServer() : null)
            {
                int code = Run(until, frames);
                code = code == 0 && battle != null ? BattleScenes.Run(battle, frames) : code;
                Stop();
                s_LateServer?.Dispose();
                return code;
            }
        }

        private static GameServer.GameServerHost s_LateServer;
        private static bool s_AlertSeen;

        /// <summary>
        /// Without the server: prints the game's alert once it shows; with --server-after-alert, then starts the server
        /// stand-in in this process and presses the alert's button.
        /// </summary>
        private static void StartServerOnAlert(bool start)
        {
            if (s_AlertSeen)
            {
                return;
            }
            var alert = UnityEngine.Object.FindObjectOfType<Alert>();
            if (alert == null)
            {
                return;
            }
            s_AlertSeen = true;
            Console.WriteLine("Player: alert: '" + SceneObjects.Text(alert, "_messageText") + "'" + (start ? "; starts the server and presses its button" : ""));
            if (start)
            {
                s_LateServer = StartServer();
                alert.OnClick();
            }
        }

        /// <summary>
        /// As a device does when the player leaves the game: the app is paused; prints what analytics holds and the local
        /// notifications left pending.
        /// </summary>
        private static void Stop()
        {
            EngineLoop.ApplicationPause(true);
            Console.WriteLine("Player: Google Analytics: session started " + GoogleAnalyticsV3.getInstance().SessionStarted + ", screens " + string.Join(", ", GoogleAnalyticsV3.getInstance().LoggedScreens));
            foreach (var n in LocalNotification.Pending.Values)
            {
                Console.WriteLine("Player: notification #" + n.id + " pending in " + n.delay + ": '" + n.title + "': '" + n.message + "'");
            }
        }

        private static GameServer.GameServerHost StartServer()
        {
            try
            {
                return GameServer.GameServerHost.Start(8000, "server-profile.json", null, HmacKey);
            }
            catch (System.Net.HttpListenerException e)
            {
                Console.WriteLine("Player: the server stand-in could not listen on 127.0.0.1:8000 (" + e.Message + "); using whatever listens there");
                return null;
            }
        }

        /// <summary>
        /// The request-signing key that BuildVersionsConfig holds for the local server (MainScene) and the server checks.
        /// </summary>
        public const string HmacKey = "local";

        private static int Run(string until, int frames)
        {
            Start();
            bool done = EngineLoop.RunUntil(Targets[until], frames);
            Console.WriteLine("Player: GlobalController.loadingFinished = " + (GlobalController.Instance != null && GlobalController.Instance.loadingFinished));
            if (done && until == "menu")
            {
                PrintMenu();
            }
            Console.WriteLine(done ? "Player: reached '" + until + "' at frame " + Time.frameCount : "Player: '" + until + "' not reached in " + frames + " frames");
            return done ? 0 : 1;
        }

        /// <summary>
        /// The code's own server setting, the scene list, then the first scene in the build; frames at a device's pace
        /// (simulated time keeps up with real time, so request timeouts mean what they say).
        /// </summary>
        public static void Start()
        {
            EngineLoop.Pace = 1;
            GeneralGonfig.CurrentServer = Servers.Local;
            GeneralGonfig.UseHttp = true;
            SceneManager.SceneBuilder = Scenes.Build;
            SceneManager.LoadScene("Main");
        }

        /// <summary>
        /// GlobalController sets loadingFinished just before it fills the menu; the frame after, the menu shows the profile.
        /// </summary>
        private static bool MenuFilled()
        {
            var filler = UnityEngine.Object.FindObjectOfType<MainMenuCanvasFiller>();
            return Targets["loading"]() && filler != null && !string.IsNullOrEmpty(SceneObjects.Text(filler, "_name"));
        }

        /// <summary>
        /// A value of the server's stored profile (a JSON path), "?" when the file is not at hand.
        /// </summary>
        public static string OnServer(string path)
        {
            var file = Environment.GetEnvironmentVariable("GAMESERVER_PROFILE") ?? "server-profile.json";
            return File.Exists(file) ? (string)JObject.Parse(File.ReadAllText(file)).SelectToken(path) : "?";
        }

        private static void PrintMenu()
        {
            var filler = UnityEngine.Object.FindObjectOfType<MainMenuCanvasFiller>();
            Console.WriteLine("Player: main menu: name '" + SceneObjects.Text(filler, "_name") + "', " + SceneObjects.Text(filler, "_level") +
                              ", gold " + SceneObjects.Text(filler, "_gold") + ", crystals " + SceneObjects.Text(filler, "_crystals"));
        }
    }
}
