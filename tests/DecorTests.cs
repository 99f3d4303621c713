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

        private void PressDecorate(ItemDrop.ItemData item)
        {
            W.Hover(item);
            Input.PressKey(KeyCode.V);
            W.Frames(1);
        }

        private static VgAttach.ItemDecor Decor(int slot) => ArmorDecor.ItemViewDecor().Single(d => d.slot == slot);

        [Fact]
        public void Decorate_key_opens_the_hovered_item_only_at_a_workbench_and_only_for_gear()
        {
            PressDecorate(W.Find("Iron"));
            Assert.False(ArmorDecor.HasEditItem);

            W.Player.m_currentStation = null;
            PressDecorate(Sword);
            Assert.False(ArmorDecor.HasEditItem);
            Assert.Contains(W.Hud.m_shown, m => m.Value == "Customize at a workbench");

            W.Player.m_currentStation = W.Workbench;
            PressDecorate(Sword);
            Assert.Equal("SwordIron", ArmorDecor.EditItemPrefab);
            Assert.True(CustomizeTab.Active);
        }

        [Fact]
        public void Edits_are_stored_in_the_item_and_read_back_on_reopening()
        {
            PressDecorate(Sword);
            ArmorDecor.DropIntoSlot(W.Find("TrophyDeer"), 3);
            Assert.Equal(2, W.Find("TrophyDeer").m_stack);
            ArmorDecor.SetPos(new Vector3(0.1f, 0.2f, 0.3f));
            ArmorDecor.SetRot(new Vector3(0f, 45f, 0f));
            ArmorDecor.SetScale(1.5f);
            ArmorDecor.SetBone("Chest");
            ArmorDecor.SaveAll();
            Assert.Equal(4, Sword.m_customData["rpg_decorXf"].Split('|').Length);

            ArmorDecor.CloseEditor();
            ArmorDecor.SetEditItem(Sword);
            ArmorDecor.SelectSlot(3);
            Assert.Equal("TrophyDeer", ArmorDecor.DecorPrefabAt(3));
            Assert.Equal(new Vector3(0.1f, 0.2f, 0.3f), ArmorDecor.GetPos());
            Assert.Equal(1.5f, ArmorDecor.GetScale());
            Assert.Equal("Chest", ArmorDecor.GetBone());

            Assert.NotNull(ArmorDecor.TakeToPlayer(3));
            Assert.False(ArmorDecor.HasDecorAt(3));
            Assert.Equal(3, W.Find("TrophyDeer").m_stack);
        }

        [Fact]
        public void Worn_decorations_spawn_on_their_bone_move_on_nudges_and_clear_when_disabled()
        {
            PressDecorate(Sword);
            ArmorDecor.DropIntoSlot(W.Find("TrophyDeer"), 0);
            W.Frames(15);
            GameObject spawned = W.Vis.m_rightHand.GetComponentsInChildren<Transform>().First(t => t.name == "TrophyDeer").gameObject;

            ArmorDecor.NudgePos(1, 0.25f);
            W.Frames(15);
            Assert.True(spawned != null);
            Assert.Equal(new Vector3(0f, 0.25f, 0f), spawned.transform.localPosition);

            ArmorDecor.SetBone("Head");
            W.Frames(15);
            Assert.True(spawned == null);
            Assert.NotNull(W.Vis.m_bodyModel.bones.First(b => b.name == "Head").Find("TrophyDeer"));

            W.Gui.Hide();
            W.Frames(30);
            Assert.False(ArmorDecor.HasEditItem);
            var spec = Assert.Single(VgAttach.CollectSpecs());
            Assert.Equal(("TrophyDeer", "Head"), (spec.prefab, spec.bone));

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
            Assert.Equal(1.5f + 2f + 1f, Sword.GetWeight());
            Assert.Equal(3f, W.Find("HelmetBronze").GetWeight());
        }

        [Fact]
        public void Decorate_settings_carry_over_from_the_older_plugins_file()
        {
            W.Quit();
            File.Delete(Path.Combine(Dir, CustomiserPlugin.GUID + ".cfg"));
            File.WriteAllText(Path.Combine(Dir, "com.jdoe.valheimarmory.cfg"), "[Loadout]\nDecorateKey = B\nDecorateEnable = false\n");
            W.Load();
            Assert.Equal(KeyCode.B, ArmorDecor.OpenKey.Value.MainKey);
            Assert.False(ArmorDecor.Enable.Value);
        }
    }
}
