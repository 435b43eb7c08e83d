/*
 * Patches the loadout panel's Rebuild with a Harmony postfix that moves the skin row into a
 * horizontally scrolling viewport once the row's button container has more than twelve children.
 * Wrap finds the row by its label token and reparents the container under a new masked ScrollRect.
 * It then attaches SkinScroller, which maps the mouse wheel to horizontal movement and shifts the
 * view each frame to keep the selected button visible. Both the patching and each wrap catch and
 * log exceptions instead of throwing.
 */
using System;
using BepInEx.Bootstrap;
using HarmonyLib;
using RoR2.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace GnarSurvivor.UI
{
    // turns a long skin row in the loadout panel into a sideways scroll view
    static class GnarSkinRow
    {
        public static void Hook()
        {
            try
            {
                // Applies every patch declared in SkinRowPatch.
                new Harmony("com.example.gnarsurvivor.skinrow").PatchAll(typeof(SkinRowPatch));
            }
            catch (Exception e)
            {
                GnarPlugin.Log.LogWarning("[ui] skin row patch failed: " + e.Message);
            }
        }

        /// <summary>
        /// True when any loaded plugin has this GUID; Wrap then leaves the row alone.
        /// </summary>
        static bool OtherScrollModLoaded()
        {
            foreach (var pair in Chainloader.PluginInfos)
            {
                if (pair.Value.Metadata.GUID == "com.ExampleAuthor.ScrollableLobbyUI") return true;
            }
            return false;
        }

        static void Wrap(LoadoutPanelController panel)
        {
            if (OtherScrollModLoaded()) return;

            Transform row = null;
            foreach (Transform child in panel.transform)
            {
                var label = child.Find("SlotLabel");
                var text = label ? label.GetComponent<LanguageTextMeshController>() : null;
                // The row is found by its label's localization token, not by child order.
                if (text && text.token == "LOADOUT_SKIN")
                {
                    row = child;
                    break;
                }
            }
            // The GnarSkinScroll child marks a row that is already wrapped, so repeated Rebuild
            // calls do not wrap it twice.
            if (!row || row.Find("GnarSkinScroll")) return;

            var buttons = row.Find("ButtonContainer") as RectTransform;
            if (!buttons || buttons.childCount <= 12) return;

            var holder = new GameObject("GnarSkinScroll", typeof(RectTransform), typeof(RectMask2D),
                                        typeof(ScrollRect), typeof(SkinScroller));
            // The viewport takes the container's exact layout, so the row occupies the same area
            // as before.
            var viewport = (RectTransform)holder.transform;
            viewport.SetParent(row, false);
            viewport.anchorMin = buttons.anchorMin;
            viewport.anchorMax = buttons.anchorMax;
            viewport.pivot = buttons.pivot;
            viewport.anchoredPosition = buttons.anchoredPosition;
            viewport.sizeDelta = buttons.sizeDelta;

            // The container is pinned to the viewport's left edge at full height, with its width
            // left to the ContentSizeFitter.
            buttons.SetParent(viewport, false);
            buttons.anchorMin = new Vector2(0f, 0f);
            buttons.anchorMax = new Vector2(0f, 1f);
            buttons.pivot = new Vector2(0f, 0.5f);
            buttons.anchoredPosition = Vector2.zero;
            buttons.sizeDelta = Vector2.zero;

            var fitter = buttons.gameObject.AddComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.PreferredSize;
            fitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;

            var spacer = buttons.Find("Spacer");
            if (spacer) ((RectTransform)spacer).sizeDelta = new Vector2(0f, 0f);

            var scroll = holder.GetComponent<ScrollRect>();
            scroll.viewport = viewport;
            scroll.content = buttons;
            scroll.horizontal = true;
            scroll.vertical = false;
            // Clamped stops scrolling at both ends, and no inertia means the row stops when input
            // stops.
            scroll.movementType = ScrollRect.MovementType.Clamped;
            scroll.inertia = false;
            scroll.scrollSensitivity = 30f;
            scroll.horizontalNormalizedPosition = 0f;
            holder.GetComponent<SkinScroller>().Init(scroll);

            GnarPlugin.Log.LogInfo($"[ui] skin row scrollable: {buttons.childCount - 1} skins");
        }

        [HarmonyPatch(typeof(LoadoutPanelController), "Rebuild")]
        static class SkinRowPatch
        {
            /// <summary>
            /// Runs after every Rebuild, and Wrap's marker check keeps repeat calls harmless.
            /// </summary>
            static void Postfix(LoadoutPanelController __instance)
            {
                try
                {
                    Wrap(__instance);
                }
                catch (Exception e)
                {
                    GnarPlugin.Log.LogWarning("[ui] skin row wrap failed: " + e.Message);
                }
            }
        }
    }

    // wheel scrolling, and keeps the selected skin button in view
    public sealed class SkinScroller : MonoBehaviour, IScrollHandler
    {
        ScrollRect scroll;

        public void Init(ScrollRect s)
        {
            scroll = s;
        }

        public void OnScroll(PointerEventData e)
        {
            // Each unit of vertical wheel movement shifts the normalized position by 0.05.
            if (scroll) scroll.horizontalNormalizedPosition += e.scrollDelta.y * 0.05f;
        }

        void Update()
        {
            if (!scroll || !scroll.content) return;
            var system = EventSystem.current;
            var selected = system ? system.currentSelectedGameObject : null;
            if (!selected || !selected.transform.IsChildOf(scroll.content)) return;

            float view = scroll.viewport.rect.width;
            float full = scroll.content.rect.width;
            // Content that fits needs no scrolling, and this also keeps full minus view above zero
            // for the divisions below.
            if (full <= view) return;

            // Example: with a view of 400, content of 1000 and a button whose left edge sits at
            // -250, it overshoots -200 by 50, so the position drops by 50 / 600, about 0.083.
            var bounds = RectTransformUtility.CalculateRelativeRectTransformBounds(scroll.viewport, selected.transform);
            float half = view * 0.5f;
            if (bounds.min.x < -half)
                scroll.horizontalNormalizedPosition -= (-half - bounds.min.x) / (full - view);
            else if (bounds.max.x > half)
                scroll.horizontalNormalizedPosition += (bounds.max.x - half) / (full - view);
        }
    }
}
