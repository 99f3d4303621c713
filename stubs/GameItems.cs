// Stand-in for the game's item model (global namespace, as in the game): ItemDrop with its
// ItemData and SharedData, Inventory (a width x height grid that stacks, moves and saves its items
// by prefab name through ObjectDB), ZPackage (a binary package with a base64 form), ObjectDB,
// Recipe and Piece.Requirement.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public enum ItemType
        {
            None = 0, Material = 1, Consumable = 2, OneHandedWeapon = 3, Bow = 4, Shield = 5, Helmet = 6, Chest = 7,
            Ammo = 9, Legs = 11, Trophy = 13, TwoHandedWeapon = 14, Torch = 15, Misc = 16, Shoulder = 17,
            Utility = 18, Tool = 19, TwoHandedWeaponLeft = 22,
        }

        public class SharedData
        {
            public string m_name = "";
            public ItemType m_itemType;
            public float m_weight = 1f;
            public int m_maxStackSize = 1;
            public Sprite[] m_icons = new Sprite[0];
        }

        public SharedData m_shared = new SharedData();
        public Dictionary<string, string> m_customData = new Dictionary<string, string>();
        public GameObject m_dropPrefab;
        public Vector2i m_gridPos;
        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public bool m_equipped;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float GetWeight() => m_shared.m_weight * m_stack;

        public Sprite GetIcon() =>
            m_shared.m_icons == null || m_shared.m_icons.Length == 0 ? null
            : m_shared.m_icons[Mathf.Clamp(m_variant, 0, m_shared.m_icons.Length - 1)];

        public ItemData Clone()
        {
            var c = (ItemData)MemberwiseClone();
            c.m_customData = new Dictionary<string, string>(m_customData);
            return c;
        }
    }
}

public class Inventory
{
    private readonly string m_name;
    private readonly int m_width, m_height;
    private readonly List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    public Inventory(string name, Sprite bkg, int w, int h) { m_name = name; m_width = w; m_height = h; }

    public int GetWidth() => m_width;
    public int GetHeight() => m_height;
    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;

    public ItemDrop.ItemData GetItemAt(int x, int y)
    {
        foreach (var it in m_inventory) if (it.m_gridPos.x == x && it.m_gridPos.y == y) return it;
        return null;
    }

    private bool InGrid(int x, int y) => x >= 0 && y >= 0 && x < m_width && y < m_height;

