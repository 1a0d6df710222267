/*
 * Holds an inspector-assigned array of weather GameObjects.
 */
using UnityEngine;

public class WeatherList : MonoBehaviour 
{
    public GameObject[] allWeathers;
}
