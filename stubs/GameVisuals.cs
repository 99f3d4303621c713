// Stand-in for the game's VisEquipment (a character's bone skeleton and the instances of the items
// it wears, rebuilt by UpdateEquipmentVisuals from its Player's equipped items) and InventoryGui
// with its InventoryGrid (one screen rectangle per cell; the hovered element is the one under
// Input.mousePosition). No drawing.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class VisEquipment : MonoBehaviour
{
    public SkinnedMeshRenderer m_bodyModel;
    public Transform m_helmet, m_rightHand, m_leftHand;

    public GameObject m_helmetItemInstance, m_rightItemInstance, m_leftItemInstance, m_rightBackItemInstance, m_leftBackItemInstance;
    public List<GameObject> m_chestItemInstances, m_legItemInstances, m_shoulderItemInstances, m_utilityItemInstances;
    private readonly Dictionary<string, ItemDrop.ItemData> m_shown = new Dictionary<string, ItemDrop.ItemData>();

    // A small humanoid skeleton: name, parent, local position.
    private static readonly (string name, string parent, Vector3 pos)[] Skeleton =
    {
        ("Hips", "", new Vector3(0f, 1f, 0f)), ("Spine", "Hips", new Vector3(0f, 0.15f, 0f)), ("Chest", "Spine", new Vector3(0f, 0.2f, 0f)),
        ("Neck", "Chest", new Vector3(0f, 0.25f, 0f)), ("Head", "Neck", new Vector3(0f, 0.1f, 0f)),
        ("RightArm", "Chest", new Vector3(0.2f, 0.2f, 0f)), ("RightForeArm", "RightArm", new Vector3(0.25f, 0f, 0f)), ("RightHand", "RightForeArm", new Vector3(0.25f, 0f, 0f)),
        ("LeftArm", "Chest", new Vector3(-0.2f, 0.2f, 0f)), ("LeftForeArm", "LeftArm", new Vector3(-0.25f, 0f, 0f)), ("LeftHand", "LeftForeArm", new Vector3(-0.25f, 0f, 0f)),
        ("RightUpLeg", "Hips", new Vector3(0.1f, -0.05f, 0f)), ("RightLeg", "RightUpLeg", new Vector3(0f, -0.45f, 0f)),
        ("LeftUpLeg", "Hips", new Vector3(-0.1f, -0.05f, 0f)), ("LeftLeg", "LeftUpLeg", new Vector3(0f, -0.45f, 0f)),
    };

    /// <summary>
    /// The bones are made here in code from the table above; in the game they come with the
    /// character model, so the bone positions and the order behind m_bodyModel.bones[0] belong to
    /// this stub alone.
    /// </summary>
    private void Awake()
    {
        var body = new GameObject("body");
        body.transform.SetParent(transform, false);
        m_bodyModel = body.AddComponent<SkinnedMeshRenderer>();
        var bones = new Dictionary<string, Transform>();
        foreach (var (name, parent, pos) in Skeleton)
        {
            var bone = new GameObject(name).transform;
            bone.SetParent(parent == "" ? transform : bones[parent], false);
            bone.localPosition = pos;
            bones[name] = bone;
        }
        m_bodyModel.bones = System.Array.ConvertAll(Skeleton, b => bones[b.name]);
        m_helmet = AttachPoint("Helmet_attach", bones["Head"]);
        m_rightHand = AttachPoint("RightHand_Attach", bones["RightHand"]);
        m_leftHand = AttachPoint("LeftHand_Attach", bones["LeftHand"]);
    }

    private static Transform AttachPoint(string name, Transform bone)
    {
        var t = new GameObject(name).transform;
        t.SetParent(bone, false);
        return t;
    }

    // Rebuilds the instance of every slot whose worn item changed.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateEquipmentVisuals()
    {
        // The worn items are read straight off the parent Player; the game's VisEquipment works
        // from the item names it has been told to show, not from a Player.
        var p = GetComponentInParent<Player>();
        if (p == null) return;
        Transform pelvis = m_bodyModel.bones[0];
        m_helmetItemInstance = Single("helmet", p.m_helmetItem, m_helmetItemInstance, m_helmet);
        m_rightItemInstance = Single("right", p.m_rightItem, m_rightItemInstance, m_rightHand);
        m_leftItemInstance = Single("left", p.m_leftItem, m_leftItemInstance, m_leftHand);
        m_chestItemInstances = Multi("chest", p.m_chestItem, m_chestItemInstances, pelvis);
        m_legItemInstances = Multi("legs", p.m_legItem, m_legItemInstances, pelvis);
        m_shoulderItemInstances = Multi("shoulder", p.m_shoulderItem, m_shoulderItemInstances, pelvis);
        m_utilityItemInstances = Multi("utility", p.m_utilityItem, m_utilityItemInstances, pelvis);
    }

    private bool Changed(string slot, ItemDrop.ItemData item)
    {
        m_shown.TryGetValue(slot, out var had);
        if (had == item) return false;
        m_shown[slot] = item;
        return true;
    }

    private GameObject Single(string slot, ItemDrop.ItemData item, GameObject current, Transform parent)
    {
        if (!Changed(slot, item)) return current;
        if (current != null) Destroy(current);
        return Spawn(item, parent);
    }

    private List<GameObject> Multi(string slot, ItemDrop.ItemData item, List<GameObject> current, Transform parent)
    {
        if (!Changed(slot, item)) return current;
        if (current != null) foreach (var go in current) Destroy(go);
        var go2 = Spawn(item, parent);
        return go2 != null ? new List<GameObject> { go2 } : null;
    }

    private static GameObject Spawn(ItemDrop.ItemData item, Transform parent)
    {
        if (item == null || item.m_dropPrefab == null) return null;
        var go = Instantiate(item.m_dropPrefab, parent);
        foreach (var drop in go.GetComponentsInChildren<ItemDrop>(true)) Destroy(drop);
        return go;
    }
}

