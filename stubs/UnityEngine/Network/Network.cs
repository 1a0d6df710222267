// Stand-in for Unity's UnityEngine.Network (legacy networking): one process, no peers, nothing is sent; hosting makes this process the server, a connect finds no other game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;

namespace UnityEngine
{
    public class Network
    {
        private static NetworkPeerType s_PeerType = NetworkPeerType.Disconnected;
        private static int s_ListenPort;
        private static int s_NextViewID = 1;
        private static bool s_SendingDisconnect;
        private static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        private static readonly NetworkPlayer[] s_NoConnections = new NetworkPlayer[0];
        private static string s_Guid;

        public static float sendRate = 15f;
        public static bool isMessageQueueRunning = true;
        public static int minimumAllocatableViewIDs = 100;
        public static int maxConnections;
        public static string incomingPassword = string.Empty;
        public static string natFacilitatorIP = "127.0.0.1";
        public static int natFacilitatorPort = 50005;
        public static string connectionTesterIP = "127.0.0.1";
        public static int connectionTesterPort = 10737;
        public static string proxyIP = string.Empty;
        public static int proxyPort;
        public static string proxyPassword = string.Empty;
        public static bool useProxy;
        public static bool useNat;
        public static NetworkLogLevel logLevel = NetworkLogLevel.Off;

        public static NetworkPeerType peerType { get { return s_PeerType; } }
        public static bool isServer { get { return s_PeerType == NetworkPeerType.Server; } }
        public static bool isClient { get { return s_PeerType == NetworkPeerType.Client; } }
        public static NetworkPlayer player { get { return new NetworkPlayer(0); } }
        public static NetworkPlayer[] connections { get { return s_NoConnections; } }
        public static double time { get { return s_Clock.Elapsed.TotalSeconds; } }

        internal static bool IsConnected { get { return s_PeerType == NetworkPeerType.Server || s_PeerType == NetworkPeerType.Client; } }
        internal static int ListenPort { get { return s_PeerType == NetworkPeerType.Server ? s_ListenPort : 0; } }
        internal static string LocalAddress { get { return "127.0.0.1"; } }
        internal static string LocalGuid
        {
            get {
                if (s_Guid == null) {
                    s_Guid = ((ulong)new System.Random().NextInt64(1L << 40, long.MaxValue)).ToString();
                }
                return s_Guid;
            }
        }

        /// <summary>
        /// Empty in this stub. Unity's call sets up the security layer for connections made
        /// afterwards.
        /// </summary>
        public static void InitializeSecurity()
        {
        }

        public static NetworkConnectionError InitializeServer(int connections, int listenPort)
        {
            return InitializeServer(connections, listenPort, useNat);
        }

        public static NetworkConnectionError InitializeServer(int connections, int listenPort, bool useNat)
        {
            if (s_PeerType != NetworkPeerType.Disconnected) {
                return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            }
            maxConnections = connections;
            Network.useNat = useNat;
            s_ListenPort = listenPort;
            s_PeerType = NetworkPeerType.Server;
            Later(delegate {
                if (isServer) {
                    SendToAll("OnServerInitialized", player);
                }
            });
            return NetworkConnectionError.NoError;
        }

        public static NetworkConnectionError Connect(string IP, int remotePort) { return Connect(IP, remotePort, string.Empty); }
        public static NetworkConnectionError Connect(string IP, int remotePort, string password) { return StartConnecting(!string.IsNullOrEmpty(IP)); }
        public static NetworkConnectionError Connect(string[] IPs, int remotePort) { return Connect(IPs, remotePort, string.Empty); }
        public static NetworkConnectionError Connect(string[] IPs, int remotePort, string password) { return StartConnecting(IPs != null && IPs.Length > 0); }
        public static NetworkConnectionError Connect(HostData hostData) { return Connect(hostData, string.Empty); }
        public static NetworkConnectionError Connect(HostData hostData, string password) { return StartConnecting(hostData != null); }
        public static NetworkConnectionError Connect(string GUID) { return Connect(GUID, string.Empty); }
        public static NetworkConnectionError Connect(string GUID, string password) { return StartConnecting(!string.IsNullOrEmpty(GUID)); }

