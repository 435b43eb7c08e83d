// Stand-in for RoR2.UI (the game's character-select loadout panel): LanguageTextMeshController (token) and
// LoadoutPanelController. Rebuild() (not inlined, so Harmony can patch it) destroys the old rows and builds one row per
// skill slot of bodyPrefab's SkillLocator and a skin row from its ModelSkinController: each row "Row" holds "SlotLabel"
// (token LOADOUT_SKILL_PRIMARY.. / LOADOUT_SKIN) and "ButtonContainer" (960 x 80, centred) with one 80 x 80 button per
// variant or skin, then a 10 wide "Spacer", laid out left to right. The panel's RectTransform is made 1000 x 600.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2.UI
{
    public partial class LanguageTextMeshController : MonoBehaviour { public string token; }
    public partial class LoadoutPanelController : MonoBehaviour
    {
        public GameObject bodyPrefab;
        void Awake() { if (transform is RectTransform rt) rt.sizeDelta = new Vector2(1000f, 600f); }
        static RectTransform Rect(string name, Transform parent, Vector2 anchor, Vector2 pivot, Vector2 size, Vector2 pos)
        {
            var t = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
            t.SetParent(parent, false);
            t.anchorMin = t.anchorMax = anchor; t.pivot = pivot; t.sizeDelta = size; t.anchoredPosition = pos;
            return t;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Rebuild()
        {
            for (int i = transform.childCount - 1; i >= 0; i--) DestroyImmediate(transform.GetChild(i).gameObject);
            if (!bodyPrefab) return;
            int row = 0;
            var sl = bodyPrefab.GetComponent<SkillLocator>();
            if (sl)
                foreach (var (slot, token) in new[] { (sl.primary, "PRIMARY"), (sl.secondary, "SECONDARY"), (sl.utility, "UTILITY"), (sl.special, "SPECIAL") })
                    if (slot && slot._skillFamily) Row(row++, "LOADOUT_SKILL_" + token, slot._skillFamily.variants.Length);
            var msc = bodyPrefab.GetComponentInChildren<ModelSkinController>(true);
            Row(row, "LOADOUT_SKIN", msc && msc.skins != null ? msc.skins.Length : 0);
        }
        void Row(int index, string token, int buttons)
        {
            var row = Rect("Row", transform, new Vector2(0f, 1f), new Vector2(.5f, 1f), new Vector2(0f, 110f), new Vector2(0f, -110f * index));
            row.anchorMax = new Vector2(1f, 1f);
            Rect("SlotLabel", row, new Vector2(0f, 1f), new Vector2(0f, 1f), new Vector2(200f, 20f), Vector2.zero).gameObject.AddComponent<LanguageTextMeshController>().token = token;
            var box = Rect("ButtonContainer", row, new Vector2(.5f, .5f), new Vector2(.5f, .5f), new Vector2(960f, 80f), new Vector2(0f, -10f));
            for (int i = 0; i <= buttons; i++) Rect(i == buttons ? "Spacer" : "Button" + i, box, new Vector2(0f, .5f), new Vector2(0f, .5f), new Vector2(i == buttons ? 10f : 80f, 80f), new Vector2(80f * i, 0f));
        }
    }
}
