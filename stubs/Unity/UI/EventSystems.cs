// Stands in for the engine's UI event system (UnityEngine.EventSystems): selection and the pointer's hover, no raycasts.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }

    public class BaseEventData { }
    public class PointerEventData : BaseEventData { }

    public class EventSystem : MonoBehaviour
    {
        static readonly List<EventSystem> live = new List<EventSystem>();
        GameObject selected, hovered;

        public static EventSystem current
        {
            get { live.RemoveAll(e => e == null); return live.Count > 0 ? live[0] : null; }
        }

        void OnEnable() { if (!live.Contains(this)) live.Add(this); }
        void OnDisable() => live.Remove(this);

        public void SetSelectedGameObject(GameObject go)
        {
            if (go == selected) return;
            GameObject old = selected;
            selected = go;
            if (old != null) foreach (Selectable s in old.GetComponents<Selectable>()) s.OnDeselect(null);
            if (go != null) foreach (Selectable s in go.GetComponents<Selectable>()) s.OnSelect(null);
        }

        // Host: the pointer now rests on go (null: on nothing of the UI); exit and enter handlers hear it.
        public void Hover(GameObject go)
        {
            if (go == hovered) return;
            if (hovered != null) foreach (IPointerExitHandler h in hovered.GetComponents<IPointerExitHandler>()) h.OnPointerExit(new PointerEventData());
            hovered = go;
            if (go != null) foreach (IPointerEnterHandler h in go.GetComponents<IPointerEnterHandler>()) h.OnPointerEnter(new PointerEventData());
        }

        // Host: the mouse button is released over the hovered object.
        public void Release()
        {
            if (hovered != null) foreach (IPointerUpHandler h in hovered.GetComponents<IPointerUpHandler>()) h.OnPointerUp(new PointerEventData());
        }

        // True when the hovered object is live, active and under no canvas group that lets rays through.
        public bool IsPointerOverGameObject()
        {
            if (hovered == null || !hovered.activeInHierarchy) return false;
            for (Transform t = hovered.transform; t != null; t = t.parent)
            {
                CanvasGroup g = t.GetComponent<CanvasGroup>();
                if (g != null && !g.blocksRaycasts) return false;
            }
            return true;
        }
    }
}
