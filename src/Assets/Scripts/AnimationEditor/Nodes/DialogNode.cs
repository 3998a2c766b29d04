/*
 * A tutorial step asset that, once activated, runs the shared step bookkeeping and then opens the
 * tutorial dialog window. GetTutorialData hands out its dialogData.
 */
using System;
using Cards;
using UnityEngine;
using UnityEngine.UI;
using Cards.UI;
using Random = UnityEngine.Random;


namespace Assets.Scripts.AnimationEditor.Nodes
{
    [CreateAssetMenu(fileName = "DialogNode", menuName = "Tutorial/DialogNode")]
    public class DialogNode : Node
    {
        public DialogData dialogData;
        

        public override void ActivateStep()
        {
            base.ActivateStep();

            WindowsManager.Instance.ShowWindow<TutorialDialogPanel>(null);
        }

        public override object GetTutorialData()
        {
            return dialogData;
        }
    }
}
