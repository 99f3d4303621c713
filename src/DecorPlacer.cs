/*
 * Computes where each chosen decoration piece sits on a weapon, as ItemDecor entries in the weapon
 * prefab's local space. ItemViewDecor reads the counts from DecorMaterials.GetDeco and orders them
 * by DecorMaterials.Palette. It measures both the weapon and each ornament with LocalBounds, which
 * caches results per prefab name. The weapon's longest extent is the run axis and the larger
 * remaining extent gives the face normal; pieces alternate between the two faces along that
 * normal. Each piece's size is the weapon's cross-section divided by the ornament's largest
 * dimension, then clamped and multiplied using the config entries.
 */
using System.Collections.Generic;
using UnityEngine;
using static ValheimArmory.VgAttach;

namespace ValheimArmory
{
    // Auto-placement for weapon decoration: the chosen bag spread evenly along the
    // weapon's long axis, alternating faces, each piece scaled to a multiple of the
    // weapon's cross-section.
    internal static class DecorPlacer
    {
        // Tunables for decoration items, bound by the plugin. Sizes are multiples of
        // the weapon's cross-section; spans are fractions of its half-length.
        public static BepInEx.Configuration.ConfigEntry<float> SizeTarget;
        public static BepInEx.Configuration.ConfigEntry<float> SizeMult;
        public static BepInEx.Configuration.ConfigEntry<float> ScaleMin;
        public static BepInEx.Configuration.ConfigEntry<float> ScaleMax;
        public static BepInEx.Configuration.ConfigEntry<float> SurfaceOffset;
        public static BepInEx.Configuration.ConfigEntry<float> SpanStart;
        public static BepInEx.Configuration.ConfigEntry<float> SpanEnd;

        /// <summary>
        /// Falls back to def while the entry is null, so placement still works if the settings were
        /// never bound.
        /// </summary>
        private static float Cfg(BepInEx.Configuration.ConfigEntry<float> e, float def) => e != null ? e.Value : def;

        // Placement for an item's decoration — one entry per piece, grouped by material
        // in palette order, alternating faces. scale is the auto-fit multiplier.
        public static List<ItemDecor> ItemViewDecor(ItemDrop.ItemData item)
        {
            var outList = new List<ItemDecor>();
            if (item == null || item.m_dropPrefab == null) return outList;
            var deco = DecorMaterials.GetDeco(item);
            if (deco.Count == 0) return outList;
            // total counts every stored piece and sets the spacing between slots.
            int total = 0; foreach (var kv in deco) total += kv.Value;
            if (total <= 0) return outList;

            var wep = LocalBounds(item.m_dropPrefab.name);
            Vector3 ex = wep.extents;
            // sideAx is the remaining axis index, because the three indices sum to 3 (e.g. la 1
            // and pa 0 give 2).
            int la = LongAxis(ex), pa = PerpAxis(ex, la), sideAx = 3 - la - pa;
            Vector3 nrm = Axis(pa);
            // With center 0, a half-length of 1 and the defaults, pieces run from -0.45 to 0.9
            // along the long axis. offset places them 0.85 of the face half-thickness out from the
            // center.
            float start = wep.center[la] - ex[la] * Cfg(SpanStart, 0.45f);
            float end = wep.center[la] + ex[la] * Cfg(SpanEnd, 0.9f);
            float offset = ex[pa] * Cfg(SurfaceOffset, 0.85f);
            // cross is the full width of the thicker side of the cross-section. target has a floor
            // of 0.02, so a very thin weapon still gets a non-zero size.
            float cross = Mathf.Max(ex[pa], ex[sideAx]) * 2f;
            float target = Mathf.Max(0.02f, cross * Cfg(SizeTarget, 1.3f));
            float mult = Cfg(SizeMult, 1f);
            float scaleMin = Cfg(ScaleMin, 0.05f);
            float scaleMax = Cfg(ScaleMax, 3f);
            int slot = 0;
            foreach (var kv in DecorMaterials.Palette(item))
            {
                if (!deco.TryGetValue(kv.Key, out var cnt) || cnt <= 0) continue;
                float dim = MaxDim(kv.Key);
                // Example: cross 0.1 gives target 0.13, and an ornament 0.5 long gets 0.26, which
                // is inside the 0.05 to 3 clamp; SizeMultiplier is applied after that. A near-zero
                // ornament size uses 0.3 before the multiplier.
                float scale = (dim > 0.001f ? Mathf.Clamp(target / dim, scaleMin, scaleMax) : 0.3f) * mult;
                for (var k = 0; k < cnt; k++, slot++)
                {
                    // slot runs across all materials, so the whole bag is spaced evenly: 4 pieces
                    // get t values of 0, 1/3, 2/3 and 1. A single piece sits mid-run at 0.5.
                    float t = total > 1 ? (float)slot / (total - 1) : 0.5f;
                    // Even slots go on the positive face, odd slots on the negative face.
                    float face = slot % 2 == 0 ? 1f : -1f;
                    Vector3 pos = wep.center;
                    pos[la] = Mathf.Lerp(start, end, t);
                    pos[pa] = wep.center[pa] + offset * face;
                    // Turns the piece's local up direction so it points out of its face.
                    Vector3 rot = Quaternion.FromToRotation(Vector3.up, nrm * face).eulerAngles;
                    outList.Add(new ItemDecor { slot = slot, prefab = kv.Key, variant = 0, pos = pos, rot = rot, scale = scale });
                }
            }
            return outList;
        }