        // No other game exists: the attempt is accepted and fails on the next frame, as a connection that got no answer.
        private static NetworkConnectionError StartConnecting(bool haveTarget)
        {
            if (!haveTarget) {
                return NetworkConnectionError.EmptyConnectTarget;
            }
            if (IsConnected) {
                return NetworkConnectionError.AlreadyConnectedToAnotherServer;
            }
            s_PeerType = NetworkPeerType.Connecting;
            Later(delegate {
                if (s_PeerType == NetworkPeerType.Connecting) {
                    s_PeerType = NetworkPeerType.Disconnected;
                    SendToAll("OnFailedToConnect", NetworkConnectionError.ConnectionFailed);
                }
            });
            return NetworkConnectionError.NoError;
        }

        public static void Disconnect()
        {
            Disconnect(200);
        }

        public static void Disconnect(int timeout)
        {
            if (s_SendingDisconnect) {
                return;
            }
            NetworkPeerType was = s_PeerType;
            if (was == NetworkPeerType.Server || was == NetworkPeerType.Client) {
                s_SendingDisconnect = true;
                try {
                    SendToAll("OnDisconnectedFromServer", NetworkDisconnection.Disconnected);
                } finally {
                    s_SendingDisconnect = false;
                }
            }
            s_PeerType = NetworkPeerType.Disconnected;
            s_ListenPort = 0;
        }

        public static void CloseConnection(NetworkPlayer target, bool sendDisconnectionNotification) { }
        public static int GetAveragePing(NetworkPlayer player) { return 0; }
        public static int GetLastPing(NetworkPlayer player) { return 0; }
        public static bool HavePublicAddress() { return false; }

        public static ConnectionTesterStatus TestConnection() { return TestConnection(false); }
        /// <summary>
        /// Gives a connectable public IP at once and ignores forceTest. Unity's test runs in the
        /// background and answers Undetermined until it finishes, so callers poll it every frame.
        /// </summary>
        public static ConnectionTesterStatus TestConnection(bool forceTest) { return ConnectionTesterStatus.PublicIPIsConnectable; }
        public static ConnectionTesterStatus TestConnectionNAT() { return TestConnectionNAT(false); }
        public static ConnectionTesterStatus TestConnectionNAT(bool forceTest) { return ConnectionTesterStatus.PublicIPIsConnectable; }

        public static NetworkViewID AllocateViewID()
        {
            // IDs count up from 1 for the life of the process and are never reused or taken from a
            // pool, so minimumAllocatableViewIDs has no effect here.
            return new NetworkViewID(s_NextViewID++, player);
        }

        public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
        {
            // Only clones in this process and gives each NetworkView under the clone a fresh ID
            // and the group. Unity's call also sends a buffered instantiation to the other peers.
            Object clone = Object.Instantiate(prefab, position, rotation);
            GameObject go = clone as GameObject;
            if (go == null && clone is Component) {
                go = ((Component)clone).gameObject;
            }
            if (go != null) {
                foreach (NetworkView view in go.GetComponentsInChildren<NetworkView>()) {
                    view.viewID = AllocateViewID();
                    view.group = group;
                }
            }
            return clone;
        }

        public static void Destroy(GameObject gameObject)
        {
            if (gameObject != null) {
                Object.Destroy(gameObject);
            }
        }

        public static void Destroy(NetworkViewID viewID)
        {
            NetworkView view = NetworkView.Find(viewID);
            if (view != null) {
                Object.Destroy(view.gameObject);
            }
        }

