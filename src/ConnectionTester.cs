using UnityEngine;

// Added by NetworkManager: finds out how reachable this machine is (public IP, NAT type) before hosting or
// joining, whether the host needs NAT punchthrough, and ranks the NAT for matchmaking and host migration.
public class ConnectionTester : MonoBehaviour
{
    public ConnectionTesterStatus connectionTestResult = ConnectionTesterStatus.Undetermined;
    public bool doneTesting = false;
    public bool useNat = false;

    private bool probingPublicIP = false;
    private float timer = 0f;
    private NetworkReachability networkReachability = NetworkReachability.NotReachable;

    // Called every frame by NetworkManager: starts/polls the connection test until it is done.
    public void TestConnection() {
      if (doneTesting) {
        return;
      }

      connectionTestResult = Network.TestConnection();
      switch (connectionTestResult) {
        case ConnectionTesterStatus.Error:
          // problem determining NAT capabilities
          doneTesting = true;
          break;
        case ConnectionTesterStatus.Undetermined:
          break;
        case ConnectionTesterStatus.PublicIPIsConnectable:
          useNat = false;
          doneTesting = true;
          break;
        case ConnectionTesterStatus.PublicIPPortBlocked:
          // see if the blocked public IP can be circumvented with NAT punchthrough
          useNat = false;
          if (!probingPublicIP) {
            connectionTestResult = Network.TestConnectionNAT();
            probingPublicIP = true;
            timer = Time.realtimeSinceStartup + 10f;
          } else if (Time.realtimeSinceStartup > timer) {
            probingPublicIP = false;
            useNat = true;
            doneTesting = true;
          }
          break;
        case ConnectionTesterStatus.PublicIPNoServerStarted:
          break;
        case ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted:
        case ConnectionTesterStatus.LimitedNATPunchthroughSymmetric:
        case ConnectionTesterStatus.NATpunchthroughAddressRestrictedCone:
        case ConnectionTesterStatus.NATpunchthroughFullCone:
          useNat = true;
          doneTesting = true;
          break;
      }

      if (doneTesting) {
        Logger.AddMessage("Connection test done: " + connectionTestResult + " useNat = " + useNat + " NAT rank = " + GetNATRank(), Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.NO);
      }
    }

    // A changed network (wifi, cable, cellular) needs a new test.
    public void UpdateNetworkReachability() {
      if (networkReachability != Application.internetReachability) {
        networkReachability = Application.internetReachability;
        doneTesting = false;
        probingPublicIP = false;
        connectionTestResult = Network.TestConnection(true);
      }
    }

    // 0 is the best host (public IP), 4 the worst (symmetric NAT, blocked or cellular): hosts are joined and
    // migrated to in this order, and a bad rank searches longer for a match before hosting one itself.
    public int GetNATRank() {
      if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork) {
        return 4;
      }
      switch (connectionTestResult) {
        case ConnectionTesterStatus.PublicIPIsConnectable:
          return 0;
        case ConnectionTesterStatus.NATpunchthroughFullCone:
          return 1;
        case ConnectionTesterStatus.NATpunchthroughAddressRestrictedCone:
          return 2;
        case ConnectionTesterStatus.LimitedNATPunchthroughPortRestricted:
          return 3;
        default:
          return 4;
      }
    }
}
