// Stand-in for the game's own types, as the plug-in uses them. Their methods do nothing of their
// own; each one that the plug-in patches is declared on the type it names and kept from being
// inlined, so that Harmony can patch it.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;

public class EnemyType : ScriptableObject
{
    public string enemyName;
}

public class Item : ScriptableObject
{
    public string itemName;
    public bool isScrap;
}

public class SpawnableEnemyWithRarity
{
    public EnemyType enemyType;
}

public class SelectableLevel : ScriptableObject
{
    public List<SpawnableEnemyWithRarity> Enemies = new List<SpawnableEnemyWithRarity>();
    public List<SpawnableEnemyWithRarity> OutsideEnemies = new List<SpawnableEnemyWithRarity>();
    public List<SpawnableEnemyWithRarity> DaytimeEnemies = new List<SpawnableEnemyWithRarity>();
}

public class AllItemsList : ScriptableObject
{
    public List<Item> itemsList = new List<Item>();
}

public class EnemyAI : NetworkBehaviour
{
    public EnemyType enemyType;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Start() { }
}

public class MaskedPlayerEnemy : EnemyAI
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Start() { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SetSuit(int suitId) { }
}

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public virtual void Start() { }
}

public class CaveDwellerPhysicsProp : GrabbableObject
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public override void Start() { }
}

public class RagdollGrabbableObject : GrabbableObject { }

public class RoundManager : NetworkBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SyncScrapValuesClientRpc(NetworkObjectReference[] spawnedScrap, int[] allScrapValue) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FinishGeneratingLevel() { }
}

public class StartOfRound : NetworkBehaviour
{
    public SelectableLevel[] levels;
    public AllItemsList allItemsList;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour { }
}
