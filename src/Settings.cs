/*
 * Declares every player-tunable setting of the mod as a static BepInEx ConfigEntry and binds them
 * all in one pass from a ConfigFile. Each field stays null until Bind has run, so Bind must be
 * called before any other code reads a Value. The first Bind argument is the section and the
 * second the key stored in the config file, and the two need not match the field name, as with
 * CompassScale stored as ItemScale. Entries built with an AcceptableValueRange are held inside
 * that range by BepInEx, while the plain ones accept any value of their type.
 */
using BepInEx.Configuration;

namespace GalsaTia
{
    internal static class Settings
    {
        // ── A-BOMB ────────────────────────────────────────────────────────────
        internal static ConfigEntry<bool> NukeEnabled;
        /// <summary>
        /// A probability from 0 to 1 per level, so the default 0.10 gives roughly one level in ten
        /// an A-Bomb, as its description states.
        /// </summary>
        internal static ConfigEntry<float> NukeChancePerLevel;
        /// <summary>
        /// ValueMin and ValueMax carry no range limit; per the description a value between them is
        /// picked and rounded to $100, so the defaults give 40000 to 60000 in steps of 100.
        /// </summary>
        internal static ConfigEntry<int> NukeValueMin;
        internal static ConfigEntry<int> NukeValueMax;
        /// <summary>
        /// Factors relative to the vanilla piano that, per their descriptions, are read only at
        /// startup, so changing them mid-game takes effect after a restart.
        /// </summary>
        internal static ConfigEntry<float> NukeSizeVsPiano;
        internal static ConfigEntry<float> NukeWeightVsPiano;
        /// <summary>
        /// HeavyHitForce, HitsToArm and InstantArmForce describe two ways to arm: with the
        /// defaults, three hits of 150 or more, or a single hit of 450 or more.
        /// </summary>
        internal static ConfigEntry<float> NukeHeavyHitForce;
        internal static ConfigEntry<int> NukeHitsToArm;
        internal static ConfigEntry<float> NukeInstantArmForce;
        internal static ConfigEntry<float> NukeFuseSeconds;
        /// <summary>
        /// KillRooms counts room steps from the bomb's room, 0 being that room alone and 1 adding
        /// its neighbours; FlashRooms only matters when larger, so with the defaults of 1 and 2,
        /// players exactly two rooms away see the flash and nobody further does.
        /// </summary>
        internal static ConfigEntry<int> NukeKillRooms;
        internal static ConfigEntry<int> NukeFlashRooms;
        /// <summary>
        /// A distance in metres that the described blast applies on top of room counting; its key
        /// has no range limit, and the description marks 0 as off.
        /// </summary>
        internal static ConfigEntry<float> NukeMinKillRadius;
        internal static ConfigEntry<bool> NukeDebugLog;

        // ── ENEMY COMPASS / EXTRACTION COMPASS ────────────────────────────────
        internal static ConfigEntry<bool> EnemyCompassEnabled;
        internal static ConfigEntry<bool> ExtractionCompassEnabled;
        internal static ConfigEntry<int> EnemyCompassValueMin;
        internal static ConfigEntry<int> EnemyCompassValueMax;
        internal static ConfigEntry<int> ExtractionCompassValueMin;
        internal static ConfigEntry<int> ExtractionCompassValueMax;

        // ── COMPASSES (shared) ────────────────────────────────────────────────
        internal static ConfigEntry<float> CompassScale;
        internal static ConfigEntry<float> CompassEmblemVsCompass;
        internal static ConfigEntry<float> CompassRobeYaw;
        /// <summary>
        /// Both string settings hold comma-separated name fragments, matched against the piece
        /// names that the descriptions say are written to LogOutput.log.
        /// </summary>
        internal static ConfigEntry<string> CompassHideRobeParts;
        internal static ConfigEntry<string> CompassExtractionParts;
        internal static ConfigEntry<bool> CompassTestSpawn;
        /// <summary>
        /// ShakeFar and ShakeNear bound the distance band in metres over which the needle's shake
        /// grows, 25 down to 2 by default, and ShakeMax caps the offset within 0 to 90 degrees.
        /// </summary>
        internal static ConfigEntry<float> CompassShakeFar;
        internal static ConfigEntry<float> CompassShakeNear;
        internal static ConfigEntry<float> CompassShakeMax;

