/*
 * An empty Unity component whose Start and Update callbacks do nothing.
 */
using Cards.Model;
using Cards.Networking;
using UnityEngine;

public class CardInfo : MonoBehaviour
{

    void Start()
    {

    }

    void Update()
    {

    }


}
