// Each test builds a world through the example host, with the config folder in a fresh temporary
// folder and standard output (where the plug-in logs) captured. The engine stand-in holds static
// state, so tests run one at a time, and each quits its world, which removes the plug-in's patches.
using System;
using System.IO;
using System.Linq;
using BepInEx;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public abstract class GuideTest : IDisposable
{
    readonly TextWriter console = Console.Out;
    readonly StringWriter output = new StringWriter();
    protected Host host;

    protected GuideTest()
    {
        Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "guide-tests", Guid.NewGuid().ToString("N"));
        Console.SetOut(output);
        host = new Host();
    }

    /// <summary>Carries out world-file lines, one a line.</summary>
    protected void World(string lines) { foreach (string line in lines.Split('\n')) host.Apply(line); }

    protected string Log => output.ToString();
    protected string ConfigText => File.ReadAllText(Path.Combine(Paths.ConfigPath, "obdaren.myfishingguide.cfg"));
    protected string Drawn => string.Join("\n", host.Drawn);

    protected const string OnShoreWithRod = "player 0 0 0\nhold \"Fishing rod\"";

    /// <summary>Sets a setting in the config file, as a user edits it before the game starts.</summary>
    protected void Configure(string section, string key, string value)
    {
        Directory.CreateDirectory(Paths.ConfigPath);
        File.AppendAllText(Path.Combine(Paths.ConfigPath, "obdaren.myfishingguide.cfg"), "[" + section + "]\n" + key + " = " + value + "\n");
    }

    /// <summary>The game quits and starts again with the same config folder.</summary>
    protected void Restart() { host.Dispose(); host = new Host(); }

    /// <summary>What the guide drew after the first label equal to heading.</summary>
    protected string[] After(string heading) => host.Drawn.SkipWhile(d => d != heading).Skip(1).ToArray();

    public void Dispose()
    {
        host.Dispose();
        Console.SetOut(console);
        if (Directory.Exists(Paths.ConfigPath)) Directory.Delete(Paths.ConfigPath, true);
    }
}
