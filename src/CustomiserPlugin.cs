/*
 * Plugin entry point that binds the cosmetic, HUD and decoration settings, applies this assembly's
 * Harmony patches and hooks its features into shared services. Awake does all setup in one pass:
 * config entries first, filling DecorPlacer's static tunables, then patches, then ArmorDecor and
 * CustomizeTab setup, the spec-source and window-reset registrations, the link to the older armory
 * plugin, and network registration. Per-frame work in Update and OnGUI runs only while
 * CorePlugin.Active is true. RunDiagnostic answers the "manifest" key from DecorMaterials.
 * OnDestroy removes the patches applied under this plugin's Harmony ID.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using static ValheimArmory.VgAttach;

namespace ValheimArmory
{
    /// <summary>
    /// The hard dependency keeps BepInEx from loading this plugin without the core plugin. The soft
    /// dependency makes the older armory plugin, when installed, load first, so its Awake has run
    /// before PointLegacy replaces its entries.
    /// </summary>
    [BepInPlugin(GUID, Name, Version)]
    [BepInDependency("com.jdoe.renvitrocore", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.jdoe.valheimarmory", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInProcess("valheim.exe")]
    public class CustomiserPlugin : BaseUnityPlugin
    {
        public const string GUID = "com.jdoe.landevel";
        public const string Name = "LandeVel";
        public const string Version = "0.1.0";

        /// <summary>
        /// Passed to every binding as the older plugin's config file name.
        /// </summary>
        internal const string LegacyCfg = "com.jdoe.valheimarmory.cfg";

        internal static ManualLogSource Log;
        internal static Harmony HarmonyInstance;
        internal static ConfigEntry<bool> EnableGearTint;
        internal static ConfigEntry<bool> ColorMinimized;
        internal static ConfigEntry<string> GearTintData;
        internal static ConfigEntry<Vector2> ColorPanelPos;

        /// <summary>
        /// While this is false, Update and OnGUI return at once.
        /// </summary>
        internal static bool Active => CorePlugin.Active;

        private void Awake()
        {
            Log = Logger;
            // Each setting is bound through VgConfig with this plugin's Config and the older file
            // name. The two GearTint entries are later handed to the older plugin.
            EnableGearTint = VgConfig.Bind(Config, "Cosmetics", "EnableGearTint", false, "Apply saved per-part gear colors.", LegacyCfg);
            GearTintData = VgConfig.Bind(Config, "Cosmetics", "GearTintData", "", "Saved per-part gear colors.", LegacyCfg);
            ColorPanelPos = VgConfig.Bind(Config, "HUD", "ColorPanelPosition", new Vector2(330f, -60f),
                "Position of the in-game gear-color picker (anchored screen top-center). Drag it to move (saved here).", LegacyCfg);
            ColorMinimized = VgConfig.Bind(Config, "HUD", "ColorMinimized", false, "Gear Colors panel collapsed to its title bar.", LegacyCfg);

            // Decoration tunables go straight into DecorPlacer's static fields.
            // AcceptableValueRange keeps each value within its stated limits, e.g. SizeTarget
            // between 0.2 and 4.
            DecorPlacer.SizeTarget = VgConfig.Bind(Config, "Decorations", "SizeTarget", 1.3f,
                new ConfigDescription("Decoration size as a multiple of the weapon's cross-section (bigger = chunkier ornaments).",
                    new AcceptableValueRange<float>(0.2f, 4f)), LegacyCfg);
            DecorPlacer.SizeMult = VgConfig.Bind(Config, "Decorations", "SizeMultiplier", 1f,
                new ConfigDescription("Global multiplier on every decoration's size (quick all-over tuning, applied after the clamp).",
                    new AcceptableValueRange<float>(0.1f, 5f)), LegacyCfg);
            DecorPlacer.ScaleMin = VgConfig.Bind(Config, "Decorations", "ScaleClampMin", 0.05f,
                new ConfigDescription("Lower clamp on a decoration's auto-scale.",
                    new AcceptableValueRange<float>(0.01f, 1f)), LegacyCfg);
            DecorPlacer.ScaleMax = VgConfig.Bind(Config, "Decorations", "ScaleClampMax", 3f,
                new ConfigDescription("Upper clamp on a decoration's auto-scale (lower this if small materials look stretched/oversized).",
                    new AcceptableValueRange<float>(0.5f, 8f)), LegacyCfg);
            DecorPlacer.SurfaceOffset = VgConfig.Bind(Config, "Decorations", "SurfaceOffset", 0.85f,
                new ConfigDescription("How far onto the surface decorations sit (1 = at the edge; lower sinks them in, higher floats them out).",
                    new AcceptableValueRange<float>(0.2f, 1.5f)), LegacyCfg);
            // DecorPlacer.ItemViewDecor multiplies SpanStart and SpanEnd by the weapon's
            // half-length on either side of its center.
            DecorPlacer.SpanStart = VgConfig.Bind(Config, "Decorations", "SpanStart", 0.45f,
                new ConfigDescription("Start of the decoration run along the blade, as a fraction of half-length past the handle end.",
                    new AcceptableValueRange<float>(0f, 1f)), LegacyCfg);
            DecorPlacer.SpanEnd = VgConfig.Bind(Config, "Decorations", "SpanEnd", 0.9f,
                new ConfigDescription("End of the decoration run along the blade, as a fraction of half-length toward the tip.",
                    new AcceptableValueRange<float>(0f, 1f)), LegacyCfg);

            HarmonyInstance = new Harmony(GUID);
            // Each type in the assembly goes through its own class processor inside its own try,
            // so a failing patch class is logged and the rest still get patched.
            foreach (var type in typeof(CustomiserPlugin).Assembly.GetTypes())
            {
                try { HarmonyInstance.CreateClassProcessor(type).Patch(); }
                catch (Exception e) { Log.LogError("Patch " + type.Name + " failed: " + e.Message); }
            }

            ArmorDecor.Init(HarmonyInstance, Config);
            CustomizeTab.Init(HarmonyInstance);
            // The lambda reads ArmorDecor.LocalSpecs on each call, so the source returns the
            // current value rather than a snapshot taken here.
            VgAttach.SpecSources.Add(new Func<List<AttachSpec>>(() => ArmorDecor.LocalSpecs));
            // A window reset puts the colour picker back at its default position.
            WinPos.Resets.Add(() => ColorPanelPos.Value = (Vector2)ColorPanelPos.DefaultValue);

            // The legacy link runs only when the older armory plugin is actually loaded.
            if (BepInEx.Bootstrap.Chainloader.PluginInfos.ContainsKey("com.jdoe.valheimarmory"))
                ArmoryShim.PointLegacy();

            VgNet.Register(GUID, Name, Version, 1, false);
            Log.LogInfo(Name + " v" + Version + " loaded.");
        }

        // "manifest": the equipped weapon's crafting materials, palette and budget.
        public static bool RunDiagnostic(string key, string[] args, Action<string> write)
        {
            // Returns false for any other key, leaving it unhandled. Returns true once "manifest"
            // is handled, even when only the equip hint is written.
            if (key != "manifest") return false;
            var player = Player.m_localPlayer;
            var item = player != null ? player.GetCurrentWeapon() : null;
            if (item == null)
            {
                write("[Customiser] Equip a weapon first.");
                return true;
            }
            var sb = new StringBuilder();
            sb.Append("[Customiser] ").Append(item.m_dropPrefab != null ? item.m_dropPrefab.name : "item")
              .Append(" (Q").Append(item.m_quality).Append(") crafting materials:");
            // Lists every manifest material and marks the blocked ones, then lists the capped
            // palette. The budget line prints the item's raw quality.
            foreach (var kv in DecorMaterials.Manifest(item))
                sb.Append("\n   ").Append(kv.Key).Append(" x").Append(kv.Value)
                  .Append(DecorMaterials.IsEligible(kv.Key) ? "" : "  (blocked from decor)");
            var palette = DecorMaterials.Palette(item);
            sb.Append("\n  Decoration palette (eligible, capped at ").Append(DecorMaterials.MaxMaterials).Append("): ");
            if (palette.Count == 0) sb.Append("(none)");
            else
                foreach (var kv in palette)
                    sb.Append(kv.Key).Append(" up to ").Append(kv.Value).Append(" . ");
            sb.Append("\n  Total budget = quality = ").Append(item.m_quality).Append(" decoration(s).");
            write(sb.ToString());
            return true;
        }

        private void Update()
        {
            if (!Active) return;
            GearTintPatch.Tick();
            ArmorDecor.HandleInput();
            ArmorDecor.Tick();
        }

        private void OnGUI()
        {
            if (!Active) return;
            ArmorDecor.OnGui();
        }

        private void OnDestroy()
        {
            // The null-conditional makes teardown do nothing if Harmony was never created.
            HarmonyInstance?.UnpatchSelf();
        }
    }

    // Points the older armory plugin's gear-colour settings at this plugin's entries.
    internal static class ArmoryShim
    {
        internal static void PointLegacy()
        {
            try
            {
                // The fields are set as statics (null target), so the older plugin's code reads
                // and writes these same ConfigEntry objects. A missing field is skipped by the ?.
                // operator.
                var type = AccessTools.TypeByName("ValheimArmory.ArmoryPlugin");
                AccessTools.Field(type, "EnableGearTint")?.SetValue(null, CustomiserPlugin.EnableGearTint);
                AccessTools.Field(type, "GearTintData")?.SetValue(null, CustomiserPlugin.GearTintData);
            }
            catch (Exception e)
            {
                // Any reflection failure is only logged as a warning, so Awake carries on with the
                // rest of its setup.
                CustomiserPlugin.Log.LogWarning("[split] legacy gear-colour link: " + e.Message);
            }
        }
    }
}
