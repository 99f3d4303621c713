// Stand-in for the core plug-in this one hard-depends on (com.jdoe.renvitrocore), in namespace
// ValheimArmory: CorePlugin (its Active flag; its Update runs the tab tick), VgConfig (binding that
// carries a value over from an older .cfg file), VgAttach with AttachSpec (spawning item copies on a
// character's bones), VgNet (the registered plug-ins) and WinPos (window resets).
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace ValheimArmory
{
    [BepInPlugin(GUID, "RenvitroCore", "1.0.0")]
    public class CorePlugin : BaseUnityPlugin
    {
        public const string GUID = "com.jdoe.renvitrocore";
        // True while the core runs; the plug-ins built on it stay idle otherwise.
        public static bool Active { get; set; }

        private void Awake() { Active = true; }
        private void Update() { RpgTabs.Tick(); }
        private void OnDestroy() { Active = false; }
    }

    public static class VgConfig
    {
        public static ConfigEntry<T> Bind<T>(ConfigFile cfg, string section, string key, T def, string desc, string legacyCfg) =>
            Bind(cfg, section, key, def, new ConfigDescription(desc), legacyCfg);

        // Binds in cfg; a setting this file has never held takes the value the older file has for it.
        public static ConfigEntry<T> Bind<T>(ConfigFile cfg, string section, string key, T def, ConfigDescription desc, string legacyCfg)
        {
            bool fresh = !cfg.HasUnboundValue(section, key);
            var entry = cfg.Bind(section, key, def, desc);
            if (!fresh || string.IsNullOrEmpty(legacyCfg)) return entry;
            string old = ConfigFile.ReadRawValue(Path.Combine(Path.GetDirectoryName(cfg.ConfigFilePath), legacyCfg), section, key);
            if (old == null) return entry;
            entry.SetSerializedValue(old);
            return entry;
        }
    }

    // One decoration worn by the local player, as the core sends it to other players.
    public sealed class AttachSpec
    {
        public char kind;
        public string prefab;
        public int variant;
        public string bone;
        public Vector3 pos, rot;
        public float scale = 1f;
    }

    public static class VgAttach
    {
        // One decoration placed on an item, in the item prefab's local space (rot in Euler degrees).
        public sealed class ItemDecor
        {
            public int slot;
            public string prefab;
            public int variant;
            public Vector3 pos, rot;
            public float scale = 1f;
        }

        // Each plug-in's list of what the local player wears; the core reads them all.
        public static readonly List<Func<List<AttachSpec>>> SpecSources = new List<Func<List<AttachSpec>>>();

        public static List<AttachSpec> CollectSpecs()
        {
            var all = new List<AttachSpec>();
            foreach (var src in SpecSources) { var l = src(); if (l != null) all.AddRange(l); }
            return all;
        }

        // The character's bone names, in skeleton order.
        public static List<string> BoneNames(VisEquipment vis)
        {
            var names = new List<string>();
            if (vis == null || vis.m_bodyModel == null) return names;
            foreach (var b in vis.m_bodyModel.bones) if (b != null) names.Add(b.name);
            return names;
        }

        // "(pelvis)" is the first bone, "(equip:helmet|rightHand|leftHand)" the item attach points,
        // anything else a bone by name.
        private static Transform FindBone(VisEquipment vis, string bone)
        {
            if (vis == null || vis.m_bodyModel == null) return null;
            switch (bone)
            {
                case "(pelvis)": return vis.m_bodyModel.bones.Length > 0 ? vis.m_bodyModel.bones[0] : null;
                case "(equip:helmet)": return vis.m_helmet;
                case "(equip:rightHand)": return vis.m_rightHand;
                case "(equip:leftHand)": return vis.m_leftHand;
            }
            foreach (var b in vis.m_bodyModel.bones) if (b != null && b.name == bone) return b;
            return null;
        }

        // A copy of the item prefab on the bone at the local pose; null for an unknown prefab or bone.
        public static GameObject SpawnAttached(VisEquipment vis, string prefab, int variant, string bone, Vector3 pos, Vector3 rot, float scale)
        {
            GameObject src = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            Transform parent = FindBone(vis, bone);
            if (src == null || parent == null) return null;
            GameObject go = UnityEngine.Object.Instantiate(src, parent);
            foreach (var drop in go.GetComponentsInChildren<ItemDrop>(true)) UnityEngine.Object.Destroy(drop);
            go.transform.localPosition = pos;
            go.transform.localRotation = Quaternion.Euler(rot);
            go.transform.localScale = new Vector3(scale, scale, scale);
            return go;
        }
    }

    public static class VgNet
    {
        public sealed class Registration { public string guid, name, version; public int protocol; public bool required; }
        public static readonly List<Registration> Registered = new List<Registration>();

        public static void Register(string guid, string name, string version, int protocol, bool required) =>
            Registered.Add(new Registration { guid = guid, name = name, version = version, protocol = protocol, required = required });
    }

    public static class WinPos
    {
        // Run by the core's "reset windows" command.
        public static readonly List<Action> Resets = new List<Action>();
        public static void ResetAll() { foreach (var r in Resets.ToArray()) r(); }
    }
}
