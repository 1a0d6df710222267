// Stand-in for Unity's UnityEngine.MasterServer and HostData (legacy networking): the master server is never contacted; no other game is ever listed.
namespace UnityEngine
{
    /// <summary>
    /// HostData only holds fields. MasterServer queues each answer through Network.Later and
    /// delivers it with Network.SendToAll as an OnMasterServerEvent. RequestHostList ignores its
    /// game type.
    /// </summary>
    public class HostData
    {
        public bool useNat;
        public string gameType = string.Empty;
        public string gameName = string.Empty;
        public int connectedPlayers;
        public int playerLimit;
        public string[] ip = new string[0];
        public int port;
        public bool passwordProtected;
        public string comment = string.Empty;
        public string guid = string.Empty;
    }

    public class MasterServer
    {
        private static HostData[] s_HostList = new HostData[0];
        private static bool s_Registered;

        public static string ipAddress = "127.0.0.1";
        public static int port = 23466;
        public static int updateRate = 60;
        public static bool dedicatedServer;

        public static void RegisterHost(string gameTypeName, string gameName)
        {
            RegisterHost(gameTypeName, gameName, string.Empty);
        }

        // Registration only succeeds for a running server, as Unity's did; the answer comes on the next frame.
        public static void RegisterHost(string gameTypeName, string gameName, string comment)
        {
            if (!Network.isServer) {
                return;
            }
            Network.Later(delegate {
                if (Network.isServer) {
                    s_Registered = true;
                    Network.SendToAll("OnMasterServerEvent", MasterServerEvent.RegistrationSucceeded);
                }
            });
        }

        public static void UnregisterHost()
        {
            s_Registered = false;
        }

        public static void RequestHostList(string gameTypeName)
        {
            Network.Later(delegate {
                s_HostList = new HostData[0];
                Network.SendToAll("OnMasterServerEvent", MasterServerEvent.HostListReceived);
            });
        }

        public static HostData[] PollHostList()
        {
            return s_HostList;
        }

        public static void ClearHostList()
        {
            s_HostList = new HostData[0];
        }
    }
}
