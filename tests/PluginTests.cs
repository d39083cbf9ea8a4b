/*
 * Checks plugin startup in two ways: in this process through Game.Load, and by running the example
 * program as its own dotnet process in a subfolder whose config turns the A-Bomb off, then reading
 * what it prints.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace GalsaTia.Tests;

public class PluginTests
{
    [Fact]
    public void LoadingBindsTheConfigAndRegistersTheThreeValuables()
    {
        Game.Load();
        Assert.Equal(2f, Settings.NukeFuseSeconds.Value);           // stored beforehand: kept
        Settings.NukeHitsToArm.Value = 50;
        Assert.Equal(20, Settings.NukeHitsToArm.Value);             // held in its range
        // The config file is read back after loading to confirm that keys absent from it were
        // added with their defaults.
        string cfg = File.ReadAllText(Path.Combine(Game.Folder, "BepInEx", "config", "GalsaTia.cfg"));
        Assert.Contains("RobeYaw = 0", cfg);                         // missing: written with its default
        Assert.Contains("ItemScale = 5.2", cfg);
        Assert.NotNull(NukeBuilder.Registered);
        Assert.NotNull(TestSpawner.EnemyCompass);
        Assert.NotNull(TestSpawner.ExtractionCompass);
        Assert.NotNull(TestSpawner.ExtractionCompass.Prefab.GetComponent<Compass>());
        Assert.Contains("GalsaTia 1.0.0 loaded.", Game.Log);
    }

    // Through the start itself, in a folder whose config switches the A-Bomb off.
    [Fact]
    public void WithTheBombSwitchedOffItIsNotRegisteredAndThePluginStillLoads()
    {
        string folder = Path.Combine(Game.Folder, "switched-off");
        Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config"));
        File.WriteAllText(Path.Combine(folder, "BepInEx", "config", "GalsaTia.cfg"), "[A-Bomb]\nEnabled = false\n");
        // A separate process is needed because the game and loader here load only once per run and
        // can't start again with a different config.
        var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(System.AppContext.BaseDirectory, "example.dll")}\"")
        { WorkingDirectory = folder, RedirectStandardOutput = true };
        using var run = Process.Start(start);
        // Output is read to the end before waiting, so a full pipe can't stall the child process.
        string output = run.StandardOutput.ReadToEnd();
        run.WaitForExit();

        // Exit code 0 together with the compass lines shows that startup finishes with only the
        // bomb left out.
        Assert.Equal(0, run.ExitCode);
        Assert.Contains("A-Bomb is switched off in the config.", output);
        Assert.DoesNotContain("A-Bomb registered", output);
        Assert.Contains("Enemy Compass registered", output);
        Assert.Contains("Extraction Compass registered", output);
        Assert.Contains("GalsaTia 1.0.0 loaded.", output);
    }
}
