using UnityEngine;
using Xunit;

public class SoundTests : GuideTest
{
    [Fact]
    public void Sounds_PlayTheBiteTheHookAndTheStruggleSplash()
    {
        World(OnShoreWithRod + "\nfish Perch 0 10 \"Fishing Bait\"\nrun 0.1\nnibble\nrun 1\nhook Perch\nrun 1\nstruggle on\nrun 1");
        Assert.Equal(new[] { "Guide bite plink (0.42)", "Guide hook set (0.42)", "Guide struggle splash (0.35)" }, host.Sounds);
    }
}
