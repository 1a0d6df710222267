using UnityEngine;
using System;

// The textures and shading values a weapon model is drawn with (set by WeaponColorizer)
[Serializable]
public class WeaponSkin
{
    public Texture mainTex;
    public Texture normalMap;
    public Texture specMap;
    public Vector4 specParms;
    public float fresnel;
    public Color reflectionColor;
}
