/*
 * Runs the camera's full-screen post-processing and the out-of-bounds (OOB) look. Awake adds a
 * PostFXCameraRenderer, given this script as parent plus the shader, and a CameraTinter. Start
 * allocates quarter- and eighth-size render textures and their materials, and RenderCallback
 * chooses a render path from the device performance tier cached in Awake. Every frame, Update
 * refreshes the depth texture mode, the skybox and tint for OOB, and the hit pulse, and switches
 * the renderer off below quality level 2. SetCameraVelocity, SetOOB, SetVignetteStrength and
 * GotHit store state that the render passes later send to the shaders.
 */
using UnityEngine;

[AddComponentMenu("Image Effects/PostFX Camera Fx")]
public class PostFXCameraScript : MonoBehaviour
{
    /// <summary>
    /// Assigned in every Awake, so the last instance to wake is the one GetInstance returns; it is
    /// null until then.
    /// </summary>
    static PostFXCameraScript sm_Instance;

    public Shader shader;
    public Shader m_OOBShader;
    public Shader m_accumShader;
    public Shader m_downsizeShader;
    public Texture2D m_vignetteTexture;
    public Texture2D m_distortionTexture;

    public Color m_tintColor;
    private Color m_chargeColor;
    private float m_chargePulseTime = 2.0f;
    /// <summary>
    /// Length in seconds of the red pulse that GotHit starts.
    /// </summary>
    private float m_hitPulseTime = 1.0f;
    /// <summary>
    /// Time.time at which the pulse ends; -1 means no pulse is running.
    /// </summary>
    private float m_chargeTimeout;
    /// <summary>
    /// Reciprocal of the pulse length, so the pulse alpha falls linearly from 1 to 0 as the timeout
    /// nears.
    /// </summary>
    private float m_invChargeLife;

    private Color m_worldTintWhenInOOB;

    public Material m_OOBSkybox;
    private Material m_regularSkybox;
    private CameraTinter m_cameraTinter;
    private float m_OOBStartTime;
    /// <summary>
    /// Sent only to the OOB material.
    /// </summary>
    public Vector4 m_bloomParms = new Vector4(0.1f, 10.0f, 0, 0);
    /// <summary>
    /// Per-frame blend weight used to accumulate the blurred image while OOB; the first OOB frame
    /// uses 1 instead, fully replacing the buffer.
    /// </summary>
    public float m_accumulationAlpha = 0.1f;
    public Vector4 m_vignetteDefaultParms = new Vector4(0.5f, 0.5f, 0, 0);
    /// <summary>
    /// Vignette parameters at full strength; SetVignetteStrength blends from the default toward
    /// these.
    /// </summary>
    public Vector4 m_vignetteStrongParms = new Vector4(0.5f, 0.05f, 0, 0);

    /// <summary>
    /// Re-entrancy guard for DoPostFX_PC; set for the duration of one render.
    /// </summary>
    bool m_inRender = false;
    Vector3 m_cameraVelocity;

    RenderTexture m_quarterRT;
    Material m_quarterMaterial;
    Vector4 m_texelSize;
    /// <summary>
    /// Texel size of the quarter-size target, expressed in full-resolution UV units.
    /// </summary>
    Vector4 m_quarterTexelSize;
    bool m_OOBActive = false;

    /// <summary>
    /// Set by SetOOB and cleared after one PC render. While it is set, the accumulation buffer is
    /// overwritten and the OOB flash timer restarts.
    /// </summary>
    bool m_OOBFirstFrame;

    RenderTexture m_accumRT;
    Material m_OOBMaterial;
    Material m_accumMaterial;

    Vector4 m_vignetteParms;

    private Camera m_mainCamera;
    private OOB.DeviceGfxPerformance m_deviceGfxPerformance;

    // These 2 are temporary solution until we find a better way to render PostFx in Half resolution
    private RenderTexture halfResolutionOutputTexture = null;
    private bool halfResolutionRendering = false;

