/*
 * Represents one board cell as a click target. It records which unit occupies it and at what
 * level, and switches between hidden, available and highlighted sprites. Clicking an occupied cell
 * opens the unit's card info when the tutorial check allows that position.
 */
using Cards.Model;
using UnityEngine;
using UnityEngine.EventSystems;

public class TargetVisualizationController : MonoBehaviour, IPointerClickHandler
{
    public bool firstPlayerSide = false;
    public FieldPosition position = new FieldPosition(0, 0);
    public int internalObjectId = 0;
    public int internalObjectLevel = 1;
    public bool occupied = false;
    public bool activeTarget = false;
    [SerializeField] private GameObject _inactiveStateSprite;
    [SerializeField] private GameObject _activeStateSprite;

    public void OnPointerClick(PointerEventData eventData)
    {
        // Both conditions must hold: an empty cell or a tutorial refusal ignores the click.
        if (occupied && TutorialLogic.CheckCardPositionOnOpenCardInfo(position))
        {
            Cards.GameController.Instance.BattleCardInfo.ShowInstantly(CardType.Unit, internalObjectId, internalObjectLevel);
        }
    }

    public void Occupied(int i)
    {
        internalObjectId = i;
        occupied = true;
    }

    public void NotOccupied()
    {
        // -1 marks an empty cell.
        internalObjectId = -1;
        occupied = false;
    }

    public void SetInternalObjectLevel(int level)
    {
        internalObjectLevel = level;
    }

    /// <summary>
    /// Marks the cell as a valid target and shows the idle sprite.
    /// </summary>
    public void TurnOn()
    {
        _inactiveStateSprite.SetActive(true);
        _activeStateSprite.SetActive(false);
        activeTarget = true;
    }

    /// <summary>
    /// Hides both sprites and clears the target flag.
    /// </summary>
    public void TurnOff()
    {
        _inactiveStateSprite.SetActive(false);
        _activeStateSprite.SetActive(false);
        activeTarget = false;
    }

    /// <summary>
    /// Highlights the cell without changing activeTarget.
    /// </summary>
    public void ShowActive()
    {
        _inactiveStateSprite.SetActive(false);
        _activeStateSprite.SetActive(true);
    }

    public void ShowInactive()
    {
        // Restores the idle sprite only if the cell is still a target, so a turned-off cell stays
        // blank.
        _inactiveStateSprite.SetActive(activeTarget);
        _activeStateSprite.SetActive(false);
    }
}
