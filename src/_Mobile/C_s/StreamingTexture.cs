using UnityEngine;

// A stripe or decal texture that may still be on its way from the storage server.
public class StreamingTexture
{
	public Texture2D texture;
	public bool loaded;
}
