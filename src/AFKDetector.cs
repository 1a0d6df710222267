using UnityEngine;

// Added by NetworkManager to the local player's racer for online matches: counts the time the player
// gives no input while allowed to drive, and tells the race (OnPlayerAFK) when they are away from the keyboard.
public class AFKDetector : MonoBehaviour
{
    // seconds without input before the player counts as AFK
    public float maxAFKTime = 60f;

    private float afkTime = 0f;
    private bool reportedAFK = false;

    public void Reset() {
      afkTime = 0f;
      reportedAFK = false;
    }

    public float GetAFKTime() {
      return afkTime;
    }

    void Update() {
      Racer racer = GetComponent<Racer>();
      if (Input.anyKey || Input.touchCount > 0 || (racer != null && racer.inputNotAllowed)) {
        Reset();
        return;
      }

      afkTime += Time.deltaTime;
      if (!reportedAFK && afkTime >= maxAFKTime && !CarnageConfig.disableAFKDetectionOnline) {
        reportedAFK = true;
        Logger.AddMessage("Player is AFK for " + afkTime + " seconds", Logger_Message.ePriority.MEDIUM, Logger_Message.eRemoteLog.YES);
        OOB.BroadcastAll("OnPlayerAFK");
      }
    }
}
