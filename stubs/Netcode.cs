// Stand-in for Unity Netcode for GameObjects, host only: a game's server isn't rebuilt. The host's
// own client is the only client, so an RPC runs at once on the host, and client targets in
// ClientRpcParams can't be routed: such an RPC runs on the host too.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute { }

    public struct ClientRpcSendParams
    {
        public IReadOnlyList<ulong> TargetClientIds;
    }

    public struct ClientRpcParams
    {
        public ClientRpcSendParams Send;
    }

    public struct ServerRpcReceiveParams
    {
        public ulong SenderClientId;
    }

    // A call on the host leaves these at their default: the sender is the host, client 0.
    public struct ServerRpcParams
    {
        public ServerRpcReceiveParams Receive;
    }

    public enum NetworkVariableReadPermission { Everyone, Owner }
    public enum NetworkVariableWritePermission { Server, Owner }

    [Serializable]
    public class NetworkVariable<T>
    {
        [SerializeField] T m_Value;
        [SerializeField] NetworkVariableReadPermission m_ReadPerm;
        [SerializeField] NetworkVariableWritePermission m_WritePerm;

        NetworkVariable() { }
        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            m_Value = value;
            m_ReadPerm = readPerm;
            m_WritePerm = writePerm;
        }

        /// <summary>
        /// The setter stores any value with no write-permission check and raises no change event,
        /// unlike Netcode, where a client without write permission that sets Value gets an
        /// exception and a changed value raises OnValueChanged.
        /// </summary>
        public T Value { get => m_Value; set => m_Value = value; }
    }

    public class NetworkTransport
    {
        // The host's own client is on this machine: its round trip is 0 ms.
        public ulong GetCurrentRtt(ulong clientId) => 0;
    }

    public class NetworkConfig
    {
        public NetworkTransport NetworkTransport = new NetworkTransport();
    }

    public class NetworkSpawnManager
    {
        public readonly Dictionary<ulong, NetworkObject> SpawnedObjects = new Dictionary<ulong, NetworkObject>();
        internal ulong nextId = 1;

        public NetworkObject GetPlayerNetworkObject(ulong clientId) => SpawnedObjects.Values.FirstOrDefault(n => n.IsPlayerObject && n.OwnerClientId == clientId);
    }

    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        public static NetworkManager Singleton { get; private set; }
        public GameObject PlayerPrefab;
        public NetworkConfig NetworkConfig = new NetworkConfig();
        public NetworkSpawnManager SpawnManager { get; private set; } = new NetworkSpawnManager();

        public bool IsListening { get; private set; }
        public bool IsServer => IsListening;
        public bool IsHost => IsListening;
        public bool IsClient => IsListening;
        public bool IsConnectedClient => IsListening;
        public ulong LocalClientId => 0;
        public IReadOnlyList<ulong> ConnectedClientsIds => SpawnManager.SpawnedObjects.Values.Where(n => n.IsPlayerObject).Select(n => n.OwnerClientId).ToList();

        internal override void OnEnable()
        {
            Singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        // Spawns the scene's network objects, then the host's player object, owned by client 0.
        public bool StartHost()
        {
            if (IsListening) return false;
            IsListening = true;
            foreach (NetworkObject n in FindObjectsOfType<NetworkObject>())
            {
                n.isSceneObject = true;
                n.Spawn();
            }
            GameObject player = Instantiate(PlayerPrefab);
            player.GetComponent<NetworkObject>().SpawnAsPlayerObject(LocalClientId);
            return true;
        }

        public void Shutdown(bool discardMessageQueue = false)
        {
            foreach (NetworkObject n in SpawnManager.SpawnedObjects.Values.ToList()) n.Despawn(!n.isSceneObject);
            IsListening = false;
            SpawnManager = new NetworkSpawnManager();
        }
    }

    public class NetworkObject : MonoBehaviour, IDestroyNotify
    {
        public ulong NetworkObjectId { get; private set; }
        public bool IsSpawned { get; private set; }
        public ulong OwnerClientId { get; private set; }
        public bool IsPlayerObject { get; private set; }
        public bool IsLocalPlayer => IsPlayerObject && OwnerClientId == NetworkManager.Singleton.LocalClientId;
        public bool IsOwner => NetworkManager.Singleton != null && OwnerClientId == NetworkManager.Singleton.LocalClientId;
        internal bool isSceneObject;

        public void Spawn(bool destroyWithScene = false)
        {
            NetworkManager manager = NetworkManager.Singleton;
            // A second spawn, or a spawn with no listening manager, returns here silently, unlike
            // Netcode, which throws; destroyWithScene is ignored.
            if (IsSpawned || manager == null || !manager.IsListening) return;
            NetworkObjectId = manager.SpawnManager.nextId++;
            manager.SpawnManager.SpawnedObjects[NetworkObjectId] = this;
            IsSpawned = true;
            foreach (NetworkBehaviour b in GetComponentsInChildren<NetworkBehaviour>(true).Where(b => b.NetworkObject == this)) b.OnNetworkSpawn();
        }

        public void SpawnAsPlayerObject(ulong clientId, bool destroyWithScene = false)
        {
            OwnerClientId = clientId;
            IsPlayerObject = true;
            Spawn(destroyWithScene);
        }

        public void Despawn(bool destroy = true)
        {
            if (!IsSpawned) return;
            IsSpawned = false;
            NetworkManager.Singleton?.SpawnManager.SpawnedObjects.Remove(NetworkObjectId);
            if (destroy) Destroy(gameObject);
        }

        void IDestroyNotify.OnDestroyed()
        {
            if (IsSpawned && NetworkManager.Singleton != null) NetworkManager.Singleton.SpawnManager.SpawnedObjects.Remove(NetworkObjectId);
            IsSpawned = false;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public NetworkObject NetworkObject => GetComponentInParent<NetworkObject>();
        public ulong NetworkObjectId => NetworkObject?.NetworkObjectId ?? 0;
        public ulong OwnerClientId => NetworkObject?.OwnerClientId ?? 0;
        public bool IsSpawned => NetworkObject != null && NetworkObject.IsSpawned;
        public bool IsLocalPlayer => NetworkObject != null && NetworkObject.IsLocalPlayer;
        public bool IsOwner => NetworkObject != null && NetworkObject.IsOwner;
        public bool IsHost => NetworkManager != null && NetworkManager.IsHost;
        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsClient => NetworkManager != null && NetworkManager.IsClient;

        public virtual void OnNetworkSpawn() { }
    }
}
