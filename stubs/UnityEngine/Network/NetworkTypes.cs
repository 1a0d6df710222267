// Stand-in for Unity's legacy-networking value types (NetworkPlayer, NetworkViewID, NetworkMessageInfo, the [RPC] attribute, BitStream): one process, no peers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class RPC : Attribute
    {
    }

    public struct NetworkPlayer
    {
        private int m_Index;

        internal NetworkPlayer(int index) { m_Index = index; }

        /// <summary>
        /// Only the local player, whose index matches Network.player, gets an address, port and
        /// guid here; any other player gives an empty string or 0, where Unity reports that peer's
        /// own values.
        /// </summary>
        public string ipAddress { get { return m_Index == Network.player.m_Index ? Network.LocalAddress : string.Empty; } }
        public int port { get { return m_Index == Network.player.m_Index ? Network.ListenPort : 0; } }
        public string guid { get { return m_Index == Network.player.m_Index ? Network.LocalGuid : string.Empty; } }
        /// <summary>
        /// Here the external address and port just repeat ipAddress and port, whereas Unity reports
        /// the address seen from outside once an external connection has been made.
        /// </summary>
        public string externalIP { get { return ipAddress; } }
        public int externalPort { get { return port; } }

        public static bool operator ==(NetworkPlayer a, NetworkPlayer b) { return a.m_Index == b.m_Index; }
        public static bool operator !=(NetworkPlayer a, NetworkPlayer b) { return a.m_Index != b.m_Index; }
        public override bool Equals(object other) { return other is NetworkPlayer && ((NetworkPlayer)other).m_Index == m_Index; }
        public override int GetHashCode() { return m_Index.GetHashCode(); }
        public override string ToString() { return m_Index.ToString(); }
    }

    public struct NetworkViewID
    {
        private int m_Id;
        private NetworkPlayer m_Owner;

        internal NetworkViewID(int id, NetworkPlayer owner) { m_Id = id; m_Owner = owner; }

        public static NetworkViewID unassigned { get { return default(NetworkViewID); } }
        public bool isMine { get { return m_Owner == Network.player; } }
        public NetworkPlayer owner { get { return m_Owner; } }

        public static bool operator ==(NetworkViewID a, NetworkViewID b) { return a.m_Id == b.m_Id && a.m_Owner == b.m_Owner; }
        public static bool operator !=(NetworkViewID a, NetworkViewID b) { return !(a == b); }
        public override bool Equals(object other) { return other is NetworkViewID && (NetworkViewID)other == this; }
        public override int GetHashCode() { return m_Id.GetHashCode() ^ (m_Owner.GetHashCode() << 16); }
        public override string ToString() { return m_Id == 0 ? "Unassigned" : "AllocatedID: " + m_Id; }
    }

    public struct NetworkMessageInfo
    {
        private NetworkPlayer m_Sender;
        private double m_Timestamp;
        private NetworkView m_View;

        internal NetworkMessageInfo(NetworkPlayer sender, double timestamp, NetworkView view)
        {
            m_Sender = sender; m_Timestamp = timestamp; m_View = view;
        }

        public NetworkPlayer sender { get { return m_Sender; } }
        public double timestamp { get { return m_Timestamp; } }
        public NetworkView networkView { get { return m_View; } }
    }

    // With no peers nothing is sent: a writing stream keeps the values in order, a reading stream hands them back.
    public class BitStream
    {
        private bool m_Writing;
        private List<object> m_Values = new List<object>();
        private int m_ReadIndex;

        public BitStream() : this(true) { }
        internal BitStream(bool writing) { m_Writing = writing; }

        public bool isReading { get { return !m_Writing; } }
        public bool isWriting { get { return m_Writing; } }

        internal void StartReading() { m_Writing = false; m_ReadIndex = 0; }

        private void Keep<T>(ref T value)
        {
            if (m_Writing) {
                m_Values.Add(value);
            } else if (m_ReadIndex < m_Values.Count && m_Values[m_ReadIndex] is T) {
                value = (T)m_Values[m_ReadIndex++];
            }
        }

        public void Serialize(ref bool value) { Keep(ref value); }
        public void Serialize(ref char value) { Keep(ref value); }
        public void Serialize(ref short value) { Keep(ref value); }
        public void Serialize(ref int value) { Keep(ref value); }
        public void Serialize(ref float value) { Keep(ref value); }
        /// <summary>
        /// The maxDelta argument is ignored, here and in the Quaternion and Vector3 overloads, so
        /// every value is kept exactly, with no delta threshold applied.
        /// </summary>
        public void Serialize(ref float value, float maxDelta) { Keep(ref value); }
        public void Serialize(ref Quaternion value) { Keep(ref value); }
        public void Serialize(ref Quaternion value, float maxDelta) { Keep(ref value); }
        public void Serialize(ref Vector3 value) { Keep(ref value); }
        public void Serialize(ref Vector3 value, float maxDelta) { Keep(ref value); }
        public void Serialize(ref NetworkPlayer value) { Keep(ref value); }
        public void Serialize(ref NetworkViewID value) { Keep(ref value); }
    }
}
