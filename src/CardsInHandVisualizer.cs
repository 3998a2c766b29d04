using System.Collections.Generic;
using Cards.Visualization;
using UnityEngine;

/// <summary>
/// Class for visualizing cards in hand at the beginning of the battle. Serves 
/// as an interface between CardsVisualizer.cs, where data from battle logic 
/// processing comes to, and CardVisualizationController.cs, which is 
/// responsible for animation on the card itself. Class processes all cards
/// in hand at once.
/// </summary>
public class CardsInHandVisualizer : MonoBehaviour
{ 
    /// <summary>
    /// Only cards of the hand shown at the bottom are listed here; CardsVisualizer adds and removes
    /// entries as cards enter and leave that hand.
    /// </summary>
    public List<CardVisualizationController> Cards = new List<CardVisualizationController>();

    private Vector3 _startEasingOffset = new Vector3(0, 2, 0);
    private float _easingDuration = 1.0f;
    
    public void Darken()
    {
        for (int i = 0; i < Cards.Count; i++)
        {
            Cards[i].Darken();
        }
    }

    public void Brighten()
    {
        for (int i = 0; i < Cards.Count; i++)
        {
            Cards[i].Brighten();
        }
    }

    public void ShowCardsOnStart()
    {
        for (int i = 0; i < Cards.Count; i++)
        {
            // Each card starts a tenth of a second after the previous one, so card 3 begins easing
            // at 0.3 s and the hand pops up in a wave.
            Cards[i].OnStartEasing (_startEasingOffset, i / 10.0f, _easingDuration);
        }

        gameObject.SetActive(true);
    }

    public void ShowSingleCardPopup(CardVisualizationController card)
    {
        // A card added mid-battle pops up alone with no delay.
        card.OnStartEasing (_startEasingOffset, 0.0f, _easingDuration);
    }
}
