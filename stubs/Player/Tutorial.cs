// Stands in for the tutorial's part of the scenes (its windows under a scene's WindowsCanvas) and for the new player who
// follows it (`--until tutorial`): taps through the dialogs, plays the card a hint points at onto its cell (with the
// battle's finger, BattleScenes.Finger), takes the chest, types a nickname; done when the tutorial is over and the main menu shows.
using System;
using System.Linq;
using Cards;
using Cards.Metagame;
using Cards.Model;
using Cards.UI;
using Cards.Visualization;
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
        /// The tutorial's windows, inactive under a scene's WindowsCanvas before it wakes; the
        /// nickname window that the tutorial's panel opens is among the Main scene's chest objects (ChestsObjects).
        /// </summary>
        public static void AddWindows(GameObject windowsCanvas)
        {
            Texts(Add<TutorialDialogPanel>(windowsCanvas, "TutorialDialogPanel", false));
            var hint = Add<TutorialHintPanel>(windowsCanvas, "TutorialHintPanel", false);
            Set(hint, "_arrows", new[] { Add<RectTransform>(hint.gameObject, "Arrow1"), Add<RectTransform>(hint.gameObject, "Arrow2"), Add<RectTransform>(hint.gameObject, "Arrow3") });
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
            if (GlobalController.Instance == null || menu == null || string.IsNullOrEmpty(Text(menu, "_name")) ||
                TutorialLogic.IsTutorial || Active<TutorialDialogPanel>() != null || Active<NicknamePanel>() != null)
            {
                return false;
            }
            Console.WriteLine("Player: tutorial over, step " + PlayerProfile.Instance.profileData.currentTutorialStep + "; on the server: " + Program.OnServer("..currentTutorialStep"));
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
            return false;
        }

        /// <summary>
        /// The hand as the player looks at it during a tutorial hint: the cards that the hint points at first (a battle step's
        /// finger starts on its card, arrows stand over theirs), then the others; the finger (BattleScenes.Finger) takes
        /// them in this order.
        /// </summary>
        public static CardVisualizationController[] HintedFirst(CardVisualizationController[] cards)
        {
            var data = Active<TutorialHintPanel>() != null ? TutorialLogic.GetCurrentData() : null;
            var points = data is StepData step ? new[] { BattleVisualizationHelper.GetCardPosition(step.cardId < 10000, step.card) }
                : data is int[] arrows ? Array.ConvertAll(arrows, i => BattleVisualizationHelper.GetCardPosition(true, i)) : new Vector3[0];
            var hinted = points.Select(p => cards.OrderBy(c => Vector2.Distance(c.transform.position, p)).FirstOrDefault()).Where(c => c != null).Distinct().ToArray();
            if (hinted.Length > 0 && hinted[0] != _hintedCard)
            {
                _hintedCard = hinted[0];
                Console.WriteLine("Player: the hint points at " + string.Join(", ", hinted.Select(c => "card " + c.internalObjectId)) +
                                  (data is StepData cell ? ", to go at row " + cell.row + ", column " + cell.column : ""));
            }
            return hinted.Concat(cards.Except(hinted)).ToArray();
        }

        private static CardVisualizationController _hintedCard;

        /// <summary>
        /// Whether a cell is where the battle step's hint drags its card (any cell while no such hint shows).
        /// </summary>
        public static bool HintedCell(FieldPosition cell)
        {
            return Active<TutorialHintPanel>() == null || !(TutorialLogic.GetCurrentData() is StepData step) ||
                   (cell.row == step.row && cell.column == step.column);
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
            var result = filler != null ? Text(filler, "_result") : null;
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
    }
}
