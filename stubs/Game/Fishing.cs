// Stand-in for the game's fish and fishing float. The plug-in patches FishingFloat.RPC_Nibble and
// Fish.IsEscaping with Harmony, so neither may be inlined. The static list of live floats must stay
// FishingFloat's only collection field: the plug-in takes the first one it finds.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class Fish : MonoBehaviour
{
    public string m_name;
    public List<ItemDrop.ItemData> m_baits = new List<ItemDrop.ItemData>();
    public bool m_escaping;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsEscaping() => m_escaping;
}

public class FishingFloat : MonoBehaviour
{
    static readonly List<FishingFloat> m_allInstances = new List<FishingFloat>();
    public Player m_owner;
    public Fish m_fish;

    void Awake() => m_allInstances.Add(this);
    void OnDestroy() => m_allInstances.Remove(this);

    /// <summary>A fish bites at the float; the game calls it on the float's owner.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RPC_Nibble(long sender) { }
}
