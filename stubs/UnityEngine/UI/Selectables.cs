// Stand-in for Unity's UI controls (UnityEngine.UI): Selectable, Button with an invokable onClick,
// InputField and ScrollRect as plain holders of their values.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;

        public Graphic targetGraphic { get; set; }

        /// <summary>The target graphic as an Image; a control without one gets a blank Image on its object.</summary>
        public Image image
        {
            get
            {
                if (!(targetGraphic is Image))
                {
                    targetGraphic = GetComponent<Image>() ?? gameObject.AddComponent<Image>();
                }
                return (Image)targetGraphic;
            }
            set => targetGraphic = value;
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        /// <summary>A click on an active, interactable button invokes onClick.</summary>
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && interactable)
            {
                onClick.Invoke();
            }
        }
    }

    public class InputField : Selectable
    {
        public string text { get; set; } = "";
    }

    public class ScrollRect : UIBehaviour
    {
    }
}
