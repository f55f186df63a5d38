// Stand-in for Unity's UI, events and event system: only what the scripts call, doing the plain work
// that lets them run without Unity.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        UnityAction listeners;
        public void AddListener(UnityAction call) => listeners += call;
        public void Invoke() => listeners?.Invoke();
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public GameObject currentSelectedGameObject { get; internal set; }
    }

    public class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
    }

    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class Selectable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public virtual void OnPointerDown(PointerEventData eventData) { }
        public virtual void OnPointerUp(PointerEventData eventData) { }

        public void Select()
        {
            var eventSystem = FindObjectOfType<EventSystem>();
            if (eventSystem != null) eventSystem.currentSelectedGameObject = gameObject;
        }
    }

    public class Button : Selectable
    {
        /// <summary>
        /// onClick fires only when invoked, while Unity's Button fires it on a pointer click
        /// itself.
        /// </summary>
        public UnityEvent onClick { get; } = new UnityEvent();
    }

    public class Toggle : Selectable { }
}