        internal static void Bind(ConfigFile c)
        {
            // Each call keeps the value already stored under that section and key if the file has
            // one, and otherwise writes the default, so renaming a section or key string drops
            // players' saved values.
            NukeEnabled = c.Bind("A-Bomb", "Enabled", true, "Adds the A-Bomb valuable (restart to apply).");
            NukeChancePerLevel = c.Bind("A-Bomb", "ChancePerLevel", 0.10f,
                new ConfigDescription("Chance that a level has an A-Bomb (at most one per level, in a wide valuable spot). It doesn't count towards the level's valuable budget, so it never crowds out other valuables.", new AcceptableValueRange<float>(0f, 1f)));
            NukeValueMin = c.Bind("A-Bomb", "ValueMin", 40000, "Lowest value ($). The game picks a random value between ValueMin and ValueMax, rounded to $100.");
            NukeValueMax = c.Bind("A-Bomb", "ValueMax", 60000, "Highest value ($).");
            NukeSizeVsPiano = c.Bind("A-Bomb", "SizeVsPiano", 0.85f, new ConfigDescription("Length compared with the vanilla piano's width (restart to apply).", new AcceptableValueRange<float>(0.3f, 1.5f)));
            NukeWeightVsPiano = c.Bind("A-Bomb", "WeightVsPiano", 1.3f, new ConfigDescription("Weight compared with the vanilla piano (restart to apply).", new AcceptableValueRange<float>(0.1f, 5f)));
            NukeHeavyHitForce = c.Bind("A-Bomb", "HeavyHitForce", 150f, "A hit at least this hard counts towards arming (the game calls 150 and up a heavy impact). Lighter bumps do nothing. With DebugLog on, every heavy hit's force is logged.");
            NukeHitsToArm = c.Bind("A-Bomb", "HitsToArm", 3, new ConfigDescription("Heavy hits that arm the bomb.", new AcceptableValueRange<int>(1, 20)));
            NukeInstantArmForce = c.Bind("A-Bomb", "InstantArmForce", 450f, "A single hit at least this hard (a long fall) arms the bomb at once.");
            NukeFuseSeconds = c.Bind("A-Bomb", "FuseSeconds", 10f, new ConfigDescription("Seconds from arming to the explosion. Smoke leaks out meanwhile; it can't be stopped.", new AcceptableValueRange<float>(1f, 60f)));
            NukeKillRooms = c.Bind("A-Bomb", "KillRooms", 1, new ConfigDescription("Players and enemies this many rooms away or closer die (0 = only the bomb's room, 1 = also the rooms next to it), and valuables there are destroyed. The truck counts as a room too. Also: the blinding flash.", new AcceptableValueRange<int>(0, 5)));
            NukeFlashRooms = c.Bind("A-Bomb", "FlashRooms", 2, new ConfigDescription("Players further than KillRooms but no more than this many rooms away see a flash from the bomb's direction (0 or KillRooms = off).", new AcceptableValueRange<int>(0, 6)));
            NukeMinKillRadius = c.Bind("A-Bomb", "MinKillRadius", 6f, "Everything within this many metres dies too, whatever the rooms (a backup for oddly split rooms). 0 = off.");
            EnemyCompassEnabled = c.Bind("Enemy Compass", "Enabled", true, "Adds the Enemy Compass valuable: its needle points to the nearest enemy, and wanders when there are none (restart to apply).");
            EnemyCompassValueMin = c.Bind("Enemy Compass", "ValueMin", 2500, "Lowest value ($).");
            EnemyCompassValueMax = c.Bind("Enemy Compass", "ValueMax", 5000, "Highest value ($).");
            ExtractionCompassEnabled = c.Bind("Extraction Compass", "Enabled", true, "Adds the Extraction Compass valuable: its needle points to the nearest extraction point not yet completed, and wanders when there are none (restart to apply).");
            ExtractionCompassValueMin = c.Bind("Extraction Compass", "ValueMin", 2500, "Lowest value ($).");
            ExtractionCompassValueMax = c.Bind("Extraction Compass", "ValueMax", 5000, "Highest value ($).");
            CompassScale = c.Bind("Compasses", "ItemScale", 5.2f, new ConfigDescription("Scale of both compasses (1 = 8 cm across and 9 cm tall without the emblem; 5.2 = 43 cm across; restart to apply).", new AcceptableValueRange<float>(0.5f, 12f)));
            CompassEmblemVsCompass = c.Bind("Compasses", "EmblemVsCompass", 0.5f, new ConfigDescription("Height of the emblem on top (the Robe, the extraction screen, the eye or the dollar sign) compared with the compass's frame.", new AcceptableValueRange<float>(0.1f, 2f)));
            CompassRobeYaw = c.Bind("Compasses", "RobeYaw", 0f, new ConfigDescription("Turns the Enemy Compass's little Robe, in degrees, in case it faces the wrong way.", new AcceptableValueRange<float>(-180f, 180f)));
            CompassHideRobeParts = c.Bind("Compasses", "HideRobeParts", "", "Comma-separated names (or parts of names) of Robe pieces to hide on the Enemy Compass, if an odd piece shows up (the names are listed in LogOutput.log).");
            CompassExtractionParts = c.Bind("Compasses", "ExtractionScreenParts", "", "The Extraction Compass copies the level's real extraction screen. Normally the pieces round the screen are picked by themselves; if the wrong ones show up, list the right ones here (comma-separated names or parts of names, from the 'extraction point's pieces' list in LogOutput.log).");
            CompassShakeFar = c.Bind("Compasses", "ShakeFromDistance", 25f, "The needle starts to shake when its target is closer than this many metres, more and faster the closer it gets.");
            CompassShakeNear = c.Bind("Compasses", "ShakeFullDistance", 2f, "At this distance or closer, the needle shakes its hardest.");
            CompassShakeMax = c.Bind("Compasses", "ShakeMaxDegrees", 25f, new ConfigDescription("How far (degrees) the needle shakes off its direction at its hardest.", new AcceptableValueRange<float>(0f, 90f)));
            CompassTestSpawn = c.Bind("Compasses", "SpawnInTruckForTesting", false, "For testing: the host puts one of each compass in the truck at the start of every level.");
            // Bound last yet stored under the A-Bomb section, because the section string, not the
            // order of the calls, decides where an entry is grouped.
            NukeDebugLog = c.Bind("A-Bomb", "DebugLog", true, "Logs heavy hits, arming, the room map and who the blast reached (lines start with 'A-Bomb:').");
        }
    }
}
