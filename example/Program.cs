// The start: does the loader's and the game's part, no more. The game stand-in loads its content,
// the plugin is created the way BepInEx creates it (config and log under the working folder), then
// one level is generated and played frame by frame.
using System.IO;
using System.Linq;
using UnityEngine;

GameContent.Load();
var manager = new GameObject("BepInEx_Manager");
Object.DontDestroyOnLoad(manager);
manager.AddComponent<GalsaTia.Plugin>();
var config = Path.Combine(BepInEx.Paths.ConfigPath, "GalsaTia.cfg");
System.Console.WriteLine($"Settings bound in {config}: {File.ReadLines(config).Count(l => !l.StartsWith("#") && l.Contains(" = "))} keys.");

GameContent.GenerateLevel();
foreach (var valuable in Object.FindObjectsByType<ValuableObject>(FindObjectsSortMode.None))
    System.Console.WriteLine($"Placed {valuable.name} (${valuable.dollarValueCurrent:0}) at {valuable.transform.position}.");
for (int frame = 0; frame < 8 * 60; frame++)
    Time.Step(1f / 60f);
System.Console.WriteLine($"Played {Time.time:0.0} s of the level.");
