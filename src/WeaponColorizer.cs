/*
 * Finds each material in a GameObject's renderer hierarchy whose shader is one of the weapon
 * shaders, keeps a table of those materials, and writes weapon settings into them. Awake builds
 * the table through RefreshFxList, which walks the hierarchy twice: once to count matches and once
 * to fill an array of exactly that size. Public setters either write shader properties at once,
 * filtered by each entry's shader kind, or store values (colour, warpgun flags, auto-blink style)
 * that Update writes every frame. Setters that touch materials do nothing while the table is null,
 * and RefreshFxList has to run again if the renderers or their materials change.
 */
using UnityEngine;

public class WeaponColorizer : MonoBehaviour
{
    /// <summary>
    /// Values run from 0 to 7, and NUM_POWERUP_SHADERS (8) doubles as the no-match result of
    /// GetShaderID. COUNT, CLAY_SHADER, RAILGUN_SHADER and WARPGUN_SHADER share values with earlier
    /// members, so a switch cannot list an alias beside its original as separate cases.
    /// </summary>
    public enum PowerupShaders : int
    {
        POWERUP_SHADER = 0,     //Also the base value
        POWERUP_RIBBON_SHADER,
        POWERUP_PARTICLE_ALPHA_SHADER,
        POWERUP_PARTICLE_ALPHA_ADD_SHADER,
        POWERUP_GLOW_SHADER,
        POWERUP_ROCKET_BOOSTER_GLOW_SHADER,
        POWERUP_RAILGUN_SHADER,
        POWERUP_WARPGUN_SHADER,

        NUM_POWERUP_SHADERS,
        COUNT = NUM_POWERUP_SHADERS,
        CLAY_SHADER = POWERUP_SHADER,
        RAILGUN_SHADER = POWERUP_RAILGUN_SHADER,
        WARPGUN_SHADER = POWERUP_WARPGUN_SHADER,
    }
    /// <summary>
    /// One table entry: the shader kind, the material to write to, and the renderer and material
    /// slot it came from. Being a struct, entries are changed in place through the array index
    /// rather than through a local copy.
    /// </summary>
    public struct MaterialInfo
    {
        public PowerupShaders shaderID;
        public Material dynamicMaterial;

        public Renderer renderer;
        public int originalMaterialIdx;
    }
    /// <summary>
    /// Update only handles RAILGUN_STYLE, so any other value turns auto-blink on without changing
    /// _Blink.
    /// </summary>
    public enum PowerupBlinkStyle : int
    {
        RAILGUN_STYLE = 0,
        MAX_BLINK_STYLES
    }

    /// <summary>
    /// Filled by RefreshFxList; stays null until a refresh finds at least one recognised material.
    /// </summary>
    private MaterialInfo[]  m_materialInfo;
    /// <summary>
    /// Update writes _Color only after this is set, so materials keep their own colour until
    /// SetWeaponColor is called.
    /// </summary>
    private bool            m_hasSetWeaponColor = false;
    private Color           m_weaponColor;
    /// <summary>
    /// Set by SetWeaponAutoBlink and cleared only in Awake, so once on, Update overwrites any
    /// manual blink value every frame.
    /// </summary>
    private bool            m_autoBlinking = false;
    private PowerupBlinkStyle m_autoBlinkStyle;

    //Warpgun
    private Vector4 m_warpgunLevelFlags;
    /// <summary>
    /// These upgrade vectors are written to warpgun materials every frame by Update, so they go out
    /// as zero vectors until SetWarpgunUpgrades is called.
    /// </summary>
    private Vector4 m_warpgunDragFlags;
    private Vector4 m_warpgunAOEFlags;
    private Vector4 m_warpgunDragColor;

    /// <summary>
    /// Runs before any Start, so other components can call the setters from their own Start and
    /// find the table built.
    /// </summary>
    protected void Awake( )
    {
        m_autoBlinking = false;
        
        //Build our list of materials
        RefreshFxList( );
    }

