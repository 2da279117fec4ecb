/*
 * Checks the shore bait advice: which bait the nearest fish wants, how the equipped bait is judged
 * against it, and how long the guide holds one fish as its target. Each test feeds world-script
 * lines to the host and reads back the labels it drew.
 */
using Xunit;

public class BaitTests : GuideTest
{
    [Fact]
    public void BaitAdvice_ComparesTheEquippedBaitWithTheNearestFish()
    {
        // The Pike at 10 m is nearer than both Perch, so its bait leads and the Perch bait appears
        // only as another option; x1 counts the Pike alone.
        World(OnShoreWithRod + "\nfish Pike 0 10 \"Mossy Fishing Bait\"\nfish Perch 0 15 \"Fishing Bait\"\nfish Perch 0 16 \"Fishing Bait\"\nrun 0.1");
        Assert.Equal(new[] { "EQUIP BAIT: Mossy Fishing Bait", "Other nearby fish may prefer: Fishing Bait", "Nearest: Pike (10 m, x1)", "Nearby fish (25 m)" },
            After("\"A hook without bait? Even Thor would struggle! Ready your Mossy Fishing Bait.\"")[..4]);
        World("bait \"Mossy Fishing Bait\"\nrun 3");
        Assert.Equal("BAIT READY: Mossy Fishing Bait", After("\"A fine choice of bait, Viking! Now let the sea decide our fortune.\"")[0]);
        World("bait \"Fishing Bait\"\nrun 3");
        // Fishing Bait suits the Perch but not the Pike, and the nearest fish decides the advice.
        Assert.Equal("CHANGE BAIT: Mossy Fishing Bait", After("\"That bait may not tempt our nearest fish. Try Mossy Fishing Bait, Viking!\"")[0]);
        // Thirty seconds on, the label stays the same but the quoted saying differs, so the saying
        // changes over time while the advice holds.
        World("run 30");
        Assert.Equal("CHANGE BAIT: Mossy Fishing Bait", After("\"The sea whispers of Mossy Fishing Bait. Change your bait and cast again!\"")[0]);
    }

    [Fact]
    public void BaitAdvice_AcceptsAnyListedBaitAndHoldsTheTargetForFifteenSeconds()
    {
        // A fish that lists two baits accepts either one, so the equipped Fishing Bait, the second
        // listed, still counts as ready.
        World(OnShoreWithRod + "\nbait \"Fishing Bait\"\nfish Pike 0 10 \"Mossy Fishing Bait\" \"Fishing Bait\"\nrun 3");
        Assert.Contains("BAIT READY: Mossy Fishing Bait, Fishing Bait", host.Drawn);
        // The nearer Perch arrives at 3 s; at 15 s in all the Pike is still the target and the
        // Perch bait shows only as an alternative.
        World("fish Perch 0 5 \"Heavy Fishing Bait\"\nrun 12");
        Assert.Contains("Nearest: Pike (10 m, x1)", host.Drawn);
        Assert.Contains("Other nearby fish may prefer: Heavy Fishing Bait", host.Drawn);
        // Just past fifteen seconds, the nearer Perch becomes the target.
        World("run 0.1");
        Assert.Contains("Nearest: Perch (5 m, x1)", host.Drawn);
    }
}