    static public PostFXCameraScript GetInstance()
    {
        return sm_Instance;
    }

    void Awake()
    {
        sm_Instance = this;

        m_inRender = false;
        m_chargeTimeout = -1.0f;
        m_doPostFx = true;

        // The helper components are added only in play mode and only if this script is enabled at
        // Awake; otherwise m_PostFXRenderer stays null and Update skips the renderer toggling.
        if (Application.isPlaying)
        {
            if (enabled == true){
                m_PostFXRenderer = gameObject.AddComponent<PostFXCameraRenderer>();
                m_PostFXRenderer.m_parent = this;
                m_PostFXRenderer.shader = shader;
                m_cameraTinter = gameObject.AddComponent<CameraTinter>();
            }
        }

        m_currentBox = 0;
        m_boxesToDraw = 0;

        // Cached once here; RenderCallback switches on it every frame.
        m_deviceGfxPerformance = OOB.GetDeviceGfxPerformance();

        OOB.SetGamma();
    }

    void OnDestroy()
    {
        // Releases the render textures made in CreateRenderObjects and nulls the fields.
        if (halfResolutionOutputTexture != null)
        {
            DestroyImmediate(halfResolutionOutputTexture);
        }
        halfResolutionOutputTexture = null;

        if (m_quarterRT != null)
        {
            DestroyImmediate(m_quarterRT);
        }
        m_quarterRT = null;

        if (m_accumRT != null)
        {
            DestroyImmediate(m_accumRT);
        }
        m_accumRT = null;

    }

    void Start()
    {
        if( Application.isPlaying )
        {
            // The vignette starts at default strength each play session.
            m_vignetteParms = m_vignetteDefaultParms;

            // Must run before the targetTexture assignment below, because it creates
            // halfResolutionOutputTexture.
            CreateRenderObjects();
            SetDepthTextureMode();
            // Turn off Sky for OOB so that the stars and background don't show in OOB
            // An alternative would be to alter the skybox material to use the accum buffer to
            // blur the texture (starfield, etc) to prevent aliasing
            m_regularSkybox = RenderSettings.skybox;
            RenderSettings.skybox = m_OOBSkybox;
            RenderSettings.skybox = m_regularSkybox;

            // debug boxes
            m_debugBoxes = new DebugBox[MAX_DEBUG_BOXES];
            // The debug box array exists only after this point in play mode; DrawBox indexes into
            // it.
            m_currentBox = 0;
            m_boxesToDraw = 0;
        }

        // Camera.main must exist here, because the clip planes are set on it next.
        m_mainCamera = Camera.main;

        if (halfResolutionRendering)
        {
            m_mainCamera.targetTexture = halfResolutionOutputTexture;
        }

        m_mainCamera.nearClipPlane = 0.5f;
        m_mainCamera.farClipPlane = 1800f;
        if (CarnageConfig.MARKETING_BUILD_SCREENSHOT_MODE) m_mainCamera.farClipPlane = 2000.0f;

        // Blue-heavy tint that SetOOBShaderVars passes to the CameraTinter while OOB is active.
        m_worldTintWhenInOOB = new Color(0.25f, 0.5f, 2.0f, 1.0f);
    }

    public void SetCameraVelocity(Vector3 velocity)
    {
        m_cameraVelocity = velocity;
    }

    public void SetOOB(bool active)
    {
        m_OOBActive = active;
        // Any call, whether entering or leaving OOB, marks the next PC render as the first OOB
        // frame.
        m_OOBFirstFrame = true;
    }

    public bool GetOOB()
    {
        return m_OOBActive;
    }

    public void SetOOBDying(float decay)
    {   
    }

    public void SetVignetteStrength(float strength)
    {
        strength = OOB.saturate(strength);
        // The strength is clamped to 0..1 first. For example, strength 0.5 blends (0.5, 0.5) and
        // (0.5, 0.05) into (0.5, 0.275).
        m_vignetteParms = Vector4.Lerp(m_vignetteDefaultParms, m_vignetteStrongParms, strength);
    }