        /// <summary>
        /// These are empty because nothing here is ever buffered or sent. Unity's calls remove
        /// buffered RPCs, objects or group traffic on every peer.
        /// </summary>
        public static void DestroyPlayerObjects(NetworkPlayer playerID) { }
        public static void RemoveRPCs(NetworkPlayer playerID) { }
        public static void RemoveRPCs(NetworkPlayer playerID, int group) { }
        public static void RemoveRPCs(NetworkViewID viewID) { }
        public static void RemoveRPCsInGroup(int group) { }
        public static void SetSendingEnabled(int group, bool enabled) { }
        public static void SetSendingEnabled(NetworkPlayer player, int group, bool enabled) { }
        public static void SetReceivingEnabled(NetworkPlayer player, int group, bool enabled) { }
        public static void SetLevelPrefix(int prefix) { }

        // ---- delivery of the engine's network messages to the game's behaviours ----

        internal static void Later(Action action)
        {
            NetworkMessagePump.Queue(action);
        }

        internal static void SendToAll(string message, object argument)
        {
            foreach (Object found in Object.FindObjectsOfType(typeof(MonoBehaviour))) {
                MonoBehaviour behaviour = found as MonoBehaviour;
                if (behaviour == null || behaviour is NetworkMessagePump) {
                    continue;
                }
                for (Type type = behaviour.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType) {
                    MethodInfo method = null;
                    object[] callArgs = null;
                    foreach (MethodInfo candidate in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if (candidate.Name != message) {
                            continue;
                        }
                        ParameterInfo[] parameters = candidate.GetParameters();
                        if (parameters.Length == 0) {
                            method = candidate;
                            callArgs = null;
                        } else if (parameters.Length == 1) {
                            object fitted;
                            if (TryFit(argument, parameters[0].ParameterType, out fitted)) {
                                method = candidate;
                                callArgs = new object[] { fitted };
                                break;
                            }
                        }
                    }
                    if (method != null) {
                        CallMessage(behaviour, method, callArgs);
                        break;
                    }
                }
            }
        }

        internal static void CallMessage(MonoBehaviour behaviour, MethodInfo method, object[] args)
        {
            try {
                IEnumerator routine = method.Invoke(behaviour, args) as IEnumerator;
                if (routine != null) {
                    behaviour.StartCoroutine(routine);
                }
            } catch (TargetInvocationException e) {
                Debug.LogError(e.InnerException != null ? e.InnerException.ToString() : e.ToString());
            }
        }

        internal static bool TryFit(object value, Type type, out object fitted)
        {
            fitted = value;
            if (value == null) {
                return !type.IsValueType;
            }
            if (type.IsInstanceOfType(value)) {
                return true;
            }
            try {
                if (type.IsEnum && value is IConvertible) {
                    fitted = Enum.ToObject(type, Convert.ToInt64(value));
                    return true;
                }
                if (type.IsPrimitive && value is IConvertible) {
                    fitted = Convert.ChangeType(value, type);
                    return true;
                }
            } catch (Exception) {
            }
            return false;
        }
    }

    // Hidden helper that hands the queued network messages to the game on the next frame.
    internal class NetworkMessagePump : MonoBehaviour
    {
        private static NetworkMessagePump s_Pump;
        private static List<Action> s_Pending = new List<Action>();

        internal static void Queue(Action action)
        {
            s_Pending.Add(action);
            if (s_Pump == null) {
                // The pump is an ordinary GameObject kept across scene loads, so code that lists
                // all objects in the scene also finds it. Unity delivers these messages without
                // any object of its own.
                GameObject go = new GameObject("__StandInNetworkMessages");
                Object.DontDestroyOnLoad(go);
                s_Pump = go.AddComponent<NetworkMessagePump>();
            }
        }

        private void OnDestroy()
        {
            if (ReferenceEquals(s_Pump, this)) {
                s_Pump = null;
                s_Pending.Clear();
            }
        }

        private void Update()
        {
            if (s_Pending.Count == 0) {
                return;
            }
            List<Action> now = s_Pending;
            s_Pending = new List<Action>();
            foreach (Action action in now) {
                action();
            }
        }
    }
}
