// The host's part, as the game and BepInEx do it: a world with item prefabs and a recipe, a local
// player at a workbench with an inventory and worn gear, the inventory window, then the core
// plug-in and this plug-in loaded in that order.
using System.Collections.Generic;
using System.IO;
using BepInEx;
using UnityEngine;
using ValheimArmory;
using ItemType = ItemDrop.ItemData.ItemType;

namespace LandeVelExample
{
    public sealed class World
    {
        public ObjectDB Db;
        public Player Player;
        public VisEquipment Vis;
        public CraftingStation Workbench;
        public InventoryGui Gui;
        public MessageHud Hud;
        public CorePlugin Core;
        public CustomiserPlugin Plugin;
        public GameObject Loader;
        public string ConfigDir;

        // Builds the world in configDir's BepInEx/config, without loading the plug-ins.
        public static World Create(string configDir)
        {
            var w = new World { ConfigDir = configDir };
            Directory.CreateDirectory(configDir);
            // Set before Load on purpose: the BaseUnityPlugin constructor builds each plug-in's
            // .cfg path from Paths.ConfigPath when the plug-in is created. Changing it after Load
            // would not move files that already exist.
            Paths.ConfigPath = configDir;
            w.Db = new GameObject("ObjectDB").AddComponent<ObjectDB>();
            // The arguments are weight, maximum stack, mesh bound size and material count.
            // SwordIron, for example, weighs 1.5, stacks to 1, has a 0.1 × 1.2 × 0.04 bound and
            // one material. HelmetBronze is the only prefab with two materials.
            w.Prefab("SwordIron", ItemType.OneHandedWeapon, 1.5f, 1, new Vector3(0.1f, 1.2f, 0.04f), 1);
            w.Prefab("HelmetBronze", ItemType.Helmet, 3f, 1, new Vector3(0.3f, 0.3f, 0.3f), 2);
            w.Prefab("ArmorIronChest", ItemType.Chest, 15f, 1, new Vector3(0.6f, 0.7f, 0.4f), 1);
            w.Prefab("ShieldWood", ItemType.Shield, 4f, 1, new Vector3(0.6f, 0.6f, 0.08f), 1);
            w.Prefab("TrophyDeer", ItemType.Trophy, 2f, 20, new Vector3(0.3f, 0.4f, 0.2f), 1);
            w.Prefab("Iron", ItemType.Material, 1f, 30, new Vector3(0.2f, 0.1f, 0.1f), 1);
            w.Prefab("Silver", ItemType.Material, 1f, 30, new Vector3(0.2f, 0.1f, 0.1f), 1);
            w.Prefab("Wood", ItemType.Material, 2f, 50, new Vector3(0.5f, 0.1f, 0.1f), 1);
            w.Prefab("LeatherScraps", ItemType.Material, 0.5f, 50, new Vector3(0.2f, 0.02f, 0.2f), 1);
            // Req looks each material up in Db, so the recipe has to come after the Prefab calls
            // for Wood, Iron and LeatherScraps.
            w.Db.m_recipes.Add(new Recipe
            {
                m_item = w.Db.GetItemPrefab("SwordIron").GetComponent<ItemDrop>(),
                m_resources = new[] { w.Req("Wood", 2), w.Req("Iron", 20), w.Req("LeatherScraps", 2) },
            });

            var pgo = new GameObject("Player");
            w.Player = pgo.AddComponent<Player>();
            var visual = new GameObject("Visual");
            visual.transform.SetParent(pgo.transform, false);
            w.Vis = visual.AddComponent<VisEquipment>();
            Player.m_localPlayer = w.Player;
            w.Workbench = new GameObject("piece_workbench").AddComponent<CraftingStation>();
            w.Workbench.m_name = "$piece_workbench";
            w.Player.m_currentStation = w.Workbench;
            w.Gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
            w.Hud = new GameObject("MessageHud").AddComponent<MessageHud>();

            var inv = w.Player.GetInventory();
            // The sword (quality 3) and the helmet (quality 2) are kept in locals because
            // EquipItem below must get the same instances that went into the inventory.
            var sword = w.Item("SwordIron", 1, 3); inv.AddItem(sword);
            var helmet = w.Item("HelmetBronze", 1, 2); inv.AddItem(helmet);
            inv.AddItem(w.Item("ArmorIronChest", 1, 1));
            inv.AddItem(w.Item("ShieldWood", 1, 1));
            inv.AddItem(w.Item("TrophyDeer", 3, 1));
            inv.AddItem(w.Item("Iron", 10, 1));
            w.Player.EquipItem(sword);
            w.Player.EquipItem(helmet);
            return w;
        }

