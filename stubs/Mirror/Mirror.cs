// Stand-in for the Mirror networking library, written for this project: one process, no transport and
// no code weaver. The attributes are plain markers, so a command or RPC runs its body at once, here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Mirror
{
    [AttributeUsage(AttributeTargets.Method)] public sealed class CommandAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ClientRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class TargetRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ServerAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ClientAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public sealed class ClientCallbackAttribute : Attribute { }
    /// <summary>
    /// A plain marker here, so nothing is synchronized. In Mirror, a server-side change to a
    /// SyncVar field is sent to the clients.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)] public sealed class SyncVarAttribute : Attribute { }

    public interface NetworkMessage { }

    public class NetworkConnectionToClient
    {
        public int connectionId;
        // Stand-in extra: the player object spawned for this connection.
        public GameObject playerObject;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isServer => NetworkServer.active;
        public bool isClient => NetworkClient.active;
        public bool isClientOnly => isClient && !isServer;
        public bool isLocalPlayer => !(NetworkClient.localPlayer is null) && ReferenceEquals(NetworkClient.localPlayer, transform.root.gameObject);
        public bool hasAuthority => isLocalPlayer;

        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartAuthority() { }
        public virtual void OnStartLocalPlayer() { }
    }

    public class NetworkTransform : NetworkBehaviour
    {
        public bool syncPosition = true;

        [ClientRpc]
        public void RpcTeleport(Vector3 destination)
        {
            transform.position = destination;
        }
    }

    public static class NetworkServer
    {
        public static bool active;
        internal static readonly List<NetworkConnectionToClient> connections = new List<NetworkConnectionToClient>();
        internal static NetworkConnectionToClient localConnection;

        internal static NetworkConnectionToClient Connect()
        {
            var conn = new NetworkConnectionToClient { connectionId = connections.Count };
            connections.Add(conn);
            return conn;
        }

        public static void AddPlayerForConnection(NetworkConnectionToClient conn, GameObject player)
        {
            conn.playerObject = player;
            bool local = conn == localConnection;
            if (local)
                NetworkClient.localPlayer = player;

            foreach (NetworkBehaviour nb in player.GetComponentsInChildren<NetworkBehaviour>(true))
            {
                NetworkManager.StartCallbacks(nb);
                if (local)
                {
                    nb.OnStartAuthority();
                    nb.OnStartLocalPlayer();
                }
            }
        }

        /// <summary>
        /// Calls the handler of the one in-process client, and only while both server and client
        /// are active. Mirror's SendToAll sends the message to each connected client.
        /// </summary>
        public static void SendToAll<T>(T message) where T : struct, NetworkMessage
        {
            if (active && NetworkClient.active && NetworkClient.handlers.TryGetValue(typeof(T), out Delegate handler))
                ((Action<T>)handler)(message);
        }

        // Stand-in extra: a client on another machine connects and gets its player, not a local one.
        public static NetworkConnectionToClient AddRemoteConnection()
        {
            NetworkConnectionToClient conn = Connect();
            NetworkManager.singleton.OnServerAddPlayer(conn);
            return conn;
        }

        public static void Shutdown()
        {
            active = false;
            connections.Clear();
            localConnection = null;
        }
    }

    public static class NetworkClient
    {
        public static bool active, isConnected;
        public static GameObject localPlayer;
        internal static readonly Dictionary<Type, Delegate> handlers = new Dictionary<Type, Delegate>();

        public static void RegisterHandler<T>(Action<T> handler) where T : struct, NetworkMessage => handlers[typeof(T)] = handler;

        public static void Shutdown()
        {
            active = isConnected = false;
            localPlayer = null;
            handlers.Clear();
        }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;

        public string networkAddress = "localhost";
        public int maxConnections = 100;
        public GameObject playerPrefab;
        public string onlineScene = "", offlineScene = "";

        public bool isNetworkActive => NetworkServer.active || NetworkClient.active;

        public virtual void Awake()
        {
            if (singleton && singleton != this)
            {
                Destroy(gameObject);
                return;
            }

            singleton = this;
            DontDestroyOnLoad(gameObject);
        }

        public void StartHost()
        {
            NetworkServer.active = true;
            OnStartServer();
            StartClient();
        }

        // Having no transport, a host's client is accepted at once; a pure client stays connecting
        // for half a second (30 frames) before the server it stands for accepts it.
        public void StartClient()
        {
            NetworkClient.active = true;
            if (NetworkServer.active)
                Accept();
            else
                StartCoroutine(Connecting());
        }

        private IEnumerator Connecting()
        {
            for (int i = 0; i < 30; i++)
                yield return null;
            Accept();
        }

        private void Accept()
        {
            NetworkClient.isConnected = true;
            OnStartClient();
            if (!string.IsNullOrEmpty(onlineScene))
            {
                SceneManager.LoadScene(onlineScene);
                foreach (NetworkBehaviour nb in FindObjectsOfType<NetworkBehaviour>())
                    StartCallbacks(nb);
            }

            NetworkServer.localConnection = NetworkServer.Connect();
            OnServerAddPlayer(NetworkServer.localConnection);
        }

        internal static void StartCallbacks(NetworkBehaviour nb)
        {
            if (NetworkServer.active)
                nb.OnStartServer();
            if (NetworkClient.active)
                nb.OnStartClient();
        }

        public void StopHost() => StopClient();

        public void StopClient()
        {
            StopAllCoroutines();
            foreach (NetworkConnectionToClient conn in NetworkServer.connections.ToList())
                if (conn.playerObject)
                    DestroyImmediate(conn.playerObject);

            NetworkServer.Shutdown();
            NetworkClient.Shutdown();
            OnStopClient();
            if (!string.IsNullOrEmpty(offlineScene))
                SceneManager.LoadScene(offlineScene);
        }

        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopClient() { }

        /// <summary>
        /// Spawns the player at the prefab's own position. Mirror's default also places the player
        /// at a registered start position when one exists.
        /// </summary>
        public virtual void OnServerAddPlayer(NetworkConnectionToClient conn)
        {
            NetworkServer.AddPlayerForConnection(conn, Instantiate(playerPrefab));
        }
    }
}
