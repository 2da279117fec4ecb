/*
 * Checks start-up and shutdown: the config file is written with every section and default, the log
 * names the fishing mode from the loaded mods, two game methods are patched for audio, and the
 * patches and clips are removed when the plug-in's object is destroyed.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

public class LoadTests : GuideTest
{
    [Fact]
    public void Load_WritesEverySettingLogsTheModeAndPatchesBothGameMethods()
    {
        // After only this line the config file already exists and holds every default.
        World("player 0 0 0");
        string config = ConfigText;
        foreach (string setting in new[] {
            "[Detection]", "[Boat Scout]", "[Display]", "[Advice]", "[Safety]", "[SeaAnimals]", "[Fishing Audio]",
            "RefreshSeconds = 3", "RangeMeters = 150", "MessageCooldownSeconds = 45", "MinimumFishAlert = 3", "MaxFishRows = 8",
            "UIScale = 1", "TitleFontSize = 22", "FishFontSize = 19", "RightInsetPixels = 1297", "TopOffsetPixels = 110",
            "SavedPositionX = -1", "SavedPositionY = -1", "MoveGuideKey = F8", "CatchMessageSeconds = 9", "AdviceWidthPixels = 560",
            "DarkBackdropEnabled = True", "DarkBackdropOpacity = 0.82", "VariationSeconds = 35", "ShowUnknownBait = True",
            "ShowSeaThreatWarnings = True", "EnableIntegration = True", "Enabled = True", "Diagnostics = True", "BiteVolume = 0.42", "SplashVolume = 0.35" })
            Assert.Contains(setting, config);
        // Carriage returns are stripped so the check holds for either line ending; the range
        // description must sit directly above its key.
        Assert.Contains("## Catch message duration (1-30 seconds).\nCatchMessageSeconds = 9", config.Replace("\r", ""));
        Assert.Contains("My Fishing Guide 0.11.26 loaded. Fishing mode: vanilla.", Log);
        Assert.Contains("Fishing audio: patched FishingFloat.RPC_Nibble", Log);
        Assert.Contains("Fishing audio: patched Fish.IsEscaping", Log);
        Assert.Contains("Fishing audio: clips initialized (bite=True, hook=True, splash=True).", Log);
    }

    [Fact]
    public void Load_NamesTheModeFromTheLoadedMods()
    {
        // RtDOcean is named before vanilla, and SeaAnimals is named after it as wildlife.
        World("mod soloredis.rtdocean RtDOcean\nplayer 0 0 0");
        Assert.EndsWith("Fishing mode: RtDOcean + vanilla.", LoadedLine);
        Restart();
        World("mod some.author.sea_animals SeaAnimals\nplayer 0 0 0");
        Assert.EndsWith("Fishing mode: vanilla + SeaAnimals wildlife.", LoadedLine);
        Restart();
        Configure("SeaAnimals", "EnableIntegration", "false");
        // With the SeaAnimals integration off, that mod is left out of the mode. A mod named
        // RtDOcean still counts even under the id x.
        World("mod seaanimals \"Sea Animals\"\nmod x RtDOcean\nplayer 0 0 0");
        Assert.EndsWith("Fishing mode: RtDOcean + vanilla.", LoadedLine);
    }

    /// <summary>
    /// The last matching line is taken because Restart keeps the captured log, which then holds one
    /// loaded line per start.
    /// </summary>
    string LoadedLine => Log.Split('\n').Last(l => l.Contains(" loaded. ")).Trim();

    [Fact]
    public void Unload_RemovesThePatchesAndTheClipsAndEndsEditMode()
    {
        // F8 with the rod held enters edit mode, which shows the cursor.
        World(OnShoreWithRod + "\nkey F8\nrun 0.1");
        Assert.True(Cursor.visible);
        Assert.True(Harmony.HasAnyPatches("obdaren.myfishingguide.audio"));
        // Destroying the plug-in's object must remove the patches under the audio Harmony id and
        // return the cursor to hidden and locked.
        Object.Destroy(host.Plugin.gameObject);
        Assert.False(Harmony.HasAnyPatches("obdaren.myfishingguide.audio"));
        Assert.False(Cursor.visible);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        // A nibble after unloading plays nothing, so the clips are gone as well.
        World("nibble\nrun 1");
        Assert.Empty(host.Sounds);
    }
}
