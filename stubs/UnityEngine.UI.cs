// Stand-in for Unity UI (uGUI) and the event system: UnityEngine.UI ScrollRect (horizontalNormalizedPosition clamped
// 0..1, moving content.anchoredPosition.x), RectMask2D, ContentSizeFitter (applied when its RectTransform's rect is
// read: preferred width = the sum of its active children's widths);
// UnityEngine.EventSystems EventSystem, PointerEventData, IScrollHandler; UnityEngine.RectTransformUtility.
using System.Linq;

namespace UnityEngine.UI
{
    public partial class RectMask2D : MonoBehaviour { }
    public partial class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, PreferredSize }
        public FitMode horizontalFit, verticalFit;
        internal void Fit(RectTransform rt)
        {
            if (!enabled) return;
            var kids = rt.children.OfType<RectTransform>().Where(c => c.go.activeSelf).Select(c => c.rect).ToList();
            // Only the width is fitted and verticalFit has no effect here, while Unity also sets
            // the height from the children's preferred sizes.
            if (horizontalFit != FitMode.Unconstrained) rt.sizeDelta.x = kids.Sum(r => r.width) - (rt.anchorMax.x - rt.anchorMin.x) * rt.ParentSize.x;
        }
    }
    public partial class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        public RectTransform content, viewport;
        public bool horizontal = true, vertical = true, inertia = true;
        /// <summary>
        /// Movement type, inertia, sensitivity and the horizontal and vertical flags are never read
        /// here, while in Unity they govern dragging, elastic bounds and wheel scrolling.
        /// </summary>
        public MovementType movementType = MovementType.Elastic;
        public float scrollSensitivity = 1f;
        float hpos;
        public float horizontalNormalizedPosition
        {
            get => hpos;
            set
            {
                hpos = Mathf.Clamp01(value);
                if (!content) return;
                float extra = content.rect.width - (viewport ? viewport : (RectTransform)transform).rect.width;
                content.anchoredPosition.x = extra > 0f ? -hpos * extra : 0f;
            }
        }
    }
}
namespace UnityEngine.EventSystems
{
    public interface IScrollHandler { void OnScroll(PointerEventData eventData); }
    public partial class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;
        void OnEnable() { if (current == null) current = this; }
        void OnDisable() { if (ReferenceEquals(current, this)) current = null; }
    }
    public partial class PointerEventData
    {
        public PointerEventData(EventSystem eventSystem) { }
        public Vector2 scrollDelta { get; set; }
    }
}
namespace UnityEngine
{
    public static partial class RectTransformUtility
    {
        static Vector2 Top(Transform t, Vector2 p) { for (; t is RectTransform r && r.parent is RectTransform; t = t.parent) p += r.PivotInParent(); return p; }
        // The child's (and its active RectTransform children's) rect corners in root's local space; translation only.
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var rts = child ? child.go.Walk(false).Select(g => g.transform).OfType<RectTransform>().ToArray() : new RectTransform[0];
            if (rts.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
            var o = Top(root, Vector2.zero);
            Bounds b = default; bool first = true;
            foreach (var rt in rts)
            {
                var r = rt.rect;
                foreach (var c in new[] { r.min, r.max })
                {
                    Vector3 p = Top(rt, c) - o;
                    if (first) { b = new Bounds(p, Vector3.zero); first = false; } else b.Encapsulate(p);
                }
            }
            return b;
        }
    }
}
