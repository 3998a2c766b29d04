using Cards;
using Cards.Model;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.AnimationEditor.Nodes
{
    [CreateAssetMenu(fileName = "BattleNode", menuName = "Tutorial/BattleNode")]
    public class BattleNode : Node
    {
        public string fightName;
        public TutorialBattleData tutorialBattleData;
        
        private int _currentData = 0;

        public override void ActivateStep()
        {
            base.ActivateStep();
            // An empty fightName skips ChooseConfig; fightName must not be null, since Equals is
            // called on it. The fight name picks TutorialBotLogic's script for the tutorial battle.
            if (!fightName.Equals(string.Empty))
                BattleConfig.ChooseConfig(false, fightName, false, false, true);
            // Loads the Battle scene whether or not a config was chosen.
            SceneManager.LoadScene("Battle");
            
        }
        
        public override object GetTutorialData()
        {
            return tutorialBattleData;
        }
    }
}
