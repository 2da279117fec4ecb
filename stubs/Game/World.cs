// Stand-in for the game's creatures, ships and windows that the plug-in reads by name: Character,
// Ship, and the InventoryGui, Menu, StoreGui and TextInput windows with their static instance.
using UnityEngine;

public class Character : MonoBehaviour
{
    public string m_name;
    public bool m_tamed;
    public bool IsTamed() => m_tamed;
}

public class Ship : MonoBehaviour { }

public class GameWindow : MonoBehaviour
{
    public bool m_visible;
    public bool IsVisible() => m_visible;
}

public class InventoryGui : GameWindow { public static InventoryGui instance; void Awake() => instance = this; void OnDestroy() => instance = null; }
public class Menu : GameWindow { public static Menu instance; void Awake() => instance = this; void OnDestroy() => instance = null; }
public class StoreGui : GameWindow { public static StoreGui instance; void Awake() => instance = this; void OnDestroy() => instance = null; }
public class TextInput : GameWindow { public static TextInput instance; void Awake() => instance = this; void OnDestroy() => instance = null; }