    void CreateRenderObjects()
    {
        Debug.Log("PostFX creating RT's " + Screen.width + " " + Screen.height);
        // Fallback size used when Screen reports a non-positive width or height.
        int widthResolution = 640;
        int heightResolution = 480;

        if (Screen.width > 0 && Screen.height > 0)
        {
            widthResolution = Screen.width;
            heightResolution = Screen.height;
        }

        if (halfResolutionRendering)
        {
            // Integer halving, so odd sizes round down; for example, 1281 becomes 640.
            widthResolution /= 2;
            heightResolution /= 2;

            halfResolutionOutputTexture = new RenderTexture(widthResolution, heightResolution, 24, RenderTextureFormat.Default, RenderTextureReadWrite.Default);
            halfResolutionOutputTexture.isPowerOfTwo = true;
            halfResolutionOutputTexture.hideFlags = HideFlags.DontSave;

            halfResolutionOutputTexture.name = "halfRetinaOutputbuffer";
        }

        // Example at 1280x720: the texel size is (1/1280, 1/720), and the quarter texel size is
        // (1/320, 1/180), which is one texel of the quarter target.
        m_texelSize = new Vector4(1.0f / widthResolution, 1.0f / heightResolution, 0, 0);
        m_quarterTexelSize = new Vector4(4.0f / widthResolution, 4.0f / heightResolution, 0, 0);

        m_doPostFx = false;

        m_doPostFx = true;

        if (m_doPostFx)
        {
            // Each resource is created only if it is missing, so repeated calls reuse what already
            // exists.
            if (!m_quarterRT)
            {
                // Quarter-size blur target; at 1280x720 it is 320x180.
                m_quarterRT = new RenderTexture(widthResolution / 4, heightResolution / 4, 16);
                m_quarterRT.name = "__QuarterRT" + GetInstanceID();
                m_quarterRT.isPowerOfTwo = false;
                m_quarterRT.hideFlags = HideFlags.DontSave;
            }

            if (!m_quarterMaterial)
            {
                m_quarterMaterial = new Material(m_downsizeShader);
                m_quarterMaterial.hideFlags = HideFlags.HideAndDontSave;
            }

            if (!m_accumRT)
            {
                // Eighth-size accumulation target; at 1280x720 it is 160x90.
                m_accumRT = new RenderTexture(widthResolution / 8, heightResolution / 8, 16);
                m_accumRT.name = "__AccumRT" + GetInstanceID();
                m_accumRT.isPowerOfTwo = false;
                m_accumRT.hideFlags = HideFlags.DontSave;
            }

            if (!m_accumMaterial)
            {
                m_accumMaterial = new Material(m_accumShader);
                m_accumMaterial.hideFlags = HideFlags.HideAndDontSave;
            }

            // The OOB material is built only when an OOB shader is assigned.
            if (!m_OOBMaterial && m_OOBShader != null)
            {
                m_OOBMaterial = new Material(m_OOBShader);
                m_OOBMaterial.hideFlags = HideFlags.HideAndDontSave;
            }
        }
    }

    void SetDepthTextureMode()
    {
        int quality;
        quality = QualitySettings.GetQualityLevel();

        // The net effect: while OOB, quality 0 gets no depth texture and higher levels get Depth;
        // otherwise, levels 0 and 1 get none and higher levels get Depth.
        if (m_OOBActive)
        {   //For now we only want to try to find the edges where the horizon meets
            if (quality <= 0)
            {
                camera.depthTextureMode = DepthTextureMode.None;
            }
            else if (quality <= 1)
            {
                camera.depthTextureMode = DepthTextureMode.Depth;
            }
            else
            {
                camera.depthTextureMode = DepthTextureMode.Depth;
            }
        }
        else
        {
            if (quality <= 1)
            {
                camera.depthTextureMode = DepthTextureMode.None;
            }
            else if (quality <= 2)
            {
                camera.depthTextureMode = DepthTextureMode.Depth;
            }
            else
            {
                camera.depthTextureMode = DepthTextureMode.Depth;
            }
        }
    }
    
