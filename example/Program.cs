// The start: a short game session that loads the plug-in the way BepInEx and the game do, then
// decorates the sword, asks the core's "manifest" diagnostic, and quits.
// Usage: dotnet run --project example [config folder]
using System;
using System.IO;
using UnityEngine;
using ValheimArmory;

namespace LandeVelExample
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string dir = args.Length > 0 ? args[0] : Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
            var world = World.Create(dir).Load();
            world.Frames(3);
            Console.WriteLine("Config written: " + world.Plugin.Config.ConfigFilePath);

            // The Decorate key on the hovered sword, inventory open at the workbench.
            var sword = world.Find("SwordIron");
            world.Hover(sword);
            Input.PressKey(KeyCode.V);
            world.Frames(1);
            Console.WriteLine("Decorating: " + ArmorDecor.EditItemName + ", Customize tab open: " + CustomizeTab.Active);

            // One deer trophy into the first quadrant, nudged up, then saved into the sword.
            float before = sword.GetWeight();
            ArmorDecor.DropIntoSlot(world.Find("TrophyDeer"), 0);
            ArmorDecor.NudgePos(1, 0.1f);
            ArmorDecor.SaveAll();
            world.Frames(15);
            Console.WriteLine("Sword weight " + before + " -> " + sword.GetWeight() + ", trophies left: " + world.Find("TrophyDeer").m_stack);
            Console.WriteLine("Worn decoration at " + ArmorDecor.SelectedAnchorWorld());

            // The core's diagnostic command hands its key on to the plug-in.
            CustomiserPlugin.RunDiagnostic("manifest", new string[0], Console.WriteLine);

            world.Gui.Hide();
            world.Frames(2);
            Console.WriteLine("Customize tab open after closing the inventory: " + CustomizeTab.Active);
            world.Quit();
            return 0;
        }
    }
}
