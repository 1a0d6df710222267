/*
 * Picks a car paint shader by finish index and copies that finish's tuning values from a reference
 * material onto a target material. Both static methods index the shared FxManager's
 * m_carPaintShaderList arrays (shaders and materials) by the same finish ID, so those arrays must
 * follow the enum order. SetShader and FillShaderVars work independently; applying a finish fully
 * takes both, one for the shader and one for its property values. The singleton instance carries
 * no state either method uses.
 */
using UnityEngine;

public class CarPaintFinishTable
{
    /// <summary>
    /// Values double as array indices into FxManager's shader and material lists, from MATTE at 0
    /// through FADE_TOP_TO_BOTTOM at 7.
    /// </summary>
    public enum PaintFinishes
    {
        MATTE = 0,
        PEARLESCENT,
        CHROME,
        METALLIC,
        GLOSS,
        FADE_FRONT_TO_BACK,
        FADE_LEFT_TO_RIGHT,
        FADE_TOP_TO_BOTTOM,

        // Always leave this one on the end!!!
        MAX_PAINT_FINISHES
    };

    public CarPaintFinishTable()
    {
    }

    /// <summary>
    /// Created on the first GetInstance call and returned on every later one.
    /// </summary>
    private static CarPaintFinishTable sm_Instance = null;
    public static CarPaintFinishTable GetInstance()
    {
        if (sm_Instance == null)
        {
            sm_Instance = new CarPaintFinishTable();
        }
        return sm_Instance;
    }

    /// <summary>
    /// Returns the shader at finishID without assigning it to anything; IDs at or above
    /// MAX_PAINT_FINISHES give null. For example, 2 (CHROME) returns the third entry of
    /// m_paintFinishShaders.
    /// </summary>
    public static Shader SetShader(int finishID)
    {
        if (finishID >= (int)PaintFinishes.MAX_PAINT_FINISHES)
        {
            return null;
        }

        FxManager mgr = FxManager.GetInstance();
        return mgr.m_carPaintShaderList.m_paintFinishShaders[finishID];
    }

    /// <summary>
    /// Reads values from the reference material stored at the same index and writes them onto
    /// material under the same property names; IDs at or above MAX_PAINT_FINISHES return with
    /// material unchanged.
    /// </summary>
    public static void FillShaderVars(Material material, int finishID)
    {
        if (finishID >= (int)PaintFinishes.MAX_PAINT_FINISHES)
        {
            return;
        }

        FxManager mgr = FxManager.GetInstance();
        Material mat = mgr.m_carPaintShaderList.m_paintFinishMats[finishID];

        // Each case copies only the properties its finish uses, so properties written by an
        // earlier finish stay on material after switching to one that skips them.
        switch (finishID)
        {
            // Matte needs just the specular vector and _R0.
            case (int)PaintFinishes.MATTE:
                {
                    Vector4 specParms = mat.GetVector("_SpecParms");
                    float r0 = mat.GetFloat("_R0");

                    material.SetVector("_SpecParms", specParms);
                    material.SetFloat("_R0", r0);
                }
                break;
            case (int)PaintFinishes.PEARLESCENT:
                {
                    Vector4 specParms = mat.GetVector("_SpecParms");

                    material.SetVector("_SpecParms", specParms);
                }
                break;
            // Chrome copies matte's two values plus three more floats for base color and
            // highlights.
            case (int)PaintFinishes.CHROME:
                {
                    Vector4 specParms = mat.GetVector("_SpecParms");
                    float r0 = mat.GetFloat("_R0");

                    material.SetVector("_SpecParms", specParms);
                    material.SetFloat("_R0", r0);

                    float baseColor = mat.GetFloat("_BaseColor");
                    float highlightDiscriminator = mat.GetFloat("_HighlightDiscriminator");
                    float highlightStrength = mat.GetFloat("_HighlightStrength");

                    material.SetFloat("_BaseColor", baseColor);
                    material.SetFloat("_HighlightDiscriminator", highlightDiscriminator);
                    material.SetFloat("_HighlightStrength", highlightStrength);
                }
                break;
            // Metallic copies no _R0 but adds gloss and flake vectors.
            case (int)PaintFinishes.METALLIC:
                {
                    Vector4 specParms = mat.GetVector("_SpecParms");
                    Vector4 glossParms = mat.GetVector("_GlossParms");
                    Vector4 flakeParms = mat.GetVector("_FlakeParms");

                    material.SetVector("_SpecParms", specParms);
                    material.SetVector("_GlossParms", glossParms);
                    material.SetVector("_FlakeParms", flakeParms);
                }
                break;
            // Gloss sets _GlossParms like metallic but takes _R0 instead of flake values.
            case (int)PaintFinishes.GLOSS:
                {
                    Vector4 specParms = mat.GetVector("_SpecParms");
                    Vector4 glossParms = mat.GetVector("_GlossParms");
                    float r0 = mat.GetFloat("_R0");

                    material.SetVector("_SpecParms", specParms);
                    material.SetVector("_GlossParms", glossParms);
                    material.SetFloat("_R0", r0);
                }
                break;
            // All three fade cases copy the same three properties; they differ only in which
            // reference material is read, so each direction's values come from its own entry.
            case (int)PaintFinishes.FADE_FRONT_TO_BACK:
                {
                    Vector4 specParms = mat.GetVector("_SpecParms");
                    Vector4 fadeParms = mat.GetVector("_FadeParms");
                    float r0 = mat.GetFloat("_R0");

                    material.SetVector("_SpecParms", specParms);
                    material.SetVector("_FadeParms", fadeParms);
                    material.SetFloat("_R0", r0);
                }
                break;
            case (int)PaintFinishes.FADE_LEFT_TO_RIGHT:
                {
                    Vector4 specParms = mat.GetVector("_SpecParms");
                    Vector4 fadeParms = mat.GetVector("_FadeParms");
                    float r0 = mat.GetFloat("_R0");

                    material.SetVector("_SpecParms", specParms);
                    material.SetVector("_FadeParms", fadeParms);
                    material.SetFloat("_R0", r0);
                }
                break;
            case (int)PaintFinishes.FADE_TOP_TO_BOTTOM:
                {
                    Vector4 specParms = mat.GetVector("_SpecParms");
                    Vector4 fadeParms = mat.GetVector("_FadeParms");
                    float r0 = mat.GetFloat("_R0");

                    material.SetVector("_SpecParms", specParms);
                    material.SetVector("_FadeParms", fadeParms);
                    material.SetFloat("_R0", r0);
                }
                break;
        }
    }
}
