// Stand-in for Unity's Netcode for GameObjects (Unity.Netcode, Unity.Netcode.Transports.UTP), written from the
// game's calls: one process, this program being the server and client 0, with two members that stand in for a
// remote player. Only the members that the game and the example call. It is not Netcode.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;

        public static NetworkManager Singleton { get; private set; }

        public GameObject PlayerPrefab;
        public readonly Dictionary<ulong, NetworkClient> ConnectedClients = new Dictionary<ulong, NetworkClient>();

        internal readonly List<NetworkObject> spawned = new List<NetworkObject>();
        internal string mode = "offline";

        /// <summary>
        /// Always client 0, even after StartClient, whereas in Netcode a connected client's own id
        /// is the one the server assigns it.
        /// </summary>
        public ulong LocalClientId => ServerClientId;

        private void Awake() => Singleton = this;

        public void StartHost()
        {
            mode = "host";
            ConnectClient(ServerClientId);
        }

        // No host can be reached through this stand-in, so nothing spawns
        public void StartClient() => mode = "client";

        public void Shutdown()
        {
            // The newest first, so that a character goes before the player that holds it
            foreach (NetworkObject networkObject in spawned.AsEnumerable().Reverse().ToArray()) if (networkObject) networkObject.Despawn();

            ConnectedClients.Clear();
            mode = "offline";
        }

        // Client clientId connects, and its player spawns
        internal void ConnectClient(ulong clientId)
        {
            NetworkObject playerObject = Instantiate(PlayerPrefab, Vector3.zero, Quaternion.identity, null).GetComponent<NetworkObject>();
            ConnectedClients[clientId] = new NetworkClient { PlayerObject = playerObject };
            playerObject.SpawnWithOwnership(clientId);
        }

        // Client clientId calls the ServerRpc named method on behaviour
        internal void SendServerRpc(ulong clientId, NetworkBehaviour behaviour, string method, params object[] args)
        {
            MethodInfo rpc = behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            if (rpc.GetCustomAttribute<ServerRpcAttribute>().RequireOwnership && behaviour.OwnerClientId != clientId)
            {
                Console.Error.WriteLine($"{method} refused: client {clientId} does not own {behaviour.name}");
                return;
            }

            ServerRpcParams rpcParams = new ServerRpcParams { Receive = { SenderClientId = clientId } };
            rpc.Invoke(behaviour, rpc.GetParameters().Select((parameter, i) => parameter.ParameterType == typeof(ServerRpcParams) ? rpcParams : args[i]).ToArray());
        }
    }

    public class NetworkClient
    {
        public NetworkObject PlayerObject;
    }

    public class NetworkObject : MonoBehaviour
    {
        internal bool isSpawned;

        public ulong OwnerClientId { get; private set; }

        public void Spawn() => SpawnWithOwnership(NetworkManager.ServerClientId);

        public void SpawnWithOwnership(ulong clientId)
        {
            OwnerClientId = clientId;
            isSpawned = true;
            NetworkManager.Singleton.spawned.Add(this);

            foreach (NetworkBehaviour behaviour in gameObject.components.OfType<NetworkBehaviour>()) behaviour.OnNetworkSpawn();
        }

        public void Despawn()
        {
            foreach (NetworkBehaviour behaviour in gameObject.components.OfType<NetworkBehaviour>()) behaviour.OnNetworkDespawn();

            isSpawned = false;
            NetworkManager.Singleton.spawned.Remove(this);
            Destroy(gameObject);
        }
    }

    public abstract class NetworkBehaviour : MonoBehaviour
    {
        public NetworkManager NetworkManager => NetworkManager.Singleton;
        public ulong OwnerClientId => GetComponent<NetworkObject>().OwnerClientId;
        public bool IsOwner => GetComponent<NetworkObject>().isSpawned && OwnerClientId == NetworkManager.LocalClientId;

        public virtual void OnNetworkSpawn() { }

        public virtual void OnNetworkDespawn() { }
    }

    public enum NetworkVariableReadPermission
    {
        Everyone
    }

    public enum NetworkVariableWritePermission
    {
        Server
    }

    public class NetworkVariable<T>
    {
        private T current;

        public Action<T, T> OnValueChanged;

        /// <summary>
        /// The permissions are ignored here, so any caller may set Value, whereas Netcode refuses a
        /// client's write to a variable that only the server may write.
        /// </summary>
        public NetworkVariable(T value = default, NetworkVariableReadPermission readPerm = NetworkVariableReadPermission.Everyone, NetworkVariableWritePermission writePerm = NetworkVariableWritePermission.Server)
        {
            current = value;
        }

        public T Value
        {
            get => current;
            set
            {
                if (EqualityComparer<T>.Default.Equals(current, value)) return;

                T previous = current;
                current = Sent(value);
                OnValueChanged?.Invoke(previous, current);
            }
        }

        // Written as it would be sent to the clients, and read back
        private static T Sent(T value)
        {
            if (value is not INetworkSerializable serializable) return value;

            Buffer buffer = new Buffer();
            serializable.NetworkSerialize(new BufferSerializer<Buffer>(buffer));

            object received = Activator.CreateInstance<T>();
            buffer.reading = true;
            ((INetworkSerializable)received).NetworkSerialize(new BufferSerializer<Buffer>(buffer));
            return (T)received;
        }
    }

    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public interface IReaderWriter
    {
        void SerializeValue(ref int value);
    }

    public class BufferSerializer<T> where T : IReaderWriter
    {
        private readonly T readerWriter;

        public BufferSerializer(T readerWriter)
        {
            this.readerWriter = readerWriter;
        }

        public void SerializeValue(ref int value) => readerWriter.SerializeValue(ref value);
    }

    // Values are read back in the order they were written
    internal class Buffer : IReaderWriter
    {
        private readonly Queue<int> values = new Queue<int>();
        internal bool reading;

        public void SerializeValue(ref int value)
        {
            if (reading) value = values.Dequeue();
            else values.Enqueue(value);
        }
    }

    public class ServerRpcAttribute : Attribute
    {
        public bool RequireOwnership = true;
    }

    public struct ServerRpcParams
    {
        public ServerRpcReceiveParams Receive;
    }

    public struct ServerRpcReceiveParams
    {
        public ulong SenderClientId;
    }
}

namespace Unity.Netcode.Transports.UTP
{
    public class UnityTransport : MonoBehaviour
    {
        internal string address;
        internal ushort port;

        public void SetConnectionData(string ipv4Address, ushort port)
        {
            address = ipv4Address;
            this.port = port;
        }
    }
}
