/*
 * Checks the guide aboard a ship. With the player at the helm, a scout list reports fish by their
 * bearing from the ship. With nobody at the helm, the shore guide stays. The scout's spoken line
 * may change only when the fish-count and cooldown rules allow it.
 */
using Xunit;

public class BoatTests : GuideTest
{
    [Fact]
    public void BoatScout_ListsFishByTheShipsBearingsWithTheRodRangeBadge()
    {
        // With the ship heading 90, a Tuna at 0,20 reads as Port and a Cod at 80,0 as Ahead, so
        // bearings follow the ship rather than the world axes. The two Tuna merge into one row at
        // the nearer 20 m, and only that row is within rod range.
        World(OnShoreWithRod + "\nship 0 0 90 helm\nfish Tuna 0 20 \"Heavy Fishing Bait\"\nfish Tuna 0 -60 \"Heavy Fishing Bait\"\nfish Cod 80 0 \"Heavy Fishing Bait\"\nrun 0.1");
        Assert.Equal(new[] { "My Fishing Guide - FISH SCOUT", "Tips from your Spirit Fishing Guide", "\"By Odin! Tuna ← Port, 20 m away - Within Fishing Rod Range!\"",
            "Fish scouting (150 m; 3s scan)",
            "[Tuna icon]", "Tuna  × 2 - ← Port (20m)", "Bait: Heavy Fishing Bait", "WITHIN FISHING ROD RANGE",
            "[Cod icon]", "Cod  × 1 - ↑ Ahead (80m)", "Bait: Heavy Fishing Bait" }, After("◆"));
    }

    [Fact]
    public void Ship_WithNobodyAtTheHelmKeepsTheShoreGuideButWidensTheThreatScan()
    {
        // Without the helm flag the 25 m shore list stays, yet a serpent 130 m away still raises
        // the danger box, where on shore 115 m is already too far.
        World(OnShoreWithRod + "\nship 0 0 0\ncreature Serpent 0 130\nrun 0.1");
        Assert.Contains("My Fishing Guide", host.Drawn);
        Assert.Contains("DANGER - SEA SERPENT NEARBY", host.Drawn);
        Assert.Contains("Nearby fish (25 m)", host.Drawn);
    }

    [Fact]
    public void ScoutAnnouncement_WaitsForTheMinimumAndTheCooldown()
    {
        // Two fish are below MinimumFishAlert (3 by default), so the scout speaks its quiet line.
        World(OnShoreWithRod + "\nship 0 0 0 helm\nfish Tuna 0 40 \"Heavy Fishing Bait\"\nfish Tuna 0 50 \"Heavy Fishing Bait\"\nrun 0.1");
        Assert.Contains("\"The waters are quiet, Viking. I'll keep watch for fish and wildlife.\"", host.Drawn);
        // A third fish meets the minimum, and the next 3 s scan announces the nearest one, the Cod
        // at 30 m.
        World("fish Cod 0 30 \"Heavy Fishing Bait\"\nrun 3");
        Assert.Contains("\"By Odin! Cod ↑ Ahead, 30 m away. Tell the helmsman to steer toward the fish!\"", host.Drawn);
        // The nearer Pike cannot replace the Cod line during the 45 s cooldown: 44.9 s more keeps
        // the Cod line, and 0.1 s after that the Pike line comes through.
        World("fish Pike 0 20 \"Mossy Fishing Bait\"\nrun 44.9");
        Assert.Contains("\"By Odin! Cod ↑ Ahead, 30 m away. Tell the helmsman to steer toward the fish!\"", host.Drawn);
        World("run 0.1");
        Assert.Contains("\"By Odin! Pike ↑ Ahead, 20 m away - Within Fishing Rod Range!\"", host.Drawn);
    }
}
