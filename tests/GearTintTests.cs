/*
 * Checks the Customize tab's colour section and the tint store behind it. Each fact opens the tab
 * with V over the sword, picks a worn part with the arrows and presses presets and swatches or
 * moves the four sliders. It then reads the MaterialPropertyBlock of the chosen material slot and
 * the record stored under the key for that part. Records live in the GearTintData setting as
 * key=values entries separated by semicolons, cached in GearTintPatch. Facts that rewrite or
 * reload the setting clear the cached _tints by reflection so it is read again. A second class
 * checks that an older plugin shares the two settings only when it is registered as loaded.
 */
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ValheimArmory;
using Xunit;

namespace LandeVel.Tests
{
    // The colour section of the Customize tab, opened at the workbench with the Decorate key.
    // The world wears HelmetBronze (2 materials) and SwordIron: parts Helmet, Helmet part 2, Right hand.
    public class GearTintTests : TestWorld
    {
        /// <summary>
        /// A key is the instance field and the material slot after #: here the helmet's second
        /// material and the sword's first.
        /// </summary>
        const string Helm2 = "m_helmetItemInstance#1", Sword = "m_rightItemInstance#0";
        GameObject _page;

        static int Id(string p) => Shader.PropertyToID(p);
        /// <summary>
        /// On failure both colours are printed channel by channel.
        /// </summary>
        static void Near(Color e, Color a) => Assert.True(e == a, $"expected {e.r},{e.g},{e.b},{e.a} got {a.r},{a.g},{a.b},{a.a}");

        GameObject Open()
        {
            W.Hover(W.Find("SwordIron"));
            Input.PressKey(KeyCode.V);
            W.Frames(1);
            // Single throws unless exactly one tab is active.
            return _page = RpgTabs.Tabs.Single(RpgTabs.IsActive).Page;
        }
        Button Btn(string label) => _page.GetComponentsInChildren<Button>(true)
            .Single(b => b.GetComponentsInChildren<TextMeshProUGUI>(true).Any(t => t.text == label));
        void Click(string label) => Btn(label).onClick.Invoke();
        /// <summary>
        /// Swatch buttons share a name (swatch for colours, gsw for glow), so i picks one by
        /// position.
        /// </summary>
        void Swatch(string name, int i) => _page.GetComponentsInChildren<Button>(true).Where(b => b.name == name).ElementAt(i).onClick.Invoke();
        Slider Slider(int i) => _page.GetComponentsInChildren<Slider>(true)[i]; // R, G, B, glow
        /// <summary>
        /// The part name is the second child of the row holding the ◀ arrow.
        /// </summary>
        string Part => Btn("◀").transform.parent.GetChild(1).GetComponent<TextMeshProUGUI>().text;
        string PartInfo => _page.GetComponentsInChildren<TextMeshProUGUI>(true).Single(t => t.text.StartsWith("Part ")).text;
        /// <summary>
        /// Three clicks reach any of the three worn parts; the assert catches a name that never
        /// comes up.
        /// </summary>
        void Select(string part) { for (int i = 0; i < 3 && Part != part; i++) Click("▶"); Assert.Equal(part, Part); }
        static MaterialPropertyBlock Block(GameObject inst, int mat)
        {
            var b = new MaterialPropertyBlock();
            // Reads the block of the first renderer under the instance, for the given material
            // index.
            inst.GetComponentInChildren<Renderer>().GetPropertyBlock(b, mat);
            return b;
        }

        [Fact]
        public void Arrows_step_through_worn_parts_and_wrap_around()
        {
            Open();
            // Part 1 of 3 is Helmet. ◀ wraps to the last part, ▶ wraps back, and the next ▶
            // reaches the helmet's second material, whose name has two spaces before the dot.
            for (int i = 0; i < 3 && PartInfo != "Part 1 of 3"; i++) Click("◀");
            Assert.Equal("Helmet", Part);
            Click("◀");
            Assert.Equal(("Right hand", "Part 3 of 3"), (Part, PartInfo));
            Click("▶");
            Assert.Equal("Helmet", Part);
            Click("▶");
            Assert.Equal(("Helmet  · part 2", "Part 2 of 3"), (Part, PartInfo));
        }

