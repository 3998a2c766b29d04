/*
 * A tutorial step asset that, after the shared step bookkeeping, loads the scene named in
 * sceneName through the screen fader.
 */
using Cards.UI;
using UnityEngine;


namespace Assets.Scripts.AnimationEditor.Nodes
{
    [CreateAssetMenu(fileName = "LoadSceneNode", menuName = "Tutorial/LoadSceneNode")]
    public class LoadSceneNode : Node
    {
        public string sceneName;


        public override void ActivateStep()
        {
            base.ActivateStep();

            ScreenFader.Instance.LoadScene(sceneName);
        }
    }
}
