// Starts the example host on a world file: dotnet run --project example -- example/shore.world
using System;
using System.IO;

if (args.Length != 1) { Console.Error.WriteLine("usage: example WORLD-FILE"); return 2; }
string[] lines = File.ReadAllLines(args[0]);
using var host = new Host();
for (int i = 0; i < lines.Length; i++)
{
    try { host.Apply(lines[i]); }
    catch (Exception e) { Console.Error.WriteLine(args[0] + ":" + (i + 1) + ": " + e.Message); return 1; }
}
return 0;
