/*
 * Drives the Customize tab the way a player would, then checks the material rules beneath it. The
 * first two facts open the tab with V over a hovered item, pick an item row and press the + and −
 * buttons of labelled rows. They then read back toasts, stored custom data, labels and preview
 * children. The rest call DecorMaterials and DecorPlacer directly on fresh swords built by Sword.
 * The helpers find rows and buttons by label text, so they depend on the tab's exact wording, and
 * First or Single throws when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ValheimArmory;
using Xunit;

namespace LandeVel.Tests
{
    // Jobs 6 and 7 as the host runs them. The tab's selection and view flag are static, so the
    // previous game's are dropped and its still-open tab (if any) is left first.
    public class CustomizeTabTests : TestWorld
    {
        /// <summary>
        /// These members are reached by name through reflection, so renaming Close, _editItem or
        /// _objectMode makes this constructor throw before any fact runs.
        /// </summary>
        public CustomizeTabTests()
        {
            AccessTools.Method(typeof(RpgTabs), "Close").Invoke(null, null);
            AccessTools.Field(typeof(CustomizeTab), "_editItem").SetValue(null, null);
            AccessTools.Field(typeof(CustomizeTab), "_objectMode").SetValue(null, false);
        }

        /// <summary>
        /// When the static list holds more than one tab named Customize, the most recently added
        /// one is used.
        /// </summary>
        private static RpgTabs.Tab Tab => RpgTabs.Tabs.Last(t => t.Name == "Customize");
        /// <summary>
        /// Passing true also returns labels on inactive objects, so hidden rows are searched too.
        /// </summary>
        private static IEnumerable<TextMeshProUGUI> Labels => Tab.Page.GetComponentsInChildren<TextMeshProUGUI>(true);
        /// <summary>
        /// Gives null when no label starts with start; the NotNull checks below rely on this.
        /// </summary>
        private static string Label(string start) => Labels.Select(t => t.text).FirstOrDefault(s => s.StartsWith(start));

        // The button labelled sign in the row whose first label starts with row.
        private static void Click(string row, string sign)
        {
            // The row is the parent of its first matching label, and the button is matched by the
            // exact text of its own first label.
            var host = Labels.First(t => t.text.StartsWith(row)).transform.parent;
            host.GetComponentsInChildren<Button>(true)
                .First(b => b.GetComponentInChildren<TextMeshProUGUI>(true).text == sign).onClick.Invoke();
        }

        /// <summary>
        /// Matching the prefab name plus a space keeps a longer prefab name that starts with the
        /// same letters from matching.
        /// </summary>
        private static void Pick(string prefab) =>
            Tab.Page.GetComponentsInChildren<Button>(true)
                .First(b => b.name == "erow" && b.GetComponentInChildren<TextMeshProUGUI>(true).text.StartsWith(prefab + " "))
                .onClick.Invoke();

        /// <summary>
        /// Only a centre message with exactly this text counts.
        /// </summary>
        private bool Toasted(string msg) => W.Hud.m_shown.Contains(new KeyValuePair<MessageHud.MessageType, string>(MessageHud.MessageType.Center, msg));

        /// <summary>
        /// Counts only the preview root's direct children whose names start with decor:, leaving
        /// the rest of the model out.
        /// </summary>
        private static int DecorChildren() =>
            Enumerable.Range(0, ItemPreview.Root.transform.childCount).Count(i => ItemPreview.Root.transform.GetChild(i).name.StartsWith("decor:"));

        [Fact]
        public void Customize_tab_picks_item_steps_materials_within_caps_and_budget_tunes_and_goes_back()
        {
            var sword = W.Find("SwordIron");
            // Silver is the main material with rpg_base 1 and Iron comes from rpg_sec with 5, so
            // the caps are Silver 1 and Iron 5; the budget is the quality, 3.
            sword.m_customData["rpg_mat"] = "Silver"; sword.m_customData["rpg_base"] = "1"; sword.m_customData["rpg_sec"] = "Iron:5";
            W.Frames(1);
            // The key press is handled during a frame, so the tab is open only after Frames(1).
            W.Hover(sword); Input.PressKey(KeyCode.V); W.Frames(1);
            Assert.True(CustomizeTab.Active);
            Assert.Equal(4, Tab.Page.GetComponentsInChildren<Button>(true).Count(b => b.name == "erow")); // sword, helmet, chest, shield

            Pick("SwordIron"); W.Frames(1);
            Assert.NotNull(Label("Customizing: SwordIron"));
            Assert.NotNull(Label("View: Object (weapon)"));
            Assert.Equal("SwordIron", ItemPreview.Root.name);
            Assert.Same(ItemPreview.Texture, Tab.Page.GetComponentInChildren<RawImage>(true).texture);

            // The second Silver click would exceed its cap of 1 and only toasts. The first two
            // Iron clicks bring the total to 1 + 2 = 3, so the third hits the budget.
            Click("Silver", "+"); Click("Silver", "+");
            Assert.True(Toasted("Max 1 Silver on this item."));
            Click("Iron", "+"); Click("Iron", "+"); Click("Iron", "+");
            Assert.True(Toasted("Decoration budget full (3 = quality)."));
            Assert.Equal(new Dictionary<string, int> { ["Silver"] = 1, ["Iron"] = 2 }, DecorMaterials.GetDeco(sword));
            Assert.Equal("Decorations placed: 3 / 3 (quality)", Label("Decorations placed"));
            // Preview decorations are rebuilt on a frame, so children are counted only after one.
            W.Frames(1);
            Assert.Equal(3, DecorChildren());
            // This label is the Unicode minus sign, not an ASCII hyphen; Click must be given that
            // exact character.
            Click("Iron", "−"); W.Frames(1);
            Assert.Equal(2, DecorChildren());
            Assert.Equal("Decorations placed: 2 / 3 (quality)", Label("Decorations placed"));

            // The expected 1.4 and 0.85 follow from the config defaults and each button's step, so
            // changing either breaks these checks.
            Click("Size target", "+"); Click("Span end (tip)", "−");
            Assert.Equal(1.4f, DecorPlacer.SizeTarget.Value, 4);
            Assert.Equal(0.85f, DecorPlacer.SpanEnd.Value, 4);

            // Upgrade switches the crafting panel to its upgrade tab and leaves Customize.
            // Reopening the tab and pressing Craft switches back and leaves it again.
            Click("Customize", "Upgrade");
            Assert.True(W.Gui.m_upgradeTabActive);
            Assert.False(CustomizeTab.Active);
            RpgTabs.Open(Tab); Click("Customize", "Craft");
            Assert.False(W.Gui.m_upgradeTabActive);
            Assert.False(CustomizeTab.Active);
        }

        [Fact]
        public void Manifest_diagnostic_lists_equipped_weapon_or_asks_to_equip_and_ignores_other_keys()
        {
            var lines = new List<string>();
            // The whole report for the equipped Q3 SwordIron reaches the callback as one
            // multi-line string. Iron's 20 are capped at 6, and Wood and LeatherScraps are
            // blocked.
            Assert.True(CustomiserPlugin.RunDiagnostic("manifest", new string[0], lines.Add));
            Assert.Equal("[Customiser] SwordIron (Q3) crafting materials:\n   Wood x2  (blocked from decor)\n   Iron x20"
                + "\n   LeatherScraps x2  (blocked from decor)\n  Decoration palette (eligible, capped at 6): Iron up to 6 . "
                + "\n  Total budget = quality = 3 decoration(s).", Assert.Single(lines));

            W.Player.UnequipItem(W.Find("SwordIron")); lines.Clear();
            Assert.True(CustomiserPlugin.RunDiagnostic("manifest", new string[0], lines.Add));
            Assert.Equal("[Customiser] Equip a weapon first.", Assert.Single(lines));
            // An unknown key returns false and writes nothing, so lines still holds only the hint.
            Assert.False(CustomiserPlugin.RunDiagnostic("bones", new string[0], lines.Add));
            Assert.Single(lines);
        }

        // ---------------- the rules under the jobs

        private ItemDrop.ItemData Sword(params (string k, string v)[] data)
        {
            // Each call builds a new SwordIron; a key given twice keeps its last value.
            var it = W.Item("SwordIron", 1, 3);
            foreach (var (k, v) in data) it.m_customData[k] = v;
            return it;
        }

        /// <summary>
        /// ToDictionary throws on a repeated key, so this also checks that Manifest names each
        /// material once.
        /// </summary>
        private static Dictionary<string, int> D(IEnumerable<KeyValuePair<string, int>> l) => l.ToDictionary(p => p.Key, p => p.Value);

        [Fact]
        public void Manifest_sums_saved_materials_in_first_seen_order_else_uses_the_recipe()
        {
            // rpg_sec adds Silver 4 and Iron 2 and skips Bad and Amber:x. Each rpg_slots name adds
            // one more, giving Silver 4 + 1 = 5 and Amber 1. Without rpg_base, the main Iron
            // starts at 8 here, since 10 − 2 = 8.
            var saved = Sword(("rpg_mat", "Iron"), ("rpg_sec", "Silver:4,Iron:2,Bad,Amber:x"), ("rpg_slots", "Silver,Amber"));
            Assert.Equal(new[] { "Iron:10", "Silver:5", "Amber:1" }, DecorMaterials.Manifest(saved).Select(p => p.Key + ":" + p.Value));
            // With rpg_base 3, Iron becomes 3 + 2 = 5.
            saved.m_customData["rpg_base"] = "3";
            Assert.Equal(5, D(DecorMaterials.Manifest(saved))["Iron"]);
            // A sword with no saved materials falls back to its recipe, in recipe order.
            Assert.Equal(new[] { "Wood:2", "Iron:20", "LeatherScraps:2" }, DecorMaterials.Manifest(Sword()).Select(p => p.Key + ":" + p.Value));
        }

        [Fact]
        public void Palette_skips_blocked_caps_each_at_6_and_keeps_6_materials()
        {
            // Wood, the main material, is blocked, Iron's 9 is cut to 6 and six names are kept, so
            // VA_U_Gem, Coal and Jade are absent.
            var it = Sword(("rpg_mat", "Wood"), ("rpg_base", "9"),
                ("rpg_sec", "VA_U_Gem:2,Coal:3,Iron:9,Silver:2,Copper:1,Tin:1,Amber:1,Ruby:1,Jade:1"));
            Assert.Equal(new[] { "Iron:6", "Silver:2", "Copper:1", "Tin:1", "Amber:1", "Ruby:1" },
                DecorMaterials.Palette(it).Select(p => p.Key + ":" + p.Value));
            Assert.False(DecorMaterials.IsEligible(""));
            Assert.True(DecorMaterials.IsEligible("va_u_gem"));
        }

        [Fact]
        public void GetDeco_keeps_only_name_count_pairs_with_positive_counts()
        {
            // Bad lacks a count, Silver:x lacks a number, Amber:0 and Tin:-1 are not positive, and
            // A:1:2 has too many parts, so all of these are dropped. The later Iron:3 replaces
            // Iron:2 rather than adding to it.
            var it = Sword(("rpg_deco", "Iron:2,Bad,Silver:x,Amber:0,Tin:-1,A:1:2,Copper:1,Iron:3"));
            Assert.Equal(new Dictionary<string, int> { ["Iron"] = 3, ["Copper"] = 1 }, DecorMaterials.GetDeco(it));
            Assert.Empty(DecorMaterials.GetDeco(Sword(("rpg_deco", ""))));
        }

        [Fact]
        public void ClampDeco_follows_palette_order_caps_and_budget_and_drops_what_is_left_over()
        {
            // The palette is Iron then Silver, with a budget of 3. Amber is not in the palette and
            // goes, Iron keeps 2, and Silver's 4 is cut to the 1 left; the result is written in
            // palette order.
            var it = Sword(("rpg_mat", "Iron"), ("rpg_sec", "Silver:5"), ("rpg_deco", "Silver:4,Amber:2,Iron:2"));
            DecorMaterials.ClampDeco(it);
            Assert.Equal("Iron:2,Silver:1", it.m_customData["rpg_deco"]);
            // When nothing survives, the key is removed rather than left empty.
            it.m_customData["rpg_deco"] = "Amber:2";
            DecorMaterials.ClampDeco(it);
            Assert.False(it.m_customData.ContainsKey("rpg_deco"));
            var plain = Sword();
            DecorMaterials.ClampDeco(plain);
            Assert.Empty(plain.m_customData);
            // Quality 0 still gives a budget of 1.
            plain.m_quality = 0;
            Assert.Equal(1, DecorMaterials.Budget(plain));
        }

        [Fact]
        public void ItemViewDecor_spaces_pieces_along_long_axis_alternates_faces_and_clamps_scale()
        {
            // SwordIron's mesh is 0.1 x 1.2 x 0.04: run along y from -0.27 to 0.54, faces on ±x
            // 0.0425 out; cross 0.1, target 0.13, ornaments 0.2 long -> scale 0.65.
            var it = Sword(("rpg_mat", "Silver"), ("rpg_sec", "Iron:5"), ("rpg_deco", "Iron:1,Silver:2"));
            // The pieces come out Silver, Silver, Iron even though rpg_deco lists Iron first, and
            // slots are numbered in that order.
            var d = DecorPlacer.ItemViewDecor(it);
            Assert.Equal(new[] { "Silver", "Silver", "Iron" }, d.Select(x => x.prefab));
            Assert.Equal(new[] { 0, 1, 2 }, d.Select(x => x.slot));
            // Three pieces fill the run at −0.27, the middle 0.135 and 0.54. Faces alternate +x,
            // −x, +x, and each rotation points the piece's up axis out of its face.
            float[] y = { -0.27f, 0.135f, 0.54f }, face = { 1f, -1f, 1f };
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(y[i], d[i].pos.y, 4);
                Assert.Equal(0.0425f * face[i], d[i].pos.x, 4);
                Assert.Equal(0f, d[i].pos.z, 4);
                Vector3 up = Quaternion.Euler(d[i].rot) * Vector3.up;
                Assert.Equal(face[i], up.x, 3);
                Assert.Equal(0.65f, d[i].scale, 4);
            }
            DecorPlacer.ScaleMax.Value = 0.5f;
            Assert.Equal(0.5f, DecorPlacer.ItemViewDecor(it)[0].scale, 4);
            // The 0.65 is first raised to ScaleMin 1, then SizeMult 2 doubles it to 2; multiplying
            // first would give 1.3.
            DecorPlacer.ScaleMin.Value = 1f; DecorPlacer.ScaleMax.Value = 3f; DecorPlacer.SizeMult.Value = 2f;
            Assert.Equal(2f, DecorPlacer.ItemViewDecor(it)[0].scale, 4);
            // A single piece sits at the middle of the run: (−0.27 + 0.54) / 2 = 0.135.
            it.m_customData["rpg_deco"] = "Iron:1";
            Assert.Equal(0.135f, Assert.Single(DecorPlacer.ItemViewDecor(it)).pos.y, 4);
        }
    }
}
