using UnityEngine;
using System;

[AddComponentMenu("Dratano Sounds/Ambient Sound Processor")]
public class AmbientSoundProcessor: MonoBehaviour 
{
    private AudioSource[] sources;
    private float[] originalVolumes;
    private float[] originalDoppler;
    private int Index = 0;

    private void Awake()
    {
       if (OOB.GetDeviceGfxPerformance() <= OOB.DeviceGfxPerformance.Q0_Low_NonRetina)
       {
            // Disable this component
            this.gameObject.SetActive(false);
            Destroy(this.gameObject);
            return;
       }
    }

    private void Start()
    {
        // Check so it can be started dynamically
        if (sources == null)
        {
            sources = GetComponentsInChildren<AudioSource>(true);

            if (OOB.GetDeviceGfxPerformance() <= OOB.DeviceGfxPerformance.Q0_Low_NonRetina)
            {
                // Disable all sources in this component                
                foreach (AudioSource s in sources)
                {
                    s.enabled = false;
                }

                sources = null;
                return;
            }

            originalVolumes = new float[sources.Length];
            originalDoppler = new float[sources.Length];

            Index = 0;
            for (int i = 0; i < sources.Length; i++)
            {
                sources[i].gameObject.SetActive(true);
                originalVolumes[i] = sources[i].volume;
                originalDoppler[i] = sources[i].dopplerLevel;
            }
        }
    }

    private void Update()
    {
        // when an event starts the component tries to start
        // check here so it only runs if it can't start onthe first update.
        if (Camera.main != null && sources != null && sources.Length > 0)
        {
            for (int i = 0; i < 4; i++)
            {
                Vector3 camPos = Camera.main.transform.position;
                if (Index >= sources.Length)
                {
                    Index = 0;
                }

                AudioSource s = sources[Index];

                float dist = Vector3.Magnitude(s.transform.position - camPos);
                if (dist > s.maxDistance && s.isPlaying)
                {
                    s.Stop();
                }
                else if (dist < s.maxDistance && s.enabled && !s.isPlaying)
                {
                    s.Play();
                }

                Index++;
            }
        }

        // rather than testing the whole array, at each tick
        // test a few of the elements. I'm going to do 4
    }


    // For performance we started all sounds at the start
    // But to avoid stupid looking doppler, doppler is reduced during flyby
    public void OnStartFlyby()
    {
        if (sources == null)
        {
            return;
        }

        for (int i = 0; i < sources.Length; i++)
        {
            sources[i].dopplerLevel = Mathf.Min(originalDoppler[i], 0.1f);
        }
    }

    public void OnStartCountdown()
    {
        if (sources == null)
        {
            return;
        }

        for (int i = 0; i < sources.Length; i++)
        {
            sources[i].dopplerLevel = originalDoppler[i];
        }
    }

    public void OnRaceOver()
    {
        if (sources == null)
        {
            return;
        }

        // Turn down the ambience a bit when you finish the race
        for (int i = 0; i < sources.Length; i++)
        {
            sources[i].volume = originalVolumes[i] * 0.25f;
        }
    }

    // Reset original settings
    private void OnRaceCleanup()
    {
        if (sources == null)
        {
            return;
        }

        for (int i = 0; i < sources.Length; i++)
        {
            sources[i].volume = originalVolumes[i];
            sources[i].dopplerLevel = originalDoppler[i];
        }
    }
}
