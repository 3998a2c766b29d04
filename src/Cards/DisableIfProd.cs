/*
 * Deactivates its GameObject at Start when GeneralGonfig reports the Prod server or AsProd is set.
 */
using UnityEngine;

namespace Cards
{
    public class DisableIfProd : MonoBehaviour
    {
        private void Start()
        {
            if (GeneralGonfig.CurrentServer == Servers.Prod || GeneralGonfig.AsProd)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