    /// <summary>
    /// Counts matches with a null array first, then allocates that many entries and fills them in a
    /// second pass. With zero matches the previous table is kept, which is null on the first call.
    /// Example: renderers with materials [weapon shader, unknown shader] and [ribbon shader] give a
    /// count of 2 and entries for slot 0 of each.
    /// </summary>
    public void RefreshFxList()
    {
        MaterialInfo[] tempInfo = null;
        int infoSize = EnumeratePowerupShaders( gameObject, ref tempInfo );
        if( infoSize > 0 )
        {
            m_materialInfo = new MaterialInfo[ infoSize ];
            // The second pass must see the same renderers and materials as the first, or the fill
            // index will not line up with the array length.
            EnumeratePowerupShaders( gameObject, ref m_materialInfo );
        }
    }

    /// <summary>
    /// Matches the whole name without regard to case; any other name returns NUM_POWERUP_SHADERS.
    /// The Timebomb Alpha Mesh shader is classed as POWERUP_GLOW_SHADER, which is the kind
    /// EnableGlowMesh switches.
    /// </summary>
    static PowerupShaders GetShaderID( string shaderName )
    {
        //I wouldn't normally call string.Compare if I didn't have to, but testing the string's first character was getting ugly.
        if( string.Compare( shaderName, "Carnage/Weapons/Weapon shader", true ) == 0 )
        {
            return PowerupShaders.POWERUP_SHADER;
        }
        else if( string.Compare( shaderName, "Carnage/Weapons/Timebomb Ribbon shader", true ) == 0 )
        {
            return PowerupShaders.POWERUP_RIBBON_SHADER;
        }
        else if( string.Compare( shaderName, "Carnage/Weapons/Weapon Particle Alpha Add ZBias shader", true ) == 0 )
        {
            return PowerupShaders.POWERUP_PARTICLE_ALPHA_ADD_SHADER;
        }
        else if( string.Compare( shaderName, "Carnage/Weapons/Weapon Particle Alpha shader", true ) == 0 )
        {
            return PowerupShaders.POWERUP_PARTICLE_ALPHA_SHADER;
        }
        else if( string.Compare( shaderName, "Carnage/Weapons/Timebomb Alpha Mesh shader", true ) == 0 )
        {
            return PowerupShaders.POWERUP_GLOW_SHADER;
        }
        else if( string.Compare( shaderName, "Carnage/Weapons/Weapon Rocket Booster Glow shader", true ) == 0 )
        {
            return PowerupShaders.POWERUP_ROCKET_BOOSTER_GLOW_SHADER;
        }
        else if( string.Compare( shaderName, "Carnage/Weapons/Railgun shader", true ) == 0 )
        {
            return PowerupShaders.POWERUP_RAILGUN_SHADER;
        }
        else if( string.Compare( shaderName, "Carnage/Weapons/Warpgun Weapon shader", true ) == 0 )
        {
            return PowerupShaders.POWERUP_WARPGUN_SHADER;
        }

        //Something went really wrong
        return PowerupShaders.NUM_POWERUP_SHADERS;
    }

    /// <summary>
    /// Walks each Renderer on go and its active children and counts materials whose shader
    /// GetShaderID recognises. When materialInfo is non-null each match is also written at the
    /// running count, so the array must already be sized by a counting pass. Renderer.materials
    /// hands back per-renderer material instances in Unity, so later writes through dynamicMaterial
    /// change only that renderer.
    /// </summary>
    int EnumeratePowerupShaders( GameObject go, ref MaterialInfo[] materialInfo )
    {
        FxManager fx = FxManager.GetInstance();

        int numMaterials = 0;

        Renderer[] renderers = go.GetComponentsInChildren<Renderer>();
        foreach( Renderer renderer in renderers )
        {
            if( renderer.materials != null )
            {
                for( int index = 0; index < renderer.materials.Length; index++ )
                {
                    Shader shader = renderer.materials[index].shader;
                    // A Unity object tests false when null or destroyed, so slots without a shader
                    // are skipped.
                    if( shader )
                    {
                        PowerupShaders shaderId = GetShaderID( shader.name );
                        if( shaderId != PowerupShaders.NUM_POWERUP_SHADERS )
                        {
                            if( materialInfo != null )
                            {
                                materialInfo[ numMaterials ].shaderID = shaderId;
                                materialInfo[ numMaterials ].dynamicMaterial = renderer.materials[index];
                                materialInfo[ numMaterials ].renderer = renderer;
                                materialInfo[ numMaterials ].originalMaterialIdx = index;
                            }
                            numMaterials++;
                        }
                    }
                }
            }
        }

        // On the first refresh the counting pass sees a null table and does nothing here; the
        // filling pass runs with m_materialInfo as the array just filled, so its glow materials
        // are switched on.
        EnableGlowMesh( true );

        return numMaterials;
    }