    public void ClearDepthTextureMode()
    {
        camera.depthTextureMode = DepthTextureMode.None;
    }


    void Update()
    {
        // Re-evaluated each frame, so changes to the quality level or the OOB state take effect at
        // once.
        SetDepthTextureMode();

        SetOOBShaderVars(m_OOBActive);

        // The pulse alpha is zero unless a pulse is running. Example: a hit at t=10 sets the
        // timeout to 11, so at t=10.25 the alpha is (11-10.25)*1 = 0.75.
        m_chargeColor.a = 0.0f;
        if (m_chargeTimeout > 0.0f)
        {
            if (Time.time > m_chargeTimeout)
            {
                m_chargeTimeout = -1.0f;
            }
            else
            {
                float amount = (m_chargeTimeout - Time.time) * m_invChargeLife;
                m_chargeColor.a = amount;
            }
        }

        if( m_PostFXRenderer )
        {
            int quality;
            quality = QualitySettings.GetQualityLevel();

            //Disable the renderer PostFX if its not supported
            if( !Application.isPlaying || quality < 2 || !shader.isSupported )
                m_PostFXRenderer.enabled = false;
            else
                m_PostFXRenderer.enabled = true;

            // If the effect is disabled set the ambient light to the old magic number
            //  because all the materials were adjusted for the new ambient light
            if( !m_PostFXRenderer.enabled )
            {
                // 122/255 is about 0.478 gray.
                float diff = 122.0f / 255.0f;
                RenderSettings.ambientLight = new Color(diff, diff, diff, 0);
            }
        }
    }

    //Clear out the debug boxes for next frame
    void LateUpdate()
    {
        // Records how many boxes were queued this frame, then resets the write index for the next
        // frame.
        m_boxesToDraw = m_currentBox;
        m_currentBox = 0;
    }

    public void GotHit()
    {
        // Red at full alpha; Update recomputes the alpha every frame from the timeout.
        m_chargeColor = new Color(1.0f, 0.0f, 0.0f, 1.0f);
        m_chargeTimeout = Time.time + m_hitPulseTime;
        // The pulse takes its length from m_hitPulseTime, so the red fades over that many seconds.
        m_invChargeLife = 1.0f / m_hitPulseTime;
    }

    public void SetOOBShaderVars(bool oob)
    {
        // Called every frame from Update. The OOB skybox is swapped in, and the environment
        // lighting notified, only when an OOB skybox is assigned.
        if( oob )
        {            
            if( m_OOBSkybox != null )
            {
                RenderSettings.skybox = m_OOBSkybox;
                EnvironmentLighting envLighting = EnvironmentLighting.GetInstance();
                if( envLighting )
                    envLighting.OOBEnabled(true);
            }
            m_cameraTinter.SetTintColor(m_worldTintWhenInOOB);
        }
        else
        {
            if( m_regularSkybox != null )
            {
                RenderSettings.skybox = m_regularSkybox;
            }
            m_cameraTinter.SetTintColor(Color.white);
            
            // Leaving OOB always notifies the environment lighting, whether or not a regular
            // skybox was saved.
            EnvironmentLighting envLighting = EnvironmentLighting.GetInstance();
            if (envLighting)
                envLighting.OOBEnabled(false);
        }
    }
    //===========================
    // debug
    //===========================
    private const int MAX_DEBUG_BOXES = 10;
    private Material m_lineMaterial;
    private DebugBox[] m_debugBoxes;
    private int m_currentBox;
    private int m_boxesToDraw;
    private bool m_doPostFx;
    private PostFXCameraRenderer m_PostFXRenderer;

