// The start: does the loader's and the game's part, no more. The game stand-in loads its content,
// the plugin is created the way BepInEx creates it (config and log under the working folder), then
// one level is generated and played frame by frame.
using UnityEngine;

GameContent.Load();
var manager = new GameObject("BepInEx_Manager");
Object.DontDestroyOnLoad(manager);
manager.AddComponent<GalsaTia.Plugin>();

GameContent.GenerateLevel();
for (int frame = 0; frame < 8 * 60; frame++)
    Time.Step(1f / 60f);
System.Console.WriteLine($"Played {Time.time:0.0} s of the level.");