    private Vector2i? FindEmptySlot()
    {
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) return new Vector2i(x, y);
        return null;
    }

    private static bool SameKind(ItemDrop.ItemData a, ItemDrop.ItemData b) =>
        a.m_shared.m_name == b.m_shared.m_name && a.m_quality == b.m_quality && a.m_shared.m_maxStackSize > 1;

    // Room for `amount` of this item in partial stacks and empty cells.
    private int FreeRoomFor(ItemDrop.ItemData item)
    {
        int room = 0;
        foreach (var it in m_inventory) if (it != item && SameKind(it, item)) room += it.m_shared.m_maxStackSize - it.m_stack;
        for (int y = 0; y < m_height; y++)
            for (int x = 0; x < m_width; x++)
                if (GetItemAt(x, y) == null) room += Math.Max(1, item.m_shared.m_maxStackSize);
        return room;
    }

    // Tops up partial stacks first, then takes an empty cell; adds nothing when it can't take it all.
    public bool AddItem(ItemDrop.ItemData item)
    {
        if (item == null || m_inventory.Contains(item)) return false;
        if (FreeRoomFor(item) < item.m_stack) return false;
        foreach (var it in m_inventory)
        {
            if (item.m_stack == 0) break;
            if (!SameKind(it, item)) continue;
            int n = Math.Min(it.m_shared.m_maxStackSize - it.m_stack, item.m_stack);
            it.m_stack += n; item.m_stack -= n;
        }
        int max = Math.Max(1, item.m_shared.m_maxStackSize);
        while (item.m_stack > max)
        {
            var part = item.Clone();
            part.m_stack = max; part.m_gridPos = FindEmptySlot().Value;
            m_inventory.Add(part);
            item.m_stack -= max;
        }
        if (item.m_stack > 0) { item.m_gridPos = FindEmptySlot().Value; m_inventory.Add(item); }
        return true;
    }

    public bool RemoveItem(ItemDrop.ItemData item) => m_inventory.Remove(item);

    // The whole item moves over, wherever it fits.
    public void MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item)
    {
        int stack = item.m_stack;
        if (AddItem(item)) fromInventory.RemoveItem(item);
        else item.m_stack = stack;
    }

    // `amount` units move to cell (x, y): onto an empty cell or a stack of the same kind.
    public bool MoveItemToThis(Inventory fromInventory, ItemDrop.ItemData item, int amount, int x, int y)
    {
        if (item == null || !InGrid(x, y)) return false;
        amount = Math.Min(amount, item.m_stack);
        if (amount <= 0) return false;
        var there = GetItemAt(x, y);
        if (there == item) return true;
        if (there != null)
        {
            if (!SameKind(there, item)) return false;
            amount = Math.Min(amount, there.m_shared.m_maxStackSize - there.m_stack);
            if (amount <= 0) return false;
            there.m_stack += amount;
        }
        else if (amount == item.m_stack)
        {
            fromInventory.RemoveItem(item);
            item.m_gridPos = new Vector2i(x, y);
            m_inventory.Add(item);
            return true;
        }
        else
        {
            var part = item.Clone();
            part.m_stack = amount; part.m_gridPos = new Vector2i(x, y); part.m_equipped = false;
            m_inventory.Add(part);
        }
        item.m_stack -= amount;
        if (item.m_stack <= 0) fromInventory.RemoveItem(item);
        return true;
    }

    private const int Version = 1;

    /// <summary>
    /// The game's save also keeps fields such as durability and the crafter, which this stub
    /// neither has nor writes; only prefab name, stack, quality, variant, cell, equipped flag and
    /// custom data go in.
    /// </summary>
    public void Save(ZPackage pkg)
    {
        pkg.Write(Version);
        pkg.Write(m_inventory.Count);
        foreach (var it in m_inventory)
        {
            pkg.Write(it.m_dropPrefab != null ? it.m_dropPrefab.name : "");
            pkg.Write(it.m_stack);
            pkg.Write(it.m_quality);
            pkg.Write(it.m_variant);
            pkg.Write(it.m_gridPos.x);
            pkg.Write(it.m_gridPos.y);
            pkg.Write(it.m_equipped);
            pkg.Write(it.m_customData.Count);
            foreach (var kv in it.m_customData) { pkg.Write(kv.Key); pkg.Write(kv.Value); }
        }
    }

    // Items are rebuilt from their prefabs in ObjectDB; an unknown prefab is left out.
    public void Load(ZPackage pkg)
    {
        int version = pkg.ReadInt();
        // Any version but this stub's own throws here, whereas the game's Load also reads its
        // older save versions.
        if (version != Version) throw new InvalidDataException("inventory version " + version);
        int n = pkg.ReadInt();
        m_inventory.Clear();
        for (int i = 0; i < n; i++)
        {
            string prefab = pkg.ReadString();
            int stack = pkg.ReadInt(), quality = pkg.ReadInt(), variant = pkg.ReadInt(), x = pkg.ReadInt(), y = pkg.ReadInt();
            bool equipped = pkg.ReadBool();
            var data = new Dictionary<string, string>();
            for (int c = pkg.ReadInt(); c > 0; c--) { string k = pkg.ReadString(); data[k] = pkg.ReadString(); }
            GameObject go = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            ItemDrop drop = go != null ? go.GetComponent<ItemDrop>() : null;
            if (drop == null) continue;
            var it = drop.m_itemData.Clone();
            it.m_dropPrefab = go; it.m_stack = stack; it.m_quality = quality; it.m_variant = variant;
            it.m_gridPos = new Vector2i(x, y); it.m_equipped = equipped; it.m_customData = data;
            m_inventory.Add(it);
        }
    }
}

public class ZPackage
{
    private readonly MemoryStream m_stream;
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage() : this(new byte[0]) { }
    public ZPackage(string base64) : this(Convert.FromBase64String(base64)) { }
    public ZPackage(byte[] data)
    {
        m_stream = new MemoryStream();
        m_stream.Write(data, 0, data.Length);
        m_stream.Position = 0;
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }

    public void Write(int v) => m_writer.Write(v);
    public void Write(bool v) => m_writer.Write(v);
    public void Write(string v) => m_writer.Write(v ?? "");
    public int ReadInt() => m_reader.ReadInt32();
    public bool ReadBool() => m_reader.ReadBoolean();
    public string ReadString() => m_reader.ReadString();
    public byte[] GetArray() { m_writer.Flush(); return m_stream.ToArray(); }
    public string GetBase64() => Convert.ToBase64String(GetArray());
}