    public void DrawBox(float x0, float y0, float x1, float y1, Color boxColor)
    {
        // At most MAX_DEBUG_BOXES boxes per frame; extra calls log an error and are dropped.
        if (m_currentBox < MAX_DEBUG_BOXES)
        {
            // x1 and y1 fill Rect's width and height slots.
            m_debugBoxes[m_currentBox].screenRect = new Rect(x0, y0, x1, y1);
            m_debugBoxes[m_currentBox].boxColor = boxColor;
            m_currentBox++;
        }
        else
        {
            Debug.LogError("Out of debug boxes!  Increase the size of MAX_DEBUG_BOXES");
        }
    }   
    /// <summary>
    /// Full path: downsample to the quarter target, then either the OOB accumulate-and-blend pass
    /// or the material's normal passes into dest.
    /// </summary>
    void DoPostFX_PC(RenderTexture source, RenderTexture dest, Material material)
    {
        Vector3 vel = Vector3.Normalize(m_cameraVelocity);
        float p = Vector3.Dot(transform.forward, vel);
        // The motion blur amount ramps between speeds 25 and 40 and is scaled by how closely the
        // camera faces its direction of travel. Example: speed 32.5 straight ahead gives 0.5*1 =
        // 0.5, while moving backward gives 0. A zero velocity normalizes to zero, so the amount is
        // 0.
        float amt = OOB.Smoothstep(25, 40, m_cameraVelocity.magnitude) * Mathf.Max(0, p);
        float heatAmt = 0;

        // Skips nested calls and missing input before any render state is touched.
        if (m_inRender) return;

        if (source == null) return;

        m_inRender = true;

        FxManager fxMgr = FxManager.GetInstance();
        if (fxMgr != null)
        {
            // Heat distortion stays 0 when no FxManager exists.
            heatAmt = fxMgr.GetHeatAmount();
        }
    
        // Do the blur pass first
        RenderTexture.active = m_quarterRT;
        // Downsamples the source into the quarter target; both branches below read it as the blur
        // texture.
        m_quarterMaterial.SetTexture("_MainTex", source);
        m_quarterMaterial.SetVector("_TexelSize", m_texelSize);
        GL.PushMatrix();
        GL.LoadOrtho();
        m_quarterMaterial.SetPass(0);
        ImageEffectsPostFx.DrawQuad();
        GL.PopMatrix();

        if( m_OOBActive )
        {
            float accumAlpha = m_accumulationAlpha;
            Color addColor = Color.black;
            // On the first OOB frame, alpha 1 replaces the stale accumulation contents, and the
            // flash timer starts.
            if( m_OOBFirstFrame )
            {
                accumAlpha = 1.0f;
                m_OOBStartTime = Time.time;
            }

            //Accum the blur
            RenderTexture.active = m_accumRT;
            m_accumMaterial.SetTexture("_MainTex", m_quarterRT);
            m_accumMaterial.SetVector("_TexelSize", m_quarterTexelSize);
            m_accumMaterial.SetFloat("_Alpha", accumAlpha);
            GL.PushMatrix();
            GL.LoadOrtho();
            m_accumMaterial.SetPass(0);
            ImageEffectsPostFx.DrawQuad();
            GL.PopMatrix();

            float flashDuration = 0.25f;
            // The flash starts white and eases to black over 0.25 s; halfway through (0.125 s) it
            // is mid gray.
            float flashAlpha = OOB.Smoothstep( m_OOBStartTime, m_OOBStartTime + flashDuration, Time.time );
            addColor = Color.Lerp(Color.white, Color.black, flashAlpha );
            //Blend the sharp, blured, with the blur accum buffer to add aliasing around edges

            RenderTexture.active = dest;
            m_OOBMaterial.SetTexture("_MainTex", source);
            m_OOBMaterial.SetTexture("_BlurTex", m_quarterRT);
            m_OOBMaterial.SetTexture("_VignetteTex", m_vignetteTexture);
            m_OOBMaterial.SetVector("_VignetteParms", m_vignetteParms);
            m_OOBMaterial.SetTexture("_AccumTex", m_accumRT);
            m_OOBMaterial.SetFloat("_BlurAmount", amt);
            m_OOBMaterial.SetVector("_BloomParms", m_bloomParms );
            m_OOBMaterial.SetColor("_AddColor", addColor);
            GL.PushMatrix();
            GL.LoadOrtho();
            m_OOBMaterial.SetPass(0);
            ImageEffectsPostFx.DrawQuad();
            GL.PopMatrix();
        }
        else
        {
            // Then combine it with the main pass color
            RenderTexture.active = dest;
            material.SetTexture("_MainTex", source);
            material.SetTexture("_BlurTex", m_quarterRT);
            material.SetTexture("_VignetteTex", m_vignetteTexture);
            material.SetVector("_VignetteParms", m_vignetteParms);
            material.SetTexture("_DistortionTex", m_distortionTexture);
            material.SetFloat("_BlurAmount", amt);
            material.SetFloat("_HeatAmount", heatAmt);
            material.SetColor("_ChargeColor", m_chargeColor );
            GL.PushMatrix();
            GL.LoadOrtho();

            // Draws every pass of the material in order, each as a full-screen quad.
            for( int passCount = 0; passCount < material.passCount; passCount++ )
            {
                material.SetPass( passCount );
                ImageEffectsPostFx.DrawQuad();
            }

            GL.PopMatrix();
        }

        // Cleared only after a PC render; the other path leaves the flag set.
        m_OOBFirstFrame = false;

        m_inRender = false;
    }

