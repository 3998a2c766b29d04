/*
 * Moves the object's local position from a vertical offset back to y 0 with an ease-out cubic
 * curve, then reveals the battle UI. SetStartingEase must run first to place the object and set
 * the duration, and StartEasing then starts the timer, with an optional delay. When the time runs
 * out, Update snaps to the final position, notifies the cards visualizer and game controller,
 * shows the popups and unit canvases, and disables itself so this happens once.
 */
using Cards;
using Cards.Visualization;
using UnityEngine;

public class CameraEasingMovement : MonoBehaviour
{
    private bool _readyToStartEasing;
    private bool _easing;
    private float _easingX;
    private float _easingDuration;
    private float _speed = 2;

    private Vector3 _positionOffset;

    [SerializeField] private Transform _battleCanvas;
    public SimplePopup[] UiElementsToPopup;
    public UnitVisualizationController[] UnitsToPopup;

    /// <summary>
    /// In the editor, gathers the SimplePopup components under the battle canvas and switches them
    /// off until the easing finishes.
    /// </summary>
    private void OnValidate()
    {
        UiElementsToPopup = _battleCanvas.GetComponentsInChildren<SimplePopup>();
        foreach (var ui in UiElementsToPopup)
        {
            ui.enabled = false;
        }
    }

    private void Update()
    {
        // Both flags are needed: SetStartingEase sets the duration and StartEasing starts the
        // clock.
        if (_easing && _readyToStartEasing)
        {
            if (_easingX >= _easingDuration)
            {
                _easing = false;
                _positionOffset.y = 0;
                transform.localPosition = _positionOffset;

                CardsVisualizer.Instance.ShowCardsOnStart();
                GameController.Instance.LoadingScreenCallback();

                foreach (var ui in UiElementsToPopup)
                {
                    ui.enabled = true;
                    ui.gameObject.SetActive(true);
                }

                foreach (var unit in UnitsToPopup)
                {
                    unit.ShowBaseCanvas();
                }

                enabled = false;
            }
            else if (_easingX >= 0)
            {
                transform.localPosition = new Vector3(_positionOffset.x, _positionOffset.y * (1 - EasingFunction.EaseOutCubic(_easingX / _easingDuration)), _positionOffset.z);
            }

            _easingX += Time.deltaTime;
        }
    }

    public void SetStartingEase(float yOffset)
    {
        _positionOffset = transform.localPosition;
        _positionOffset.y = yOffset;

        transform.localPosition = _positionOffset;
        _easingX = 0;
        // Duration follows the distance at the set speed, for example an offset of 10 gives 5
        // seconds.
        _easingDuration = yOffset / _speed;
        _readyToStartEasing = true;
    }

    public void StartEasing(float xOffset = 0)
    {
        // A negative start delays the motion, for example xOffset 0.5 waits half a second.
        _easingX = -xOffset;
        _easing = true;
        UnitsToPopup = BattleVisualizer.Instance.GetStartingPopupObjects();
    }

    public void HideUiElements()
    {
        foreach (var ui in UiElementsToPopup)
        {
            ui.gameObject.SetActive(false);
        }
    }
}
