/*
 * Checks the shore fish list: fish within 25 m, merged by name and ordered nearest first, along
 * with the row limit and the unknown-bait row.
 */
using Xunit;

public class ShoreTests : GuideTest
{
    const string FourFish = "\nfish Perch 0 20 \"Fishing Bait\"\nfish Pike 0 10 \"Mossy Fishing Bait\"\nfish Perch 0 15 \"Fishing Bait\"\nfish Tuna 0 30 \"Heavy Fishing Bait\"";

    [Fact]
    public void ShoreGuide_ListsFishWithinRodRangeMergedByNameNearestFirst()
    {
        // The Tuna at 30 m falls outside the 25 m list, and the two Perch merge into one row at
        // the nearer 15 m.
        World(OnShoreWithRod + FourFish + "\nrun 0.1");
        Assert.Equal(new[] { "◆", "My Fishing Guide", "Tips from your Spirit Fishing Guide" }, host.Drawn.GetRange(0, 3));
        Assert.Equal(new[] {
            "[Pike icon]", "Pike  × 1 - ↑ Ahead (10m)", "Bait: Mossy Fishing Bait",
            "[Perch icon]", "Perch  × 2 - ↑ Ahead (15m)", "Bait: Fishing Bait" }, After("Nearby fish (25 m)"));
        // With a club held instead of the rod, nothing is drawn at all.
        World("hold Club\nrun 0.1");
        Assert.Empty(host.Drawn);
    }

    [Fact]
    public void FishRows_FollowMaxFishRowsAndShowUnknownBait()
    {
        Configure("Display", "MaxFishRows", "1");
        // With one row allowed, only the nearest fish is listed: the Mudfish at 5 m, which has no
        // bait.
        World(OnShoreWithRod + FourFish + "\nfish Mudfish 0 5\nrun 0.1");
        Assert.Equal(new[] { "[Mudfish icon]", "Mudfish  × 1 - ↑ Ahead (5m)", "Bait: Unknown" }, After("Nearby fish (25 m)"));
        Restart();
        // With unknown bait hidden, the only fish drops out and the empty-list line takes its
        // place.
        Configure("Display", "ShowUnknownBait", "false");
        World(OnShoreWithRod + "\nfish Mudfish 0 5\nrun 0.1");
        Assert.Equal(new[] { "No rod-catchable fish detected" }, After("Nearby fish (25 m)"));
    }
}
