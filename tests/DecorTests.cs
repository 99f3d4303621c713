/*
 * Exercises ArmorDecor's per-item decoration editor. Pressing V over a hovered piece of gear at a
 * workbench opens that item for editing. Units dropped from the player's inventory fill numbered
 * slots; each slot's pose and bone are saved into the item's custom data and read back on
 * reopening. Worn copies are spawned on bones over later frames, so the facts run frames before
 * looking for them. Other facts cover weight, settings taken from the older plugin's file, frozen
 * poses, per-prefab defaults and stacked units in a stored container.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using ValheimArmory;
using Xunit;

namespace LandeVel.Tests
{
    public class DecorTests : TestWorld
    {
        private ItemDrop.ItemData Sword => W.Find("SwordIron");

        /// <summary>
        /// The key press is only acted on during a frame.
        /// </summary>
        private void PressDecorate(ItemDrop.ItemData item)
        {
            W.Hover(item);
            Input.PressKey(KeyCode.V);
            W.Frames(1);
        }

        /// <summary>
        /// Single throws unless the editor view holds exactly one decoration for that slot.
        /// </summary>
        private static VgAttach.ItemDecor Decor(int slot) => ArmorDecor.ItemViewDecor().Single(d => d.slot == slot);

        [Fact]
        public void Decorate_key_opens_the_hovered_item_only_at_a_workbench_and_only_for_gear()
        {
            PressDecorate(W.Find("Iron"));
            Assert.False(ArmorDecor.HasEditItem);

            // Without a crafting station nothing opens, and the hint is shown instead.
            W.Player.m_currentStation = null;
            PressDecorate(Sword);
            Assert.False(ArmorDecor.HasEditItem);
            Assert.Contains(W.Hud.m_shown, m => m.Value == "Customize at a workbench");

            // An edit item already left by the Customize tab is replaced by the hovered sword.
            W.Player.m_currentStation = W.Workbench;
            HarmonyLib.AccessTools.Field(typeof(CustomizeTab), "_editItem").SetValue(null, W.Find("HelmetBronze"));
            PressDecorate(Sword);
            Assert.Equal("SwordIron", ArmorDecor.EditItemPrefab);
            Assert.True(CustomizeTab.Active);
        }

        [Fact]
        public void Edits_are_stored_in_the_item_and_read_back_on_reopening()
        {
            PressDecorate(Sword);
            // A drop takes one unit, here out of a stack of 3.
            ArmorDecor.DropIntoSlot(W.Find("TrophyDeer"), 3);
            Assert.Equal(2, W.Find("TrophyDeer").m_stack);
            ArmorDecor.SetPos(new Vector3(0.1f, 0.2f, 0.3f));
            ArmorDecor.SetRot(new Vector3(0f, 45f, 0f));
            ArmorDecor.SetScale(1.5f);
            ArmorDecor.SetBone("Chest");
            ArmorDecor.SaveAll();
            // Four '|'-separated parts are saved, one per slot, even though only slot 3 is filled.
            Assert.Equal(4, Sword.m_customData["rpg_decorXf"].Split('|').Length);

            // Reopening through SetEditItem must read pose, scale and bone back from the item.
            ArmorDecor.CloseEditor();
            ArmorDecor.SetEditItem(Sword);
            ArmorDecor.SelectSlot(3);
            Assert.Equal("TrophyDeer", ArmorDecor.DecorPrefabAt(3));
            Assert.Equal(new Vector3(0.1f, 0.2f, 0.3f), ArmorDecor.GetPos());
            Assert.Equal(1.5f, ArmorDecor.GetScale());
            Assert.Equal("Chest", ArmorDecor.GetBone());

            // Taking the decoration back returns its unit to the player's stack.
            Assert.NotNull(ArmorDecor.TakeToPlayer(3));
            Assert.False(ArmorDecor.HasDecorAt(3));
            Assert.Equal(3, W.Find("TrophyDeer").m_stack);

            // A stored container that cannot be read is not opened, nor saved over on closing.
            ArmorDecor.CloseEditor();
            Sword.m_customData["rpg_decor"] = "not a package";
            PressDecorate(Sword);
            Assert.False(ArmorDecor.HasEditItem);
            ArmorDecor.CloseEditor();
            Assert.Equal("not a package", Sword.m_customData["rpg_decor"]);
        }

        [Fact]
        public void Worn_decorations_spawn_on_their_bone_move_on_nudges_and_clear_when_disabled()
        {
            PressDecorate(Sword);
            // On the sword the default bone leads to the right hand; spawning takes several
            // frames.
            ArmorDecor.DropIntoSlot(W.Find("TrophyDeer"), 0);
            W.Frames(15);
            GameObject spawned = W.Vis.m_rightHand.GetComponentsInChildren<Transform>().First(t => t.name == "TrophyDeer").gameObject;

            // Axis 1 is y. The same spawned object moves rather than being replaced, so the old
            // reference stays alive.
            ArmorDecor.NudgePos(1, 0.25f);
            W.Frames(15);
            Assert.True(spawned != null);
            Assert.Equal(new Vector3(0f, 0.25f, 0f), spawned.transform.localPosition);

            // A new bone destroys the old copy, which Unity's == then reports as null, and spawns
            // one under Head.
            ArmorDecor.SetBone("Head");
            W.Frames(15);
            Assert.True(spawned == null);
            Assert.NotNull(W.Vis.m_bodyModel.bones.First(b => b.name == "Head").Find("TrophyDeer"));

            // After the GUI is hidden and _next is cleared, this Tick lists the one local spec.
            W.Gui.Hide();
            W.Frames(1);
            HarmonyLib.AccessTools.Field(typeof(ArmorDecor), "_next").SetValue(null, 0f);
            ArmorDecor.Tick();
            Assert.Single(ArmorDecor.LocalSpecs);
            // After more frames the editor has closed, and the collected spec carries the last
            // chosen bone.
            W.Frames(30);
            Assert.False(ArmorDecor.HasEditItem);
            var spec = Assert.Single(VgAttach.CollectSpecs());
            Assert.Equal(("TrophyDeer", "Head"), (spec.prefab, spec.bone));

            // Turning the feature off clears the local specs and removes the copy from Head.
            ArmorDecor.Enable.Value = false;
            W.Frames(15);
            Assert.Empty(ArmorDecor.LocalSpecs);
            Assert.Null(W.Vis.m_bodyModel.bones.First(b => b.name == "Head").Find("TrophyDeer"));
        }

        [Fact]
        public void Weight_of_a_decorated_item_includes_its_decorations()
        {
            PressDecorate(Sword);
            ArmorDecor.DropIntoSlot(W.Find("TrophyDeer"), 0);
            ArmorDecor.DropIntoSlot(W.Find("Iron"), 1);
            // The sword's own 1.5 plus 2 for the trophy and 1 for the Iron unit; an undecorated
            // helmet keeps its own weight.
            Assert.Equal(1.5f + 2f + 1f, Sword.GetWeight());
            Assert.Equal(3f, W.Find("HelmetBronze").GetWeight());
        }

        [Fact]
        public void Decorate_settings_carry_over_from_the_older_plugins_file()
        {
            // Only the older plugin's file exists on reload, with both settings under Loadout, and
            // they are taken over.
            W.Quit();
            File.Delete(Path.Combine(Dir, CustomiserPlugin.GUID + ".cfg"));
            File.WriteAllText(Path.Combine(Dir, "com.jdoe.valheimarmory.cfg"), "[Loadout]\nDecorateKey = B\nDecorateEnable = false\n");
            W.Load();
            Assert.Equal(KeyCode.B, ArmorDecor.OpenKey.Value.MainKey);
            Assert.False(ArmorDecor.Enable.Value);
        }
    
        [Fact]
        public void Freeze_bakes_the_pose_so_later_nudges_move_in_the_frozen_frame()
        {
            PressDecorate(Sword);
            ArmorDecor.DropIntoSlot(W.Find("TrophyDeer"), 0);
            ArmorDecor.SetPos(new Vector3(0.1f, 0f, 0f));
            ArmorDecor.SetRot(new Vector3(0f, 90f, 0f));
            ArmorDecor.SetScale(2f);
            // Freezing bakes position, rotation and scale into the decoration and resets the
            // editable pose to zero and scale 1.
            ArmorDecor.FreezeSlot();
            Assert.Equal(Vector3.zero, ArmorDecor.GetPos());
            Assert.Equal(1f, ArmorDecor.GetScale());
            Assert.Equal(new Vector3(0.1f, 0f, 0f), Decor(0).pos);

            // The nudge now moves in the frozen frame: turned 90° about y, axis 0 points along −z,
            // and the frozen scale 2 doubles 0.1, giving z = −0.2.
            ArmorDecor.NudgePos(0, 0.1f);
            Assert.Equal(new Vector3(0.1f, 0f, -0.2f), Decor(0).pos);
            // A scale nudge of −5 does not go to zero or below; with the frozen 2 the result is
            // 0.02.
            ArmorDecor.NudgeScale(-5f);
            Assert.Equal(0.02f, Decor(0).scale, 4);

            // Reset returns to the frozen pose, while Clear also drops the freeze.
            ArmorDecor.ResetSlot();
            Assert.Equal((new Vector3(0.1f, 0f, 0f), 2f), (Decor(0).pos, Decor(0).scale));
            ArmorDecor.ClearSlot();
            Assert.Equal((Vector3.zero, 1f), (Decor(0).pos, Decor(0).scale));
            ArmorDecor.PresetSlot(0f, 0.15f, 0f);
            Assert.Equal(new Vector3(0f, 0.15f, 0f), ArmorDecor.GetPos());
        }

        [Fact]
        public void A_fresh_quadrant_is_seeded_from_the_prefabs_saved_default_and_the_four_part_form()
        {
            // The pose saved as TrophyDeer's default seeds the next TrophyDeer dropped into an
            // empty slot.
            PressDecorate(Sword);
            ArmorDecor.DropIntoSlot(W.Find("TrophyDeer"), 0);
            ArmorDecor.SetPos(new Vector3(0f, 0.3f, 0f));
            ArmorDecor.SetSlotAsDefault();
            ArmorDecor.DropIntoSlot(W.Find("TrophyDeer"), 1);
            Assert.Equal(new Vector3(0f, 0.3f, 0f), ArmorDecor.GetPos());

            // A one-unit swap leaves the quadrant's pose, and the old unit goes back.
            ArmorDecor.DropIntoSlot(W.Find("Iron"), 1);
            // TrophyDeer went from 3 to 1 for slots 0 and 1, then back to 2 after the swap.
            Assert.Equal(("Iron", 2), (ArmorDecor.DecorPrefabAt(1), W.Find("TrophyDeer").m_stack));

            // The defaults file sits beside the plugin's assembly, one
            // prefab=bone~position~rotation~scale per line. Clearing _map makes the next drop read
            // it again.
            string file = Path.Combine(Path.GetDirectoryName(typeof(CustomiserPlugin).Assembly.Location), "decor_defaults.txt");
            File.WriteAllText(file, "Iron=Chest~0,0.1,0~0,90,0~2\n");
            HarmonyLib.AccessTools.Field(typeof(DecorDefaults), "_map").SetValue(null, null);
            ArmorDecor.DropIntoSlot(W.Find("Iron"), 2);
            var d = Decor(2);
            Assert.Equal((new Vector3(0f, 0.1f, 0f), 2f, "Chest"), (d.pos, d.scale, ArmorDecor.GetBone()));
            Assert.Equal(90f, d.rot.y, 3);

            // A defaults file that could not be read once is not written over by the next save.
            HarmonyLib.AccessTools.Field(typeof(DecorDefaults), "_map").SetValue(null, null);
            // FileShare.None keeps the file locked, so the read during this drop fails.
            using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                ArmorDecor.DropIntoSlot(W.Find("TrophyDeer"), 3);
            ArmorDecor.SetSlotAsDefault();
            Assert.Contains("Iron=Chest", File.ReadAllText(file));
        }

        [Fact]
        public void Default_bone_follows_the_decorated_items_type_and_CycleBone_wraps_through_default()
        {
            // Each gear type gets its own default bone, written in parentheses, which the worn
            // spec uses after closing.
            foreach (var (prefab, bone) in new[] { ("HelmetBronze", "(equip:helmet)"), ("ShieldWood", "(equip:leftHand)"), ("ArmorIronChest", "(pelvis)") })
            {
                var gear = W.Find(prefab);
                W.Player.EquipItem(gear);
                PressDecorate(gear);
                ArmorDecor.DropIntoSlot(W.Find("TrophyDeer"), 0);
                ArmorDecor.CloseEditor();
                W.Frames(30);
                Assert.Contains(ArmorDecor.LocalSpecs, s => s.bone == bone);
            }

            PressDecorate(Sword);
            var bones = ArmorDecor.BoneList();
            // Going back from the default "" wraps to the last entry of BoneList, and going
            // forward from there returns to "".
            ArmorDecor.CycleBone(-1);
            Assert.Equal(bones.Last(), ArmorDecor.GetBone());
            ArmorDecor.CycleBone(1);
            Assert.Equal("", ArmorDecor.GetBone());
        }

        [Fact]
        public void A_stacked_quadrant_keeps_one_unit_and_gives_the_rest_back()
        {
            // The stored container holds one stack of 4 TrophyDeer as a base64 ZPackage.
            var inv = new Inventory("$rpg_decorate", null, 2, 2);
            inv.AddItem(W.Item("TrophyDeer", 4, 1));
            var pkg = new ZPackage();
            inv.Save(pkg);
            Sword.m_customData["rpg_decor"] = pkg.GetBase64();

            PressDecorate(Sword);
            W.Frames(1);
            Assert.Single(ArmorDecor.ItemViewDecor());
            // One unit stays as a decoration, and the other 3 join the player's 3.
            Assert.Equal(3 + 3, W.Find("TrophyDeer").m_stack);
        }
    }
}
