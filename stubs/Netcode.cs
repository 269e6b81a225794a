// Stand-in for Unity's netcode: network objects that get an id when spawned, and references
// that find a spawned object again by that id.
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkObject : MonoBehaviour
    {
        private static ulong _nextId;
        internal static readonly Dictionary<ulong, NetworkObject> Spawned = new Dictionary<ulong, NetworkObject>();

        public ulong NetworkObjectId { get; private set; }
        public bool IsSpawned { get; private set; }

        public void Spawn()
        {
            NetworkObjectId = _nextId++;
            IsSpawned = true;
            Spawned[NetworkObjectId] = this;
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkObject NetworkObject => GetComponent<NetworkObject>();
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public ulong NetworkObjectId => NetworkObject != null ? NetworkObject.NetworkObjectId : 0UL;
    }

    public struct NetworkObjectReference
    {
        private readonly ulong _networkObjectId;

        /// <summary>
        /// An object that is not spawned gives id 0 here, which finds the first spawned object;
        /// Netcode's constructor throws for it.
        /// </summary>
        public NetworkObjectReference(NetworkObject networkObject) => _networkObjectId = networkObject.NetworkObjectId;

        public bool TryGet(out NetworkObject networkObject) => NetworkObject.Spawned.TryGetValue(_networkObjectId, out networkObject);
    }
}