        [Fact]
        public void Red_slider_tints_only_the_selected_material_slot_and_stores_it()
        {
            Open();
            Assert.False(CustomiserPlugin.EnableGearTint.Value);
            Select("Helmet  · part 2");
            // Only material 1 gets _Color, with green and blue left at 1. The nine stored values
            // are the colour, metallic and smoothness at -1, the glow colour, and glow intensity
            // 0. The first stored change also turns the tint setting on.
            Slider(0).value = 0.25f;
            Near(new Color(0.25f, 1f, 1f), Block(W.Vis.m_helmetItemInstance, 1).GetColor(Id("_Color")));
            Assert.False(Block(W.Vis.m_helmetItemInstance, 0).HasProperty(Id("_Color")));
            Assert.Equal(Helm2 + "=0.25,1,1,-1,-1,0,0,0,0;", CustomiserPlugin.GearTintData.Value);
            Assert.True(CustomiserPlugin.EnableGearTint.Value);
        }

        [Fact]
        public void Iron_preset_sets_metal_and_smoothness_and_a_colour_swatch_keeps_them()
        {
            Open();
            Select("Right hand");
            // The Iron preset sets colour (.56, .57, .60), every metal property to 1 and every
            // smoothness property to .45. A colour swatch afterwards changes only the colour.
            Click("Iron");
            var b = Block(W.Vis.m_rightItemInstance, 0);
            Near(new Color(.56f, .57f, .60f), b.GetColor(Id("_Color")));
            foreach (var p in new[] { "_Metallic", "_MetalGloss" }) Assert.Equal(1f, b.GetFloat(Id(p)));
            foreach (var p in new[] { "_Glossiness", "_Smoothness", "_SmoothnessScale" }) Assert.Equal(.45f, b.GetFloat(Id(p)));
            Swatch("swatch", 0);
            var d = GearTintPatch.Get(Sword);
            Near(new Color(.85f, .2f, .2f), d.color);
            Assert.Equal((1f, .45f), (d.metallic, d.smoothness));
            Near(d.color, Block(W.Vis.m_rightItemInstance, 0).GetColor(Id("_Color")));
        }

        [Fact]
        public void Glow_swatch_and_intensity_give_emission_of_glow_times_intensity()
        {
            Open();
            Select("Helmet");
            // Glow swatch 2 is (1, .55, .15); at intensity 2 the emission is that colour doubled.
            Swatch("gsw", 2);
            Slider(3).value = 2f;
            Near(new Color(1f, .55f, .15f) * 2f, Block(W.Vis.m_helmetItemInstance, 0).GetColor(Id("_EmissionColor")));
        }

        [Fact]
        public void Remove_part_turns_only_that_part_white_and_Remove_all_clears_the_rest()
        {
            Open();
            Select("Helmet  · part 2");
            Slider(0).value = 0.25f;
            Select("Right hand");
            Click("Iron");
            Swatch("gsw", 2);
            // Remove part whitens the sword and drops its emission, metal values and record, while
            // the helmet record stays. Remove all clears the rest and empties the setting.
            Click("Remove part");
            Near(Color.white, Block(W.Vis.m_rightItemInstance, 0).GetColor(Id("_Color")));
            Assert.False(Block(W.Vis.m_rightItemInstance, 0).HasProperty(Id("_EmissionColor")));
            Assert.False(Block(W.Vis.m_rightItemInstance, 0).HasProperty(Id("_Metallic")));
            Assert.False(GearTintPatch.Has(Sword));
            Assert.True(GearTintPatch.Has(Helm2));
            Click("Remove all");
            Near(Color.white, Block(W.Vis.m_helmetItemInstance, 1).GetColor(Id("_Color")));
            Assert.Equal("", CustomiserPlugin.GearTintData.Value);
        }

