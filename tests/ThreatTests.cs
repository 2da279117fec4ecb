/*
 * Checks sea threat warnings: an untamed serpent in range replaces the bait advice with a danger
 * box, a Bonemaw outranks a serpent, and the Safety setting can hide the box.
 */
using Xunit;

public class ThreatTests : GuideTest
{
    [Fact]
    public void SeaSerpent_ShowsTheDangerBoxAndAdviceInPlaceOfTheBait()
    {
        // The Perch would bring bait advice, but the serpent's line takes its place; the log
        // records the detection with an empty name.
        World(OnShoreWithRod + "\nfish Perch 0 10 \"Fishing Bait\"\ncreature Serpent 0 50\nrun 0.1");
        Assert.Equal(new[] { "\"BY ODIN'S BEARD! A sea serpent lurks nearby. Forget the bait: ready a harpoon and your ship!\"",
            "DANGER - SEA SERPENT NEARBY", "Sea Serpent x1 - 50 m ↑ Ahead", "Nearby fish (25 m)" }, After("Tips from your Spirit Fishing Guide")[..4]);
        Assert.Contains("Sea threat: Serpent detected; prefab=Serpent; name=; distance=50.0m", Log);
    }

    [Fact]
    public void SeaSerpent_TamedOrBeyondRangeGivesNoWarning()
    {
        // A tamed serpent at 50 m and a wild one at 115 m are both ignored, leaving the quiet
        // line.
        World(OnShoreWithRod + "\ncreature Serpent 0 50 tamed\ncreature Serpent 0 115\nrun 0.1");
        Assert.DoesNotContain("DANGER - SEA SERPENT NEARBY", host.Drawn);
        Assert.Contains("\"Not a fin stirs near us. Shall we seek richer waters?\"", host.Drawn);
    }

    [Fact]
    public void Bonemaw_OutranksASerpentInTheTitleAndAdvice()
    {
        // The Bonemaw is farther away than the serpent, yet its title and line win. The detail box
        // lists both creatures, nearest first, in one label.
        World(OnShoreWithRod + "\ncreature Serpent 0 40\ncreature BonemawSerpent 0 60\nrun 0.1");
        Assert.Equal(new[] { "\"BONEMAW! That monster can tear into your ship. Ready weapons and steer clear!\"",
            "DANGER - BONEMAW NEARBY", "Sea Serpent x1 - 40 m ↑ Ahead\nBonemaw x1 - 60 m ↑ Ahead" }, After("Tips from your Spirit Fishing Guide")[..3]);
    }

    [Fact]
    public void ShowSeaThreatWarningsOff_HidesTheDangerBox()
    {
        Configure("Safety", "ShowSeaThreatWarnings", "false");
        World(OnShoreWithRod + "\ncreature Serpent 0 50\nrun 0.1");
        Assert.DoesNotContain("DANGER - SEA SERPENT NEARBY", host.Drawn);
        Assert.DoesNotContain("Sea Serpent x1 - 50 m ↑ Ahead", host.Drawn);
    }
}
