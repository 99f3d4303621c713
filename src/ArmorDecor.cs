/*
 * Lets a player attach items as visual decorations to a weapon, armour piece or shield, and keeps
 * them on that item. The Decorate key (HandleInput → SetEditItem) loads the hovered item's 2x2
 * container into a working Inventory and its four quadrant offsets into _xf. The editor calls
 * change those, and SaveEdit writes both back into the item's customData: a base64 package plus a
 * '|'-joined offset string. Tick throttles RenderTick, which spawns or moves attached objects for
 * the edited item and every equipped decorated item, rebuilding only when the signature _sig
 * changes. A Harmony postfix on GetWeight adds the decoration weight, which GetParsed caches per
 * item until its stored strings change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace ValheimArmory
{
    // Per-item decoration. Press a key on a weapon/armor piece to open a small
    // container (2x2) stored on that item; trophies/objects you drop in are
    // rendered on that item's worn instance and their weight is added to that
    // piece. Decorations have NO trinket/utility stat effects — they
    // are display-only. The choice persists in the item's customData.
    internal static class ArmorDecor
    {
        public static ConfigEntry<bool> Enable;
        public static ConfigEntry<KeyboardShortcut> OpenKey;

        /// <summary>
        /// Both keys live in the decorated item's m_customData, so the decoration travels with that
        /// item. KeyInv holds the container saved with ZPackage and encoded as base64; KeyXf holds
        /// the four slot strings built by SaveXfString.
        /// </summary>
        private const string KeyInv = "rpg_decor";   // serialized decoration container
        private const string KeyXf = "rpg_decorXf";  // serialized per-quadrant offsets
        /// <summary>
        /// The container is 2x2, which gives the four quadrants; SlotOf, CellX and CellY all depend
        /// on DecorW being the row width.
        /// </summary>
        public const int DecorW = 2, DecorH = 2;
        private const int Slots = 4;

        /// <summary>
        /// Editor session state: the item being decorated and its working copy of the container.
        /// Both are null when no editor is open, and SaveEdit does nothing in that case.
        /// </summary>
        static ItemDrop.ItemData _editItem;
        static Inventory _editInv;
        static bool _shown;
        static int _selSlot;
        static bool _dragging;
        static bool _boneDropOpen;
        static Vector2 _boneScroll;
        /// <summary>
        /// Earliest Time.time at which Tick may run RenderTick again; it is pushed 0.2 s ahead on
        /// each run.
        /// </summary>
        static float _next;

        /// <summary>
        /// Reflection handles resolved once in Init; HoveredItem uses them to read the inventory
        /// panel's grid.
        /// </summary>
        static AccessTools.FieldRef<InventoryGui, InventoryGrid> _playerGrid;
        static FieldInfo _gridElements;
        static MethodInfo _getHovered;
        static MethodInfo _getGridInv;
        /// <summary>
        /// Set only when every lookup in Init completed without throwing. HandleInput, Tick and
        /// GetWeight_Post do nothing until it is true.
        /// </summary>
        static bool _ok;

        // Four fixed quadrants, one decoration each (slot = x + y*2).
        private sealed class Entry
        {
            /// <summary>
            /// Live nudge in the frozen frame: Effective rotates it by baseRot and scales it by
            /// baseScale before adding basePos.
            /// </summary>
            public Vector3 pos;        // offset the designer types in the window...
            /// <summary>
            /// Euler angles in degrees, applied after baseRot.
            /// </summary>
            public Vector3 rot;
            /// <summary>
            /// Multiplier on baseScale; values of zero or below are read as 1 wherever the entry is
            /// used.
            /// </summary>
            public float scale = 1f;
            public string bone = "";   // plain local char bone ("" = auto for the gear)
            /// <summary>
            /// Written by Resolve on every render pass: bone if set, otherwise the host item's
            /// DefaultBone.
            /// </summary>
            public string resolvedBone = "";
            // frozen origin, baked from an earlier session so re-opening doesn't reset nudges
            public Quaternion baseRot = Quaternion.identity;
            public Vector3 basePos;
            public float baseScale = 1f;
            /// <summary>
            /// SlotStr writes an empty string for entries where this is false, so unset quadrants
            /// are not saved and load back as fresh entries.
            /// </summary>
            public bool set;           // this quadrant is configured
        }

        /// <summary>
        /// Parsed form of one item's stored decoration data, cached in _cache.
        /// </summary>
        private sealed class Parsed
        {
            /// <summary>
            /// Holds the combined cache key (container string + "##" + offset string), not only the
            /// container data; GetParsed compares it to decide whether to re-parse.
            /// </summary>
            public string raw = "";
            /// <summary>
            /// One entry per decoration: quadrant index → (prefab name, variant).
            /// </summary>
            public List<KeyValuePair<int, KeyValuePair<string, int>>> items =
                new List<KeyValuePair<int, KeyValuePair<string, int>>>();
            /// <summary>
            /// Sum of each decoration's shared weight times its stack count; GetWeight_Post adds
            /// this to the host item.
            /// </summary>
            public float weight;
            public Entry[] xf = NewXf();
        }

        /// <summary>
        /// Keyed by the item object itself; an entry is removed when the item's container string
        /// becomes empty or when SaveEdit writes that item.
        /// </summary>
        static readonly Dictionary<ItemDrop.ItemData, Parsed> _cache =
            new Dictionary<ItemDrop.ItemData, Parsed>();

        // Quadrant of a decoration = the inventory cell it sits in.
        static int SlotOf(ItemDrop.ItemData d) =>
            Mathf.Clamp(d.m_gridPos.x + d.m_gridPos.y * DecorW, 0, Slots - 1);
        /// <summary>
        /// Inverse of SlotOf: slot 3 → cell (1,1), slot 2 → cell (0,1).
        /// </summary>
        static int CellX(int slot) => slot % DecorW;
        static int CellY(int slot) => slot / DecorW;

        // ----- setup ------------------------------------------------------
        public static void Init(Harmony h, ConfigFile cfg)
        {
            // Both settings are bound before the try block, so they exist even when the reflection
            // setup below fails.
            Enable = VgConfig.Bind(cfg, "Loadout", "DecorateEnable", true,
                "Per-item decoration: attach trophies/objects to a specific weapon/armor/shield (hover it in inventory + press the Decorate key). " +
                "Decorations are VISUAL ONLY (no trinket/utility effects) and add their weight to the item.",
                CustomiserPlugin.LegacyCfg);
            OpenKey = VgConfig.Bind(cfg, "Loadout", "DecorateKey", new KeyboardShortcut(KeyCode.V),
                "Hover an equippable item in your inventory and press this to open its Decorate container.",
                CustomiserPlugin.LegacyCfg);
            try
            {
                // ItemDrop.ItemData.GetWeight — add our decor weight to the host item.
                var getWeight = AccessTools.Method(typeof(ItemDrop.ItemData), "GetWeight");
                // The postfix is attached only when GetWeight is found; without it, decorations
                // still render but add no weight.
                if (getWeight != null)
                    h.Patch(getWeight, postfix: new HarmonyMethod(typeof(ArmorDecor).GetMethod("GetWeight_Post",
                        BindingFlags.NonPublic | BindingFlags.Static)));
                _playerGrid = AccessTools.FieldRefAccess<InventoryGui, InventoryGrid>("m_playerGrid");
                _gridElements = AccessTools.Field(typeof(InventoryGrid), "m_elements");
                _getHovered = AccessTools.Method(typeof(InventoryGrid), "GetHoveredElement");
                _getGridInv = AccessTools.Method(typeof(InventoryGrid), "GetInventory");
                _ok = true;
            }
            catch (Exception e) { CustomiserPlugin.Log?.LogWarning("[Decor] init failed: " + e.Message); }
        }

        // --- fixed 2x2 quadrant offsets --------------------------------------
        private static Entry[] NewXf()
        {
            var e = new Entry[Slots];
            for (int i = 0; i < Slots; i++) e[i] = new Entry();
            return e;
        }

        // --- Customize tab editor surface ----------------------------------
        public static bool HasEditItem => _editItem != null;
        public static string EditItemName => _editItem?.m_shared == null ? null : Loc.T(_editItem.m_shared.m_name);
        public static Sprite EditItemIcon => _editItem != null ? _editItem.GetIcon() : null;

        public static int SlotCount => Slots;
        public static int SelSlot => _selSlot;
        public static bool CanDecorate(ItemDrop.ItemData it) => IsDecorable(it);

        /// <summary>
        /// The clamp keeps _selSlot a valid index into _xf for all the per-quadrant accessors
        /// below.
        /// </summary>
        public static void SelectSlot(int i) => _selSlot = Mathf.Clamp(i, 0, Slots - 1);

        // Used by CustomizeTab when a weapon/shield is the selected target,
        // so the editor isn't town-restricted and can hold the target item.
        public static void SetEditItem(ItemDrop.ItemData item)
        {
            if (item == null) return;
            // Switching straight to another item saves the current one first, so its container and
            // offsets are written before the session state is replaced.
            if (_editItem != null && _editItem != item) SaveEdit();
            _editItem = item;
            _editInv = new Inventory("$rpg_decorate", null, DecorW, DecorH);
            try
            {
                // A missing or empty stored container leaves the fresh 2x2 inventory empty; an
                // unreadable one is not opened, so closing cannot save an empty one over it.
                if (item.m_customData != null && item.m_customData.TryGetValue(KeyInv, out var raw)
                    && !string.IsNullOrEmpty(raw)) _editInv.Load(new ZPackage(raw));
            }
            catch (Exception e)
            {
                CustomiserPlugin.Log?.LogWarning("[Decor] load failed: " + e.Message);
                _editItem = null; _editInv = null;
                return;
            }
            _xf = LoadXf(item);
            _selSlot = 0;
            _shown = true;
            // "\0" can never equal a built signature, which is either empty or ends in '|', so the
            // next RenderTick always rebuilds.
            _sig = "\0"; // force a paper-doll rebuild from the freshly loaded container
        }

        public static void CloseEditor()
        {
            // Saving happens before the references are cleared, because SaveEdit needs _editItem
            // and _editInv.
            if (_editItem != null) SaveEdit();
            _shown = false;
            _editItem = null;
            _editInv = null;
            _sig = "\0";
        }

        // Fixed-quadrant grid data — 4 cells, "what's in each", no item stacking.
        static ItemDrop.ItemData ItemAt(int slot)
        {
            // Returns null when the quadrant is empty or no editor session is open.
            slot = Mathf.Clamp(slot, 0, Slots - 1);
            return _editInv?.GetItemAt(CellX(slot), CellY(slot)); // null = quadrant empty
        }
        public static Sprite DecorIconAt(int slot) { var it = ItemAt(slot); return it != null ? it.GetIcon() : null; }
        public static bool HasDecorAt(int slot) => ItemAt(slot) != null;

        // Drag a container item onto its quadrant: the cell is the drop slot,
        // so it can sit in any of the 4 and its pos/rot/scale travels with it
        // because the quadrant owns the offsets, not the item.
        public static void DropIntoSlot(ItemDrop.ItemData item, int slot)
        {
            // Moves exactly one unit of the item from the player's inventory into the quadrant's
            // cell, so the cell position is what decides the decoration's quadrant.
            var p = Player.m_localPlayer;
            if (p == null || _editInv == null || item == null) return;
            slot = Mathf.Clamp(slot, 0, Slots - 1);
            var src = p.GetInventory();
            if (src == null) return;
            // The old decoration goes back to the player before the new one moves in, so a
            // quadrant never holds two items.
            if (HasDecorAt(slot)) TakeFromSlot(slot);      // one per quadrant — swap out
            _editInv.MoveItemToThis(src, item, 1, CellX(slot), CellY(slot));
            // fresh quadrant: seed sane pos/rot/scale for this item type
            if (!_xf[slot].set)
            {
                string pf = DecorPrefabAt(slot);
                if (!string.IsNullOrEmpty(pf) && DecorDefaults.TryGet(pf, out var d) && !string.IsNullOrEmpty(d))
                    _xf[slot] = ParseSlot(d);
            }
            _selSlot = slot;
            _sig = "\0";            // the paper doll re-renders on the next tick
            // Saved right away, so the item's customData and the weight cache match the container
            // after every drop.
            SaveEdit();
        }

        // Take the decoration out of a quadrant back into the player inventory
        public static void TakeFromSlot(int slot) => TakeToPlayer(slot);

        // Remove a decoration from a quadrant and give it back to the player's
        // real inventory (returns the moved item, or null if nothing moved).
        public static ItemDrop.ItemData TakeToPlayer(int slot)
        {
            var p = Player.m_localPlayer;
            var it = ItemAt(slot);
            if (p == null || _editInv == null || it == null) return null;
            // The whole item is moved back; its position in the player's inventory is left to
            // MoveItemToThis.
            p.GetInventory().MoveItemToThis(_editInv, it);
            _sig = "\0";   // meshes refresh on the paper-doll tick, not here
            SaveEdit();
            return it;
        }

        // ----- per-quadrant nudges (the slot the player has selected) ----
        public static Vector3 GetPos() => _xf[_selSlot].pos;
        public static Vector3 GetRot() => _xf[_selSlot].rot;
        public static float GetScale() => _xf[_selSlot].scale <= 0f ? 1f : _xf[_selSlot].scale;

        public static void SetPos(Vector3 v) { _xf[_selSlot].pos = v; _xf[_selSlot].set = true; }
        public static void SetRot(Vector3 v) { _xf[_selSlot].rot = v; _xf[_selSlot].set = true; }
        /// <summary>
        /// A zero or negative scale is stored as 1.
        /// </summary>
        public static void SetScale(float s) { _xf[_selSlot].scale = s <= 0f ? 1f : s; _xf[_selSlot].set = true; }

        public static void NudgePos(int axis, float d)
        {
            // Entry is a class, so changing e changes the stored quadrant entry directly.
            var e = _xf[_selSlot]; e.pos[axis] += d; e.set = true;
        }

        public static void NudgeRot(int axis, float d)
        {
            var e = _xf[_selSlot]; e.rot[axis] += d; e.set = true;
        }
        public static void NudgeScale(float d)
        {
            // Scale never falls below 0.01, e.g. 0.05 with d = -0.1 gives 0.01; a non-positive
            // stored scale is treated as 1 before the step.
            var e = _xf[_selSlot]; e.scale = Mathf.Max(0.01f, (e.scale <= 0f ? 1f : e.scale) + d); e.set = true;
        }

        public static string GetBone() => _xf[_selSlot].bone;
        /// <summary>
        /// The bone change forces a rebuild, because the signature includes the resolved bone and
        /// the object must be re-spawned on the new bone.
        /// </summary>
        public static void SetBone(string b) { _xf[_selSlot].bone = b ?? ""; _xf[_selSlot].set = true; _sig = "\0"; }

        // Bone list for the armor's VisEquipment: "" (default) + the equipment
        // bones this character actually has.
        public static List<string> BoneList()
        {
            var p = Player.m_localPlayer;
            return VgAttach.BoneNames(p != null ? p.GetComponentInChildren<VisEquipment>() : null);
        }

        // Step through (default) + every bone the equipment has.
        public static void CycleBone(int dir)
        {
            var names = BoneList();
            if (names == null || names.Count == 0) return;
            var cur = GetBone();
            int i = names.IndexOf(cur);
            i += dir;
            if (i < -1) i = names.Count - 1;
            if (i >= names.Count) i = -1;
            SetBone(i < 0 ? "" : names[i]);
        }
        // Fold the quadrant's current nudges into a new frozen origin & zero them.
        public static void FreezeSlot()
        {
            // Saved immediately, so the baked origin survives closing the editor.
            Freeze(_xf[_selSlot]);
            SaveEdit();
        }
        public static void ResetSlot()
        {
            // Clears only the live nudges; the frozen base and the bone stay, so the decoration
            // goes back to its last frozen pose.
            var e = _xf[_selSlot];
            e.pos = Vector3.zero; e.rot = Vector3.zero; e.scale = 1f; e.set = true; _sig = "\0";
        }
        // Reset this quadrant's offsets and bone to an unconfigured entry.
        public static void ClearSlot() { _xf[_selSlot] = new Entry(); _sig = "\0"; SaveEdit(); }
        public static void SaveAll() => SaveEdit();
        // Start point from a region hint (x=side, y=up, z=front); fine-tune after.
        public static void PresetSlot(float x, float y, float z) => Preset(_xf[_selSlot], x, y, z);

        // Prefab name of the item being decorated, or null.
        public static string EditItemPrefab =>
            _editItem?.m_dropPrefab != null ? _editItem.m_dropPrefab.name : null;

        // What the customizer preview renders onto the ITEM view (weapon/shield),
        // baked, so the view and the saved weapon agree.
        public static List<VgAttach.ItemDecor> ItemViewDecor()
        {
            // Uses the same Resolve + Effective steps as RenderTick, so the item view gets the
            // same baked pose the worn item renders with.
            var list = new List<VgAttach.ItemDecor>();
            if (_editInv == null) return list;
            foreach (var it in _editInv.GetAllItems())
            {
                if (it == null || it.m_dropPrefab == null) continue;
                int slot = SlotOf(it);
                // Resolve fills resolvedBone on the stored entry; the pose itself depends only on
                // the offsets.
                Effective(Resolve(_xf[slot], _editItem), out var lp, out var lr, out var ls);
                list.Add(new VgAttach.ItemDecor
                {
                    slot = slot, prefab = it.m_dropPrefab.name, variant = it.m_variant,
                    pos = lp, rot = lr.eulerAngles, scale = ls
                });
            }
            return list;
        }

        // World position of the editor's paper-doll anchor for the SELECTED
        // quadrant, or null if nothing is rendered there.
        public static Vector3? SelectedAnchorWorld()
        {
            // "edit:<slot>" is the key RenderTick gives to editor-preview anchors. Null here means
            // nothing is spawned for the selected quadrant yet, e.g. before the next render tick.
            if (_anchors.TryGetValue("edit:" + _selSlot, out var go) && go != null)
                return go.transform.position;
            return null;
        }

        // Prefab currently sitting in `slot`, or null if empty (name == what to spawn).
        public static string DecorPrefabAt(int slot)
        {
            var it = ItemAt(slot);
            return it != null && it.m_dropPrefab != null ? it.m_dropPrefab.name : null;
        }
        // Capture the selected quadrant's nudges as the default for THIS item type.
        public static void SetSlotAsDefault()
        {
            string pf = DecorPrefabAt(_selSlot);
            // Needs a decoration in the quadrant, since its prefab name is the key. An unset
            // quadrant stores an empty string, which DropIntoSlot later ignores.
            if (string.IsNullOrEmpty(pf)) return;
            DecorDefaults.Set(pf, SlotStr(_xf[_selSlot]));
        }

        // The Decorate key (with the inventory open) opens the container
        // for the hovered item if it can take decorations.
        public static void HandleInput()
        {
            // Checks run cheapest first: feature ready and enabled, key pressed this frame,
            // inventory panel open, local player present, standing at a crafting station.
            if (!_ok || Enable == null || !Enable.Value) return;
            if (OpenKey == null || !OpenKey.Value.IsDown()) return;
            if (InventoryGui.instance == null || !InventoryGui.IsVisible()) return;
            var p = Player.m_localPlayer;
            if (p == null) return;
            if (p.GetCurrentCraftingStation() == null) // Customizer is a workbench station
            {
                p.Message(MessageHud.MessageType.TopLeft, "Customize at a workbench");
                return;
            }
            var it = HoveredItem();
            // The hovered item is opened only if its type passes IsDecorable.
            if (it == null || !IsDecorable(it)) return; // Decorate only weapons / armor / shields
            SetEditItem(it);
            CustomizeTab.SelectTab();   // open the Customize tab
        }

        static ItemDrop.ItemData HoveredItem()
        {
            try
            {
                var gui = InventoryGui.instance;
                // Converts the hovered grid element to an item: its index in the grid's element
                // list maps row-major to a cell. With a grid width of 8, index 13 → cell (5,1).
                var grid = _playerGrid.Invoke(gui);
                if (grid == null || _getHovered == null) return null;
                object el = _getHovered.Invoke(grid, null);
                if (el == null) return null;
                var elements = _gridElements.GetValue(grid) as IList;
                if (elements == null) return null;
                int idx = elements.IndexOf(el);
                var inv = _getGridInv != null ? _getGridInv.Invoke(grid, null) as Inventory : null;
                if (idx < 0 || inv == null) return null;
                int w = inv.GetWidth();
                return inv.GetItemAt(idx % w, idx / w);
            }
            catch { return null; }
        }

        static bool IsDecorable(ItemDrop.ItemData it)
        {
            // A null item or missing shared data gives ItemType.None, which falls to default and
            // returns false.
            var t = it?.m_shared != null ? it.m_shared.m_itemType : ItemDrop.ItemData.ItemType.None;
            switch (t)
            {
                case ItemDrop.ItemData.ItemType.Helmet:
                case ItemDrop.ItemData.ItemType.Chest:
                case ItemDrop.ItemData.ItemType.Legs:
                case ItemDrop.ItemData.ItemType.Shoulder:
                case ItemDrop.ItemData.ItemType.Shield:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.Torch:
                case ItemDrop.ItemData.ItemType.Utility:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft:
                    return true;
                default: return false;
            }
        }

        // ----- paper-doll rendering ---------------------------------------
        public static void Tick()
        {
            // When the feature is off or unavailable, all spawned decorations are removed instead
            // of being left attached.
            if (!_ok || Enable == null || !Enable.Value) { ClearRender(); return; }
            var p = Player.m_localPlayer;
            if (p == null || !CustomiserPlugin.Active || ObjectDB.instance == null) { ClearRender(); return; }
            // The editor session ends as soon as the customizer tab is no longer active, which
            // also saves the item.
            if (_shown && !CustomizeTab.Active) CloseEditor(); // Customize tab closed -> release the target
            // Runs every frame while the editor is open, before the throttle, so a stacked drop is
            // split without waiting for the next render pass.
            if (_shown) EnforceNoStacks(p);     // editor items are 1-per-quadrant
            if (Time.time < _next) return;
            // Rendering runs at most five times a second.
            _next = Time.time + 0.2f;
            RenderTick(p);
        }

        // Render rule: the editor doll shows what's in the selected item's
        // container (preview); decorations on every other worn piece always
        // render. The live entries are tracked SEPARATELY so nudges move
        // them every tick while only a container change rebuilds.
        static void RenderTick(Player p)
        {
            var vis = p.GetComponentInChildren<VisEquipment>();
            if (vis == null) { ClearRender(); return; }
            var inv = p.GetInventory();
            if (inv == null) { ClearRender(); return; }

            // pending maps each render key to (prefab, variant). Keys are "edit:<slot>" for the
            // edited item and "eq:<item prefab>:<slot>" for worn items; _live maps the same keys
            // to their resolved entries.
            var pending = new Dictionary<string, KeyValuePair<string, int>>();
            _live.Clear();
            // LocalSpecs is rebuilt on every pass and only receives decorations on worn items, not
            // the editor preview.
            LocalSpecs.Clear();
            // (A) editor preview for the piece being decorated — armor OR weapon/shield
            if (_editItem != null && _editInv != null)
                foreach (var it in _editInv.GetAllItems())
                {
                    if (it == null || it.m_dropPrefab == null) continue;
                    int slot = SlotOf(it);
                    var key = "edit:" + slot;
                    pending[key] = new KeyValuePair<string, int>(it.m_dropPrefab.name, it.m_variant);
                    _live[key] = Resolve(_xf[slot], _editItem);
                }
            // (B) decorations on each worn piece that actually carries a container
            foreach (var it in inv.GetAllItems())
            {
                // The edited item is skipped here so it is not drawn twice, once from _xf and once
                // from its saved data.
                if (it == null || !it.m_equipped || it == _editItem || !IsDecorable(it)) continue;
                var pk = GetParsed(it);
                // Null means the item stores no container string, so it has no decorations.
                if (pk == null) continue;
                foreach (var kv in pk.items)
                {
                    int slot = kv.Key;
                    var ownKey = "eq:" + (it.m_dropPrefab != null ? it.m_dropPrefab.name : "?") + ":" + slot;
                    pending[ownKey] = new KeyValuePair<string, int>(kv.Value.Key, kv.Value.Value);
                    var xfS = Resolve(pk.xf[slot], it);
                    _live[ownKey] = xfS;
                    Effective(xfS, out var ep, out var er, out var es);
                    LocalSpecs.Add(new AttachSpec { kind = 'D', prefab = kv.Value.Key, variant = kv.Value.Value,
                        bone = xfS.resolvedBone, pos = ep, rot = er.eulerAngles, scale = es });
                }
            }

            var ids = new List<string>(pending.Keys);
            // Sorting makes the signature independent of dictionary order, so the same set of
            // decorations always gives the same string.
            ids.Sort();
            // The signature includes the RESOLVED bone, so a decoration whose
            // auto-bone resolves differently gets rebuilt on the new bone.
            var sb = new System.Text.StringBuilder();
            // Each key adds "key=prefab@bone|", e.g. "edit:0=PrefabA@(pelvis)|". Offsets are left
            // out on purpose, so nudges do not force a respawn.
            foreach (var k in ids) sb.Append(k).Append('=').Append(pending[k].Key)
                .Append('@').Append(_live[k].resolvedBone).Append('|');
            var sig = sb.ToString();
            if (sig != _sig)
            {
                // A changed signature destroys every anchor and spawns them all again from pending
                // and _live; the specs just built for this pass are kept.
                var specs = new List<AttachSpec>(LocalSpecs);
                ClearRender();
                LocalSpecs.AddRange(specs);
                _sig = sig;
                foreach (var nm in ids)
                {
                    var e = _live[nm];
                    Effective(e, out var lp, out var lr, out var ls);
                    var go = VgAttach.SpawnAttached(vis, pending[nm].Key, pending[nm].Value,
                        e.resolvedBone, lp, lr.eulerAngles, ls);
                    // A failed spawn leaves no anchor for that key; the signature stays the same,
                    // so it is not retried until something else changes.
                    if (go != null) _anchors[nm] = go;
                }
            }
            else
            {
                // Same set of decorations: just move the cached anchors to the live nudges.
                foreach (var kv in _anchors)
                    if (kv.Value != null && _live.TryGetValue(kv.Key, out var e))
                    {
                        Effective(e, out var lp, out var lr, out var ls);
                        kv.Value.transform.localPosition = lp;
                        kv.Value.transform.localRotation = lr;
                        kv.Value.transform.localScale = new Vector3(ls, ls, ls);
                    }
            }
        }

        // ----- offsets: frozen origin + live nudge -------------------------
        static void Effective(Entry e, out Vector3 pos, out Quaternion rot, out float scale)
        {
            float s = e.scale <= 0f ? 1f : e.scale;
            // The nudge is scaled by baseScale and turned by baseRot, so nudges move in the frozen
            // object's own frame.
            pos = e.basePos + (e.baseRot * (e.baseScale * e.pos));
            rot = e.baseRot * Quaternion.Euler(e.rot);
            scale = e.baseScale * s;
        }
        // Bake the live pose as the origin and zero the nudges, so re-opening /
        // nudging again continues from here instead of resetting.
        static void Freeze(Entry e)
        {
            Effective(e, out var bp, out var br, out var bs);
            e.basePos = bp; e.baseRot = br; e.baseScale = bs;
            e.pos = Vector3.zero; e.rot = Vector3.zero; e.scale = 1f; e.set = true;
            _nbuf.Clear();
        }

        // Per-decoration: own bone override, else the host item's own default.
        static Entry Resolve(Entry e, ItemDrop.ItemData decorated)
        {
            // Writes the result onto the entry itself and returns that same entry, so callers and
            // _live share the object.
            e.resolvedBone = string.IsNullOrEmpty(e.bone) ? DefaultBone(decorated) : e.bone;
            return e;
        }
        static string DefaultBone(ItemDrop.ItemData it)
        {
            // Chest, legs, shoulder, utility and unknown types fall through to "(pelvis)".
            var t = it?.m_shared != null ? it.m_shared.m_itemType : ItemDrop.ItemData.ItemType.None;
            switch (t)
            {
                case ItemDrop.ItemData.ItemType.Helmet: return "(equip:helmet)";
                case ItemDrop.ItemData.ItemType.Shield: return "(equip:leftHand)";
                case ItemDrop.ItemData.ItemType.OneHandedWeapon: case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon: case ItemDrop.ItemData.ItemType.Torch:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft: return "(equip:rightHand)"; // weapons
                default: return "(pelvis)";
            }
        }

        // ----- model cache: parse customData once per container/offset change ----
        static Parsed GetParsed(ItemDrop.ItemData it)
        {
            // TryGetValue sets a missing key's value to null. The concatenation still works, and a
            // null container string counts as empty below.
            string raw = "", rawXf = "";
            if (it.m_customData != null)
            {
                it.m_customData.TryGetValue(KeyInv, out raw);
                it.m_customData.TryGetValue(KeyXf, out rawXf);
            }
            string cacheKey = raw + "##" + rawXf;
            // No container string means no decorations; the stale cache entry is dropped so its
            // weight is no longer added.
            if (string.IsNullOrEmpty(raw)) { _cache.Remove(it); return null; }
            // Reused only while both stored strings are unchanged, because the key joins the
            // container and offset strings.
            if (_cache.TryGetValue(it, out var p) && p.raw == cacheKey) return p;
            var np = new Parsed { raw = cacheKey, xf = ParseXf(rawXf) };
            try
            {
                // The stored package is loaded into a temporary 2x2 inventory only to read the
                // items' cells, prefabs, variants and weights.
                var inv = new Inventory("$rpg_decorate", null, DecorW, DecorH);
                inv.Load(new ZPackage(raw));
                foreach (var d in inv.GetAllItems())
                {
                    if (d == null || d.m_dropPrefab == null) continue;
                    np.items.Add(new KeyValuePair<int, KeyValuePair<string, int>>(
                        SlotOf(d), new KeyValuePair<string, int>(d.m_dropPrefab.name, d.m_variant)));
                    if (d.m_shared != null) np.weight += d.m_shared.m_weight * d.m_stack;
                }
            }
            catch { }
            _cache[it] = np;
            return np;
        }

        // One item per quadrant: unstack anything that arrived stacked and put
        // the spare back in the player inventory (else it would drop on the
        // ground when the dialog closes).
        static void EnforceNoStacks(Player p)
        {
            // Example: a stack of 3 in a quadrant clones a stack of 2 into the player's inventory
            // and leaves 1. If the player's inventory refuses the clone, the stack is left as is
            // and Tick tries again on the next frame.
            if (_editInv == null) return;
            var inv = p.GetInventory();
            List<ItemDrop.ItemData> stacked = null;
            // Stacked items are gathered before any stack count changes.
            foreach (var d in _editInv.GetAllItems())
                if (d != null && d.m_stack > 1)
                    (stacked ?? (stacked = new List<ItemDrop.ItemData>())).Add(d);
            if (stacked == null) return;
            foreach (var d in stacked)
            {
                try
                {
                    int give = d.m_stack - 1;
                    var clone = d.Clone();
                    clone.m_stack = give;
                    if (inv != null && inv.AddItem(clone)) d.m_stack = 1;
                }
                catch (Exception e) { CustomiserPlugin.Log?.LogWarning("[Decor] de-stack failed: " + e.Message); }
            }
        }

        // ----- weight contribution ----------------------------------------
        static void GetWeight_Post(ItemDrop.ItemData __instance, ref float __result)
        {
            if (!_ok || Enable == null || !Enable.Value || !CustomiserPlugin.Active) return;
            if (__instance == null || __instance.m_customData == null || ObjectDB.instance == null) return;
            // Items without a stored container are skipped before GetParsed, which would otherwise
            // build a cache key for them.
            if (!__instance.m_customData.ContainsKey(KeyInv)) return;
            try { if (GetParsed(__instance) is Parsed p) __result += p.weight; }
            catch { }
        }

        /// <summary>
        /// Writes the working container and all four quadrants' offsets into the item, then drops
        /// its cache entry so weight and worn rendering re-parse the new strings.
        /// </summary>
        static void SaveEdit()
        {
            try
            {
                if (_editItem == null || _editInv == null) return;
                if (_editItem.m_customData == null) _editItem.m_customData = new Dictionary<string, string>();
                var pkg = new ZPackage();
                _editInv.Save(pkg);
                _editItem.m_customData[KeyInv] = pkg.GetBase64();
                _editItem.m_customData[KeyXf] = SaveXfString(_xf); // fixed 4-quadrant pouch
                _cache.Remove(_editItem);
                _sig = "\0";
            }
            catch (Exception e) { CustomiserPlugin.Log?.LogWarning("[Decor] save failed: " + e.Message); }
        }

        // ----- nudge persistence (per item, alongside the container) ------
        private static Entry[] LoadXf(ItemDrop.ItemData it)
        {
            string s = null;
            if (it.m_customData != null) it.m_customData.TryGetValue(KeyXf, out s);
            return ParseXf(s);
        }

        // "s0|s1|s2|s3" — one slot string per quadrant, in grid order.
        private static Entry[] ParseXf(string s)
        {
            var r = NewXf();
            if (string.IsNullOrEmpty(s)) return r;
            var parts = s.Split('|');
            for (int i = 0; i < Slots && i < parts.Length; i++)
                if (parts[i].Length > 0) r[i] = ParseSlot(parts[i]);
            return r;
        }

        /// <summary>
        /// Format: bone~basePos~baseRot~baseScale~pos~rot~scale, with vectors as comma lists, e.g.
        /// "~0,0.1,0~0,0,0,1~1~0,0,0~0,0,0~1" for the default bone.
        /// </summary>
        private static string SlotStr(Entry e)
        {
            if (e == null || !e.set) return "";
            return e.bone + "~" + V(e.basePos) + "~" + Q(e.baseRot) + "~" + F(e.baseScale) +
                   "~" + V(e.pos) + "~" + V(e.rot) + "~" + F(e.scale);
        }
        private static Entry ParseSlot(string s)
        {
            if (string.IsNullOrEmpty(s)) return new Entry();
            var t = s.Split('~');
            // Seven or more parts give the full form; the base rotation is read as a quaternion.
            if (t.Length >= 7)
                return new Entry { bone = t[0], basePos = V3(t[1]), baseRot = Q4(t[2]), baseScale = PF(t[3], 1f),
                                   pos = V3(t[4]), rot = V3(t[5]), scale = PF(t[6], 1f), set = true };
            // In the four-part form the third part holds Euler angles, not a quaternion, and the
            // nudges stay at their defaults.
            if (t.Length >= 4)    // back-compat: frozen origin only
                return new Entry { bone = t[0], basePos = V3(t[1]), baseRot = Quaternion.Euler(V3(t[2])),
                                   baseScale = PF(t[3], 1f), set = true };
            return new Entry();
        }

        /// <summary>
        /// Always writes exactly four parts, so an all-unset set of quadrants is stored as "|||".
        /// </summary>
        private static string SaveXfString(Entry[] xf)
        {
            var parts = new string[Slots];
            for (int i = 0; i < Slots; i++) parts[i] = SlotStr(xf[i]);
            return string.Join("|", parts);
        }
        /// <summary>
        /// Invariant culture keeps '.' as the decimal mark, so saved strings parse the same under
        /// any system locale. Up to four decimals, trailing zeros dropped: 2 → "2", 1.5 → "1.5".
        /// </summary>
        private static string F(float f) => f.ToString("0.####", CultureInfo.InvariantCulture);
        private static string V(Vector3 v) => F(v.x) + "," + F(v.y) + "," + F(v.z);
        private static string Q(Quaternion q) => F(q.x) + "," + F(q.y) + "," + F(q.z) + "," + F(q.w);
        /// <summary>
        /// Unparseable text gives the fallback d.
        /// </summary>
        private static float PF(string s, float d) => float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var f) ? f : d;
        /// <summary>
        /// Anything but exactly three parts gives zero; Q4 likewise gives identity for anything but
        /// four parts, and a bad w part gives 1.
        /// </summary>
        private static Vector3 V3(string s) { var a = s.Split(','); return a.Length == 3 ? new Vector3(PF(a[0],0), PF(a[1],0), PF(a[2],0)) : Vector3.zero; }
        private static Quaternion Q4(string s) { var a = s.Split(','); return a.Length == 4 ? new Quaternion(PF(a[0],0), PF(a[1],0), PF(a[2],0), PF(a[3],1)) : Quaternion.identity; }

        // legacy GUI is not rendered
        public static void OnGui() { }

        /// <summary>
        /// IMGUI window body: draws the preview texture, handles mouse input on it, then draws the
        /// handle gizmo on top and the camera view buttons.
        /// </summary>
        private static void DrawPreview(int id)
        {
            Rect tex = GUILayoutUtility.GetRect(280, 280, GUILayout.Width(280), GUILayout.Height(280));
            if (PreviewRenderer.Texture != null) GUI.DrawTexture(tex, PreviewRenderer.Texture, ScaleMode.ScaleToFit, false);
            HandlePreviewInput(tex);
            DrawPanelGizmo(tex);
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Front")) PreviewRenderer.SetView(0);
            if (GUILayout.Button("Back")) PreviewRenderer.SetView(1);
            if (GUILayout.Button("Left")) PreviewRenderer.SetView(2);
            if (GUILayout.Button("Right")) PreviewRenderer.SetView(3);
            if (GUILayout.Button("Top")) PreviewRenderer.SetView(4);
            GUILayout.EndHorizontal();
            GUILayout.Label(_dragging ? "DRAGGING — release to drop (wheel = depth)" :
                "Drag the ✛ handle to place. Empty space = rotate, wheel = zoom.");
            GUI.DragWindow();
        }

        // ----- interactive reticle: panel pixel <-> world -----------------
        private static bool TryHandlePos(Rect tex, out Vector2 px, out Transform anchor)
        {
            // Succeeds only when the selected quadrant has a spawned editor anchor with a parent;
            // the drag code converts points into that parent's local space.
            px = default;
            anchor = null;
            if (!_anchors.TryGetValue("edit:" + _selSlot, out var go) || go == null || go.transform.parent == null)
                return false;
            anchor = go.transform;
            return PreviewRenderer.WorldToPanel(anchor.position, tex, out px);
        }

        private static void HandlePreviewInput(Rect tex)
        {
            var ev = Event.current;
            bool over = tex.Contains(ev.mousePosition);
            // The handle counts as hit when the mouse is within 16 pixels of its projected
            // position.
            bool onHandle = TryHandlePos(tex, out var hp, out var anchor)
                && Vector2.Distance(ev.mousePosition, hp) < 16f;
            switch (ev.type)
            {
                case EventType.MouseDown:
                    // A drag starts only with the left button pressed over the handle; a press
                    // elsewhere leaves later drags rotating the preview camera.
                    if (ev.button == 0 && over && onHandle) { _dragging = true; ev.Use(); }
                    break;
                case EventType.MouseDrag:
                    if (_dragging && anchor != null) { MoveDecorTo(tex, ev.mousePosition, anchor); ev.Use(); }
                    else if (over) { PreviewRenderer.Rotate(ev.delta.x, -ev.delta.y); ev.Use(); }
                    break;
                case EventType.MouseUp:
                    // Releasing the drag saves the new position into the item.
                    if (_dragging) { _dragging = false; SaveEdit(); ev.Use(); }
                    break;
                case EventType.ScrollWheel:
                    if (over)
                    {
                        // While dragging, the wheel pushes the decoration along the camera
                        // direction, 0.02 world units per scroll unit; otherwise it zooms the
                        // preview.
                        if (_dragging && anchor != null) PushDepth(anchor, -ev.delta.y * 0.02f);
                        else PreviewRenderer.Zoom(-ev.delta.y * 0.1f);
                        ev.Use();
                    }
                    break;
            }
        }

        /// <summary>Slide the handle's position along a plane facing the camera
        /// through its current position (so it stays put in depth and you
        /// never have to touch the depth field).</summary>
        private static void MoveDecorTo(Rect tex, Vector2 mouse, Transform anchor)
        {
            var ray = PreviewRenderer.PanelRay(mouse, tex);
            // The plane faces the camera and passes through the anchor, so dragging changes only
            // screen-plane position and keeps the current depth.
            var plane = new Plane(-PreviewRenderer.CamForward, anchor.position);
            // A ray parallel to the plane gives no hit and the move is skipped.
            if (!plane.Raycast(ray, out float dist)) return;
            SetEffectiveLocal(_xf[_selSlot], anchor, anchor.parent.InverseTransformPoint(ray.GetPoint(dist)));
        }

        private static void PushDepth(Transform anchor, float amount)
        {
            SetEffectiveLocal(_xf[_selSlot], anchor,
                anchor.parent.InverseTransformPoint(anchor.position + PreviewRenderer.CamForward * amount));
        }

        /// <summary>Write back the pos numbers so the fields show
        /// where the handle really is — and so the saved numbers still
        /// reproduce the pose (rotation is left as it is).</summary>
        private static void SetEffectiveLocal(Entry e, Transform anchor, Vector3 effLocal)
        {
            float s = e.baseScale == 0f ? 1f : e.baseScale;
            // Solves Effective's position formula for pos: pos = inverse(baseRot) * (effLocal -
            // basePos) / baseScale. Example: basePos (0,0.1,0), identity rotation, baseScale 2,
            // effLocal (0.02,0.1,0) gives pos (0.01,0,0).
            e.pos = Quaternion.Inverse(e.baseRot) * (effLocal - e.basePos) / s;
            e.set = true;
            _nbuf.Clear();              // numeric fields adopt the new pose
            // The anchor moves at once instead of waiting for the next render pass.
            anchor.localPosition = effLocal;
        }

        private static void DrawPanelGizmo(Rect tex)
        {
            // Drawn only in the Repaint event, so the box appears once per frame and does not take
            // part in input events.
            if (Event.current.type != EventType.Repaint) return;
            if (!TryHandlePos(tex, out var p, out _)) return;
            float r = _dragging ? 20f : 14f;
            var rect = new Rect(p.x - r * 0.5f, p.y - r * 0.5f, r, r);
            var prev = GUI.color;
            GUI.color = _dragging ? Color.yellow : new Color(0.5f, 1f, 0.7f, 0.95f);
            GUI.Box(rect, "✛");
            GUI.color = prev;
        }

        // trimmed numeric editor for one fixed-quadrant decoration
        private static void DrawStrip(int id)
        {
            GUILayout.Label("Drop items into the container slots, then place each:");
            GUILayout.BeginHorizontal();
            GUILayout.Label("Slot", GUILayout.Width(34));
            // Quadrant selector; labels are 1-based while _selSlot is 0-based.
            for (int i = 0; i < Slots; i++)
                if (GUILayout.Toggle(_selSlot == i, (i + 1).ToString(), GUILayout.Width(28))
                    && _selSlot != i) _selSlot = i;
            GUILayout.EndHorizontal();
            // e is the stored entry object, so edits below change _xf directly.
            var e = _xf[_selSlot];

            GUILayout.Label("Region presets (start point, then fine-tune):");
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Front")) Preset(e, 0f, 0f, 0.12f);
            if (GUILayout.Button("Back")) Preset(e, 0f, 0f, -0.12f);
            if (GUILayout.Button("Left")) Preset(e, -0.12f, 0f, 0f);
            if (GUILayout.Button("Right")) Preset(e, 0.12f, 0f, 0f);
            if (GUILayout.Button("Top")) Preset(e, 0f, 0.15f, 0f);
            GUILayout.EndHorizontal();

            // Bone for THIS quadrant — each decoration can sit on a different bone.
            GUILayout.BeginHorizontal();
            GUILayout.Label("Bone", GUILayout.Width(40));
            if (GUILayout.Button((string.IsNullOrEmpty(e.bone) ? "(default)" : e.bone) + "  ▾", GUILayout.Width(220)))
                _boneDropOpen = !_boneDropOpen;
            GUILayout.EndHorizontal();
            if (_boneDropOpen)
            {
                _boneScroll = GUILayout.BeginScrollView(_boneScroll, GUILayout.Height(150));
                // Picking a bone closes the list and forces a rebuild, because the bone is part of
                // the render signature.
                if (GUILayout.Button("(default)")) { e.bone = ""; e.set = true; _boneDropOpen = false; _sig = "\0"; }
                foreach (var n in BoneList())
                    if (GUILayout.Button(n)) { e.bone = n; e.set = true; _boneDropOpen = false; _sig = "\0"; }
                GUILayout.EndScrollView();
            }

            // Fresh edit-session: drop numeric buffers when the quadrant changes OR
            // while the reticle handle is dragged — then every field adopts the new pose.
            if (_selSlot != _nbufSlot || _dragging) { _nbuf.Clear(); _nbufSlot = _selSlot; }
            // each nudge field: −/+ buttons AND a type-in box (doesn't fight clicks)
            GUILayout.Label("Move (relative to the bone):");
            e.pos.x = NumField("Left/Right", e.pos.x, 0.01f, e);
            e.pos.y = NumField("Down/Up", e.pos.y, 0.01f, e);
            e.pos.z = NumField("Back/Front", e.pos.z, 0.01f, e);
            GUILayout.Label("Rotate (degrees):");
            e.rot.x = NumField("Tilt U/D", e.rot.x, 5f, e);
            e.rot.y = NumField("Turn L/R", e.rot.y, 5f, e);
            e.rot.z = NumField("Lean L/R", e.rot.z, 5f, e);
            // A non-positive stored scale is shown and edited as 1.
            e.scale = NumField("Scale", e.scale <= 0f ? 1f : e.scale, 0.10f, e);

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Set / Freeze")) { Freeze(e); SaveEdit(); }
            if (GUILayout.Button("Reset")) { e.pos = Vector3.zero; e.rot = Vector3.zero; e.scale = 1f; e.set = true; _nbuf.Clear(); _sig = "\0"; }
            if (GUILayout.Button("Clear")) { _xf[_selSlot] = new Entry(); _nbuf.Clear(); _sig = "\0"; SaveEdit(); }
            if (GUILayout.Button("Save", GUILayout.Width(54))) { SaveEdit(); }
            GUILayout.EndHorizontal();
            GUILayout.Label(_dragging ? "DRAGGING — release to drop (wheel = depth)" :
                "Place via ✛, then Set/Freeze to bake the origin & zero the fields (then nudge again).");
            GUI.DragWindow();
        }

        // labelled nudge field: ◀ value ▶ plus a text box for exact numbers
        private static readonly Dictionary<string, string> _nbuf = new Dictionary<string, string>();
        private static int _nbufSlot = -999;
        private static float NumField(string field, float val, float step, Entry e)
        {
            if (!_nbuf.TryGetValue(field, out var s)) { s = F(val); _nbuf[field] = s; }
            bool hit = false;
            GUILayout.BeginHorizontal();
            GUILayout.Label(field, GUILayout.Width(86));
            // Steps are rounded to four decimals to stop float drift, e.g. 0.03 − 0.01 gives
            // exactly 0.02 as text.
            if (GUILayout.Button("\u25C0", GUILayout.Width(26))) { val = (float)System.Math.Round(val - step, 4); s = F(val); _nbuf[field] = s; hit = true; }
            var ns = GUILayout.TextField(s, GUILayout.Width(78));
            // Typed text is always kept in the buffer, but the value changes only when the text
            // parses.
            if (ns != s) { _nbuf[field] = ns; if (float.TryParse(ns, NumberStyles.Float, CultureInfo.InvariantCulture, out var pv)) { val = pv; hit = true; } }
            if (GUILayout.Button("\u25B6", GUILayout.Width(26))) { val = (float)System.Math.Round(val + step, 4); s = F(val); _nbuf[field] = s; hit = true; }
            GUILayout.EndHorizontal();
            // Any change marks the quadrant as set so SaveEdit persists it.
            if (hit) e.set = true;
            return val;
        }

        /// <summary>
        /// Clearing _nbuf makes the position fields show the preset values on the next draw.
        /// </summary>
        private static void Preset(Entry e, float x, float y, float z) { e.pos = new Vector3(x, y, z); e.set = true; _nbuf.Clear(); }

        // ----- render bookkeeping -----------------------------------------
        static void ClearRender()
        {
            // Destroys every spawned decoration object and clears the specs list.
            foreach (var kv in _anchors) if (kv.Value != null) UnityEngine.Object.Destroy(kv.Value);
            _anchors.Clear();
            LocalSpecs.Clear();
            // "" equals the signature of an empty set, so with nothing to draw the next pass does
            // not rebuild; SetEditItem, SaveEdit and the others use "\0" to force a rebuild.
            _sig = "";
        }

        // ----- state ------------------------------------------------------
        public static readonly List<AttachSpec> LocalSpecs = new List<AttachSpec>();
        /// <summary>
        /// The edited item's four quadrant offsets, replaced by LoadXf when an item is opened.
        /// </summary>
        static Entry[] _xf = NewXf();
        static Rect _win = new Rect(500, 300, 360, 360);
        static Rect _preview = new Rect(120f, 150f, 300f, 360f);
        /// <summary>
        /// Spawned decoration objects keyed like pending in RenderTick; SelectedAnchorWorld and the
        /// drag handle look up "edit:&lt;slot&gt;" here.
        /// </summary>
        static readonly Dictionary<string, GameObject> _anchors = new Dictionary<string, GameObject>();
        /// <summary>
        /// Resolved entries from the latest render pass; the no-rebuild branch reads the current
        /// offsets from them.
        /// </summary>
        static readonly Dictionary<string, Entry> _live = new Dictionary<string, Entry>();
        static string _sig = "";
    }
}
