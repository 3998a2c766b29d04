using Cards.Model;
using Cards.Networking;
using Cards.Scenes.Battle;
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
