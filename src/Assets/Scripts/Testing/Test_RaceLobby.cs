/*
 * Test helper that, on start, finds the GameObject named oobUIEndRaceLobby and fills three vote
 * slots and next-level images with fixed values, so the end-race lobby display can be checked
 * without a real race.
 */
using UnityEngine;

public class Test_RaceLobby : MonoBehaviour
{
    oobUIEndRaceLobby lobby;

    string[] names = { "1", "2", "3", "4", "5", "6", "7", "8" };
    string[] ids = { "1", "2", "3", "4", "5", "6", "7", "8" };
    
    void Start()
    {
        lobby = GameObject.Find("oobUIEndRaceLobby").GetComponent<oobUIEndRaceLobby>();

        Test_Populate();        
    }

    void Update()
    {
    }

    void Test_Populate()
    {
        lobby.SetVotes(0,5,true);
        lobby.SetVotes(1,1,false);
        lobby.SetVotes(2,2,false);
        lobby.SetNextLevelImage(0,"Devan_GB_Race_1");
        lobby.SetNextLevelImage(1,"Devan_GB_Race_5");
        lobby.SetNextLevelImage(2,"Devan_GB_Race_2");
    }
}
