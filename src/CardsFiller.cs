/*
 * Builds a grid of card views under a parent transform: one per unit, then one per spell, from
 * BalanceInfo.basicBalanceData. Buttons rebuild the grid, scroll it by one row, or load the scene
 * that ShopOrCollectionInitializer reports as previous. Start wires the buttons and does the first
 * build. Each rebuild destroys the cards held in _cards before creating new ones from the same
 * prefab.
 */
#pragma warning disable 0649

using Cards.Model;
using Cards.UI;
using Cards.Visualization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CardsFiller : MonoBehaviour
{
    [SerializeField]
    private Button _quit;
    [SerializeField]
    private Button _update;
    [SerializeField]
    private Button _up;
    [SerializeField]
    private Button _down;
    [SerializeField]
    private Transform _cardsParent;
    /// <summary>
    /// Cards per row must be nonzero, because the layout takes both the remainder and the quotient
    /// by it.
    /// </summary>
    [SerializeField]
    private int _cardsInARow;
    [SerializeField]
    private Vector2 _offsets;
    [SerializeField]
    private Vector2 _startPoint;

    private List<Cards.Visualization.CardVisualizationController> _cards = new List<CardVisualizationController>();

    void Start()
    {
        Cards.ShopOrCollectionInitializer init = GameObject.FindObjectOfType<Cards.ShopOrCollectionInitializer>();
        // Without an initializer in the scene, the quit button gets no listener and does nothing.
        if (init != null)
        {
            _quit.onClick.AddListener(() =>
            {
                ScreenFader.Instance.LoadScene(init.GetPrevScene());
            });
        }
        _update.onClick.AddListener(() => { UpdateCards(); });
        _up.onClick.AddListener(()=> { MoveCards(true); });
        _down.onClick.AddListener(() => { MoveCards(false); });
        UpdateCards();
    }

    void UpdateCards()
    {
        while(_cards.Count > 0)
        {
            // Unity defers Destroy to the end of the frame, so old cards stay visible until then,
            // while the list is emptied at once.
            GameObject.Destroy(_cards[0].gameObject);
            _cards.RemoveAt(0);
        }
        _cards.Clear();

        string standartCardPrefabPath = "Cards/StandartCardPrefab";
        foreach (UnitInfo unitinfo in BalanceInfo.basicBalanceData.basicUnitInfo)
        {
            CardVisualizationController card = ((GameObject) Instantiate(Resources.Load(standartCardPrefabPath), _cardsParent)).GetComponent<CardVisualizationController>();
            card.Setup(true, unitinfo, null);
            card.internalObjectId = unitinfo.id;
            card.cardVisualizationData.cardType = CardType.Unit;
            card.cardVisualizationData.targetingType = SpellTargetingType.None;
            card.cardVisualizationData.combatType = unitinfo.combatType;
            _cards.Add(card);
        }
        foreach (SpellInfo spellInfo in BalanceInfo.basicBalanceData.basicSpellInfo)
        {
            CardVisualizationController card = ((GameObject)Instantiate(Resources.Load(standartCardPrefabPath), _cardsParent)).GetComponent<CardVisualizationController>();
            card.Setup(false, null, spellInfo);
            card.internalObjectId = spellInfo.id;
            card.cardVisualizationData.cardType = CardType.Spell;
            card.cardVisualizationData.targetingType = spellInfo.initialTargetType;
            card.cardVisualizationData.combatType = UnitCombatType.Melee;
            _cards.Add(card);
        }
        // The column is i % _cardsInARow and the row is i / _cardsInARow. With 4 per row, card 5
        // lands in column 1, row 1, at _startPoint.x plus one x offset and _startPoint.y minus one
        // y offset.
        for (int i = 0; i < _cards.Count; i++)
        {
            _cards[i].transform.localPosition = new Vector3(
                _startPoint.x + (i % _cardsInARow) * _offsets.x,
                _startPoint.y - (i / _cardsInARow) * _offsets.y,
                0);
        }
    }

    void MoveCards(bool up)
    {
        // Shifts the whole parent by one row spacing: up moves it by -_offsets.y and down by
        // +_offsets.y, with no limit on the total distance.
        _cardsParent.localPosition += new Vector3(0, up ? -_offsets.y : _offsets.y, 0);
    }

}
