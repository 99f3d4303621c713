// Stand-in for the game's world objects (global namespace, as in the game): ObjectDB with item
// prefabs and recipes, the local Player with its inventory, equipped items, crafting station and
// messages, VisEquipment (a small bone skeleton, the worn item instances, UpdateEquipmentVisuals),
// InventoryGui with its player grid (elements hovered by the mouse), CraftingStation and MessageHud.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();

    private void Awake() { instance = this; }
    private void OnDestroy() { if (instance == this) instance = null; }

    public GameObject GetItemPrefab(string name)
    {
        foreach (var go in m_items) if (go != null && go.name == name) return go;
        return null;
    }

    public Recipe GetRecipe(ItemDrop.ItemData item)
    {
        foreach (var r in m_recipes)
            if (r.m_item != null && item != null && r.m_item.m_itemData.m_shared.m_name == item.m_shared.m_name) return r;
        return null;
    }
}

public class Recipe : Object
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public Piece.Requirement[] m_resources = new Piece.Requirement[0];
}

public class Piece : MonoBehaviour
{
    public class Requirement
    {
        public ItemDrop m_resItem;
        public int m_amount = 1;
    }
}

public class CraftingStation : MonoBehaviour
{
    public string m_name = "";
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }
    public static MessageHud instance;
    public readonly List<KeyValuePair<MessageType, string>> m_shown = new List<KeyValuePair<MessageType, string>>();

    private void Awake() { instance = this; }
    /// <summary>
    /// Only records the message in m_shown, whereas the game's MessageHud puts it on screen.
    /// </summary>
    public void ShowMessage(MessageType type, string text) => m_shown.Add(new KeyValuePair<MessageType, string>(type, text));
}

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public CraftingStation m_currentStation;
    public ItemDrop.ItemData m_rightItem, m_leftItem, m_helmetItem, m_chestItem, m_legItem, m_shoulderItem, m_utilityItem;
    private readonly Inventory m_inventory = new Inventory("Inventory", null, 8, 4);

    private void OnDestroy() { if (m_localPlayer == this) m_localPlayer = null; }

    public Inventory GetInventory() => m_inventory;
    public CraftingStation GetCurrentCraftingStation() => m_currentStation;
    public ItemDrop.ItemData GetCurrentWeapon() =>
        m_rightItem ?? (m_leftItem != null && m_leftItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Bow ? m_leftItem : null);

    public void Message(MessageHud.MessageType type, string msg)
    {
        if (MessageHud.instance != null) MessageHud.instance.ShowMessage(type, msg);
    }

    // Puts the item in the slot its type wears, taking off what was there.
    public void EquipItem(ItemDrop.ItemData item)
    {
        // Unlike the game, where equipping checks the item first and a two-handed weapon also
        // frees the left hand, this stub puts any item into one slot with no checks, so a
        // two-handed weapon goes to the right hand and the left item stays.
        var t = item.m_shared.m_itemType;
        switch (t)
        {
            case ItemDrop.ItemData.ItemType.Helmet: Swap(ref m_helmetItem, item); break;
            case ItemDrop.ItemData.ItemType.Chest: Swap(ref m_chestItem, item); break;
            case ItemDrop.ItemData.ItemType.Legs: Swap(ref m_legItem, item); break;
            case ItemDrop.ItemData.ItemType.Shoulder: Swap(ref m_shoulderItem, item); break;
            case ItemDrop.ItemData.ItemType.Utility: Swap(ref m_utilityItem, item); break;
            case ItemDrop.ItemData.ItemType.Shield:
            case ItemDrop.ItemData.ItemType.Bow: Swap(ref m_leftItem, item); break;
            default: Swap(ref m_rightItem, item); break;
        }
        var vis = GetComponentInChildren<VisEquipment>();
        if (vis != null) vis.UpdateEquipmentVisuals();
    }

    public void UnequipItem(ItemDrop.ItemData item)
    {
        ItemDrop.ItemData Off(ItemDrop.ItemData worn) => worn == item ? null : worn;
        m_rightItem = Off(m_rightItem); m_leftItem = Off(m_leftItem); m_helmetItem = Off(m_helmetItem);
        m_chestItem = Off(m_chestItem); m_legItem = Off(m_legItem); m_shoulderItem = Off(m_shoulderItem); m_utilityItem = Off(m_utilityItem);
        item.m_equipped = false;
        var vis = GetComponentInChildren<VisEquipment>();
        if (vis != null) vis.UpdateEquipmentVisuals();
    }

    private static void Swap(ref ItemDrop.ItemData slot, ItemDrop.ItemData item)
    {
        if (slot != null) slot.m_equipped = false;
        slot = item;
        item.m_equipped = true;
    }
}
