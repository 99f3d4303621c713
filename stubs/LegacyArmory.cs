// Stand-in for the older armory plug-in (com.jdoe.valheimarmory): only the two gear-colour settings
// that this plug-in points at its own entries when the older one is loaded.
using BepInEx.Configuration;

namespace ValheimArmory
{
    public class ArmoryPlugin
    {
        public const string GUID = "com.jdoe.valheimarmory";
        public static ConfigEntry<bool> EnableGearTint;
        public static ConfigEntry<string> GearTintData;
    }
}
