// Stand-in for Netcode for GameObjects (Unity.Netcode) and Unity Transport (Unity.Netcode.Transports.UTP).
// One process is the whole network, server and client at once: RPCs are plain calls and no wire is opened.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Netcode
{
    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership { get; set; }
    }

    public class ClientRpcAttribute : Attribute { }

    public enum NetworkVariableReadPermission { Everyone, Owner }
    public enum NetworkVariableWritePermission { Server, Owner }

    public class NetworkVariable<T>
    {
        private T current;

        public NetworkVariable(T value = default, NetworkVariableReadPermission readPermission = NetworkVariableReadPermission.Everyone,
            NetworkVariableWritePermission writePermission = NetworkVariableWritePermission.Server) => current = value;

        public delegate void OnValueChangedDelegate(T previousValue, T newValue);
        public OnValueChangedDelegate OnValueChanged;

        public T Value
        {
            get => current;
            set
            {
                if (EqualityComparer<T>.Default.Equals(current, value)) return;
                T previous = current;
                current = value;
                OnValueChanged?.Invoke(previous, value);
            }
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager Singleton { get; private set; }
        public GameObject PlayerPrefab;
        public bool IsListening { get; private set; }
        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public ulong LocalClientId { get; private set; }

        private void Awake() => Singleton = this;

        public bool StartHost() => Listen(true, true, 0);
        public bool StartServer() => Listen(true, false, 0);
        // client 1: the scene's objects and its player are spawned as the server would
        public bool StartClient() => Listen(false, true, 1);

        private bool Listen(bool server, bool client, ulong clientId)
        {
            IsListening = true;
            IsServer = server;
            IsClient = client;
            LocalClientId = clientId;
            foreach (NetworkObject networkObject in FindObjectsOfType<NetworkObject>().Where(n => !n.IsSpawned)) networkObject.Spawn();
            if (client)
            {
                NetworkObject player = Instantiate(PlayerPrefab).GetComponent<NetworkObject>();
                player.OwnerClientId = clientId;
                player.Spawn();
            }
            return true;
        }

        public void Shutdown()
        {
            IsListening = IsServer = IsClient = false;
            LocalClientId = 0;
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        public bool IsSpawned { get; private set; }
        public ulong OwnerClientId { get; internal set; }

        public void Spawn(bool destroyWithScene = false)
        {
            IsSpawned = true;
            foreach (NetworkBehaviour behaviour in gameObject.components.OfType<NetworkBehaviour>().ToList()) behaviour.OnNetworkSpawn();
        }

        public void Despawn(bool destroy = true)
        {
            IsSpawned = false;
            if (destroy) Destroy(gameObject);
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public bool IsServer => NetworkManager != null && NetworkManager.IsServer;
        public bool IsHost => NetworkManager != null && NetworkManager.IsHost;
        public ulong OwnerClientId => GetComponent<NetworkObject>().OwnerClientId;
        public bool IsOwner => GetComponent<NetworkObject>().IsSpawned && OwnerClientId == NetworkManager.LocalClientId;

        public virtual void OnNetworkSpawn() { }
    }

    public struct NetworkObjectReference
    {
        private NetworkObject networkObject;

        public static implicit operator NetworkObjectReference(NetworkObject networkObject) => new NetworkObjectReference { networkObject = networkObject };

        // true while the object is spawned
        public bool TryGet(out NetworkObject networkObject)
        {
            networkObject = this.networkObject != null && this.networkObject.IsSpawned ? this.networkObject : null;
            return networkObject != null;
        }
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : MonoBehaviour
    {
        public ConnectionAddressData ConnectionData = new ConnectionAddressData();

        public class ConnectionAddressData
        {
            public string Address = "127.0.0.1";
            public ushort Port = 7777;
        }
    }
}
