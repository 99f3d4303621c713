using System;
using System.IO;
using HarmonyLib;
using LandeVelExample;
using ValheimArmory;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LandeVel.Tests
{
    // Each test gets the example's world in a fresh config folder, with the plug-in loaded; the
    // game quits after it. The plug-in's caches of the previous game are dropped first.
    public abstract class TestWorld : IDisposable
    {
        protected readonly World W;
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "landevel-tests", Guid.NewGuid().ToString("N"));

        protected TestWorld(bool load = true)
        {
            VgAttach.SpecSources.Clear();
            WinPos.Resets.Clear();
            VgNet.Registered.Clear();
            AccessTools.Field(typeof(GearTintPatch), "_tints").SetValue(null, null);
            AccessTools.Method(typeof(ArmorDecor), "CloseEditor").Invoke(null, null);
            File.Delete(Path.Combine(Path.GetDirectoryName(typeof(CustomiserPlugin).Assembly.Location), "decor_defaults.txt"));
            AccessTools.Field(typeof(DecorDefaults), "_map").SetValue(null, null);
            W = World.Create(Dir);
            if (load) W.Load();
        }

        public void Dispose()
        {
            W.Quit();
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
