/*
 * A serializable button state that swaps the button's sprite between Active and Inactive; Toggle
 * flips the state, then calls func and ignores its result.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Cards.UI
{
  [Serializable]
  public class ToggleButton
  {
    [HideInInspector] public bool IsActive;
    public Button Button;
    public Sprite Active;
    public Sprite Inactive;

    public void SetActive(bool active)
    {
      IsActive = active;
      Button.image.sprite = IsActive ? Active : Inactive;
    }
    
    public void Toggle(Func<bool> func)
    {
      IsActive = !IsActive;
      Button.image.sprite = IsActive ? Active : Inactive;
      func();
    }
  }
}
