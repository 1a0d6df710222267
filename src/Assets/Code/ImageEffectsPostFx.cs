using UnityEngine;

// Helpers for the full screen post fx passes
public static class ImageEffectsPostFx
{
    // Draws a full screen quad; the caller has set GL.LoadOrtho and the material pass
    public static void DrawQuad()
    {
        GL.Begin(GL.QUADS);
        GL.TexCoord2(0.0f, 0.0f); GL.Vertex3(0.0f, 0.0f, 0.1f);
        GL.TexCoord2(1.0f, 0.0f); GL.Vertex3(1.0f, 0.0f, 0.1f);
        GL.TexCoord2(1.0f, 1.0f); GL.Vertex3(1.0f, 1.0f, 0.1f);
        GL.TexCoord2(0.0f, 1.0f); GL.Vertex3(0.0f, 1.0f, 0.1f);
        GL.End();
    }
}