    //Test of IPad 1 scheme
    void DoPostFX_iPad1(RenderTexture source, RenderTexture dest, Material material)
    {
    }

    void DoPostFX_iPad4(RenderTexture source, RenderTexture dest, Material material)
    {
        Vector3 vel = Vector3.Normalize(m_cameraVelocity);
        float p = Vector3.Dot(transform.forward, vel);
        // The lighter path has no downsample, heat or charge pulse, and its blur ramps from speed
        // 20 instead of 25.
        float amt = OOB.Smoothstep(20, 40, m_cameraVelocity.magnitude) * Mathf.Max(0, p);

        RenderTexture.active = dest;
        material.SetTexture("_MainTex", source);
        material.SetTexture("_VignetteTex", m_vignetteTexture);
        material.SetVector("_VignetteParms", m_vignetteParms);
        material.SetFloat("_BlurAmount", amt);
        GL.PushMatrix();
        GL.LoadOrtho();

        for (int passCount = 0; passCount < material.passCount; passCount++)
        {
            material.SetPass(passCount);
            ImageEffectsPostFx.DrawQuad();
        }

        GL.PopMatrix();
    }  


    public void RenderCallback(RenderTexture source, RenderTexture dest, Material material)
    {
        // Tiers Q0 to Q4 take the lighter path, and only when m_doPostFx is set. Q5 and any
        // unlisted tier take the PC path unconditionally.
        switch (m_deviceGfxPerformance)
        {
            case OOB.DeviceGfxPerformance.Q0_Low_NonRetina:
            case OOB.DeviceGfxPerformance.Q1_Medium_NonRetina:
            case OOB.DeviceGfxPerformance.Q2_Medium_Retina:
                {
                    if (m_doPostFx)
                        DoPostFX_iPad4(source, dest, material);
                    break;
                }
            case OOB.DeviceGfxPerformance.Q3_High_Retina:
            case OOB.DeviceGfxPerformance.Q4_High_NonRetina:
                {
                    if (m_doPostFx)
                        DoPostFX_iPad4(source,dest,material);
                    break;
                }
            case OOB.DeviceGfxPerformance.Q5_PC:
            default:
                {
                    DoPostFX_PC(source, dest, material);
                    break;
                }
        }
    }
}
