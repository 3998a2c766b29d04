/*
 * If AudioManager.Instance is still null, Awake loads and instantiates the
 * HelperPrefabs/AudioSources resource.
 */
using UnityEngine;
 
public class AudioManagerSpawner : MonoBehaviour 
{
    private void Awake() 
    {
        if (AudioManager.Instance == null)
        {
            Instantiate(Resources.Load("HelperPrefabs/AudioSources"));
        }
    }
}
