/*
 * Recolours the local player's equipped pieces through per-renderer MaterialPropertyBlocks, with
 * the tints kept in a config string keyed by slot and material index. RefreshTargets reads the
 * VisEquipment slot fields through Traverse and builds one target per material slot. ApplyLocalNow
 * rebuilds that list and writes each stored tint onto its target. Set, Clear and ClearAll edit the
 * lazily loaded tint map, save it back to config, and reapply or reset the pieces. Tick reapplies
 * at most every half second, and a postfix on UpdateEquipmentVisuals reapplies after the game
 * rebuilds the local player's visuals.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using HarmonyLib;

namespace ValheimArmory
{
    /// <summary>Texture-preserving per-piece recolour. Applied via
    /// MaterialPropertyBlock, so the original albedo/normal/specular maps are
    /// never touched — only the tint multiplies them. Because VisEquipment
    /// rebuilds its sets wholesale, the pass is re-applied after every
    /// UpdateEquipmentVisuals plus a light rescan pulse.</summary>
    public struct TintData
    {
        public Color color;
        public float metallic;     // -1 = leave material value alone
        public float smoothness;   // -1 = leave material value alone
        public Color glow;
        public float glowIntensity;
        /// <summary>
        /// Neutral values: a white tint, -1 for metallic and smoothness so that ApplyTarget skips
        /// them, and black glow at zero intensity so the emission written is black.
        /// </summary>
        public static TintData Default => new TintData { color = Color.white, metallic = -1f, smoothness = -1f, glow = Color.black, glowIntensity = 0f };
    }

    [HarmonyPatch]
    public static class GearTintPatch
    {
        private static readonly int ColorID = Shader.PropertyToID("_Color");
        private static readonly int EmissionID = Shader.PropertyToID("_EmissionColor");
        /// <summary>
        /// Every listed name is written, so whichever one the material's shader reads picks up the
        /// value.
        /// </summary>
        private static readonly int[] MetallicIDs = { Shader.PropertyToID("_Metallic"), Shader.PropertyToID("_MetalGloss") };
        private static readonly int[] SmoothIDs = { Shader.PropertyToID("_Glossiness"), Shader.PropertyToID("_Smoothness"), Shader.PropertyToID("_SmoothnessScale") };
        /// <summary>
        /// One block is reused for every renderer. ApplyTarget first reads the renderer's current
        /// block into it, and ResetTarget clears it before use.
        /// </summary>
        private static MaterialPropertyBlock _mpb;
        private static float _last;
        private static Dictionary<string, TintData> _tints;
        /// <summary>
        /// Rebuilt in place by RefreshTargets and returned by reference, so a caller's list changes
        /// on the next refresh. ResetTarget acts on whatever the list held last.
        /// </summary>
        private static readonly List<TintTarget> _targets = new List<TintTarget>();

        /// <summary>
        /// Loads from config on first use; Load always leaves a non-null map, even when the config
        /// is empty.
        /// </summary>
        private static Dictionary<string, TintData> Tints { get { if (_tints == null) Load(); return _tints; } }

        public static bool Has(string key) { return Tints.ContainsKey(key); }
        public static TintData Get(string key) { return Tints.TryGetValue(key, out var t) ? t : TintData.Default; }

        public static void Set(string key, TintData d)
        {
            Tints[key] = d;
            // Storing a tint switches the feature on, because ApplyLocalNow would otherwise return
            // without applying it.
            if (CustomiserPlugin.EnableGearTint.Value == false) CustomiserPlugin.EnableGearTint.Value = true;
            Save();
            ApplyLocalNow();
        }
        public static void Clear(string key)
        {
            if (!Tints.Remove(key)) return;
            Save();
            ResetTarget(key);
            ApplyLocalNow();
        }
        public static void ClearAll()
        {
            // The keys are copied before clearing so their targets can still be reset. Nothing is
            // reapplied afterwards, since no tints remain.
            var keys = new List<string>(Tints.Keys);
            Tints.Clear();
            Save();
            foreach (var k in keys) ResetTarget(k);
        }

        // VisEquipment fields holding the visual set. Every material slot gets
        // the key "SlotField#i", where i counts the material slots across the
        // slot's renderers, so a tint stays with the slot whatever piece is
        // equipped there and multi-part items can be tinted part by part.
        private static readonly (string field, string label, bool isList)[] Slots =
        {
            ("m_helmetItemInstance", "Helmet", false),
            ("m_chestItemInstances", "Chest", true),
            ("m_legItemInstances", "Legs", true),
            ("m_shoulderItemInstances", "Cape", true),
            ("m_utilityItemInstances", "Utility", true),
            ("m_rightItemInstance", "Right hand", false),
            ("m_leftItemInstance", "Left hand", false),
            ("m_rightBackItemInstance", "Back (R)", false),
            ("m_leftBackItemInstance", "Back (L)", false),
        };

        public static List<TintTarget> RefreshTargets()
        {
            _targets.Clear();
            var p = Player.m_localPlayer;
            if (p == null) return _targets;
            var ve = p.GetComponentInChildren<VisEquipment>();
            if (ve == null) return _targets;
            var vt = Traverse.Create(ve);
            foreach (var s in Slots)
            {
                // List slots hold several objects, and each one is added in order so their keys
                // continue from one another.
                var v = vt.Field(s.field).GetValue();
                if (s.isList)
                {
                    if (v is System.Collections.IEnumerable en)
                        foreach (var o in en) AddGo(o as GameObject, s.field, s.label);
                }
                else AddGo(v as GameObject, s.field, s.label);
            }
            return _targets;
        }

        public static void ApplyLocalNow()
        {
            if (!CustomiserPlugin.Active || CustomiserPlugin.EnableGearTint.Value == false) return;
            RefreshTargets();
            foreach (var t in _targets)
                if (Tints.TryGetValue(t.key, out var d)) ApplyTarget(t, d);
        }

        private static void AddGo(GameObject go, string slotField, string slotLabel)
        {
            if (go == null) return;
            // Inactive children are included, so hidden parts still get keys and the numbering
            // stays the same when they are shown or hidden.
            var rs = go.GetComponentsInChildren<Renderer>(true);
            // Counting goes on from the slot's earlier objects, so each part keeps its own key.
            int idx = _targets.Count(t => t.key.StartsWith(slotField + "#", StringComparison.Ordinal));
            foreach (var r in rs)
            {
                int n = r.sharedMaterials != null ? r.sharedMaterials.Length : 1;
                for (int i = 0; i < n; i++)
                {
                    // Example: a chest list whose first object has one renderer with two
                    // materials, and whose second has one renderer with one material, gives
                    // m_chestItemInstances#0, #1 and #2, labelled Chest, Chest · part 2 and Chest
                    // · part 3.
                    _targets.Add(new TintTarget
                    {
                        key = slotField + "#" + idx,
                        label = slotLabel + (idx > 0 ? "  · part " + (idx + 1) : ""),
                        renderer = r, matIndex = i
                    });
                    idx++;
                }
            }
        }

        private static void ApplyTarget(TintTarget tt, TintData d)
        {
            if (tt.renderer == null) return;
            if (_mpb == null) _mpb = new MaterialPropertyBlock();
            // Reading the existing block first keeps other properties already set on that material
            // slot; only the ones below are overwritten.
            tt.renderer.GetPropertyBlock(_mpb, tt.matIndex);
            _mpb.SetColor(ColorID, d.color);
            if (d.metallic >= 0f) foreach (int id in MetallicIDs) _mpb.SetFloat(id, d.metallic);
            if (d.smoothness >= 0f) foreach (int id in SmoothIDs) _mpb.SetFloat(id, d.smoothness);
            // A negative intensity counts as zero, which gives black emission.
            _mpb.SetColor(EmissionID, d.glow * Mathf.Max(0f, d.glowIntensity));
            tt.renderer.SetPropertyBlock(_mpb, tt.matIndex);
        }

        private static void ResetTarget(string key)
        {
            foreach (var t in _targets)
            {
                if (t.key != key || t.renderer == null) continue;
                if (_mpb == null) _mpb = new MaterialPropertyBlock();
                // The block is cleared and only _Color is set back to white, so any metallic,
                // smoothness and emission overrides are dropped too.
                _mpb.Clear();
                _mpb.SetColor(ColorID, Color.white);
                t.renderer.SetPropertyBlock(_mpb, t.matIndex);
            }
        }

        private static void Load()
        {
            _tints = new Dictionary<string, TintData>();
            string raw = CustomiserPlugin.GearTintData?.Value;
            if (string.IsNullOrEmpty(raw)) return;
            // Entries take the form
            // key=r,g,b,metallic,smoothness[,glowR,glowG,glowB,glowIntensity] and are separated by
            // ';'. Empty entries and entries with no key are skipped.
            foreach (var entry in raw.Split(';'))
            {
                if (string.IsNullOrEmpty(entry)) continue;
                int i = entry.IndexOf('=');
                if (i <= 0) continue;
                var key = entry.Substring(0, i);
                var f = entry.Substring(i + 1).Split(',');
                // An entry with fewer than five fields is dropped, and one with five to eight
                // fields gets no glow.
                if (f.Length < 5) continue;
                var d = new TintData
                {
                    color = new Color(Mathf.Clamp01(F(f[0])), Mathf.Clamp01(F(f[1])), Mathf.Clamp01(F(f[2])), 1f),
                    metallic = F(f[3]), smoothness = F(f[4]), glow = Color.black, glowIntensity = 0f
                };
                if (f.Length >= 9)
                {
                    d.glow = new Color(Mathf.Clamp01(F(f[5])), Mathf.Clamp01(F(f[6])), Mathf.Clamp01(F(f[7])), 1f);
                    d.glowIntensity = Mathf.Max(0f, F(f[8]));
                }
                _tints[key] = d;
            }
        }

        private static void Save()
        {
            var sb = new StringBuilder();
            foreach (var kv in Tints)
            {
                var d = kv.Value;
                // All nine fields are always written, so Load reads the glow back as well.
                sb.Append(kv.Key).Append('=')
                  .Append(S(d.color.r)).Append(',').Append(S(d.color.g)).Append(',').Append(S(d.color.b)).Append(',')
                  .Append(S(d.metallic)).Append(',').Append(S(d.smoothness)).Append(',')
                  .Append(S(d.glow.r)).Append(',').Append(S(d.glow.g)).Append(',').Append(S(d.glow.b)).Append(',')
                  .Append(S(d.glowIntensity)).Append(';');
            }
            if (CustomiserPlugin.GearTintData != null) CustomiserPlugin.GearTintData.Value = sb.ToString();
        }

        private static float F(string s) { return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var v) ? v : -1f; }
        /// <summary>
        /// Uses the invariant culture with up to three decimals, so 0.12345 becomes "0.123" and 1
        /// becomes "1", and F parses the text back in any locale.
        /// </summary>
        private static string S(float f) { return f.ToString("0.###", CultureInfo.InvariantCulture); }

        // ---------------------------------------------------------------- events

        public static void Tick()
        {
            if (!CustomiserPlugin.Active || CustomiserPlugin.EnableGearTint.Value == false) return;
            // Example: after a pass at 10.0 s, a call at 10.3 s returns and a call at 10.5 s runs
            // and becomes the new mark. Unscaled time keeps this pace even when game time is
            // slowed.
            if (Time.unscaledTime - _last < 0.5f) return;
            _last = Time.unscaledTime;
            ApplyLocalNow();
        }

        [HarmonyPatch(typeof(VisEquipment), "UpdateEquipmentVisuals")]
        [HarmonyPostfix]
        private static void Postfix(VisEquipment __instance)
        {
            if (!CustomiserPlugin.Active || CustomiserPlugin.EnableGearTint.Value == false) return;
            if (__instance == null) return;
            // Other players' VisEquipment also runs this method, but only the local player's
            // rebuild triggers a pass, because only that player's pieces are targets.
            if (__instance.GetComponentInParent<Player>() != Player.m_localPlayer) return;
            ApplyLocalNow();
        }
    }
}