        // Loads the core, then this plug-in (its Awake runs), as the chainloader does.
        public World Load()
        {
            // The core is added before this plug-in, as a hard dependency is loaded first. Both
            // constructors enter themselves in Chainloader.PluginInfos under their GUID.
            Loader = new GameObject("BepInEx_Manager");
            Core = Loader.AddComponent<CorePlugin>();
            Plugin = Loader.AddComponent<CustomiserPlugin>();
            return this;
        }

        /// <summary>
        /// Each step advances the engine by dt seconds, 1/60 by default. Frames(15) therefore
        /// covers a quarter of a second.
        /// </summary>
        public void Frames(int n, float dt = 1f / 60f) { for (int i = 0; i < n; i++) EngineHost.Frame(dt); }

        // Quits the game: every object goes, so each plug-in's OnDestroy runs.
        public void Quit() => EngineHost.Shutdown();

        /// <summary>
        /// Each call clones the prefab's item data, so stack and quality are set per inventory
        /// item. It also sets m_dropPrefab, which Find matches on later.
        /// </summary>
        public ItemDrop.ItemData Item(string prefab, int stack, int quality)
        {
            var go = Db.GetItemPrefab(prefab);
            var it = go.GetComponent<ItemDrop>().m_itemData.Clone();
            it.m_dropPrefab = go; it.m_stack = stack; it.m_quality = quality;
            return it;
        }

        /// <summary>
        /// Gives the first inventory item whose drop prefab has this name, or null when there is
        /// none. Items made by Item always have m_dropPrefab set.
        /// </summary>
        public ItemDrop.ItemData Find(string prefab) =>
            Player.GetInventory().GetAllItems().Find(i => i.m_dropPrefab.name == prefab);

        // Opens the inventory and puts the mouse over the cell that holds the item.
        public void Hover(ItemDrop.ItemData item)
        {
            // The inventory window is shown first, since the cell looked up below belongs to its
            // player grid.
            if (!InventoryGui.IsVisible()) Gui.Show();
            var grid = Gui.m_playerGrid;
            // Grid elements are stored row by row, so the index is y times the inventory width
            // plus x. With a width of 8, grid position (2,1) picks element 10.
            var el = grid.m_elements[item.m_gridPos.y * Player.GetInventory().GetWidth() + item.m_gridPos.x];
            var corners = new Vector3[4];
            ((RectTransform)el.m_go.transform).GetWorldCorners(corners);
            // GetWorldCorners returns bottom-left first and top-right third. Their midpoint is
            // therefore the centre of the cell.
            Input.mousePosition = (corners[0] + corners[2]) * 0.5f;
        }

        private Piece.Requirement Req(string prefab, int amount) =>
            new Piece.Requirement { m_resItem = Db.GetItemPrefab(prefab).GetComponent<ItemDrop>(), m_amount = amount };

        /// <summary>
        /// Both the item's display name and its asset names come from the prefab name. "TrophyDeer"
        /// gets m_name "$item_trophydeer", an icon "TrophyDeer_icon" and materials
        /// "TrophyDeer_mat0" and so on.
        /// </summary>
        private void Prefab(string name, ItemType type, float weight, int maxStack, Vector3 size, int materials)
        {
            var go = new GameObject(name);
            var drop = go.AddComponent<ItemDrop>();
            drop.m_itemData.m_shared = new ItemDrop.ItemData.SharedData
            {
                m_name = "$item_" + name.ToLowerInvariant(), m_itemType = type, m_weight = weight, m_maxStackSize = maxStack,
                m_icons = new[] { Sprite.Create(name + "_icon") },
            };
            var model = new GameObject("model");
            model.transform.SetParent(go.transform, false);
            // The bound is centred on the model's origin, and size is its full extent: the sword's
            // mesh reaches 0.6 up and 0.6 down.
            model.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, size) };
            var mats = new List<Material>();
            for (int i = 0; i < materials; i++) mats.Add(new Material(name + "_mat" + i));
            model.AddComponent<MeshRenderer>().sharedMaterials = mats.ToArray();
            // The prefab is registered in Db last, so GetItemPrefab finds it only after it is
            // fully built.
            Db.m_items.Add(go);
        }
    }
}
