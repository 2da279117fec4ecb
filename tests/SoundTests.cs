/*
 * Checks the fishing sounds: the bite, hook and struggle sounds at their configured volumes,
 * silence when audio is disabled, and the distance rule for another player's float.
 */
using UnityEngine;
using Xunit;

public class SoundTests : GuideTest
{
    [Fact]
    public void Sounds_PlayTheBiteTheHookAndTheStruggleSplash()
    {
        // Each event gets its own 1 s step. The hook sound plays at BiteVolume too (default 0.42),
        // while the splash uses SplashVolume (default 0.35).
        World(OnShoreWithRod + "\nfish Perch 0 10 \"Fishing Bait\"\nrun 0.1\nnibble\nrun 1\nhook Perch\nrun 1\nstruggle on\nrun 1");
        Assert.Equal(new[] { "Guide bite plink (0.42)", "Guide hook set (0.42)", "Guide struggle splash (0.35)" }, host.Sounds);
    }
}

public class SoundRuleTests : GuideTest
{
    [Fact]
    public void Sounds_AreSilentWithEnabledOff()
    {
        Configure("Fishing Audio", "Enabled", "false");
        // The catch is still detected and logged; only the sounds stop, the fanfare included.
        World(OnShoreWithRod + "\nfish Perch 0 10 \"Fishing Bait\"\ninventory Perch 1\nrun 3\nnibble\ninventory Perch 2\nhook Perch\nstruggle on\nrun 3");
        Assert.Contains("Fish added to inventory: Perch", Log);
        Assert.Empty(host.Sounds);
    }

    [Fact]
    public void Bite_PlaysForAFloatOfAnotherPlayerOnlyWithinRodRangeAtTheSetVolume()
    {
        Configure("Fishing Audio", "BiteVolume", "0.8");
        World(OnShoreWithRod + "\nrun 0.1");
        // A float at 40 m is ignored. One at 20 m is within rod range and plays the bite at the
        // configured 0.8.
        foreach (float z in new[] { 40f, 20f })
        {
            var other = new GameObject("FishingFloat").AddComponent<FishingFloat>();
            other.transform.position = new Vector3(0, 0, z);
            other.RPC_Nibble(0L);
            World("run 1");
        }
        Assert.Equal(new[] { "Guide bite plink (0.80)" }, host.Sounds);
        Assert.Contains("nearby bobber fallback accepted", Log);
    }
}
