/*
 * Replaces a scene's own sun and environment lighting with a weather prefab loaded from Resources.
 * A static index, shared by all instances and kept across scene loads, picks the prefab path; it
 * starts at -1 and is filled lazily with a random non-garage entry unless PickGarageWeather or
 * PickRandomWeatherIdx set it first. On Start the component disables the scene lighting, loads the
 * chosen prefab and instantiates it as its own child.
 */
using System;
using UnityEngine;

public class WeatherMan : MonoBehaviour 
{
    /// <summary>
    /// Index 0 is the garage weather and indices 4 and 5 are the ones IsSunsetWeather checks, so
    /// reordering this list changes both.
    /// </summary>
    private static string[] weatherList = { 
        "Weather/Weathers/GarageWeather",   //0
        "Weather/Weathers/SunnyWeather1",   //1
        "Weather/Weathers/SunnyWeather2",   //2
        "Weather/Weathers/SunnyWeather3",   //3
        "Weather/Weathers/SunsetWeather",   //4
        "Weather/Weathers/SunriseWeather"   //5
    };

    private static int sm_randomWeatherIdx = -1;

    public static void PickRandomWeatherIdx()
    {
        // Unity's integer Random.Range excludes the maximum, so the result is 1 to 5.
        sm_randomWeatherIdx = UnityEngine.Random.Range( 1, weatherList.Length ); //1, because we don't want to be able to pick the garage weather randomly!
    }

    public static void PickGarageWeather( )
    {
        sm_randomWeatherIdx = 0;
    }
    
    public static bool IsSunsetWeather() 
    {
        return sm_randomWeatherIdx == 4 || sm_randomWeatherIdx == 5; //Sunset/Sunrise
    }
    
    /// <summary>
    /// Adds one WeatherMan as a child of parent only when none exists in the scene, so repeated
    /// calls do not create duplicates.
    /// </summary>
    public static void Init(GameObject parent)
    {
        WeatherMan[] wmArray = FindObjectsOfType(typeof(WeatherMan)) as WeatherMan[];
        if (wmArray == null || wmArray.Length == 0)
        {
            GameObject go = new GameObject("WeatherMan");
            go.AddComponent("WeatherMan");
            go.transform.parent = parent.transform;
        }
    }

    private GameObject m_chosenWeather;
    private GameObject m_loadedWeather;

    private void LoadWeather()
    {
        DebugAssert.Assert(m_chosenWeather != null, "Please define weathers in weatherList");
        if (m_chosenWeather != null)
        {
            m_loadedWeather = Instantiate(m_chosenWeather) as GameObject;
			m_loadedWeather.transform.parent = gameObject.transform;
        }
    }

    private GameObject PickRandomWeather()
    {
        // Once set, the index is reused by every later Start, so the same weather repeats until a
        // Pick method changes it.
        if( sm_randomWeatherIdx == -1 )
        {
            PickRandomWeatherIdx();
        }        
        
        string wname = weatherList[ sm_randomWeatherIdx ];    

        return LoadWeatherPrefab( wname );
    }

    private GameObject LoadWeatherPrefab(string wname)
    {
        UnityEngine.Object go = Resources.Load(wname, typeof(GameObject));
        Debug.Log("Picked " + go.name + " weather");
        return (GameObject)go;
    }

    /// <summary>
    /// Disables each EnvironmentLighting and each directional light named Sun, matched without
    /// regard to case, so the scene's lighting does not add to the loaded weather's.
    /// </summary>
    private void RemoveSceneWeather()
    {
        EnvironmentLighting[] elArray = FindObjectsOfType(typeof(EnvironmentLighting)) as EnvironmentLighting[];
        if (elArray != null)
        {
            foreach (EnvironmentLighting o in elArray)
            {
                o.enabled = false;
            }
        }
        UnityEngine.Object[] lightArray = FindObjectsOfType(typeof(Light));
        foreach (Light o in lightArray)
        {
            if( o.type == LightType.Directional &&
                string.Compare( o.name, "Sun", true ) == 0 )
            {
                o.enabled = false;
            }
        }
    }

    private void ChooseWeather()
    {
        m_chosenWeather = PickRandomWeather();
    }

    /// <summary>
    /// Scene lighting is switched off before the new weather is instantiated, so the weather's own
    /// lights are never caught by the Sun search.
    /// </summary>
    protected void Start()
    {
        RemoveSceneWeather();
        ChooseWeather();
        LoadWeather();
    }
}
