/*
 * Checks catch detection: a rise in a fish's inventory count while the rod is held shows a saying
 * at the top of the panel, plays the fanfare and logs the catch. The helpers stage one catch and
 * then time how long its saying stays.
 */
using System;
using System.Linq;
using Xunit;

public class CatchTests : GuideTest
{
    const string FirstSaying = "✦ A fine catch, Viking! The waters have rewarded your patience. ✦";

    // The baseline is taken on the scan at 0 s; the catch is seen on the scan at 3 s.
    void CatchAPerch() => World(OnShoreWithRod + "\ninventory Perch 1\nrun 3\ninventory Perch 2\nrun 0.1");

    /// <summary>The saying caught at 3 s is on screen 0.1 s before it has lasted that long, and gone at the end.</summary>
    void AssertTheSayingLasts(float seconds)
    {
        // The earlier 0.1 s step puts this 0.1 s before the saying ends. For 9 s: 3.1 + 8.8 =
        // 11.9, before the end at 12, and the next 0.2 s reaches 12.1.
        World(FormattableString.Invariant($"run {seconds - 0.2f}"));
        Assert.Equal(FirstSaying, host.Drawn[0]);
        World("run 0.2");
        Assert.DoesNotContain(FirstSaying, host.Drawn);
    }

    [Fact]
    public void Catch_ShowsASayingForCatchMessageSecondsAndPlaysTheFanfare()
    {
        CatchAPerch();
        Assert.Equal(FirstSaying, host.Drawn[0]);
        Assert.Contains("\"A fine catch, Viking! The waters have rewarded your patience.\"", host.Drawn);
        Assert.Equal(new[] { "Guide Viking catch fanfare (0.70)" }, host.Sounds);
        Assert.Contains("Fish added to inventory: Perch; showing catch advice.", Log);
        // The default CatchMessageSeconds is 9.
        AssertTheSayingLasts(9);
    }

    [Fact]
    public void Catch_LastsTheSecondsSetInTheConfigFile()
    {
        // The value is written before the host starts, so the plug-in reads 20 at load.
        Configure("Advice", "CatchMessageSeconds", "20");
        CatchAPerch();
        AssertTheSayingLasts(20);
    }

    [Fact]
    public void Catch_CelebratesEachRiseOnceAndTheNextSayingAfterIt()
    {
        CatchAPerch();
        // Dropping to 1 only sets a new baseline. The rise to 3 is a second catch: one more
        // fanfare and the next saying in turn.
        World("run 6\ninventory Perch 1\nrun 3\ninventory Perch 3\nrun 3");
        Assert.Equal(2, host.Sounds.Count);
        Assert.Equal("✦ Well hooked! That's a fish worth a fisher's tale. ✦", host.Drawn[0]);
    }

    [Fact]
    public void Catch_IgnoresFishGainedWithTheRodPutAwayAndBait()
    {
        // The rise from 1 to 4 happens with nothing held, so it is not celebrated, and taking the
        // rod back up does not celebrate it afterwards.
        World(OnShoreWithRod + "\ninventory Perch 1\nrun 3\nhold -\ninventory Perch 4\nrun 3\nhold \"Fishing rod\"\nrun 3.1");
        // Bait is an inventory item too, but a rise in its count is not a catch.
        World("inventory \"Fishing Bait\" 20\nrun 3");
        Assert.Empty(host.Sounds);
        Assert.DoesNotContain("Fish added to inventory", Log);
    }
}
