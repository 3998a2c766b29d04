/*
 * Copies inspector-set build flags into the static GeneralGonfig on Awake; the lobby fight panel
 * opens only when not running as production.
 */
using UnityEngine;

namespace Cards
{
    public class VisualConfigsMain : MonoBehaviour
    {
        [SerializeField]
        private bool AsProd;
        [SerializeField]
        private Servers _server;
        [SerializeField]
        public bool ProVersion;

        private void Awake()
        {
            GeneralGonfig.AsProd = AsProd;
            GeneralGonfig.CurrentServer = _server;
            GeneralGonfig.openFightPanelOnLobby = !AsProd;
            GeneralGonfig.PRO_VERSION = ProVersion;
        }

    }
}