public class InventoryGrid : MonoBehaviour
{
    public class Element
    {
        public Vector2i m_pos;
        public GameObject m_go;
    }

    public const float CellSize = 64f, CellSpacing = 70f;
    public List<Element> m_elements = new List<Element>();
    private Inventory m_inventory;

    public Inventory GetInventory() => m_inventory;

    // One element per cell, row by row, laid out from the grid's top-left corner.
    public void UpdateInventory(Inventory inv)
    {
        m_inventory = inv;
        if (m_elements.Count == inv.GetWidth() * inv.GetHeight()) return;
        foreach (var e in m_elements) Destroy(e.m_go);
        m_elements.Clear();
        var rt = (RectTransform)transform;
        rt.sizeDelta = new Vector2(inv.GetWidth() * CellSpacing, inv.GetHeight() * CellSpacing);
        for (int y = 0; y < inv.GetHeight(); y++)
            for (int x = 0; x < inv.GetWidth(); x++)
            {
                var go = new GameObject("Element", typeof(RectTransform));
                go.transform.SetParent(transform, false);
                var ert = (RectTransform)go.transform;
                ert.anchorMin = ert.anchorMax = new Vector2(0f, 1f);
                ert.sizeDelta = new Vector2(CellSize, CellSize);
                ert.anchoredPosition = new Vector2(x * CellSpacing + CellSize / 2f, -(y * CellSpacing + CellSize / 2f));
                m_elements.Add(new Element { m_pos = new Vector2i(x, y), m_go = go });
            }
    }

    public Element GetHoveredElement()
    {
        foreach (var e in m_elements)
            if (RectTransformUtility.RectangleContainsScreenPoint((RectTransform)e.m_go.transform, Input.mousePosition, null)) return e;
        return null;
    }
}

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public InventoryGrid m_playerGrid;
    // Which vanilla crafting tab shows: the craft list or the upgrade list.
    public bool m_upgradeTabActive;
    private bool m_visible;

    private void Awake()
    {
        instance = this;
        var grid = new GameObject("PlayerGrid", typeof(RectTransform));
        grid.transform.SetParent(transform, false);
        m_playerGrid = grid.AddComponent<InventoryGrid>();
    }

    private void OnDestroy() { if (instance == this) instance = null; }

    public static bool IsVisible() => instance != null && instance.m_visible;

    public void Show()
    {
        m_visible = true;
        if (Player.m_localPlayer != null) m_playerGrid.UpdateInventory(Player.m_localPlayer.GetInventory());
    }

    public void Hide() => m_visible = false;
    public void OnTabCraftPressed() => m_upgradeTabActive = false;
    public void OnTabUpgradePressed() => m_upgradeTabActive = true;
}
