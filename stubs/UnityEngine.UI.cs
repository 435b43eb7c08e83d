// Stand-in for Unity UI (uGUI) and the event system: UnityEngine.UI ScrollRect (horizontalNormalizedPosition clamped
// 0..1, moving content.anchoredPosition.x), RectMask2D, ContentSizeFitter (applied when its RectTransform's rect is
// read: preferred width = the sum of its active children's widths, preferred height = the tallest child);
// UnityEngine.EventSystems EventSystem, PointerEventData, IScrollHandler; UnityEngine.RectTransformUtility.
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class RectMask2D : MonoBehaviour { }

    public partial class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }
        [SerializeField] FitMode m_HorizontalFit, m_VerticalFit;
        public FitMode horizontalFit { get => m_HorizontalFit; set => m_HorizontalFit = value; }
        public FitMode verticalFit { get => m_VerticalFit; set => m_VerticalFit = value; }
        internal void Fit(RectTransform rt)
        {
            if (!enabled) return;
            var kids = rt.children.OfType<RectTransform>().Where(c => c.gameObject.activeSelf).Select(c => c.rect).ToList();
            if (m_HorizontalFit != FitMode.Unconstrained)
                rt.sizeDelta.x = (m_HorizontalFit == FitMode.PreferredSize ? kids.Sum(r => r.width) : 0f) - (rt.anchorMax.x - rt.anchorMin.x) * rt.ParentSize.x;
            if (m_VerticalFit != FitMode.Unconstrained)
                rt.sizeDelta.y = (m_VerticalFit == FitMode.PreferredSize && kids.Count > 0 ? kids.Max(r => r.height) : 0f) - (rt.anchorMax.y - rt.anchorMin.y) * rt.ParentSize.y;
        }
    }

    public partial class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [SerializeField] RectTransform m_Content, m_Viewport;
        [SerializeField] bool m_Horizontal = true, m_Vertical = true, m_Inertia = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_ScrollSensitivity = 1f;
        float hpos;
        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
        public float horizontalNormalizedPosition
        {
            get => hpos;
            set
            {
                hpos = Mathf.Clamp01(value);
                if (!m_Content) return;
                var view = m_Viewport ? m_Viewport : (RectTransform)transform;
                float extra = m_Content.rect.width - view.rect.width;
                m_Content.anchoredPosition.x = extra > 0f ? -hpos * extra : 0f;
            }
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll(PointerEventData eventData); }

    public partial class EventSystem : MonoBehaviour
    {
        GameObject selected;
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject => selected;
        public void SetSelectedGameObject(GameObject selected) => this.selected = selected;
        void OnEnable() { if (current == null) current = this; }
        void OnDisable() { if (ReferenceEquals(current, this)) current = null; }
    }

    public partial class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; }
        internal readonly EventSystem eventSystem;
    }

    public partial class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public Vector2 scrollDelta { get; set; }
    }
}

namespace UnityEngine
{
    public static partial class RectTransformUtility
    {
        static Vector2 Top(Transform t, Vector2 p) { for (; t is RectTransform r && r.parent is RectTransform; t = t.parent) p += r.PivotInParent(); return p; }
        public static Bounds CalculateRelativeRectTransformBounds(Transform trans) => CalculateRelativeRectTransformBounds(trans, trans);
        // The child's (and its active RectTransform children's) rect corners in root's local space; translation only.
        public static Bounds CalculateRelativeRectTransformBounds(Transform root, Transform child)
        {
            var rts = child ? child.GetComponentsInChildren<RectTransform>() : new RectTransform[0];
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