        // Longest AABB dimension of a prefab's geometry.
        private static float MaxDim(string prefab)
        {
            Vector3 size = LocalBounds(prefab).size;
            return Mathf.Max(size.x, Mathf.Max(size.y, size.z));
        }

        // Prefab-local AABB of every mesh outside "attach" children. Memoized; a 0.3m
        // cube when the prefab is unknown.
        private static Bounds LocalBounds(string prefab)
        {
            // On a cache hit, returns the stored bounds. An unknown prefab gets the 0.3 cube
            // without caching, so it is looked up again on the next call.
            if (_bounds.TryGetValue(prefab, out var cached)) return cached;
            var b = new Bounds(Vector3.zero, Vector3.one * 0.3f);
            GameObject src = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            if (src == null) return b;
            bool any = false;
            void Add(Mesh m, Transform t)
            {
                if (m == null || InAttach(t, src.transform)) return;
                foreach (var corner in Corners(m.bounds))
                {
                    // Each mesh's eight box corners are carried through world space into the
                    // root's local space, so child offsets, rotations and scales shape the result.
                    // The first corner replaces the default cube; if no mesh counts, the cube
                    // stays and is cached.
                    Vector3 p = src.transform.InverseTransformPoint(t.TransformPoint(corner));
                    if (!any) { b = new Bounds(p, Vector3.zero); any = true; }
                    else b.Encapsulate(p);
                }
            }
            foreach (var mf in src.GetComponentsInChildren<MeshFilter>(true)) Add(mf.sharedMesh, mf.transform);
            foreach (var smr in src.GetComponentsInChildren<SkinnedMeshRenderer>(true)) Add(smr.sharedMesh, smr.transform);
            _bounds[prefab] = b;
            return b;
        }

        private static bool InAttach(Transform t, Transform root)
        {
            // Checks the transform and its parents, up to but not including the root, so any
            // object under a child named attach is excluded.
            for (var a = t; a != null && a != root; a = a.parent)
                if (a.name == "attach") return true;
            return false;
        }

        private static IEnumerable<Vector3> Corners(Bounds b)
        {
            Vector3 c = b.center, e = b.extents;
            for (int x = -1; x <= 1; x += 2)
                for (int y = -1; y <= 1; y += 2)
                    for (int z = -1; z <= 1; z += 2)
                        yield return c + new Vector3(e.x * x, e.y * y, e.z * z);
        }

        private static int LongAxis(Vector3 e)
        {
            // Ties go to x, then to y.
            if (e.x >= e.y && e.x >= e.z) return 0;
            return e.y >= e.z ? 1 : 2;
        }

        private static int PerpAxis(Vector3 e, int la)
        {
            // These are the two other axes; on a tie, (la + 1) % 3 wins.
            int a = (la + 1) % 3, b = (la + 2) % 3;
            return e[a] >= e[b] ? a : b;
        }

        private static Vector3 Axis(int i)
        {
            switch (i)
            {
                case 0: return Vector3.right;
                case 1: return Vector3.up;
                default: return Vector3.forward;
            }
        }

        private static readonly Dictionary<string, Bounds> _bounds = new Dictionary<string, Bounds>();
    }
}
