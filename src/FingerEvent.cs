/*
 * Plays the assigned particle system when PlayParticles is called.
 */
using UnityEngine;

public class FingerEvent : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem _particleSystem;

    public void PlayParticles()
    {
        _particleSystem.Play();
    }
}
