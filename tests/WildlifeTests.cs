/*
 * Checks the wildlife lists for the RtDOcean and SeaAnimals mods: each list appears only when its
 * mod is loaded, and predators among the creatures raise a danger box.
 */
using Xunit;

public class WildlifeTests : GuideTest
{
    [Fact]
    public void RtDOceanWildlife_IsListedOnlyWithThatModLoaded()
    {
        // The prefab names carry a prefix and a suffix that the list drops, leaving Dolphin and
        // Shark.
        const string Creatures = "\ncreature Animal_Dolphin_RtD 0 10\ncreature Animal_Shark_RtD 0 20\nrun 0.1";
        World("mod soloredis.rtdocean RtDOcean\n" + OnShoreWithRod + Creatures);
        Assert.Equal(new[] { "Dolphin  × 1  - 10 m ↑ Ahead", "Shark  × 1  - 20 m ↑ Ahead" }, After("RtDOcean wildlife"));
        Assert.Contains("DANGER - MARINE PREDATORS", host.Drawn);
        // Without the mod, the same creatures are not listed.
        Restart();
        World(OnShoreWithRod + Creatures);
        Assert.DoesNotContain("RtDOcean wildlife", host.Drawn);
    }

    [Fact]
    public void SeaAnimalsWildlife_ListsAndWarnsOfPredators()
    {
        // Both creatures are listed, but only the White Shark raises the danger box.
        World("mod seaanimals SeaAnimals\n" + OnShoreWithRod + "\ncreature SA_Orca 0 10\ncreature SA_WhiteShark 0 20\nrun 0.1");
        Assert.Equal(new[] { "Orca  × 1  - 10 m ↑ Ahead", "White Shark  × 1  - 20 m ↑ Ahead" }, After("SeaAnimals wildlife"));
        Assert.Equal(new[] { "\"By Odin, White Shark lurks nearby! Guard your ship, Viking, and prepare to turn away!\"",
            "DANGER - MARINE PREDATORS", "White Shark x1 - 20 m ↑ Ahead" }, After("Tips from your Spirit Fishing Guide")[..3]);
    }

    [Fact]
    public void SeaAnimalsWildlife_IsHiddenWithEnableIntegrationOff()
    {
        // The mod is loaded, but with the integration off neither its list nor its predator
        // warning appears.
        Configure("SeaAnimals", "EnableIntegration", "false");
        World("mod seaanimals SeaAnimals\n" + OnShoreWithRod + "\ncreature SA_WhiteShark 0 20\nrun 0.1");
        Assert.DoesNotContain("SeaAnimals wildlife", host.Drawn);
        Assert.DoesNotContain("DANGER - MARINE PREDATORS", host.Drawn);
    }
}
