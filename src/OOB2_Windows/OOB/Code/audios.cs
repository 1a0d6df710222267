/*
 * Builds a vehicle's engine sound from a comma-separated description string, and adds a high-pass
 * filter effect and a pass-by whoosh trigger. Init picks the simple or complex string and strips
 * its line breaks. Import then parses it into looping pitch bands, named one-shot extras, random
 * pop bands and a gear table. Each of these adds its own AudioSource to the GameObject. Each
 * frame, Update clamps and smooths revs and the throttle-derived load and unload volumes, then
 * passes them to every band's Service, which sets pitch and volume and starts or stops its source.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.IO;
using System.Globalization;

/// <summary>
/// Sources and bands copy RollOffMode, the distances, DopplerLevel and LowRevRange/HighRevRange
/// when Init runs, so these fields must be set first; later changes don't reach sources that
/// already exist.
/// </summary>
public class EngineAudio : MonoBehaviour
{
    public SoundType _SoundType = SoundType.Engine;

    public bool UseSimpleEngine = false;

    /// <summary>
    /// Smoothed revs that the bands actually play. Update moves it halfway toward Revs each frame,
    /// and pop bands can nudge it up by 1%.
    /// </summary>
    private float ActualRevs = 0.0f;

    /// <summary>
    /// Pitch span in cents, parsed from tokens 2 and 3 of the description and handed to every band.
    /// </summary>
    protected int lowPitch = 0;
    protected int hiPitch = 0;

	private string InitializationString = string.Empty;
	public string ComplexEngineString = string.Empty ;
	public string SimpleEngineString = string.Empty ;

    public bool UseThrottle = true;

    public float Throttle=0.0f;
    public float Revs = 50;
    public int LowRevRange = 0;
    public int HighRevRange = 100;
    public string Category = "None";

    protected float _LoadVolume=0.0f;
    protected float _UnloadVolume = 0.0f;

    public float MasterVolume = 1.0f;

    public int MinimumDistance = 100;
    public int MaximumDistance = 1000;
    public float DopplerLevel = 0.0f;

    public AudioRolloffMode RollOffMode = AudioRolloffMode.Linear;

    private List<Band> Bands = new List<Band>();
    private List<PhutBand> PBands = new List<PhutBand>();

    protected float BoostVolume = 1.0f;
    protected float ActualBoostVolume = 1.0f;

    protected float ActualLoadVolume = 0.0f;
    protected float ActualUnloadVolume = 0.0f;

    protected float Variation = 0.0f;
    protected float VCount = 0.0f;
    /// <summary>
    /// Between 0 and 100 extra cents, drawn once in Init and added to every band's top pitch so
    /// instances sound slightly different.
    /// </summary>
    protected float RandomMaxPitch = 0.0f;

    /// <summary>
    /// Keyed by band category name. Init seeds "None" with (1,0), and each band's Import adds any
    /// new category with (0,0).
    /// </summary>
    private Dictionary<string, PointF> Categories = new Dictionary<string, PointF>();
    /// <summary>
    /// Maps an extra-sound name to its source. A name that appears twice in the description
    /// replaces the earlier entry.
    /// </summary>
    private Dictionary<string, SoundExtra> ExtraSounds = new Dictionary<string, SoundExtra>();


    // ******************  SKID **********************
    public bool Airborne = false;

    private float ActivateTimer = 0.0f;
    public float DistanceFromCamera = 0.0f;
    protected float VAmount = 200.0f;

    private bool Silent = false;

    public AudioClip SkidClip = null;
    public AudioClip OldSkidClip = null;

    public bool _Active = true;
    /// <summary>
    /// Setting false stops every band source at once, and Band.Service returns early while
    /// inactive. Setting true restarts nothing directly; bands start again through Service once
    /// their volume passes the threshold.
    /// </summary>
    public bool Active
    {
        get { return _Active; }
        set
        {
            _Active = value;
            if (!_Active)
            {
                foreach (Band b in Bands)
                {
                    b.Stop();
                }
            }
        }
    }

	protected List<PointF> GearTable = new List<PointF>();

	public string path=string.Empty;
	private float UpdateInterval = 0.0f;


    public GROUND_MATERIAL Surface = GROUND_MATERIAL.NONE;
    public GROUND_MATERIAL _Surface = GROUND_MATERIAL.NONE;

	private float UPDATEVALUE=0.02f;

	/// <summary>
	/// One-shot sound with its own AudioSource, created silent. The clip loads from dir/name, and
	/// volume is a base level that PlaySound scales by MasterVolume at play time.
	/// </summary>
	private class SoundExtra 
	{
		public AudioClip clip;
		public AudioSource source;
		public float volume;
		public EngineAudio engineaudio;
		public SoundExtra(string dir, string name, float vol, EngineAudio ea) 
		{
			engineaudio = ea;
			
			source = engineaudio.gameObject.AddComponent<AudioSource>();
			source.playOnAwake = false;
			source.priority = 1;
			source.rolloffMode = engineaudio.RollOffMode;
			source.volume = 0;
			source.minDistance = engineaudio.MinimumDistance;
			source.maxDistance = engineaudio.MaximumDistance;

			clip = SystemAssets.Load(dir+"/"+name) as AudioClip;
			source.clip = clip;
			volume = vol;
		}
	}


    /// <summary>
    /// Unknown names are ignored. Init calls this with "START", so a description can define a
    /// start-up sound.
    /// </summary>
    public void PlaySound(string sn)
    {
		
		if(ExtraSounds.ContainsKey(sn) ==  true)
		{
			SoundExtra s = ExtraSounds[sn];
			s.source.volume = (s.volume * s.engineaudio.MasterVolume);
			s.source.Play();
		}	
    }



#region: engine_audio_classes

    /// <summary>
    /// Plain X/Y pair used for envelopes, the gear table and the category map.
    /// </summary>
    public class PointF
    {
        public float X = 0.0f;
        public float Y = 0.0f;

        public PointF(float xx, float yy)
        {
            this.X = xx;
            this.Y = yy;
        }
    }


    #region: PHUT BANDS
    /// <summary>
    /// Random non-looping pops whose chance and volume rise with revs. They only fire while the
    /// engine is mostly off throttle (smoothed unload volume above 0.5).
    /// </summary>
    private class PhutBand
    {
        public float currValue;

        //*****
        private int LowChance;
        /// <summary>
        /// Percent chance per roll at the bottom and top of the rev range.
        /// </summary>
        private int HighChance;

        private float LowVol;
        private float HighVol;

        private AudioSource source;


        private EngineAudio engineaudio;

        private List<AudioClip> Clips = new List<AudioClip>();

		/// <summary>
		/// Countdown to the next chance roll, refilled by 0.01 s.
		/// </summary>
		private float timeCounter = 0.01f;

        private float max;
        private float min;

		/// <summary>
		/// Countdown of pop frame time before the next 1% rev kick.
		/// </summary>
		private float LastPhutTime = 0.25f;

        public PhutBand(EngineAudio ea, int lowRange, int hiRange)
        {
            min = lowRange;
            max = hiRange;
            engineaudio = ea;

            source = engineaudio.gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
            source.rolloffMode = engineaudio.RollOffMode;
            source.volume = 0;
            source.loop = false;
            // Priority 255 is near Unity's lowest, so pops yield voices to the bands, which use 1.
            source.priority = 255;
            source.minDistance = engineaudio.MinimumDistance;
            source.maxDistance = engineaudio.MaximumDistance;
            source.dopplerLevel = engineaudio.DopplerLevel;
        }

        /// <summary>
        /// Consumes one token "lowChance|highChance|lowVol|highVol|count" followed by count
        /// clip-name tokens, and returns the index after the last one. For example,
        /// "10|60|0.2|0.8|2,popA,popB" uses three tokens. Clips load from "CarAudio/" plus path,
        /// and a clip that fails to load is printed and skipped.
        /// </summary>
        public int Import(string []t, int i)
        {
            string z = t[i++];
            string []up = z.Split('|');

            LowChance = int.Parse(up[0]);
            HighChance = int.Parse(up[1]);
            LowVol = float.Parse(up[2], CultureInfo.InvariantCulture);
            HighVol = float.Parse(up[3], CultureInfo.InvariantCulture);

            int num = int.Parse(up[4]);

            for (int ij = 0; ij < num; ij++)
            {
                z = t[i++];
                AudioClip cc = SystemAssets.Load("CarAudio/" + engineaudio.path + "/" + z) as AudioClip;

                if (cc != null)
                {
                    Clips.Add(cc);
                }
                else
                {
                    print("ERROR TRYING TO LOAD " + z);
                }



            }

            return i;
        }

        public void Service(float cv)
        {
            
            if (engineaudio.ActualUnloadVolume > 0.5f)
            {
                if (engineaudio._Active == false)
                {
                    return;
                }

                // Position in the rev range as a 0–1 fraction, taken from the engine's raw clamped
                // Revs.
                currValue = (engineaudio.Revs - min) / (max - min);

                timeCounter -= Time.deltaTime;
                // The counter is refilled only once per frame, so on frames longer than 0.01 s it
                // stays negative and a roll happens every frame.
                if (timeCounter <= 0)
                {
                    timeCounter += 0.01f;
                    
                    // Chance interpolated by rev position. With LowChance 10, HighChance 60 and
                    // currValue 0.5, ri is 35, giving a 35% chance for this roll.
                    int ri = (int)((float)LowChance + (((float)HighChance - (float)LowChance) * currValue));
                    if (UnityEngine.Random.Range(0, 100) < ri)
                    {
                        int ss = UnityEngine.Random.Range(0, Clips.Count);

                        if (Clips.Count > 0)
                        {
                            // Only the rising part is scaled by MasterVolume. With LowVol 0.2,
                            // HighVol 0.8, currValue 0.5 and master 1, the volume is 0.5.
                            float freq = LowVol + (HighVol - LowVol) * currValue * engineaudio.MasterVolume;

                            source.Stop();
                            source.volume = freq;

                            // Skips playback while the global listener volume is zero; the rev
                            // kick below still runs.
                            if(AudioListener.volume>0)
                            {
                                source.PlayOneShot(Clips[ss]);
                            }
                                

                            // The countdown only advances on frames where a pop fires. Under heavy
                            // unload (above 0.8), each accumulated 0.25 s raises ActualRevs by 1%;
                            // lighter unload resets it.
                            LastPhutTime -= Time.deltaTime;

                            if (engineaudio.ActualUnloadVolume > 0.8f)
                            {
                                if (LastPhutTime <= 0.0f)
                                {	
                                    LastPhutTime = 0.25f;
                                    engineaudio.ActualRevs *= 1.01f;
                                }
                            }
                            else
                            {
                                LastPhutTime = 0.25f;
                            }
                        }

                    }
                }
            }			
        }
    }
    #endregion


    #region: BANDS

    /// <summary>
    /// Looping clip whose pitch follows revs across the range. Its volume is an envelope over the
    /// same range, multiplied by the load or the unload volume.
    /// </summary>
    private class Band
    {
        private string name;
        private float BaseFreq;

        private AudioClip clip;
        private int frequency;
        private bool loaded;

        public AudioSource source;

        /// <summary>
        /// Set to 2^(1/1200), the frequency ratio of one cent, so Power raised to n cents gives the
        /// pitch multiplier.
        /// </summary>
        private float Power;

        private int min, max, minfreq, maxfreq;

        private List<PointF> envelope = new List<PointF>();

        /// <summary>
        /// 0 follows the load volume, 1 follows the unload volume.
        /// </summary>
        private int Type;

        public float finalVolume;

        private float TrackScale = 1.0f;

        private string category;

        /// <summary>
        /// Hold-off between start and stop changes, so a source can't toggle more often than every
        /// 0.2 s.
        /// </summary>
        private float ActivateTimer = 0.2f;

        private EngineAudio engineaudio;

        /// <summary>
        /// The name token is reduced to a file name without extension, and the clip loads from path
        /// plus that name.
        /// </summary>
        public Band(string _name, EngineAudio ea, int lowRange, int hiRange, int lowPitch, int hiPitch)
        {
            min = lowRange;
            max = hiRange;
            minfreq = lowPitch;
            maxfreq = hiPitch + (int)ea.RandomMaxPitch;
            engineaudio = ea;
            Power = Mathf.Pow(2.0f, 1.0f / 1200.0f);
            name = System.IO.Path.GetFileNameWithoutExtension(_name);
            
        }

        public void Start()
        {
            if (source != null)
            {
                source.Play();
            }
        }

        public void Stop()
        {
            if (source != null)
            {
                source.Stop();
            }
        }

        /// <summary>
        /// Piecewise-linear lookup of ratio in GearTable, whose X values must ascend; a ratio
        /// outside the table gives 0. With the default table (0,0),(1,1), the result equals the
        /// ratio.
        /// </summary>
        private float ConvertRatioToGears(float ratio)
        {
            float gears = 0.0f;
            int num = engineaudio.GearTable.Count;

            for (int i = 0; i < num - 1; i++)
            {
                if (ratio >= engineaudio.GearTable[i].X && ratio <= engineaudio.GearTable[i + 1].X)
                {
                    float off = (ratio - engineaudio.GearTable[i].X) / (engineaudio.GearTable[i + 1].X - engineaudio.GearTable[i].X);
                    gears = engineaudio.GearTable[i].Y + ((engineaudio.GearTable[i + 1].Y - engineaudio.GearTable[i].Y) * off);
                    break;
                }
            }

            return gears;
        }

        public void Service(float Revs, float lv, float uv)
        {
            if (engineaudio._Active == false)
            {          
                return;
            }

            ActivateTimer -= Time.deltaTime;

            Revs = Mathf.Max(Revs, min);
            Revs = Mathf.Min(Revs, max);

            // Pitch in cents is interpolated across the clamped rev range. With min 0, max 100,
            // minfreq 0, maxfreq 1200, Revs 50 and BaseFreq -1200, npitch is 600 and the pitch is
            // 2^-0.5, about 0.707.
            float freq = (Revs - min) / (max - min);
            float npitch = minfreq + ((maxfreq - minfreq) * freq);
            npitch *= TrackScale;
            float pit = Mathf.Pow(Power, npitch + BaseFreq);

            if (source)
                source.pitch = pit;

            float xx = freq;
            float envFreq = 0.0f;

            int env_num = envelope.Count;


            // Needs at least one envelope point, in ascending X. Revs are clamped to the first and
            // last X, then the segment holding them is interpolated.
            if (xx > envelope[env_num - 1].X)
            {
                xx = envelope[env_num - 1].X;
            }

            if (xx < envelope[0].X)
            {
                xx = envelope[0].X;
            }

            for (int i = 0; i < env_num - 1; i++)
            {
                PointF one = envelope[i];
                PointF two = envelope[i + 1];

                // With points (0,0),(0.5,1),(1,0.2) and xx 0.75, the second segment gives t 0.5
                // and envFreq 0.6.
                if (xx >= one.X && xx <= two.X)
                {
                    freq = (xx - one.X) / (two.X - one.X);
                    envFreq = one.Y + ((two.Y - one.Y) * freq);
                    break;
                }
            }

            float bvl = uv;

            if (Type == 0)
            {
                bvl = lv;
            }
            else if (Type == 1)
            {
                bvl = uv;
            }


            // A negative envelope Y gives a negative nv. The source gets its absolute value, but
            // the start and stop tests use the signed value.
            float nv = (bvl * envFreq);
            nv *= engineaudio.MasterVolume;

            if (source != null)
            {
                source.volume = Mathf.Abs(nv);

                // Starts the source at volume 0.08 or more and stops it below that. Each change
                // resets the 0.2 s hold-off, which otherwise keeps counting down.
                if (ActivateTimer < 0)
                {
                    if (source.isPlaying == false && nv >= 0.08f)
                    {
                        ActivateTimer = 0.2f;
                        source.Play();
                    }

                    if (source.isPlaying == true && nv < 0.08f)
                    {
                        ActivateTimer = 0.2f;
                        source.volume = 0;
                        source.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// Token layout: name (already read by the constructor, so skipped), base cents, "L" or "U"
        /// (anything else counts as load), category, track scale, point count, then count "x|y"
        /// tokens. Returns the index of the next token.
        /// </summary>
        public int Import(string[] t, int i)
        {
            i++;
            BaseFreq = float.Parse(t[i++], CultureInfo.InvariantCulture);

            Type = 0;

            string typ = t[i++];
            if (typ == "L")
            {
                Type = 0;
            }
            else if (typ == "U")
            {
                Type = 1;
            }

            category = t[i++];
            if (engineaudio.Categories.ContainsKey(category) == false)
            {
                engineaudio.Categories[category] = new PointF(0, 0);
            }

            TrackScale = float.Parse(t[i++], CultureInfo.InvariantCulture);

            int num = int.Parse(t[i++]);


            envelope.Clear();

            float last = -12345;

            for (int j = 0; j < num; j++)
            {
                string[] u = t[i++].Split('|');
                // X is capped at 1, and a point repeating the previous kept X is dropped. This
                // avoids a zero-width segment, which would divide by zero in Service. For example,
                // 0.9, 1.2 and 1.5 keep 0.9 and 1.0 only.
                float xx = Mathf.Min(float.Parse(u[0], CultureInfo.InvariantCulture), 1.0f);

                if (last == xx) 
				{
					continue;}
				else
				{

                last = xx;

                envelope.Add(new PointF(xx, float.Parse(u[1], CultureInfo.InvariantCulture)));


				}
				
            }

            // The source is added even when the clip fails to load; only the setup below depends
            // on the clip.
            source = engineaudio.gameObject.AddComponent<AudioSource>();
            clip = new AudioClip();
            clip = SystemAssets.Load(engineaudio.path + "/" + name) as AudioClip;

            if (clip != null)
            {
                source.playOnAwake = false;


                source.clip = clip;
                source.loop = true;
                source.priority = 1;
                frequency = clip.frequency;
                source.rolloffMode = engineaudio.RollOffMode;


                source.dopplerLevel = engineaudio.DopplerLevel;
                source.volume = 0;
                source.minDistance = engineaudio.MinimumDistance;
                source.maxDistance = engineaudio.MaximumDistance;
            }
            else
            {
                UnityEngine.MonoBehaviour.print("Failed to load engine sound " + name);
            }


            return i;
        }
    }
    #endregion

#endregion

    public enum SoundType
    {
        Engine,
        Skid
    }

    void Awake()
    {
    }

    /// <summary>
    /// Uses the simple string only when UseSimpleEngine is set and that string is non-empty.
    /// </summary>
    public void Init()
    {
        RandomMaxPitch = UnityEngine.Random.value * 100.0f;

        Categories["None"] = new PointF(1, 0);

		if(UseSimpleEngine == true && (SimpleEngineString != string.Empty))
		{
			InitializationString =  SimpleEngineString;
		}
		else
		{
			InitializationString = ComplexEngineString;
		}

		// The description is split only on commas, so line breaks would otherwise end up inside
		// tokens and break the number parsing.
		InitializationString = InitializationString.Replace("\r", string.Empty);
		InitializationString = InitializationString.Replace("\n", string.Empty);

		Import(InitializationString);
        PlaySound("START");


    }

    public void SetSurface(GROUND_MATERIAL s)
    {
        Surface = s;
    }



    void Start()
    {

    }

    void Stop()
    {
        foreach (Band b in Bands)
        {
            b.Stop();
        }
    }

    // Update is called once per frame
    void Update()
    {
		UpdateInterval += Time.deltaTime;

		UpdateInterval -= UPDATEVALUE;
		if(UpdateInterval>0.30f)
		{
			UpdateInterval=0.0f;
		}

        // Keeps Revs inside the range the bands were built with.
        if (Revs < LowRevRange)
        {
            Revs = LowRevRange;
        }

        if (Revs > HighRevRange)
        {
            Revs = HighRevRange;
        }

        // Halves the gap each frame. With ActualRevs 40 and Revs 80, it goes to 60, then 70.
        ActualRevs += (this.Revs - ActualRevs) * 0.5f;

        //** THROTTLE
        if (this.Throttle == 0)
        {
            _UnloadVolume = 1;
            _LoadVolume = 0;
        }

        if (this.Throttle > 0)
        {
            _LoadVolume = this.Throttle;
            _UnloadVolume = 1 - this.Throttle;
        }
        
        if (this.Throttle < 0)
        {
            _LoadVolume = 1 - (-this.Throttle);
            _UnloadVolume = -this.Throttle;
        }

        // Eases 10% of the gap per frame, so the fade speed depends on the frame rate.
        ActualLoadVolume += (_LoadVolume - ActualLoadVolume) * 0.1f;
        ActualUnloadVolume += (_UnloadVolume - ActualUnloadVolume) * 0.1f;


        ActivateTimer += Time.deltaTime;
        ActivateTimer = 0;

            // Only in simple mode, moving beyond MaximumDistance from the main camera stops the
            // bands once. While silent, no Service call restarts them. Exactly at MaximumDistance,
            // the previous state is kept.
            if (UseSimpleEngine == true)
            {
                DistanceFromCamera = Vector3.Magnitude(Camera.main.transform.position - gameObject.transform.position);

                if (DistanceFromCamera > MaximumDistance)
                {
                    if (Silent == false)
                    {
                        Silent = true;

                        foreach (Band b in Bands)
                        {
                            b.Stop();
                        }
                    }
                }
                else if (DistanceFromCamera < MaximumDistance)
                {
                    if (Silent == true)
                    {
                        Silent = false;
                    }

                }
            }

        // Pop bands are skipped along with the bands while silent.
        if (Silent==false)
        {
            
            foreach (Band b in Bands)
            {
                b.Service(ActualRevs, ActualLoadVolume, ActualUnloadVolume);
            }
            
            foreach (PhutBand e in PBands)
            {
                e.Service(ActualRevs);
            }
        }

        ActualBoostVolume = 1.0f;
    }

    /// <summary>
    /// Top-level layout: path (backslashes turned into slashes), band count, low pitch, high pitch,
    /// then each band's tokens; an extras count with "name|file|volume" tokens; a pop-band count
    /// with their tokens; and an optional "G", count and "ratio|gear" tokens. An empty string
    /// leaves everything unchanged.
    /// </summary>
    private void Import(string inp)
    {

		
		
		if(inp != string.Empty)
		{

			#region: _IMPORT

			string[] lines=inp.Split(',');

			path = lines[0].Replace("\\","/");

			int num = int.Parse(lines[1]);

			lowPitch = int.Parse(lines[2]);
			hiPitch = int.Parse(lines[3]);

			int lin = 4;

			Bands.Clear();
			
			for (int i = 0; i < num; i++)
			{
				// Each band starts reading at lin, which points at its name token, and returns
				// where the next section begins.
				Band b = new Band(lines[lin], this, LowRevRange,HighRevRange, lowPitch, hiPitch);
				lin = b.Import(lines, lin);
				
				Bands.Add(b);
				
			}
			
			int numWad = int.Parse(lines[lin++]);

			for(int i = 0; i < numWad; i++)
			{
				string z = lines[lin++];
				string []wadd = z.Split('|');
				ExtraSounds[wadd[0]] = new SoundExtra(path, wadd[1], float.Parse(wadd[2], CultureInfo.InvariantCulture), this);
			}


			numWad = int.Parse(lines[lin++]);
			
			for(int i = 0; i < numWad; i++)
			{
				
				PhutBand b = new PhutBand(this, LowRevRange, HighRevRange);
				lin = b.Import(lines, lin);
				
				PBands.Add(b);
				
			}

			GearTable.Clear();
			// Without a "G" section, the gear table is the identity from (0,0) to (1,1).
			if(lin < lines.Length && lines[lin] == "G")
			{
				lin++;
				numWad = int.Parse(lines[lin++]);
				for(int i = 0; i < numWad; i++){
					string []gg = lines[lin++].Split('|');					
					GearTable.Add(new PointF(float.Parse(gg[0], CultureInfo.InvariantCulture),float.Parse(gg[1], CultureInfo.InvariantCulture)));
				}
			}
			else 
			{
				GearTable.Add(new PointF(0,0));
				GearTable.Add(new PointF(1,1));
			}
			#endregion

		}

    }
}

/// <summary>
/// Fades a high-pass cutoff on this object and on the race music's filter. FilterFromTo sets a 0–1
/// target and enables the component. Update eases the current value toward the target 30 times a
/// second while the target decays to zero, so one call makes a pulse that fades out. On devices
/// below the medium tier the component stays inert.
/// </summary>
[AddComponentMenu("Dratano Sounds/Audio Filter")]
public class DratanoAudioFilter : MonoBehaviour
{
    public float HighFilterValue=1000.0f;
    public float Range=50.0f;
    public float Q = 1.0f;

    AudioHighPassFilter filter;
    AudioHighPassFilter musicFilter;

    public float LowFilterValue = 0.0f;
    public float FilterValue = 0.0f;

    private float processCounter = 1.0f / 30;
    private float LastFilter = -1.0f;

    private RaceMusic rm;

    private bool disabled = false;

    void Awake()
    {
        if (OOB.GetDeviceGfxPerformance() >= OOB.DeviceGfxPerformance.Q1_Medium_NonRetina)
        {
            filter = gameObject.AddComponent<AudioHighPassFilter>();
            filter.enabled = false;
        }
        else
        {
			disabled = true;
        }
    }

    void Start()
    {
        if (!disabled)
        {
            rm = (RaceMusic)FindObjectOfType(typeof(RaceMusic));
        }
    }

    private float TargetFilter = 0.0f;
    private float ActualFilter = 0.0f;

    private static float speed = 0.4f; 
    /// <summary>
    /// Only f is used, as a fraction between LowFilterValue and HighFilterValue. A tim of zero
    /// jumps straight to it instead of easing.
    /// </summary>
    public void FilterFromTo(float f,float t, float tim)
    {
        enabled = !disabled;

        TargetFilter = f;

        if (tim==0) 
        {
            ActualFilter = TargetFilter;
        }
    }

    void Update()
    {
        if (disabled)
        {
            return;
        }

        processCounter -= Time.deltaTime;
        if (processCounter < 0)
        {
            // Each tick moves a fixed fraction regardless of frame time, at most 30 times per
            // second.
            processCounter = 1.0f / 30;

            bool active = false;

            // Snaps within 0.1 so the ease ends instead of creeping.
            if (Mathf.Abs(ActualFilter - TargetFilter) < 0.1f)
            {
                ActualFilter = TargetFilter;
            }
            else
            {
                ActualFilter += (TargetFilter - ActualFilter) * speed;
            }

            // With LowFilterValue 0, HighFilterValue 1000 and ActualFilter 0.5, the cutoff is 500
            // Hz. Anything above 100 Hz switches the filter on.
            float FilterVal = LowFilterValue + (HighFilterValue - LowFilterValue) * ActualFilter;

            if (FilterVal > 100)
            {
                active = true;
            }

            if (filter)
            {
                // Cutoff, Q and enabled are written only when the cutoff changed, so a Q change
                // alone waits for the next change.
                if (FilterVal != LastFilter)
                {
                    filter.cutoffFrequency = FilterVal;
                    filter.highpassResonaceQ = Q;

                    filter.enabled = active;
                }
            }

            if (rm)
            {
                // Re-read every tick from the music object, so a filter created on it later is
                // still picked up.
                musicFilter = rm.filter;

                if (musicFilter)
                {
                    if (FilterVal != LastFilter)
                    {
                        musicFilter.cutoffFrequency = FilterVal;
                        musicFilter.highpassResonaceQ = Q;
                        musicFilter.enabled = active;
                    }
                }
            }

            LastFilter = FilterVal;

            // The target decays 40% per tick. Once it is below 0.01 and the filter is off, the
            // component disables itself until the next FilterFromTo.
            TargetFilter += (0.0f - TargetFilter) * speed;

            if (TargetFilter < 0.01f && active == false)
            {
                enabled = false;
            }
        }
    }

}

/// <summary>
/// Plays a pass-by whoosh when the player's car is heading to pass close to this object. The lead
/// time is set so the loudest part of the clip lines up with the moment the car passes.
/// </summary>
[AddComponentMenu("milaVel/Audio/AudioWhoosh")]
[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(AudioSourceRandom))]
[RequireComponent(typeof(SphereCollider))]
public class AudioWhoosh : MonoBehaviour
{
    /// <summary>
    /// 120 mph in metres per second, using 2.23 mph per m/s.
    /// </summary>
    private const float vehicleTopSpeed = 120f / 2.23f; // m/s
    public float minSpeedMph = 0.0f; // mph
    public float minVolume = 0.0f; // 0 to 1
    public bool oneSided = false;
    public bool planeTrigger = false;
    /// <summary>
    /// Half the clip's length, or 1 s without a clip, used as the lead time.
    /// </summary>
    private float timeToWhooshSoundMaximum; // sekundy
    private float maxRange;
    private bool played = false;

    void Awake()
    {
        if (OOB.GetDeviceGfxPerformance() <= OOB.DeviceGfxPerformance.Q0_Low_NonRetina)
        {
            gameObject.SetActive(false);
            return;
        }

        // Captured before Start enlarges the collider, so the closeness test below uses the radius
        // as authored.
        maxRange = GetComponent<SphereCollider>().radius;
        int mask = 1 << gameObject.layer;
        // does this whoosh occur inside a boost field?  If so, deactivate it
        Collider[] colliders = Physics.OverlapSphere(transform.position, maxRange, mask);
        foreach (Collider col in colliders)
        {
            if (col.isTrigger && col.GetComponent<RaceBooster>())
            {
                gameObject.active = false;
                break;
            }
        }
    }

    /// <summary>
    /// The trigger radius is the lead time times top speed, so even the fastest car enters early
    /// enough. A 2 s clip gives 1 s × about 53.8 m/s, or about 53.8 m; max distance adds 10 m.
    /// </summary>
    void Start()
    {
        // najpierw ustalam promien
        AudioClip a = GetComponent<AudioSource>().clip;

        if (a != null)
        {
            timeToWhooshSoundMaximum = a.length * 0.5f;
        }
        else
        {
            timeToWhooshSoundMaximum = 1f;
        }

        float range = timeToWhooshSoundMaximum * vehicleTopSpeed;

        GetComponent<SphereCollider>().radius = range;

        GetComponent<AudioSource>().minDistance = range;
        GetComponent<AudioSource>().maxDistance = range + 10f;
    }

    void OnTriggerEnter(Collider other)
    {
        CarSim racer = other.GetComponent<CarSim>();
        if (racer == null)
        {
            return;
        }

        if (!(racer.Racer is RacerPlayer))
        {
            return;
        }

        // Re-arms the whoosh each time the player's car enters.
        played = false;
    }

    void OnTriggerStay(Collider other)
    {
        // Plays at most once per entry.
        if (played)
        {
            return;
        }

        CarSim racer = other.GetComponent<CarSim>();
        if (racer == null)
        {
            return;
        }

        if (!(racer.Racer is RacerPlayer))
        {
            return;
        }

        Rigidbody r = other.attachedRigidbody;
        if (r == null)
        {
            return;
        }

        Vector3 velocity = r.velocity;
        Vector3 direction = velocity.normalized;
        Vector3 pos = r.position;

        // Converts the car's speed to mph before comparing it with the minimum.
        if (minSpeedMph > velocity.magnitude * 2.23f)
        {
            return;
        }

        // Ignores cars moving against the object's forward direction.
        if (oneSided && Vector3.Dot(velocity, transform.forward) < 0)
        {
            return;
        }

        // normalna plaszczyzny 
        Vector3 normal = planeTrigger ? -transform.forward : -direction;
        Vector3 V0 = transform.position;

        // Plaszczyzna jest postaci W: A*x+B*y+C*z+D=0
        // Gdzie: u=[A B C] to wektor normalny
        //        r dowolny wektor w plaszczyznie
        //        W(r)=0 
        // Liczymy D: 
        // W(v0)=0
        // u.v0+D=0
        // D=-(u.v0)

        float tA = normal.x;
        float tB = normal.y;
        float tC = normal.z;
        float tD = -normal.x * V0.x - normal.y * V0.y - normal.z * V0.z;

        // Pitagoras i odleglosc od plaszczyzny:
        // D=(u.r+D)/sqrt(A^2+B^2+C^2)
        // gdzie r - punkt
        float dist = (tA * pos.x + tB * pos.y + tC * pos.z + tD) / Mathf.Sqrt(tA * tA + tB * tB + tC * tC);
        // Despite its name, this is a distance: how far the car travels during the lead time. At
        // 30 m/s with 1 s, it fires once the object is between 0 and 30 m ahead.
        float time = timeToWhooshSoundMaximum * velocity.magnitude;

        if (dist > 0 && dist < time)
        {
            // time to distance
            float distance = (planeTrigger ? Vector3.Dot(V0 - pos, normal) / Vector3.Dot(direction, normal) : dist);

            Vector3 progPos = distance * direction + pos;

            // Plays only if the predicted point lies within the original radius. Otherwise it
            // draws debug lines, and the test repeats on the next physics step while the car stays
            // inside.
            if (Vector3.Distance(progPos, V0) < maxRange)
            {
                Debug.DrawLine(pos + Vector3.up, progPos + Vector3.up, Color.blue, 2f);

                played = true;
                GetComponent<AudioSourceRandom>().Play(false);
            }
            else
            {
                Debug.DrawLine(pos + Vector3.up, progPos + Vector3.up, Color.red, 2f);
                Debug.DrawLine(progPos + Vector3.up, V0 + Vector3.up, Color.grey, 2f);
            }
        }
    }

}
