/*
 * A tutorial node asset that shows the TutorialHintPanel window after the base Node activation. It
 * hands out its StepData as tutorial data.
 */
using Cards;
using UnityEngine;

namespace Assets.Scripts.AnimationEditor.Nodes
{
    [CreateAssetMenu(fileName = "BattleStepNode", menuName = "Tutorial/BattleStepNode")]
    public class BattleStepNode : Node
    {
        public StepData stepData;
        
        
        public override void ActivateStep()
        {
            base.ActivateStep();
            
            
            WindowsManager.Instance.ShowWindow<TutorialHintPanel>();
        }
        
        public override object GetTutorialData()
        {
            // This is returned as object, so callers must cast it back to StepData.
            return stepData;
        }
    }
}
