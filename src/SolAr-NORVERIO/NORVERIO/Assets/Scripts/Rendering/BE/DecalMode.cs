// How CarnageDecal builds its mesh: ImperfectView keeps whole triangles that touch the decal box (no clipping)
public enum DecalMode
{
	ImperfectView,
}
