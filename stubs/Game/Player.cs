// Stand-in for the game's player and item classes (Player, Inventory, ItemDrop), with the members
// that the plug-in reads by name. The example host fills them from the world file.
using System.Collections.Generic;
using UnityEngine;

public class Player : MonoBehaviour
{
    public static Player m_localPlayer;
    public static List<Player> s_players = new List<Player>();
    public ItemDrop.ItemData m_rightItem, m_ammoItem;
    public Inventory m_inventory = new Inventory();
    public Ship m_controlledShip;

    void Awake() => s_players.Add(this);
    void OnDestroy() { s_players.Remove(this); if (m_localPlayer == this) m_localPlayer = null; }
    public ItemDrop.ItemData GetRightItem() => m_rightItem;
    public ItemDrop.ItemData GetAmmoItem() => m_ammoItem;
    public Inventory GetInventory() => m_inventory;
    public Ship GetControlledShip() => m_controlledShip;
}

public class Inventory
{
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack = 1;
        public bool m_equipped;
        public GameObject m_dropPrefab;

        public class SharedData
        {
            public string m_name;
            public Sprite[] m_icons;
        }
    }
}
