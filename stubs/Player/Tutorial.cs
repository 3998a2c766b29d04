// Stands in for the tutorial's part of the scenes (its windows under a scene's WindowsCanvas) and for the new player who
// follows it (`--until tutorial`): taps through the dialogs, plays the card a hint points at (else any card that fits),
// takes the chest, types a nickname; done when the tutorial is over and the main menu shows.
using System;
using System.IO;
using Cards;
using Cards.Metagame;
using Cards.Model;
using Cards.UI;
using Cards.Visualization;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using static Player.SceneObjects;

namespace Player
{
    public static class Tutorial
    {
        /// <summary>
        /// Frames the player takes to read a dialog line or a hint before acting.
        /// </summary>
        private const int ReadingFrames = 15;

        private static int _nextActionFrame;

        private static bool _nicknameTyped;

        /// <summary>
        /// The tutorial's windows, inactive under a scene's WindowsCanvas before it wakes (each once, whoever adds it); the
        /// nickname window that the tutorial's panel opens is among the Main scene's chest objects (ChestsObjects).
        /// </summary>
        public static void AddWindows(GameObject windowsCanvas)
        {
            if (windowsCanvas.GetComponentInChildren<TutorialDialogPanel>(true) == null)
            {
                Texts(Add<TutorialDialogPanel>(windowsCanvas, "TutorialDialogPanel", false));
            }
            if (windowsCanvas.GetComponentInChildren<TutorialHintPanel>(true) == null)
            {
                var hint = Add<TutorialHintPanel>(windowsCanvas, "TutorialHintPanel", false);
                Set(hint, "_arrows", new[] { Add<RectTransform>(hint.gameObject, "Arrow1"), Add<RectTransform>(hint.gameObject, "Arrow2"), Add<RectTransform>(hint.gameObject, "Arrow3") });
            }
        }

        /// <summary>
        /// The `tutorial` target: called once a frame; does what the player does on screen, true once the tutorial is over
        /// and the main menu shows.
        /// </summary>
        public static bool Follow()
        {
            if (Time.frameCount < _nextActionFrame)
            {
                return false;
            }
            if (Act())
            {
                _nextActionFrame = Time.frameCount + ReadingFrames;
                return false;
            }
            // Back in Main after the battle, GlobalController goes straight to the menu (loadingFinished is set only once).
            var menu = UnityEngine.Object.FindObjectOfType<MainMenuCanvasFiller>();
            if (GlobalController.Instance == null || menu == null || string.IsNullOrEmpty(((TMPro.TMP_Text)Get(menu, "_name")).text) ||
                TutorialLogic.IsTutorial || Active<TutorialDialogPanel>() != null || Active<NicknamePanel>() != null)
            {
                return false;
            }
            Console.WriteLine("Player: tutorial over, step " + PlayerProfile.Instance.profileData.currentTutorialStep + "; on the server: " + ServerStep());
            return true;
        }

        private static bool Act()
        {
            Report();
            var dialog = Active<TutorialDialogPanel>();
            if (dialog != null)
            {
                Console.WriteLine("Player: taps the dialog");
                dialog.Click();
                return true;
            }
            var nickname = Active<NicknamePanel>();
            if (nickname != null && !_nicknameTyped)
            {
                Console.WriteLine("Player: types the nickname 'Newcomer'");
                _nicknameTyped = true;
                nickname.OnEndEdit("Newcomer");
                return true;
            }
            _nicknameTyped = nickname != null && _nicknameTyped;
            var chest = Active<OpenChestPanel>();
            if (chest != null && ((GameObject)Get(chest, "_okButton")).activeSelf)
            {
                Console.WriteLine("Player: takes the chest's content (OK)");
                chest.Hide();
                return true;
            }
            return Play();
        }

        /// <summary>
        /// On the player's turn: the card and cell a battle-step hint shows, else the first unit card that fits a cell, else skip.
        /// </summary>
        private static bool Play()
        {
            var game = GameController.Instance;
            var input = BattleInput.Instance;
            if (game == null || input == null || (BattleState)Get(game, "_gameState") != BattleState.WaitingForPlayerCommands ||
                Get(input, "_currentState").ToString() != "Active" || input.command.Value != null)
            {
                return false;
            }
            var model = (GameModel)Get(game, "_gameModel");
            PlayerCommand command = null;
            if (Active<TutorialHintPanel>() != null && TutorialLogic.GetCurrentData() is StepData step)
            {
                command = new PlayerCommand(true, CardType.Unit, new FieldPosition(step.row, step.column), step.card, true);
                Console.WriteLine("Player: plays card " + step.card + " where the hint shows (row " + step.row + ", column " + step.column + ")");
            }
            var units = model.player1Hero.hand.UnitCards;
            for (int i = 0; command == null && i < units.Length; i++)
            {
                for (int cell = 0; cell < 12 && command == null; cell++)
                {
                    var position = new FieldPosition(cell / 3, cell % 3);
                    if (GameModel.CanUnitBePlaced(model, units[i].unitInfo.combatType, position, true))
                    {
                        command = new PlayerCommand(true, CardType.Unit, position, i, true);
                        Console.WriteLine("Player: plays " + units[i].unitInfo.unitName + " at row " + position.row + ", column " + position.column);
                    }
                }
            }
            if (command == null)
            {
                Console.WriteLine("Player: skips the turn");
                input.SkipTurn();
                return true;
            }
            input.command.Value = command;
            return true;
        }

        private static string _reported = string.Empty;

        /// <summary>
        /// What the player sees of the battle: who the opponent is (its logic) and how the battle ended.
        /// </summary>
        private static void Report()
        {
            var game = GameController.Instance;
            var bot = game != null && SceneManager.GetActiveScene().name == "Battle" ? Get(game, "_botLogic") : null;
            var filler = UnityEngine.Object.FindObjectOfType<ResultCanvasFiller>();
            var result = filler != null ? ((TMPro.TMP_Text)Get(filler, "_result")).text : null;
            string line = bot != null ? "Player: the battle starts against " + bot.GetType().Name + " (" + BattleConfig.specialBattle + ")"
                : !string.IsNullOrEmpty(result) ? "Player: the battle is over: " + result : null;
            if (line != null && line != _reported)
            {
                Console.WriteLine(line);
                _reported = line;
            }
        }

        private static T Active<T>() where T : Component
        {
            var found = UnityEngine.Object.FindObjectOfType<T>();
            return found != null && found.gameObject.activeInHierarchy ? found : null;
        }

        private static string ServerStep()
        {
            var path = Environment.GetEnvironmentVariable("GAMESERVER_PROFILE") ?? "server-profile.json";
            return File.Exists(path) ? (string)JObject.Parse(File.ReadAllText(path)).SelectToken("..currentTutorialStep") : "?";
        }
    }
}
