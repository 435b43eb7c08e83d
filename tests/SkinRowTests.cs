/*
 * Tests how the lobby loadout's skin row gets wrapped in a horizontal scroll view. SkinRow builds
 * a prefab with the requested number of skins, rebuilds one LoadoutPanelController on it and picks
 * the row labelled LOADOUT_SKIN. The first test checks that twelve skins are wrapped, eleven are
 * not, and that no wrap happens while a plug-in with the ScrollableLobbyUI id is loaded. The
 * second drives the mouse wheel and the selected button and reads the resulting scroll position.
 */
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using GnarSurvivor.UI;
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace GnarSurvivor.Tests
{
    /// <summary>
    /// Carries only a plug-in id; loading it is what makes the row skip its own wrap in the first
    /// test.
    /// </summary>
    [BepInPlugin("com.ExampleAuthor.ScrollableLobbyUI", "ScrollableLobbyUI", "1.0.0")]
    public class OtherScrollPlugin : BaseUnityPlugin { }

    public class SkinRowTests : HostTest
    {
        /// <summary>
        /// One panel is reused across SkinRow calls within a test and destroyed in Dispose.
        /// </summary>
        LoadoutPanelController panel;

        // The loadout panel of a body with this many skins (the input), and its skin row.
        Transform SkinRow(int skins)
        {
            var body = Engine.NewPrefab("ManySkins");
            body.AddComponent<ModelSkinController>().skins = Enumerable.Range(0, skins).Select(_ => ScriptableObject.CreateInstance<SkinDef>()).ToArray();
            // Created only once, then rebuilt for each skin count, so every call returns the row
            // from the latest rebuild.
            if (!panel) panel = new GameObject("Panel", typeof(RectTransform)).AddComponent<LoadoutPanelController>();
            panel.bodyPrefab = body;
            panel.Rebuild();
            return panel.transform.Cast<Transform>().Single(r => r.Find("SlotLabel").GetComponent<LanguageTextMeshController>().token == "LOADOUT_SKIN");
        }

        /// <summary>
        /// The panel is destroyed before base Dispose, so the frame stepped in Host.Clear removes
        /// it too.
        /// </summary>
        public override void Dispose() { Object.Destroy(panel.gameObject); base.Dispose(); }

        [Fact]
        public void OnlyRowsOverTwelveButtonsAreWrappedOnceAndNotWhenAnotherModDoesIt()
        {
            var row = SkinRow(12);
            var scroll = row.Find("GnarSkinScroll");
            // Once wrapped, ButtonContainer no longer sits directly under the row; it moves into
            // GnarSkinScroll and becomes the ScrollRect's content.
            Assert.Null(row.Find("ButtonContainer"));
            Assert.Same(scroll.GetComponent<ScrollRect>().content, scroll.Find("ButtonContainer"));

            Assert.Null(SkinRow(11).Find("GnarSkinScroll"));

            // The extra plug-in is removed from PluginInfos in finally, so later tests do not see
            // another scroll plug-in.
            var other = Chainloader.LoadPlugin(typeof(OtherScrollPlugin), "ScrollableLobbyUI.dll");
            try { Assert.Null(SkinRow(20).Find("GnarSkinScroll")); }
            finally { Chainloader.PluginInfos.Remove("com.ExampleAuthor.ScrollableLobbyUI"); Object.Destroy(other); }
        }

        [Fact]
        public void TheWheelScrollsTheRowAndASelectedButtonIsScrolledIntoView()
        {
            var scroll = SkinRow(24).Find("GnarSkinScroll").GetComponent<ScrollRect>();
            var events = EventSystem.current ? EventSystem.current : new GameObject("EventSystem").AddComponent<EventSystem>();
            // A vertical wheel delta of 2 moves the row horizontally, to a normalized position of
            // 0.1.
            scroll.GetComponent<SkinScroller>().OnScroll(new PointerEventData(events) { scrollDelta = new Vector2(0f, 2f) });
            Assert.Equal(0.1f, scroll.horizontalNormalizedPosition, 3);
            // After one frame, selecting the last of 24 buttons scrolls fully right (1) and
            // selecting the first scrolls fully left (0).
            events.SetSelectedGameObject(scroll.content.GetChild(23).gameObject);
            Engine.Step(0.02f);
            Assert.Equal(1f, scroll.horizontalNormalizedPosition, 3);
            events.SetSelectedGameObject(scroll.content.GetChild(0).gameObject);
            Engine.Step(0.02f);
            Assert.Equal(0f, scroll.horizontalNormalizedPosition, 3);
            // Clearing the selection stops it from carrying over into the next test.
            events.SetSelectedGameObject(null);
        }
    }
}
