/*
 * Draws a vertical race progress bar with one marker for the local player and up to seven for
 * opponents, placed by distance along the checkpoint chain. Awake sorts the child buttons into
 * markers by name and sets a fixed opponent colour table. InitMarkers enables one opponent marker
 * per other racer and calls FillInCheckpointDistances, which builds the per-checkpoint distance
 * table that placement depends on. Each frame, Update first recomputes the usable bar height and
 * then moves every marker, fills the bar to the player's share and tints each opponent's name tag
 * to match its marker.
 */
using UnityEngine;

//progress bar, but showing percents of checkpoints instead of race.
public class oobUIRaceProgress : MonoBehaviour
{
    private RaceLogic raceScript;
    private UIButton playerMarker;
    private UIButton[] enemyMarker;
    public UIProgressBar pBar;
    private float[] distanceSinceLastCheckpoint;
    private float barHeight;
    private float lengthOfAllCheckpoints;

    private Color[] enemyColor;
    
	private void Awake()
    {
        // Seven opponent slots, one for each colour in enemyColor; markers fill the slots in the
        // order the child buttons are returned.
        enemyMarker = new UIButton[7];
        UIButton [] uiButtons = gameObject.GetComponentsInChildren<UIButton>();
        int enemyIndex = 0;
        foreach( UIButton b in uiButtons)
        {
            if (b.name == "raceProgress")
            { 
                continue; 
            }
            else if (b.name == "playerArrow")
            {
                playerMarker = b;
            }
            else if (b.name.Contains( "enemyArrow"))
            {
                enemyMarker[enemyIndex] = b;
                enemyIndex++;
            }
        }
        
        GameObject rm = GameObject.Find("Race");
        if (rm)
        {
            raceScript = rm.GetComponent<RaceLogic>();
        }
		
		enemyColor = new Color[7];
		enemyColor[0] = new Color(0.65f, 0.38f, 1f, 1f);//purple
		enemyColor[1] = new Color(0.91f, 0.31f, 0.27f, 1f);//red
		enemyColor[2] = new Color(0.298f, 0.56f, 0.811f, 1f);//blue
		enemyColor[3] = new Color(0.9f, 0.65f, 0.149f, 1f);//yellow
		enemyColor[4] = new Color(0.7f, 0.858f, 0.784f, 1f);//green
		enemyColor[5] = new Color(0.82f, 0.576f, 0.474f, 1f);//orange
		enemyColor[6] = new Color(0.76f, 0.76f, 0.76f, 1f);//grey
		
        pBar.SetType(1);
    }

    public void InitMarkers()
    {
        int index = 0;
        if (enemyMarker != null)
        {
            foreach (UIButton b in enemyMarker)
            {
                // With numRacers 4, slots 0 to 2 are enabled and slots 3 to 6 are disabled; every
                // slot still gets its colour.
                if (index >= (raceScript.numRacers - 1))
                {
                    b.enabled = false;
                }
                else
                {
                    b.enabled = true;
                }
                b.Color = enemyColor[index];
                index++;
            }
        }
        FillInCheckpointDistances();
    }

    //disable all markers when the race is over
    public void DisableMarkers()
    {
        // Markers are both hidden and disabled, so they neither draw nor update.
        playerMarker.enabled = false;
        playerMarker.Hide(true);
        foreach (UIButton b in enemyMarker)
        {
            b.Hide(true);
            b.enabled = false;
        }
    }

    public void EnableBar(bool enable)
    {
        pBar.gameObject.SetActiveRecursively(enable);
    }

    public void EnableMarkers()
    {
        playerMarker.enabled = true;
        playerMarker.Hide(false);
        int index = 0;
        foreach (UIButton b in enemyMarker)
        {
            // Same slot rule as InitMarkers, but unused slots are also hidden and used ones shown.
            if (index >= (raceScript.numRacers - 1))
            {
                b.enabled = false;
                b.Hide(true);
            }
            else
            {
                b.enabled = true;
                b.Hide(false);
            }
            b.Color = enemyColor[index];
            index++;
        }
    }

    
    public void FillInCheckpointDistances()
    {
        // Reset first, so an early return leaves a total of zero and no table.
        lengthOfAllCheckpoints = 0f;
        if (raceScript == null)
        { return; }
        distanceSinceLastCheckpoint = new float[raceScript.checkpointCount];
        float currentDist = 0f;
        for (int count = 0; count < raceScript.checkpointCount; count++)
        {
            currentDist = 0f;
            // A main-path checkpoint with the current index always wins; otherwise the longest
            // branch with that index is used, e.g. branches of 40 and 55 give 55. An index with no
            // checkpoint gets 0.
            foreach (RaceCheckpoint cp in raceScript.CheckpointList)
            {
                if (cp.index == count && cp.isMainRacePath)
                {
                    currentDist = cp.distanceFromLastCheckpoint;
                    break;
                }
                else if (cp.index == count)
                {
                    if (cp.distanceFromLastCheckpoint > currentDist)
                    {
                        currentDist = cp.distanceFromLastCheckpoint;
                    }
                }

            }
            distanceSinceLastCheckpoint[count] = currentDist;
            lengthOfAllCheckpoints += currentDist;
        }
    }

    private void SetCheckpointMarkers()
    {
        // The bar's height minus 20 units, recomputed every frame before UpdateCarMarkers uses it.
        barHeight = pBar.height - 20f;
    }