        [Fact]
        public void With_nothing_worn_the_section_says_no_gear_and_sliders_store_nothing()
        {
            W.Player.UnequipItem(W.Find("SwordIron"));
            W.Player.UnequipItem(W.Find("HelmetBronze"));
            Open();
            Assert.Equal("No gear equipped", Part);
            // With no part to pick, moving a slider stores nothing.
            Slider(0).value = 0.3f;
            Assert.Equal("", CustomiserPlugin.GearTintData.Value);
        }

        [Fact]
        public void Stored_tint_is_applied_to_a_new_helmet_after_UpdateEquipmentVisuals()
        {
            // The record is stored before the swap, and the new helmet instance still gets
            // material 1 coloured.
            GearTintPatch.Set(Helm2, new TintData { color = new Color(0.1f, 0.2f, 0.3f), metallic = -1f, smoothness = -1f });
            var old = W.Vis.m_helmetItemInstance;
            W.Player.EquipItem(W.Item("HelmetBronze", 1, 1));
            Assert.NotSame(old, W.Vis.m_helmetItemInstance);
            Near(new Color(0.1f, 0.2f, 0.3f), Block(W.Vis.m_helmetItemInstance, 1).GetColor(Id("_Color")));
        }

        [Fact]
        public void Tick_reapplies_a_lost_tint_only_after_half_a_second()
        {
            GearTintPatch.Set(Sword, new TintData { color = new Color(0.1f, 0.2f, 0.3f), metallic = -1f, smoothness = -1f });
            var r = W.Vis.m_rightItemInstance.GetComponentInChildren<Renderer>();
            r.SetPropertyBlock(new MaterialPropertyBlock(), 0);
            // The second argument is the frame time. After 0.6 s a cleared block is tinted again;
            // after 0.1 s it is not; after a further 0.45 s, 0.55 s in all, it is.
            W.Frames(1, 0.6f);
            Near(new Color(0.1f, 0.2f, 0.3f), Block(W.Vis.m_rightItemInstance, 0).GetColor(Id("_Color")));
            r.SetPropertyBlock(new MaterialPropertyBlock(), 0);
            W.Frames(1, 0.1f);
            Assert.False(Block(W.Vis.m_rightItemInstance, 0).HasProperty(Id("_Color")));
            W.Frames(1, 0.45f);
            Near(new Color(0.1f, 0.2f, 0.3f), Block(W.Vis.m_rightItemInstance, 0).GetColor(Id("_Color")));
        }

        [Fact]
        public void Tint_survives_quit_and_reload_from_the_config_file()
        {
            Open();
            Select("Helmet  · part 2");
            Slider(0).value = 0.25f;
            W.Quit();
            // With the cache cleared between quit and load, the colour can only come back from the
            // config file.
            AccessTools.Field(typeof(GearTintPatch), "_tints").SetValue(null, null);
            W.Load();
            Assert.True(CustomiserPlugin.EnableGearTint.Value);
            Near(new Color(0.25f, 1f, 1f), GearTintPatch.Get(Helm2).color);
        }

        [Fact]
        public void Window_reset_puts_the_colour_panel_back_at_330_minus_60()
        {
            CustomiserPlugin.ColorPanelPos.Value = new Vector2(5f, 5f);
            // ResetAll puts this panel back at its default (330, −60).
            WinPos.ResetAll();
            Assert.Equal(new Vector2(330f, -60f), CustomiserPlugin.ColorPanelPos.Value);
        }

