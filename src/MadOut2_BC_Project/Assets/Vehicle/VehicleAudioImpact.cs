/*
 * Plays one-shot impact sounds chosen by trigger name. Awake groups the inspector sounds by
 * triggerName into lists. Play starts at a random entry in the list and walks it circularly until
 * triggerData matches, falling back to whichever entry the last step reaches. For example, with
 * three entries, a random start of 1 and no match, the walk visits 1, 2 and 0 and plays entry 0.
 * Nothing plays when the global listener volume is zero.
 */
using UnityEngine;
using System;

public class VehicleAudioImpact : MonoBehaviour
{
	[Serializable]
	public class VehicleAudioImpactSound {
		public string triggerName;
		public int triggerData;
		public AudioClip clip;
	}
	public VehicleAudioImpactSound[] sounds;
	
	// Dictionary list used internally for quicker audio prefab lookup when Play is called
	private System.Collections.Generic.Dictionary<string,System.Collections.Generic.List<VehicleAudioImpactSound>> soundLookup;
	
	void Awake()
	{
		// Setup lookup dictionary, using resizable collections
		soundLookup = new System.Collections.Generic.Dictionary<string,System.Collections.Generic.List<VehicleAudioImpactSound>>(10);
		foreach(VehicleAudioImpactSound clipToAdd in sounds) {
			// Repeated trigger names are grouped into one list so Play can choose among them.
			if(soundLookup.ContainsKey(clipToAdd.triggerName)) {
				soundLookup[clipToAdd.triggerName].Add(clipToAdd);
			}
			else {
				System.Collections.Generic.List<VehicleAudioImpactSound> clipList = new System.Collections.Generic.List<VehicleAudioImpactSound>(1);
				clipList.Add(clipToAdd);
				soundLookup.Add(clipToAdd.triggerName, clipList);
			}
		}
	}
	
	public void Play(string triggerName, int triggerData)
	{
		// Uses the AudioSource attached to this object.
		Play(audio, triggerName, triggerData);
	}
	
	public void Play(AudioSource audioSource, string triggerName, int triggerData)
	{
		if(audioSource) {
			System.Collections.Generic.List<VehicleAudioImpactSound> foundSoundList = null;
			if(soundLookup.TryGetValue(triggerName,out foundSoundList)) {
				int listSize = foundSoundList.Count;
				int index = listSize-1;
				// Only lists with more than one entry get a random start; a single entry always
				// starts at index 0.
				if(index > 0) {
					index = UnityEngine.Random.Range(0, foundSoundList.Count);
				}
				
				for (int a=0;a<listSize;a++)
				{
					// The check on the final step makes sure some sound plays even when no entry's
					// triggerData matches.
					if(foundSoundList[index].triggerData == triggerData || a == listSize-1) {
						if(AudioListener.volume > 0.0f) {
							audioSource.PlayOneShot(foundSoundList[index].clip);
						}
						break;
					}
					
					if(++index == listSize) {
						index = 0;
					}
				}
			}
		}
	}
}