    private float TotalDistOfPrevCheckpoints(int index)
    {
        float sum = 0f;
        if (distanceSinceLastCheckpoint == null)
        {
            return sum;
        }

        // Index 0 returns the first segment's length, not an empty sum. An index n above 0 sums
        // segments 0 to n-1, stopping at the end of the table.
        if (index == 0)
        {
            return distanceSinceLastCheckpoint[index];
        }
        for (int count = 0; count < index; count++)
        {
            if (count >= distanceSinceLastCheckpoint.Length)
            {
                break;
            }
            sum += distanceSinceLastCheckpoint[count];
        }
        return sum;
    }

    private void UpdateCarMarkers()
    {
        if ( raceScript && raceScript.currentState != RACESTATE.PREINIT 
                        && raceScript.currentState < RACESTATE.COUNTDOWN
                        && raceScript.racerListData != null)
        {
            bool usedPlayerMarker = false;
            bool showAtStart = false;
            
			Vector3 position = Vector3.zero;
            // While the player's countdown is still above zero, every marker is held at the bottom
            // of the bar.
            if (raceScript.racerListData[raceScript.playerIndex].countdownTimer > 0f)
            {
                showAtStart = true;
            }
            float barHalfHeight = barHeight / 2;
            for (int count = 0; count < raceScript.numRacers; count++)
            {
                Racer r = raceScript.racerListData[count].racer;
                if (!r)
                {// disconnected player
                    // A racer with no Racer object has its marker moved far below the bar to y
                    // -10000 and disabled, using the same slot shift as connected opponents.
                    int nullEnemyIndex = count;
                    if (usedPlayerMarker)
                    {
                        nullEnemyIndex--;
                    }
                    position = enemyMarker[nullEnemyIndex].gameObject.transform.localPosition;
                    position.y = -10000f;
                    enemyMarker[nullEnemyIndex].gameObject.transform.localPosition = position;
                    enemyMarker[nullEnemyIndex].enabled = false;
                    continue;
                }

                int cpIndex = raceScript.racerListData[count].currentCheckpoint;
                float distTo = 0f;
                if (cpIndex > 0)
                {
                    // A checkpoint index above 0 is shifted by one before the sum. E.g. with
                    // segments 10, 20 and 30, currentCheckpoint 1 becomes 2 and sums 10 + 20 = 30.
                    cpIndex += 1;
                }
                distTo = r.distToNextCheckpoint;
                if (count == raceScript.playerIndex)
                {
                    position = playerMarker.gameObject.transform.localPosition;
                    float pos = 0;
                    if (showAtStart)
                    {
                        pos = 0f;
                    }
                    else if (r.reliableSyncData.raceFinished)
                    {
                        pos = barHeight;
                    }
                    else
                    {
                        // Continuing that example with 5 left to the next checkpoint and a
                        // barHeight of 100: (30 - 5) / 60 * 100 ≈ 41.7, which sets y to 41.7 - 50
                        // ≈ -8.3.
                        pos = (TotalDistOfPrevCheckpoints(cpIndex) - distTo) / lengthOfAllCheckpoints * barHeight;
                    }
                    position.y = pos - barHalfHeight;
                    if (pBar)
                    {
                        // The fill fraction comes from pos before the clamp below, and a finished
                        // player gives exactly 1.
                        pBar.Value =  pos / barHeight;
                    }
                    position.y = Mathf.Clamp(position.y, -barHalfHeight, barHalfHeight);
                    playerMarker.gameObject.transform.localPosition = position;
                    usedPlayerMarker = true;
                }
                else
                {
                    // Opponents after the player move down one slot so the slots stay packed, e.g.
                    // with the player at index 2, racer 3 uses slot 2.
                    int enemyIndex = count;
                    if (usedPlayerMarker)
                    {
                        enemyIndex--;
                    }
                    position = enemyMarker[enemyIndex].gameObject.transform.localPosition;
                    if (showAtStart)
                    {
                        position.y = -barHalfHeight;
                    }
                    else if (r.reliableSyncData.raceFinished)
                    {
                        position.y = barHalfHeight;
                    }
                    else
                    {
                        position.y = (TotalDistOfPrevCheckpoints(cpIndex) - distTo) / lengthOfAllCheckpoints * barHeight - barHalfHeight;
                    }
                    position.y = Mathf.Clamp(position.y, -barHalfHeight, barHalfHeight);
                    enemyMarker[enemyIndex].gameObject.transform.localPosition = position;
                    SetEnemyMarkerColor(enemyIndex, r);
                }
            }
        }
    }

    private void SetEnemyMarkerColor(int enemyIndex, Racer enemy)
    {

        // Re-enabled every frame while the racer is present, which undoes the disable applied to a
        // disconnected slot.
        enemyMarker[enemyIndex].enabled = true;

        Color c = enemyMarker[enemyIndex].color;
      
        enemyMarker[enemyIndex].Color = c;

        VehicleNameTag tag = enemy.VehicleInstance.m_nameTag;
        if (tag)
        {
            // The vehicle's name tag takes the same slot colour as its marker, so the two match on
            // screen.
            tag.SetNameTagColor(enemyColor[enemyIndex]);
        }
    }

    private void Update()
    {
        // barHeight must be refreshed before the markers use it for placement.
        SetCheckpointMarkers();
        UpdateCarMarkers();
    }
        
}