        [Fact]
        public void Glow_swatch_gives_1_5_when_off_keeps_a_set_intensity_and_slider_on_black_glow_turns_white()
        {
            Open();
            Select("Right hand");
            // Glow swatch 1 at intensity 0 sets 1.5, and swatch 5 after the slider set 2 changes
            // only the colour. After Off, moving the slider to 1 gives white glow at intensity 1.
            Swatch("gsw", 1);
            Assert.Equal(1.5f, GearTintPatch.Get(Sword).glowIntensity);
            Near(new Color(1f, .25f, .2f), GearTintPatch.Get(Sword).glow);
            Slider(3).value = 2f;
            Swatch("gsw", 5);
            Assert.Equal(2f, GearTintPatch.Get(Sword).glowIntensity);
            Near(new Color(.3f, .9f, 1f), GearTintPatch.Get(Sword).glow);
            Click("Off");
            Assert.Equal(0f, GearTintPatch.Get(Sword).glowIntensity);
            Slider(3).value = 1f;
            Near(Color.white, GearTintPatch.Get(Sword).glow);
            Assert.Equal(1f, GearTintPatch.Get(Sword).glowIntensity);
        }

        [Fact]
        public void GearTintData_parsing_reads_five_and_nine_fields_clamps_colours_and_skips_malformed_entries()
        {
            // a has five values: green 2 is cut to 1 and blue -1 raised to 0, with black glow. b
            // has nine: glow blue 5 is cut to 1 and intensity -2 raised to 0. c's seven give no
            // glow, and x's unreadable red reads as 0. bad, the empty key and short store nothing.
            CustomiserPlugin.GearTintData.Value =
                "a=0.5,2,-1,0.3,0.4;b=1,0,0,-1,-1,0.2,0.3,5,-2;c=1,1,1,0,0,1,1;bad;=1,1,1,1,1;short=1,1,1;;x=oops,1,1,0,0;";
            AccessTools.Field(typeof(GearTintPatch), "_tints").SetValue(null, null);
            var a = GearTintPatch.Get("a");
            Near(new Color(0.5f, 1f, 0f), a.color);
            Assert.Equal((0.3f, 0.4f, 0f), (a.metallic, a.smoothness, a.glowIntensity));
            Near(Color.black, a.glow);
            var b = GearTintPatch.Get("b");
            Near(new Color(0.2f, 0.3f, 1f), b.glow);
            Assert.Equal((-1f, 0f), (b.metallic, b.glowIntensity));
            Near(Color.black, GearTintPatch.Get("c").glow);
            Assert.Equal(0f, GearTintPatch.Get("x").color.r);
            Assert.False(GearTintPatch.Has("bad") || GearTintPatch.Has("") || GearTintPatch.Has("short"));
        }
    }

    public class GearTintLegacyTests : TestWorld
    {
        /// <summary>
        /// load false lets the legacy fact register the older plugin before the world loads.
        /// </summary>
        public GearTintLegacyTests() : base(load: false) { }

        [Theory, InlineData(true), InlineData(false)]
        public void Older_armory_plugin_shares_our_gear_colour_entries_only_when_it_is_loaded(bool legacy)
        {
            try
            {
                // An entry under the older plugin's GUID is enough for it to count as loaded.
                if (legacy) Chainloader.PluginInfos[ArmoryPlugin.GUID] = new PluginInfo();
                W.Load();
                if (legacy)
                {
                    // Sharing means the very same config entries.
                    Assert.Same(CustomiserPlugin.EnableGearTint, ArmoryPlugin.EnableGearTint);
                    Assert.Same(CustomiserPlugin.GearTintData, ArmoryPlugin.GearTintData);
                }
                else Assert.True(ArmoryPlugin.EnableGearTint == null && ArmoryPlugin.GearTintData == null);
            }
            finally
            {
                // The registry and both static fields are restored even when an assert fails,
                // since later tests see the same statics.
                Chainloader.PluginInfos.Remove(ArmoryPlugin.GUID);
                ArmoryPlugin.EnableGearTint = null;
                ArmoryPlugin.GearTintData = null;
            }
        }
    }
}
