// J1, J15: loading the mod, and the settings file.
using System.IO;
using System.Linq;
using MelonLoader;
using UnityEngine;
using Xunit;

namespace LannoVio.Tests;

public class StartTests
{
    [Fact]
    public void LoadingCreatesDefaultsHooksAndOneControllerInTheMainScene()
    {
        // World.Start puts every setting back to its default and deletes the settings file, so
        // these asserts see the built-in defaults and not values left by an earlier test.
        World.Start();
        Assert.Equal("#00E5FF", GpsMod.Cfg.LineColor.Value);
        Assert.Equal(0.9f, GpsMod.Cfg.LineOpacity.Value);
        Assert.Equal("G", GpsMod.Cfg.ClearKey.Value);
        Assert.True(MinimapBridge.Available);

        // Verbose logging is switched on before the map is opened, because the asserted
        // MapApp.SetOpen line is expected in the log only with it on; World.Start cleared the log,
        // so only lines from this test are searched.
        GpsMod.Cfg.VerboseLogging.Value = true;
        World.Map.SetOpen(true);
        Assert.Contains("MapApp.SetOpen(True)", World.Log.ToString());

        // A second "scene initialized" keeps the one controller.
        MelonHost.SceneInitialized(1, "Main");
        // FindObjectsOfType searches the whole scene, so Assert.Single fails if the second scene
        // event added a controller.
        Assert.Single(Object.FindObjectsOfType<GpsController>());
        Assert.NotNull(GpsCore.Instance);
    }

    [Fact]
    public void OtherScenesGetNoController()
    {
        World.Start();
        Il2CppScheduleOne.MainScene.Load();
        // A scene index of 0 named "Menu" is expected to leave no controller and a null
        // GpsCore.Instance after one frame, even though World.Start had set one up.
        MelonHost.SceneInitialized(0, "Menu");
        World.Frames(1);
        Assert.Empty(Object.FindObjectsOfType<GpsController>());
        Assert.Null(GpsCore.Instance);
    }

    [Fact]
    public void SettingsFileIsReadBack()
    {
        World.Start();
        Directory.CreateDirectory(Path.GetDirectoryName(World.ConfigFile));
        // The file uses the "[LannoVio]" category, and MelonPreferences.Load reads it back into
        // the entries that GpsMod.Cfg holds.
        File.WriteAllText(World.ConfigFile, "[LannoVio]\nLineColor = \"#FF0000\"\nLineOpacity = 0.5\nClearKey = \"F7\"\nShowBeacon = false\n");
        MelonPreferences.Load();
        // The opacity of 0.5 from the file becomes the alpha of the parsed colour.
        Assert.Equal(new Color(1f, 0f, 0f, 0.5f), GpsMod.Cfg.ParseLineColor());
        Assert.Equal("F7", GpsMod.Cfg.ClearKey.Value);
        Assert.False(GpsMod.Cfg.ShowBeacon.Value);
    }

    /// <summary>
    /// Text that isn't a colour gives (0, 0.9, 1). An opacity of 0 is raised to 0.05 and one of 7
    /// is cut to 1. With "00ff0080", alpha comes out as 1, set by the held opacity.
    /// </summary>
    [Theory]
    [InlineData("not a colour", 0.5f, 0f, 0.9f, 1f, 0.5f)]
    [InlineData("#00FF00", 0f, 0f, 1f, 0f, 0.05f)]
    [InlineData("00ff0080", 7f, 0f, 1f, 0f, 1f)]
    public void BadColourFallsBackAndOpacityIsHeldInRange(string hex, float opacity, float r, float g, float b, float a)
    {
        World.Start();
        GpsMod.Cfg.LineColor.Value = hex;
        GpsMod.Cfg.LineOpacity.Value = opacity;
        Color c = GpsMod.Cfg.ParseLineColor();
        // Channels are rounded to three places so float error does not break the equality.
        Assert.Equal(new[] { r, g, b, a }, new[] { c.r, c.g, c.b, c.a }.Select(v => (float)System.Math.Round(v, 3)));
    }

    [Fact]
    public void SetSavesAtOnceAndRaisesChangedOnceEvenWhenAListenerThrows()
    {
        World.Start();
        int changed = 0;
        void Count() => changed++;
        void Throw() => throw new System.InvalidOperationException("listener");
        GpsMod.Cfg.Changed += Count;
        GpsMod.Cfg.Changed += Throw;
        try
        {
            GpsMod.Cfg.Set(GpsMod.Cfg.LineWidth, 1.3f);
            Assert.Equal(1, changed);
            Assert.Contains("LineWidth = 1.3", File.ReadAllText(World.ConfigFile));
            Assert.Contains("Settings change handler failed", World.Log.ToString());
        }
        finally
        {
            // Cfg is static and lives for the whole run, so the handlers are removed even when an
            // assert fails.
            GpsMod.Cfg.Changed -= Count;
            GpsMod.Cfg.Changed -= Throw;
        }
    }
}