    /// <summary>
    /// Swaps the shader of each railgun-kind material for FxManager's m_oldOOBShader. The entry
    /// keeps POWERUP_RAILGUN_SHADER as its kind, so railgun setters and blinking still write to
    /// that material afterwards.
    /// </summary>
    public void MakeRailgunOOB()
    {
        if( m_materialInfo != null )
        {
            FxManager fx = FxManager.GetInstance();
            int fxCount = m_materialInfo.Length;
            for( int i = 0; i < fxCount; i++ )
            {
                if( m_materialInfo[i].shaderID == PowerupShaders.POWERUP_RAILGUN_SHADER )
                {
                    m_materialInfo[i].dynamicMaterial.shader = fx.m_oldOOBShader;
                }
            }
        }
    }

    /// <summary>
    /// Only stores the colour; Update applies it each frame to the colour-taking kinds.
    /// </summary>
    public void SetWeaponColor( Vector4 color )
    {
        m_weaponColor = color;

        m_hasSetWeaponColor = true;
    }
    
    /// <summary>
    /// Sets _GlowEnabled to 1 or 0 on glow-kind materials and sets _Alpha to 1 whichever way the
    /// glow goes.
    /// </summary>
    public void EnableGlowMesh( bool on )
    {
        if( m_materialInfo != null )
        {
            for( int i=0; i<m_materialInfo.Length; ++i )
            {
                switch( m_materialInfo[ i ].shaderID )
                {
                    case PowerupShaders.POWERUP_GLOW_SHADER:
                    {
                        m_materialInfo[ i ].dynamicMaterial.SetFloat( "_GlowEnabled", on ? 1.0f : 0.0f );
                        m_materialInfo[ i ].dynamicMaterial.SetFloat( "_Alpha", 1 );
                        break;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Copies the skin's textures, spec parameters, fresnel (_R0) and reflection colour into base,
    /// railgun and warpgun materials; other kinds are untouched and a null skin changes nothing.
    /// </summary>
    public void SetWeaponMaterials( WeaponSkin weaponskin )
    {
        if (weaponskin == null)
        {
            return;
        }

        if( m_materialInfo != null )
        {
            for( int index=0; index<m_materialInfo.Length; ++index )
            {
                switch( m_materialInfo[ index ].shaderID )
                {
                    case PowerupShaders.POWERUP_RAILGUN_SHADER:
                    case PowerupShaders.POWERUP_WARPGUN_SHADER:
                    case PowerupShaders.POWERUP_SHADER:
                    {
                        m_materialInfo[ index ].dynamicMaterial.SetTexture( "_MainTex", weaponskin.mainTex );
                        m_materialInfo[ index ].dynamicMaterial.SetTexture( "_NormalMap", weaponskin.normalMap );
                        m_materialInfo[ index ].dynamicMaterial.SetTexture( "_SpecMap", weaponskin.specMap );
                        m_materialInfo[ index ].dynamicMaterial.SetVector( "_SpecParms", weaponskin.specParms );
                        m_materialInfo[ index ].dynamicMaterial.SetFloat( "_R0", weaponskin.fresnel );
                        m_materialInfo[ index ].dynamicMaterial.SetColor( "_ReflectionColor", weaponskin.reflectionColor );
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies texture, spec and reflection properties into warpgun materials only; unlike the skin
    /// overload it leaves _R0 alone and reads and writes the reflection colour as a vector.
    /// </summary>
    public void SetChargeRateMaterial( Material newMaterial )
    {
        if (newMaterial == null)
        {
            return;
        }

        Texture mainTex = newMaterial.GetTexture( "_MainTex" );
        Texture normalMap = newMaterial.GetTexture( "_NormalMap" );
        Texture specMap = newMaterial.GetTexture( "_SpecMap" );
        Vector4 specParms = newMaterial.GetVector( "_SpecParms" ); ;
        Vector4 reflectionColor = newMaterial.GetVector( "_ReflectionColor" ); 

        if (m_materialInfo != null)
        {
            for (int index = 0; index < m_materialInfo.Length; ++index)
            {
                switch (m_materialInfo[index].shaderID)
                {
                    case PowerupShaders.POWERUP_WARPGUN_SHADER:
                        {
                            m_materialInfo[index].dynamicMaterial.SetTexture("_MainTex", mainTex );
                            m_materialInfo[index].dynamicMaterial.SetTexture("_NormalMap", normalMap );
                            m_materialInfo[index].dynamicMaterial.SetTexture("_SpecMap", specMap );
                            m_materialInfo[index].dynamicMaterial.SetVector("_SpecParms", specParms );
                            m_materialInfo[index].dynamicMaterial.SetVector("_ReflectionColor", reflectionColor);
                            break;
                        }
                }
            }
        }
    }

    /// <summary>
    /// Affects base-kind materials only, reading the source properties again for each matching
    /// entry.
    /// </summary>
    public void SetWeaponMaterials( Material newMaterial )
    {
        if (m_materialInfo != null)
        {
            for (int index = 0; index < m_materialInfo.Length; ++index)
            {
                switch (m_materialInfo[index].shaderID)
                {
                    case PowerupShaders.POWERUP_SHADER:
                        {
                            Texture mainTex = newMaterial.GetTexture("_MainTex");
                            Texture normalMap = newMaterial.GetTexture("_NormalMap");
                            Texture specMap = newMaterial.GetTexture("_SpecMap");
                            Vector4 specParms = newMaterial.GetVector("_SpecParms");
                            float fresnel = newMaterial.GetFloat("_R0");
                            Vector4 reflectionColor = newMaterial.GetVector("_ReflectionColor");

                            m_materialInfo[index].dynamicMaterial.SetTexture("_MainTex", mainTex );
                            m_materialInfo[index].dynamicMaterial.SetTexture("_NormalMap", normalMap );
                            m_materialInfo[index].dynamicMaterial.SetTexture("_SpecMap", specMap );
                            m_materialInfo[index].dynamicMaterial.SetVector("_SpecParms", specParms );
                            m_materialInfo[index].dynamicMaterial.SetFloat("_R0", fresnel );
                            m_materialInfo[index].dynamicMaterial.SetVector("_ReflectionColor", reflectionColor);
                            break;
                        }
                }
            }
        }
    }

    /// <summary>
    /// Only railgun-kind materials take the booster textures.
    /// </summary>
    public void SetRailgunBoosterTextures( Texture2D glowTex, Texture2D colorTex )
    {
        if( m_materialInfo != null )
        {
            for( int index=0; index<m_materialInfo.Length; ++index )
            {
                switch( m_materialInfo[ index ].shaderID )
                {
                    case PowerupShaders.POWERUP_RAILGUN_SHADER:
                    {
                        m_materialInfo[ index ].dynamicMaterial.SetTexture( "_BoosterColorTex", colorTex );
                        m_materialInfo[ index ].dynamicMaterial.SetTexture( "_BoosterGlowTex", glowTex );
                        break;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Only stores the four vectors; Update writes them to warpgun materials every frame.
    /// </summary>
    public void SetWarpgunUpgrades( Vector4 level, Vector4 drag, Vector4 aoe, Vector4 dragColor )
    {
        m_warpgunLevelFlags = level;
        m_warpgunDragFlags = drag;
        m_warpgunAOEFlags = aoe;
        m_warpgunDragColor = dragColor;
    }

    /// <summary>
    /// Writes _Blink on base, glow, rocket-booster-glow and railgun materials. While auto-blink is
    /// on, Update calls this every frame, so a manual value lasts only until the next Update.
    /// </summary>
    public void SetWeaponBlinkManual( float blinkAmount )
    {
        if( m_materialInfo != null )
        {
            for( int index=0; index<m_materialInfo.Length; ++index )
            {
                switch( m_materialInfo[ index ].shaderID )
                {
                    case PowerupShaders.POWERUP_SHADER:
                    case PowerupShaders.POWERUP_GLOW_SHADER:
                    case PowerupShaders.POWERUP_ROCKET_BOOSTER_GLOW_SHADER:
                    case PowerupShaders.POWERUP_RAILGUN_SHADER:
                    {
                        m_materialInfo[ index ].dynamicMaterial.SetFloat( "_Blink", blinkAmount );
                        break;
                    }
                }
            }
        }
    }
    
    public void SetWeaponAutoBlink( PowerupBlinkStyle style )
    {
        m_autoBlinking = true;

        m_autoBlinkStyle = style;
    }

    /// <summary>
    /// Only ribbon-kind materials take the boost.
    /// </summary>
    public void SetRibbonColorBoost( float multiplier )
    {
        if( m_materialInfo != null )
        {
            for( int index =0; index<m_materialInfo.Length; ++index )
            {
                switch( m_materialInfo[ index ].shaderID )
                {
                    case PowerupShaders.POWERUP_RIBBON_SHADER:
                    {
                        m_materialInfo[ index ].dynamicMaterial.SetFloat("_ColorBoost", multiplier );
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each frame writes _Color to the six colour-taking kinds once a colour has been set, and the
    /// four upgrade vectors to warpgun materials; railgun materials get neither. After that, if
    /// auto-blink is on, the blink value is computed and applied.
    /// </summary>
    void Update()
    {
        if( m_materialInfo != null )
        {
            for( int index =0; index<m_materialInfo.Length; ++index )
            {
                switch( m_materialInfo[ index ].shaderID )
                {
                    case PowerupShaders.POWERUP_SHADER:
                    case PowerupShaders.POWERUP_RIBBON_SHADER:
                    case PowerupShaders.POWERUP_PARTICLE_ALPHA_SHADER:
                    case PowerupShaders.POWERUP_PARTICLE_ALPHA_ADD_SHADER:
                    case PowerupShaders.POWERUP_GLOW_SHADER:
                    case PowerupShaders.POWERUP_ROCKET_BOOSTER_GLOW_SHADER:
                    {
                        if( m_hasSetWeaponColor == true )
                        {
                            m_materialInfo[ index ].dynamicMaterial.SetVector("_Color", m_weaponColor );
                        }
                        break;
                    }
                        
                    case PowerupShaders.POWERUP_WARPGUN_SHADER:
                    {
                        m_materialInfo[ index ].dynamicMaterial.SetVector("_LevelUpgrade", m_warpgunLevelFlags );
                        m_materialInfo[ index ].dynamicMaterial.SetVector("_DragUpgrade", m_warpgunDragFlags );
                        m_materialInfo[ index ].dynamicMaterial.SetVector("_AOEUpgrade", m_warpgunAOEFlags );
                        m_materialInfo[ index ].dynamicMaterial.SetVector("_DragColor", m_warpgunDragColor );
                        break;
                    }
                }
            }
        }

        if( m_autoBlinking == true )
        {
            // cutoff scales time, so at 1.0 the sine finishes one cycle every two seconds; low and
            // high bound the blink range.
            float cutoff = 1.0f;
            float low = 0.4f;
            float high = 1.0f;
            float blinkAmount;
            switch( m_autoBlinkStyle )
            {
                case PowerupBlinkStyle.RAILGUN_STYLE:
                {
                    // The sine is shifted into 0..1 and then stretched into low..high, so the
                    // value swings from 0.4 to 1.0. Example: Time.time 0 gives 0.5 then 0.7; 0.5
                    // gives 1.0; 1.5 gives 0.4.
                    blinkAmount = OOB.saturate( Mathf.Sin( Time.time * cutoff * Mathf.PI) * 0.5f + 0.5f) * ( high - low) + low;
                    SetWeaponBlinkManual( blinkAmount );
                    break;
                }
            }
        }
    }
}
