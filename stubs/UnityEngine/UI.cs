// Stand-in for Unity UI, its event system and TextMeshPro (not their code): the values the game sets,
// and pointer events for a screen-space UI. A RectTransform's rectangle is read in screen pixels,
// centred on its anchoredPosition and sizeDelta wide and high (its parents do not move it; a zero size
// is never hit); of the active ones holding the mouse point, the last created is the topmost.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public Vector2 anchoredPosition;
        public Vector2 sizeDelta;

        internal bool Holds(Vector3 point) =>
            System.Math.Abs(point.x - anchoredPosition.x) < sizeDelta.x / 2 && System.Math.Abs(point.y - anchoredPosition.y) < sizeDelta.y / 2;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour { public Color color = Color.white; }
    public class Image : Graphic { public Sprite sprite; }
    public class Text : Graphic { public string text = ""; }

    public class Button : MonoBehaviour, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        public void OnPointerClick(PointerEventData eventData) => onClick.Invoke();
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }
    public class PointerEventData : BaseEventData { public Vector2 position; }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }

    public enum EventTriggerType { PointerEnter, PointerExit }

    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }
        public class Entry { public EventTriggerType eventID; public TriggerEvent callback = new TriggerEvent(); }
        public List<Entry> triggers = new List<Entry>();

        void Execute(EventTriggerType id, BaseEventData data)
        {
            foreach (Entry entry in triggers.Where(e => e.eventID == id)) entry.callback.Invoke(data);
        }

        public void OnPointerEnter(PointerEventData eventData) => Execute(EventTriggerType.PointerEnter, eventData);
        public void OnPointerExit(PointerEventData eventData) => Execute(EventTriggerType.PointerExit, eventData);
    }

    /// <summary>
    /// Each frame: the element under the mouse and its parents are hovered (enter when they become so,
    /// exit when they stop). When Mouse0 goes down the nearest of them with a click handler is pressed,
    /// and it is clicked when Mouse0 comes up while it is still hovered.
    /// </summary>
    public class EventSystem : MonoBehaviour
    {
        List<GameObject> hovered = new List<GameObject>();
        GameObject pressed;

        void Update()
        {
            var data = new PointerEventData { position = Input.mousePosition };
            RectTransform hit = FindObjectsOfType<RectTransform>().LastOrDefault(r => r.Holds(Input.mousePosition));
            var now = new List<GameObject>();
            for (Transform t = hit; t != null; t = t.parent) now.Add(t.gameObject);

            foreach (GameObject left in hovered.Except(now).Where(g => g)) Send<IPointerExitHandler>(left, h => h.OnPointerExit(data));
            foreach (GameObject entered in now.Except(hovered)) Send<IPointerEnterHandler>(entered, h => h.OnPointerEnter(data));
            hovered = now;

            if (Input.GetMouseButtonDown(0)) pressed = now.FirstOrDefault(g => g.GetComponent<IPointerClickHandler>() != null);
            if (!Input.GetKeyUp(KeyCode.Mouse0)) return;
            if (pressed && now.Contains(pressed)) Send<IPointerClickHandler>(pressed, h => h.OnPointerClick(data));
            pressed = null;
        }

        static void Send<T>(GameObject target, System.Action<T> handle)
        {
            foreach (T handler in target.GetComponents<T>()) handle(handler);
        }
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Behaviour
    {
        public string text = "";
        public UnityEngine.Color color = UnityEngine.Color.white;
        public void SetText(string sourceText) => text = sourceText;
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke() { foreach (UnityAction call in listeners.ToList()) call(); }
    }

    public class UnityEvent<T0>
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToList()) call(arg0); }
    }
}
