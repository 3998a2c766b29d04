/*
 * Instantiates the ScreenFader prefab from Resources when no fader instance exists yet.
 */
using UnityEngine;

using Cards.UI;

public class ScreenFaderSpawner : MonoBehaviour
{
    private void Awake()
    {
        if (ScreenFader.Instance == null)
        {
            Instantiate(Resources.Load("HelperPrefabs/ScreenFader"));
        }
    }
}
