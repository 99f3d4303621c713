/*
 * Turns a weapon's crafting materials into a decoration palette and stores the player's chosen
 * ornament counts in the item's custom data. Manifest reads the materials saved on the item under
 * rpg_mat, rpg_base, rpg_sec and rpg_slots, and falls back to the item's recipe when they are
 * absent. Palette filters that list through IsEligible and caps it. The chosen counts live as one
 * "prefab:count" string under rpg_deco: GetDeco reads it, and SetDecoCount and ClampDeco rewrite
 * it. Only ClampDeco checks the stored counts against Palette and Budget.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ValheimArmory
{
    // Material-driven weapon-decoration helper. A weapon's crafting materials form
    // the palette of ornaments it can carry; the player chooses how many of each to
    // place, within the item's budget. Math only — the placement system takes the
    // resulting bag and spreads it evenly along the blade.
    internal static class DecorMaterials
    {
        // Cap on pieces of one material, and on distinct materials in the palette.
        public const int MaxPerMaterial = 6;
        public const int MaxMaterials = 6;

        // Anything crafted with these (furs, hides, wood, nails, mats…) is never a
        // weapon ornament, so it is never offered.
        private static readonly HashSet<string> Blocked = new HashSet<string>
        {
            "LeatherScraps","DeerHide","TrollHide","WolfPelt","LoxPelt","BearHide",
            "AsksvinHide","ScaleHide","Wood","FineWood","Resin","LinenThread","Flax",
            "Tar","BronzeNails","IronNails","JuteRed","JuteBlue","Bloodbag","Entrails",
            "Coal"
        };

        /// <summary>
        /// Rejects null or empty names, anything in Blocked, and any name that starts with VA_U_
        /// (an ordinal, case-sensitive match).
        /// </summary>
        public static bool IsEligible(string prefab) =>
            !string.IsNullOrEmpty(prefab) && !Blocked.Contains(prefab)
            && !prefab.StartsWith("VA_U_", StringComparison.Ordinal);   // never our special items

        // The weapon's crafting materials as saved at craft time: primary, then the
        // secondaries, then slot materials. Items with no saved manifest use their recipe.
        public static List<KeyValuePair<string, int>> Manifest(ItemDrop.ItemData item)
        {
            // amt sums the amount for each prefab, and order keeps the first-seen order, because
            // dictionary enumeration order is not guaranteed.
            var amt = new Dictionary<string, int>();
            var order = new List<string>();
            var list = new List<KeyValuePair<string, int>>();
            if (item == null) return list;

            if (item.m_customData != null && item.m_customData.ContainsKey("rpg_mat"))
            {
                var d = item.m_customData;
                d.TryGetValue("rpg_mat", out var mat);
                // A missing or non-numeric rpg_base counts the primary as 8. Example: rpg_mat
                // "Iron", no rpg_base, rpg_sec "Silver:4,Iron:2" and rpg_slots "Silver,Amber" give
                // Iron 10, Silver 5 and Amber 1, in that order.
                int baseAmt = (d.TryGetValue("rpg_base", out var baStr) && int.TryParse(baStr, out var ba)) ? ba : 8;
                Add(mat, baseAmt, order, amt);
                if (d.TryGetValue("rpg_sec", out var sec) && !string.IsNullOrEmpty(sec))
                    foreach (var part in sec.Split(','))
                    {
                        var kv = part.Split(':');
                        // Entries that are not exactly name:number are skipped. A name seen before
                        // adds to its total instead of adding a new row.
                        if (kv.Length == 2 && int.TryParse(kv[1], out var n)) Add(kv[0], n, order, amt);
                    }
                if (d.TryGetValue("rpg_slots", out var slots) && !string.IsNullOrEmpty(slots))
                    foreach (var p in slots.Split(',')) Add(p, 1, order, amt);
            }
            else
            {
                // Vanilla weapon: its crafting recipe IS the material manifest.
                var rec = ObjectDB.instance != null ? ObjectDB.instance.GetRecipe(item) : null;
                // The recipe lookup needs ObjectDB; without it, or without a recipe, the manifest
                // comes back empty. Each requirement adds its item's prefab name with an amount of
                // at least 1. A null requirement passes a null name, which Add drops.
                if (rec != null && rec.m_resources != null)
                    foreach (var r in rec.m_resources)
                        Add(r?.m_resItem != null ? r.m_resItem.gameObject.name : null, r != null ? Mathf.Max(1, r.m_amount) : 0, order, amt);
            }
            // Builds the result in first-seen order, with the summed amounts.
            foreach (var p in order) list.Add(new KeyValuePair<string, int>(p, amt[p]));
            return list;
        }

        // Accumulate a material's amount, remembering first-seen order.
        private static void Add(string prefab, int n, List<string> order, Dictionary<string, int> amt)
        {
            // Ignores empty names and non-positive amounts, so a missing rpg_mat or a broken
            // recipe entry adds no row.
            if (string.IsNullOrEmpty(prefab) || n <= 0) return;
            // A name is appended to order only the first time; later calls only raise its total.
            if (!amt.ContainsKey(prefab)) order.Add(prefab);
            amt[prefab] = (amt.TryGetValue(prefab, out var had) ? had : 0) + n;
        }

        // The decoration palette: the manifest (minus never-decor materials), each
        // count capped at MaxPerMaterial.
        public static List<KeyValuePair<string, int>> Palette(ItemDrop.ItemData item)
        {
            var pal = new List<KeyValuePair<string, int>>();
            foreach (var kv in Manifest(item))
            {
                if (!IsEligible(kv.Key)) continue;
                // Example: Iron 10 in the manifest is offered up to 6. Blocked materials are
                // skipped before this point, so they do not use up any of the MaxMaterials slots.
                pal.Add(new KeyValuePair<string, int>(kv.Key, Mathf.Min(kv.Value, MaxPerMaterial)));
                if (pal.Count >= MaxMaterials) break;       // at most MaxMaterials variants
            }
            return pal;
        }

        // "Prefab:count,..." from/to the item's custom data.
        public static Dictionary<string, int> GetDeco(ItemDrop.ItemData item)
        {
            var d = new Dictionary<string, int>();
            string s;
            if (item != null && item.m_customData != null && item.m_customData.TryGetValue("rpg_deco", out s)
                && !string.IsNullOrEmpty(s))
                foreach (var part in s.Split(','))
                {
                    var kv = part.Split(':');
                    // Example: "Iron:2,Bad,Silver:x,Amber:0" yields only Iron 2. A repeated name
                    // keeps its last valid count.
                    if (kv.Length == 2 && int.TryParse(kv[1], out var n) && n > 0) d[kv[0]] = n;
                }
            return d;
        }

        public static int DecoTotal(ItemDrop.ItemData item)
        {
            int t = 0;
            // Sums only the entries GetDeco accepted, so an item with no deco gives 0.
            foreach (var kv in GetDeco(item)) t += kv.Value;
            return t;
        }

        // Decoration pieces per item = the item's quality (at least one).
        public static int Budget(ItemDrop.ItemData item) =>
            item == null ? 0 : Mathf.Max(1, item.m_quality);

        // Set one material's count (0 removes it); an empty composition clears the
        // item's deco entirely.
        public static void SetDecoCount(ItemDrop.ItemData item, string mat, int count)
        {
            // Stores nothing for a null item, missing custom data or an empty material name.
            if (item == null || item.m_customData == null || string.IsNullOrEmpty(mat)) return;
            // The string is rebuilt from the parsed map, so any malformed parts of the old value
            // are dropped on every write. Counts are not checked against the palette or the budget
            // here.
            var d = GetDeco(item);
            if (count <= 0) d.Remove(mat);
            else d[mat] = count;
            // Removing the key, rather than storing an empty string, leaves the item as if it had
            // never been decorated.
            if (d.Count == 0) { item.m_customData.Remove("rpg_deco"); return; }
            var parts = new List<string>();
            foreach (var kv in d) parts.Add(kv.Key + ":" + kv.Value);
            item.m_customData["rpg_deco"] = string.Join(",", parts);
        }

        // Enforce caps on the stored composition: palette order, per-material caps, Budget.
        public static void ClampDeco(ItemDrop.ItemData item)
        {
            // Items without rpg_deco are left untouched.
            if (item == null || item.m_customData == null || !item.m_customData.ContainsKey("rpg_deco")) return;
            var raw = GetDeco(item);
            int budget = Budget(item);
            int left = budget;
            var parts = new List<string>();
            // Walks the palette, not the stored map, so the result follows palette order and drops
            // materials that are no longer in the palette. Each count is limited first by the
            // material's cap and then by the budget still left, so earlier materials claim the
            // budget first. Example: quality 3, palette Iron 6 and Silver 5, stored
            // "Silver:4,Iron:2" becomes "Iron:2,Silver:1".
            foreach (var e in Palette(item))
            {
                raw.TryGetValue(e.Key, out var v);
                v = Mathf.Min(v, e.Value); v = Mathf.Min(v, left);
                if (v <= 0) continue;
                left -= v; parts.Add(e.Key + ":" + v);
            }
            // If every count clamps to zero, the key is removed, as in SetDecoCount.
            if (parts.Count == 0) item.m_customData.Remove("rpg_deco"); else item.m_customData["rpg_deco"] = string.Join(",", parts);
        }
    }
}
