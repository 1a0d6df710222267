// The kind of ground a tire track is left on (picks the part of the track texture)
public enum TIRE_TRACK_MATERIAL
{
	ROAD,
	SAND,
	DIRT,
}
