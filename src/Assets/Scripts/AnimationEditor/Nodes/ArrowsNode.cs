/*
 * A tutorial node asset that runs the base Node activation and then shows the TutorialHintPanel
 * window. Its tutorial data is the int array arrawsData.
 */
using UnityEngine;

namespace Assets.Scripts.AnimationEditor.Nodes
{
    [CreateAssetMenu(fileName = "ArrowsNode", menuName = "Tutorial/ArrowsNode")]
    public class ArrowsNode : Node
    {
        public override void ActivateStep()
        {
            base.ActivateStep();

            WindowsManager.Instance.ShowWindow<TutorialHintPanel>();
        }

        public int[] arrawsData;

        public override object GetTutorialData()
        {
            return arrawsData;
        }
    }
}
