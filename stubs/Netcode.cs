// Stand-in for Unity's Netcode for GameObjects (Unity.Netcode), its UNet transport and
// Unity.Collections: one peer a process, so no other process joins and RPCs run as plain calls.
// Not Unity's code.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Netcode
{
    /// <summary>
    /// Starts this process as a server, a host or a client. A host or a client spawns the player
    /// prefab owned by this peer.
    /// </summary>
    public class NetworkManager : Component
    {
        public GameObject PlayerPrefab;

        public NetworkManager()
        {
            Singleton = this;
        }

        public static NetworkManager Singleton { get; private set; }

        public bool IsServer { get; private set; }

        public bool IsHost { get; private set; }

        public void StartServer()
        {
            IsServer = true;
        }

        public void StartHost()
        {
            IsServer = IsHost = true;
            spawnPlayer($"StartHost: listening on port {transport.ServerListenPort}");
        }

        public void StartClient()
        {
            spawnPlayer($"StartClient: transport at {transport.ConnectAddress}:{transport.ConnectPort}");
        }

        public void Shutdown()
        {
            IsServer = IsHost = false;
        }

        Transports.UNET.UNetTransport transport => GetComponent<Transports.UNET.UNetTransport>();

        void spawnPlayer(string started)
        {
            Console.Error.WriteLine(started);
            Instantiate(PlayerPrefab, Vector3.zero, Quaternion.identity).GetComponent<NetworkObject>().IsOwner = true;
        }
    }

    public class NetworkObject : Component
    {
        public bool IsOwner { get; internal set; }

        /// <summary>
        /// The server owns what it spawns.
        /// </summary>
        public void Spawn(bool destroyWithScene = false)
        {
            IsOwner = NetworkManager.Singleton.IsServer;
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool IsOwner => GetComponent<NetworkObject>().IsOwner;
    }

    /// <summary>
    /// A value that calls OnValueChanged(previous, current) when it is set to a new value.
    /// </summary>
    public class NetworkVariable<T>
    {
        public delegate void OnValueChangedDelegate(T previousValue, T newValue);

        public OnValueChangedDelegate OnValueChanged;
        T value;

        public NetworkVariable(T value = default)
        {
            this.value = value;
        }

        public T Value
        {
            get => value;
            set
            {
                T previous = this.value;
                this.value = value;
                if (!EqualityComparer<T>.Default.Equals(previous, value))
                {
                    OnValueChanged?.Invoke(previous, value);
                }
            }
        }
    }

    public class ServerRpcAttribute : Attribute
    {
    }

    public class ClientRpcAttribute : Attribute
    {
    }
}

namespace Unity.Netcode.Transports.UNET
{
    public class UNetTransport : UnityEngine.Component
    {
        public string ConnectAddress = "127.0.0.1";
        public int ConnectPort = 7777;
        public int ServerListenPort = 7777;
    }
}

namespace Unity.Collections
{
    public struct FixedString64Bytes
    {
        readonly string value;

        public FixedString64Bytes(string source)
        {
            value = source;
        }

        public static implicit operator FixedString64Bytes(string source) => new FixedString64Bytes(source);

        public override string ToString() => value ?? "";
    }
}
