// Stand-in for Unity's UnityEngine.NetworkView (legacy networking, one process, no peers): an RPC that reaches this process runs the [RPC] methods on the same GameObject.
using System;
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class NetworkView : Behaviour
    {
        private NetworkViewID m_ViewID;
        /// <summary>
        /// observed and stateSynchronization are only stored and are never used to synchronise
        /// anything. Unity calls OnSerializeNetworkView on the observed component at the send rate
        /// to sync its state.
        /// </summary>
        private Component m_Observed;
        private NetworkStateSynchronization m_StateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;
        private int m_Group;

        public NetworkViewID viewID { get { return m_ViewID; } set { m_ViewID = value; } }
        public Component observed { get { return m_Observed; } set { m_Observed = value; } }
        public NetworkStateSynchronization stateSynchronization { get { return m_StateSynchronization; } set { m_StateSynchronization = value; } }
        public int group { get { return m_Group; } set { m_Group = value; } }
        public bool isMine { get { return m_ViewID.isMine; } }
        public NetworkPlayer owner { get { return m_ViewID.owner; } }

        public static NetworkView Find(NetworkViewID viewID)
        {
            if (viewID == NetworkViewID.unassigned) {
                return null;
            }
            foreach (Object found in Object.FindObjectsOfType(typeof(NetworkView))) {
                NetworkView view = found as NetworkView;
                if (view != null && view.m_ViewID == viewID) {
                    return view;
                }
            }
            return null;
        }

        public bool SetScope(NetworkPlayer player, bool relevancy)
        {
            return true;
        }

        // Others/OthersBuffered reach nobody; All/AllBuffered/Server reach this process once it is connected (it can only be the server).
        public void RPC(string name, RPCMode mode, params object[] args)
        {
            if (!Network.IsConnected) {
                return;
            }
            if (mode == RPCMode.All || mode == RPCMode.AllBuffered || (mode == RPCMode.Server && Network.isServer)) {
                InvokeLocally(name, args ?? new object[0]);
            }
        }

        public void RPC(string name, NetworkPlayer target, params object[] args)
        {
            if (!Network.IsConnected) {
                return;
            }
            if (target == Network.player) {
                InvokeLocally(name, args ?? new object[0]);
            }
        }

        private void InvokeLocally(string name, object[] args)
        {
            if (!this || gameObject == null) {
                return;
            }
            NetworkMessageInfo info = new NetworkMessageInfo(Network.player, Network.time, this);
            bool found = false;
            foreach (MonoBehaviour behaviour in gameObject.GetComponents<MonoBehaviour>()) {
                if (behaviour == null) {
                    continue;
                }
                for (Type type = behaviour.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType) {
                    MethodInfo method = null;
                    object[] callArgs = null;
                    foreach (MethodInfo candidate in type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                        if (candidate.Name == name && candidate.IsDefined(typeof(UnityEngine.RPC), true)) {
                            callArgs = FitArguments(candidate.GetParameters(), args, info);
                            if (callArgs != null) {
                                method = candidate;
                                break;
                            }
                        }
                    }
                    if (method != null) {
                        found = true;
                        Network.CallMessage(behaviour, method, callArgs);
                        break;
                    }
                }
            }
            if (!found) {
                Debug.LogError("RPC call failed because the function '" + name + "' does not exist in any script attached to '" + gameObject.name + "'");
            }
        }

        private static object[] FitArguments(ParameterInfo[] parameters, object[] args, NetworkMessageInfo info)
        {
            bool withInfo = parameters.Length == args.Length + 1 && parameters[parameters.Length - 1].ParameterType == typeof(NetworkMessageInfo);
            if (parameters.Length != args.Length && !withInfo) {
                return null;
            }
            object[] callArgs = new object[parameters.Length];
            for (int i = 0; i < args.Length; ++i) {
                if (!Network.TryFit(args[i], parameters[i].ParameterType, out callArgs[i])) {
                    return null;
                }
            }
            if (withInfo) {
                callArgs[parameters.Length - 1] = info;
            }
            return callArgs;
        }
    }
}
