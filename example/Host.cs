// The example host: does the part of the mod loader and of the game for the plug-in. It registers
// the loaded mods, loads the plug-in as the mod loader does, builds a world from world-file lines,
// runs the game's frames and prints each sound played and the guide's text whenever it changes.
// Log lines go to standard output from the plug-in's own logger. Disposing it quits the game.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Object = UnityEngine.Object;

public class Host : IDisposable
{
    const float FrameSeconds = 0.1f;
    public BraraRex.Plugin Plugin { get; private set; }
    public Player Player { get; private set; }
    /// <summary>What the guide drew on the last frame: labels and [icon] names in drawing order.</summary>
    public List<string> Drawn { get; } = new List<string>();
    /// <summary>Every sound played since the host started: clip name and volume.</summary>
    public List<string> Sounds { get; } = new List<string>();
    int frame;
    KeyCode? pendingKey;
    Event pendingMouse;
    FishingFloat bobber;

    public Host()
    {
        Chainloader.PluginInfos.Clear(); Input.keysDown.Clear(); GUI.drawn.Clear(); AudioSource.played.Clear();
        Time.time = 0f; Cursor.lockState = CursorLockMode.Locked; Cursor.visible = false;
    }

    /// <summary>Carries out one world-file line; see the README for the lines.</summary>
    public void Apply(string line)
    {
        var t = Regex.Matches(line.Split('#')[0], "\"([^\"]*)\"|(\\S+)").Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Value).ToList();
        if (t.Count == 0) return;
        if (t[0] == "mod") { Chainloader.PluginInfos[t[1]] = new PluginInfo { Metadata = new BepInPlugin(t[1], t[2], "1.0") }; return; }
        Load();
        switch (t[0])
        {
            case "player": Place(Player.transform, t[1], t[2], t[3]); break;
            case "hold": Player.m_rightItem = Item(t[1]); break;
            case "bait": Player.m_ammoItem = Item(t[1]); break;
            case "fish": AddFish(t[1], t[2], t[3], t.Skip(4)); break;
            case "creature": Place(new GameObject(t[1] + "(Clone)").AddComponent<Character>(), t[2], t[3], "0").m_tamed = t.Contains("tamed"); break;
            case "ship":
                Ship ship = Place(new GameObject("Ship").AddComponent<Ship>(), t[1], t[2], t[3]);
                Player.transform.parent = ship.transform;
                if (t.Contains("helm")) Player.m_controlledShip = ship;
                break;
            case "inventory":
                ItemDrop.ItemData held = Player.m_inventory.m_inventory.FirstOrDefault(i => i.m_shared.m_name == t[1]);
                if (held == null) Player.m_inventory.m_inventory.Add(held = Item(t[1]));
                held.m_stack = int.Parse(t[2]);
                break;
            case "nibble": Float().RPC_Nibble(0L); break;
            case "hook":
                Float().m_fish = Object.FindObjectsOfType(typeof(Fish)).Cast<Fish>().Where(f => f.m_name == t[1])
                    .OrderBy(f => Vector3.Distance(f.transform.position, Player.transform.position)).FirstOrDefault();
                break;
            case "struggle": Float().m_fish.m_escaping = t[1] == "on"; break;
            case "window":
                Type type = typeof(GameWindow).Assembly.GetType(t[1]) ?? throw new FormatException("unknown window: " + t[1]);
                var window = (GameWindow)(Object.FindObjectsOfType(type).FirstOrDefault() ?? new GameObject(t[1]).AddComponent(type));
                window.m_visible = t[2] == "open";
                break;
            case "key": pendingKey = (KeyCode)Enum.Parse(typeof(KeyCode), t[1]); break;
            case "mouse":
                var kind = t[1] == "down" ? EventType.MouseDown : t[1] == "drag" ? EventType.MouseDrag : EventType.MouseUp;
                pendingMouse = new Event { type = kind, button = 0, mousePosition = new Vector2(Number(t[2]), Number(t[3])) };
                break;
            case "run": for (int n = (int)Math.Round(Number(t[1]) / FrameSeconds); n > 0; n--) Frame(); break;
            default: throw new FormatException("unknown line: " + line.Trim());
        }
    }

    /// <summary>The mod loader loads the plug-in before the world; the game's assembly is loaded already.</summary>
    void Load()
    {
        if (Plugin != null) return;
        var metadata = (BepInPlugin)Attribute.GetCustomAttribute(typeof(BraraRex.Plugin), typeof(BepInPlugin));
        Chainloader.PluginInfos[metadata.GUID] = new PluginInfo { Metadata = metadata };
        Plugin = new GameObject("BepInEx_Manager").AddComponent<BraraRex.Plugin>();
        Player = new GameObject("Player").AddComponent<Player>();
        Player.m_localPlayer = Player;
    }

    void Frame()
    {
        Time.time = frame++ * FrameSeconds;
        if (pendingKey != null) Input.keysDown.Add(pendingKey.Value);
        pendingKey = null;
        Plugin.gameObject.SendMessage("Update");
        // The hooked fish checks each frame whether it is escaping.
        bobber?.m_fish?.IsEscaping();
        Plugin.gameObject.SendMessage("LateUpdate");
        Input.keysDown.Clear();
        if (pendingMouse != null) { Event.current = pendingMouse; Plugin.gameObject.SendMessage("OnGUI"); pendingMouse = null; }
        GUI.drawn.Clear();
        Event.current = new Event { type = EventType.Repaint };
        Plugin.gameObject.SendMessage("OnGUI");
        string time = "[" + Time.time.ToString("0.0", CultureInfo.InvariantCulture) + " s] ";
        foreach (string sound in AudioSource.played) Console.WriteLine(time + "sound: " + sound);
        Sounds.AddRange(AudioSource.played);
        AudioSource.played.Clear();
        if (GUI.drawn.SequenceEqual(Drawn)) return;
        Drawn.Clear(); Drawn.AddRange(GUI.drawn);
        Console.WriteLine(time + "guide:" + (Drawn.Count == 0 ? " (nothing drawn)" : ""));
        foreach (string text in Drawn) Console.WriteLine("    " + text.Replace("\n", "\n    "));
    }

    void AddFish(string name, string x, string z, IEnumerable<string> baits)
    {
        Fish fish = Place(new GameObject(name).AddComponent<Fish>(), x, z, "0");
        fish.m_name = name;
        fish.m_baits.AddRange(baits.Select(Item));
        // A fish is an item too, and carries the item's icon.
        var icon = new Texture2D(64, 64) { name = name + " icon" };
        ItemDrop.ItemData item = fish.gameObject.AddComponent<ItemDrop>().m_itemData = Item(name);
        item.m_shared.m_icons = new[] { Sprite.Create(icon, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f)) };
    }

    /// <summary>The local player's float, cast 10 m ahead of the player.</summary>
    FishingFloat Float()
    {
        if (bobber != null) return bobber;
        bobber = new GameObject("FishingFloat").AddComponent<FishingFloat>();
        bobber.m_owner = Player;
        bobber.transform.position = Player.transform.position + Player.transform.forward * 10f;
        return bobber;
    }

    static ItemDrop.ItemData Item(string name) => name == "-" ? null : new ItemDrop.ItemData { m_shared = { m_name = name } };
    static float Number(string text) => float.Parse(text, CultureInfo.InvariantCulture);

    static T Place<T>(T component, string x, string z, string heading) where T : Component
    {
        double h = Number(heading) * Math.PI / 180.0;
        component.transform.position = new Vector3(Number(x), 0f, Number(z));
        component.transform.forward = new Vector3((float)Math.Sin(h), 0f, (float)Math.Cos(h));
        return component;
    }

    /// <summary>The game quits: the plug-in is destroyed first, then the world.</summary>
    public void Dispose()
    {
        if (Plugin != null) Object.Destroy(Plugin.gameObject);
        foreach (Object go in Object.FindObjectsOfType(typeof(GameObject))) Object.Destroy(go);
    }
}
