// Stand-in for Unity's renderer components, lights and legacy particles (Renderer, MeshRenderer, SkinnedMeshRenderer, MeshFilter, LineRenderer, TrailRenderer, Projector, Light, LensFlare, LODGroup, ParticleEmitter/Animator/Renderer; engine stand-in): keeps values, draws nothing.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Stores renderer, light and particle settings without drawing; visibility checks are always
    /// false and particles are never emitted, unlike in Unity.
    /// </summary>
    public enum LightType { Spot = 0, Directional = 1, Point = 2, Area = 3 }
    public enum LightShadows { None = 0, Hard = 1, Soft = 2 }
    public enum LightRenderMode { Auto = 0, ForcePixel = 1, ForceVertex = 2 }

    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[0];
        private bool m_Instanced;
        public bool enabled = true;
        public bool castShadows = true;
        public bool receiveShadows = true;
        public bool useLightProbes;
        public Transform lightProbeAnchor;
        public int lightmapIndex = -1;
        public Vector4 lightmapTilingOffset = new Vector4(1, 1, 0, 0);
        public int sortingOrder;

        /// <summary>
        /// Always false; Unity reports true while any camera sees the renderer.
        /// </summary>
        public bool isVisible { get { return false; } }
        public bool isPartOfStaticBatch { get { return false; } }

        public virtual Bounds bounds
        {
            get
            {
                MeshFilter mf = GetComponent(typeof(MeshFilter)) as MeshFilter;
                if (mf != null && mf.sharedMesh != null)
                {
                    Bounds b = mf.sharedMesh.bounds;
                    // Moves the mesh centre into world space but keeps its local size, ignoring
                    // scale and rotation, where Unity gives the world-space box.
                    return new Bounds(transform.TransformPoint(b.center), b.size);
                }
                return new Bounds(transform.position, Vector3.zero);
            }
        }

        // Unity hands each renderer its own copies on first use of material/materials.
        private void Instance()
        {
            if (m_Instanced) return;
            m_Instanced = true;
            Material[] copies = new Material[Math.Max(1, m_Materials.Length)];
            for (int i = 0; i < copies.Length; i++)
                copies[i] = i < m_Materials.Length && m_Materials[i] != null ? new Material(m_Materials[i]) : new Material(Shader.Find("Diffuse"));
            foreach (Material m in copies) if (!m.name.EndsWith(" (Instance)")) m.name = m.name + " (Instance)";
            m_Materials = copies;
        }

        public Material sharedMaterial
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        public Material[] sharedMaterials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        }
        public Material material
        {
            get { Instance(); return m_Materials[0]; }
            set { sharedMaterial = value; m_Instanced = true; }
        }
        public Material[] materials
        {
            get { Instance(); return (Material[])m_Materials.Clone(); }
            set { sharedMaterials = value; m_Instanced = true; }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public bool updateWhenOffscreen;
        public Bounds localBounds;
    }

    public class MeshFilter : Component
    {
        private Mesh m_Mesh;
        private bool m_Instanced;
        public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; m_Instanced = false; } }
        public Mesh mesh
        {
            get
            {
                if (m_Mesh == null) { m_Mesh = new Mesh(); m_Instanced = true; }
                else if (!m_Instanced) { m_Mesh = CopyMesh(m_Mesh); m_Instanced = true; }
                return m_Mesh;
            }
            set { m_Mesh = value; m_Instanced = true; }
        }
        private static Mesh CopyMesh(Mesh s)
        {
            Mesh m = new Mesh();
            m.name = s.name + " Instance";
            m.vertices = s.vertices; m.normals = s.normals; m.tangents = s.tangents; m.uv = s.uv; m.uv2 = s.uv2; m.colors = s.colors;
            m.subMeshCount = s.subMeshCount;
            for (int i = 0; i < s.subMeshCount; i++) m.SetTriangles(s.GetTriangles(i), i);
            m.bounds = s.bounds;
            return m;
        }
    }

    public class LineRenderer : Renderer
    {
        private Vector3[] m_Positions = new Vector3[0];
        public bool useWorldSpace = true;
        public float startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;
        public void SetVertexCount(int count) { Array.Resize(ref m_Positions, Math.Max(0, count)); }
        public void SetPosition(int index, Vector3 position) { if (index >= 0 && index < m_Positions.Length) m_Positions[index] = position; }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
        public float startWidth = 1f, endWidth = 1f;
        public bool autodestruct;
        public float minVertexDistance = 0.1f;
    }

    public class Projector : Behaviour
    {
        public Material material;
        public float nearClipPlane = 0.1f, farClipPlane = 100f;
        public float fieldOfView = 60f, aspectRatio = 1f;
        public bool orthographic;
        public float orthographicSize = 10f;
        public int ignoreLayers;
    }

    public class Flare : Object { }

    public class LensFlare : Behaviour
    {
        public Flare flare;
        public float brightness = 1f;
        public Color color = Color.white;
    }

    public class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public float spotAngle = 30f;
        public LightShadows shadows = LightShadows.None;
        public float shadowStrength = 1f;
        public float shadowBias = 0.05f;
        public float shadowSoftness = 4f;
        public float shadowSoftnessFade = 1f;
        public int cullingMask = -1;
        public Texture cookie;
        public float cookieSize = 10f;
        public Flare flare;
        public LightRenderMode renderMode = LightRenderMode.Auto;
        public bool alreadyLightmapped;
        public Vector2 areaSize = new Vector2(1, 1);
    }

    public class LODGroup : Component
    {
        public bool enabled = true;
        /// <summary>
        /// Always 0; Unity reports the LOD levels set on the group.
        /// </summary>
        public int lodCount { get { return 0; } }
    }

    public struct Particle
    {
        public Vector3 position;
        public Vector3 velocity;
        public float energy;
        public float startEnergy;
        public float size;
        public float rotation;
        public float angularVelocity;
        public Color color;
    }

    public class ParticleEmitter : Component
    {
        private Particle[] m_Particles = new Particle[0];
        public bool enabled = true;
        public bool emit = true;
        public float minSize = 0.1f, maxSize = 0.1f;
        public float minEnergy = 3f, maxEnergy = 3f;
        public float minEmission = 50f, maxEmission = 50f;
        public Vector3 worldVelocity, localVelocity, rndVelocity;
        public float emitterVelocityScale = 0.05f;
        public float angularVelocity, rndAngularVelocity;
        public bool rndRotation;
        public bool useWorldSpace = true;

        public Particle[] particles
        {
            get { return (Particle[])m_Particles.Clone(); }
            set { m_Particles = value != null ? (Particle[])value.Clone() : new Particle[0]; }
        }
        public int particleCount { get { return m_Particles.Length; } }

        public void ClearParticles() { m_Particles = new Particle[0]; }
        /// <summary>
        /// Emit and Simulate add or advance no particles; Unity spawns and steps them, so
        /// particleCount changes only through particles or ClearParticles.
        /// </summary>
        public void Emit() { }
        public void Emit(int count) { }
        public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color) { }
        public void Emit(Vector3 pos, Vector3 velocity, float size, float energy, Color color, float rotation, float angularVelocity) { }
        public void Simulate(float deltaTime) { }
    }

    public class ParticleAnimator : Component
    {
        public bool doesAnimateColor = true;
        public Color[] colorAnimation = new Color[5];
        public Vector3 worldRotationAxis, localRotationAxis, rndForce, force;
        public float sizeGrow;
        public float damping = 1f;
        public bool autodestruct;
    }

    public enum ParticleRenderMode { Billboard = 0, Stretch = 3, SortedBillboard = 2, HorizontalBillboard = 4, VerticalBillboard = 5 }

    public class ParticleRenderer : Renderer
    {
        public ParticleRenderMode particleRenderMode = ParticleRenderMode.Billboard;
        public float lengthScale = 2f;
        public float velocityScale;
        public float cameraVelocityScale;
        public float maxParticleSize = 0.25f;
        public int uvAnimationXTile = 1, uvAnimationYTile = 1;
        public float uvAnimationCycles = 1f;
    }
}
