using BepInEx.Configuration;

namespace GalsaTia;

internal static class Settings
{
    internal static ConfigEntry<bool>  NukeEnabled;
    internal static ConfigEntry<float> NukeChancePerLevel;
    internal static ConfigEntry<int>   NukeValueMin;
    internal static ConfigEntry<int>   NukeValueMax;
    internal static ConfigEntry<float> NukeSizeVsPiano;       // the bomb's length vs the vanilla piano's width
    internal static ConfigEntry<float> NukeWeightVsPiano;     // mass vs the vanilla piano
    internal static ConfigEntry<float> NukeHeavyHitForce;
    internal static ConfigEntry<int>   NukeHitsToArm;
    internal static ConfigEntry<float> NukeInstantArmForce;
    internal static ConfigEntry<float> NukeFuseSeconds;
    internal static ConfigEntry<int>   NukeKillRooms;
    internal static ConfigEntry<int>   NukeFlashRooms;
    internal static ConfigEntry<float> NukeMinKillRadius;
    internal static ConfigEntry<bool>  NukeDebugLog;

    internal static void Bind(ConfigFile c)
    {
        NukeEnabled = c.Bind("A-Bomb", "Enabled", true,
            "Adds the A-Bomb valuable (restart to apply).");
        // Compared against Random.value, which lies in [0, 1], so 1 always places a bomb and 0
        // never does.
        NukeChancePerLevel = c.Bind("A-Bomb", "ChancePerLevel", 0.10f,
            new ConfigDescription("Chance that a level has an A-Bomb (at most one per level, in a wide valuable spot). It doesn't count towards the level's valuable budget, so it never crowds out other valuables.",
                new AcceptableValueRange<float>(0f, 1f)));
        // There is no range check; nothing here keeps ValueMin from being above ValueMax.
        NukeValueMin = c.Bind("A-Bomb", "ValueMin", 40000,
            "Lowest value ($). The game picks a random value between ValueMin and ValueMax, rounded to $100.");
        NukeValueMax = c.Bind("A-Bomb", "ValueMax", 60000, "Highest value ($).");

        NukeSizeVsPiano = c.Bind("A-Bomb", "SizeVsPiano", 0.85f,
            new ConfigDescription("Length compared with the vanilla piano's width (restart to apply).", new AcceptableValueRange<float>(0.3f, 1.5f)));
        NukeWeightVsPiano = c.Bind("A-Bomb", "WeightVsPiano", 1.3f,
            new ConfigDescription("Weight compared with the vanilla piano (restart to apply).", new AcceptableValueRange<float>(0.1f, 5f)));

        // Below the game's heavy-impact level this setting does nothing, because hits are only
        // reported from ImpactHeavy.
        NukeHeavyHitForce = c.Bind("A-Bomb", "HeavyHitForce", 150f,
            "A hit at least this hard counts towards arming (the game calls 150 and up a heavy impact). Lighter bumps do nothing. With DebugLog on, every heavy hit's force is logged.");
        NukeHitsToArm = c.Bind("A-Bomb", "HitsToArm", 3,
            new ConfigDescription("Heavy hits that arm the bomb.", new AcceptableValueRange<int>(1, 20)));
        NukeInstantArmForce = c.Bind("A-Bomb", "InstantArmForce", 450f,
            "A single hit at least this hard (a long fall) arms the bomb at once.");
        NukeFuseSeconds = c.Bind("A-Bomb", "FuseSeconds", 10f,
            new ConfigDescription("Seconds from arming to the explosion. Smoke leaks out meanwhile; it can't be stopped.", new AcceptableValueRange<float>(1f, 60f)));
        // A room distance of 0 means the bomb's own room only; each step adds the adjacent rooms.
        NukeKillRooms = c.Bind("A-Bomb", "KillRooms", 1,
            new ConfigDescription("Players and enemies this many rooms away or closer die (0 = only the bomb's room, 1 = also the rooms next to it), and valuables there are destroyed. The truck counts as a room too. Also: the blinding flash.",
                new AcceptableValueRange<int>(0, 5)));
        // Values at or below KillRooms leave no rooms in the flash band, which turns the flash
        // off.
        NukeFlashRooms = c.Bind("A-Bomb", "FlashRooms", 2,
            new ConfigDescription("Players further than KillRooms but no more than this many rooms away see a flash from the bomb's direction (0 or KillRooms = off).",
                new AcceptableValueRange<int>(0, 6)));
        NukeMinKillRadius = c.Bind("A-Bomb", "MinKillRadius", 6f,
            "Everything within this many metres dies too, whatever the rooms (a backup for oddly split rooms). 0 = off.");
        // On by default, so the chance roll for each level and the hits are logged unless it is
        // switched off.
        NukeDebugLog = c.Bind("A-Bomb", "DebugLog", true,
            "Logs heavy hits, arming, the room map and who the blast reached (lines start with 'A-Bomb:').");
    }
}
