/*
 * Checks that loading the plug-in binds its settings under four sections with set defaults, adds
 * Harmony postfixes and a network registration, and that quitting removes those postfixes. It also
 * checks that ranged settings clamp values set in code and values read from a rewritten config
 * file, each test running in TestWorld's fresh folder.
 */
using System.IO;
using System.Linq;
using BepInEx.Bootstrap;
using HarmonyLib;
using UnityEngine;
using ValheimArmory;
using Xunit;

namespace LandeVel.Tests
{
    public class LoadTests : TestWorld
    {
        /// <summary>
        /// True only when the method carries a postfix owned by the plug-in's GUID; a method with
        /// no patch info yields null, which compares false.
        /// </summary>
        private static bool Patched(System.Type t, string method) =>
            Harmony.GetPatchInfo(AccessTools.Method(t, method))?.Postfixes.Any(p => p.owner == CustomiserPlugin.GUID) == true;

        [Fact]
        public void Awake_binds_settings_and_patches_and_OnDestroy_unpatches()
        {
            string cfg = File.ReadAllText(W.Plugin.Config.ConfigFilePath);
            foreach (var section in new[] { "[Cosmetics]", "[HUD]", "[Decorations]", "[Loadout]" }) Assert.Contains(section, cfg);
            Assert.Equal(1.3f, DecorPlacer.SizeTarget.Value);
            Assert.Equal(new Vector2(330f, -60f), CustomiserPlugin.ColorPanelPos.Value);
            Assert.Equal(KeyCode.V, ArmorDecor.OpenKey.Value.MainKey);
            Assert.True(Patched(typeof(ItemDrop.ItemData), "GetWeight"));
            Assert.True(Patched(typeof(VisEquipment), "UpdateEquipmentVisuals"));
            Assert.Contains(VgNet.Registered, r => r.guid == CustomiserPlugin.GUID);

            // Quitting destroys the plug-in, whose teardown must take its postfixes off.
            W.Quit();
            Assert.False(Patched(typeof(ItemDrop.ItemData), "GetWeight"));
            Assert.False(Patched(typeof(VisEquipment), "UpdateEquipmentVisuals"));
        }

        [Fact]
        public void Ranges_clamp_values_set_and_read_from_the_file()
        {
            DecorPlacer.SizeTarget.Value = 10f;
            // 10 lies above the setting's range, so the stored value becomes 4.
            Assert.Equal(4f, DecorPlacer.SizeTarget.Value);
            W.Quit();
            // The file is written after quitting so the next load reads 7 from disk.
            File.WriteAllText(Path.Combine(Dir, CustomiserPlugin.GUID + ".cfg"), "[Decorations]\nSpanEnd = 7\n");
            W.Load();
            // The out-of-range 7 from the file comes back as 1.
            Assert.Equal(1f, DecorPlacer.SpanEnd.Value);
        }
    }
}
