/*
 * Exposes the battle scene's menu through a static instance set in Awake, so other code can switch
 * on the top panel; Instance stays null until Awake has run.
 */
using UnityEngine;

namespace Cards.UI
{
    public class BattleMenu : MonoBehaviour
    {
        [SerializeField]
        private GameObject topMenuPanel;

        private static BattleMenu _instance;

        public static BattleMenu Instance
        {
            get { return _instance; }
        }

        private void Awake()
        {
            _instance = this;
        }

        public void EnableTopMenu()
        {
            topMenuPanel.SetActive(true);
        }
    }
}
