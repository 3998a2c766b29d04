/*
 * A tutorial step asset that, after the shared step bookkeeping, opens the tutorial hint panel.
 * Its openPanelData names the card and board cell that the tutorial checks expect.
 */
using UnityEngine;
using Cards;
using Cards.UI;


namespace Assets.Scripts.AnimationEditor.Nodes
{
    [CreateAssetMenu(fileName = "OpenPanelNode", menuName = "Tutorial/OpenPanelNode")]
    public class OpenPanelNode : Node
    {
        public OpenPanelData openPanelData;
        

        public override void ActivateStep()
        {
            base.ActivateStep();

            WindowsManager.Instance.ShowWindow<TutorialHintPanel>(null);
        }

        public override object GetTutorialData()
        {
            return openPanelData;
        }
    }
}
