// Stand-in for Unity's UnityEngine.Camera and Skybox (engine stand-in): keeps values, renders nothing; screen/viewport/world conversions are real maths from the transform and the projection values.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2 }

    public class Camera : Behaviour
    {
        private float m_Aspect = -1f;

        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float depth;
        public int cullingMask = -1;
        public int eventMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;
        public Rect rect = new Rect(0, 0, 1, 1);
        public DepthTextureMode depthTextureMode;
        public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
        public float[] layerCullDistances = new float[32];
        public bool layerCullSpherical;
        public bool useOcclusionCulling = true;
        public bool hdr;
        private Shader m_ReplacementShader;
        private string m_ReplacementTag;

        private static List<Camera> Live()
        {
            List<Camera> r = new List<Camera>();
            foreach (Object o in FindObjectsOfType(typeof(Camera)))
            {
                Camera c = o as Camera;
                if (c != null && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy) r.Add(c);
            }
            r.Sort((a, b) => a.depth.CompareTo(b.depth));
            return r;
        }

        public static Camera main
        {
            get
            {
                foreach (Camera c in Live()) if (c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }
        public static Camera mainCamera { get { return main; } }
        public static Camera current { get; private set; }
        public static Camera[] allCameras { get { return Live().ToArray(); } }
        public static int allCamerasCount { get { return Live().Count; } }

        public Rect pixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
            set
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                if (w > 0 && h > 0) rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
            }
        }
        public float pixelWidth { get { return pixelRect.width; } }
        public float pixelHeight { get { return pixelRect.height; } }
        public float aspect
        {
            get { if (m_Aspect > 0f) return m_Aspect; Rect p = pixelRect; return p.height > 0f ? p.width / p.height : 1f; }
            set { m_Aspect = value; }
        }
        public void ResetAspect() { m_Aspect = -1f; }

        /// <summary>
        /// Always zero in this stub, whereas Unity reports how fast the camera moves.
        /// </summary>
        public Vector3 velocity { get { return Vector3.zero; } }

        // Camera-local point (x right, y up, z forward) <-> viewport point (0..1, z = distance along forward).
        private Vector3 LocalToViewport(Vector3 l)
        {
            float hx, hy;
            if (orthographic) { hy = orthographicSize; hx = hy * aspect; }
            else
            {
                float t = (float)System.Math.Tan(fieldOfView * 0.5f * System.Math.PI / 180.0) * l.z;
                if (Mathf.Abs(t) < 1e-6f) t = t < 0 ? -1e-6f : 1e-6f;
                hy = t; hx = t * aspect;
            }
            return new Vector3((l.x / hx + 1f) * 0.5f, (l.y / hy + 1f) * 0.5f, l.z);
        }
        private Vector3 ViewportToLocal(Vector3 v)
        {
            float hx, hy;
            if (orthographic) { hy = orthographicSize; hx = hy * aspect; }
            else { hy = (float)System.Math.Tan(fieldOfView * 0.5f * System.Math.PI / 180.0) * v.z; hx = hy * aspect; }
            return new Vector3((v.x * 2f - 1f) * hx, (v.y * 2f - 1f) * hy, v.z);
        }
        private Vector3 WorldToLocal(Vector3 p) { return Quaternion.Inverse(transform.rotation) * (p - transform.position); }
        private Vector3 LocalToWorld(Vector3 l) { return transform.position + transform.rotation * l; }

        public Vector3 ViewportToScreenPoint(Vector3 p) { Rect r = pixelRect; return new Vector3(r.x + p.x * r.width, r.y + p.y * r.height, p.z); }
        public Vector3 ScreenToViewportPoint(Vector3 p)
        {
            Rect r = pixelRect;
            return new Vector3(r.width != 0 ? (p.x - r.x) / r.width : 0f, r.height != 0 ? (p.y - r.y) / r.height : 0f, p.z);
        }
        public Vector3 WorldToViewportPoint(Vector3 position) { return LocalToViewport(WorldToLocal(position)); }
        public Vector3 ViewportToWorldPoint(Vector3 position) { return LocalToWorld(ViewportToLocal(position)); }
        public Vector3 WorldToScreenPoint(Vector3 position) { return ViewportToScreenPoint(WorldToViewportPoint(position)); }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return ViewportToWorldPoint(ScreenToViewportPoint(position)); }
        public Ray ViewportPointToRay(Vector3 position)
        {
            if (orthographic)
            {
                Vector3 o = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
                return new Ray(o, transform.rotation * Vector3.forward);
            }
            Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, 1f));
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(near, (far - transform.position).normalized);
        }
        public Ray ScreenPointToRay(Vector3 position) { return ViewportPointToRay(ScreenToViewportPoint(position)); }

        /// <summary>
        /// Draws nothing, unlike Unity. current is set and restored straight away, so outside this
        /// call it stays null.
        /// </summary>
        public void Render() { Camera prev = current; current = this; current = prev; }
        public void RenderWithShader(Shader shader, string replacementTag) { }
        /// <summary>
        /// Renders nothing and reports success, leaving the cubemap unchanged.
        /// </summary>
        public bool RenderToCubemap(Cubemap cubemap) { return true; }
        public bool RenderToCubemap(Cubemap cubemap, int faceMask) { return true; }
        public bool RenderToCubemap(RenderTexture cubemap) { return true; }
        public bool RenderToCubemap(RenderTexture cubemap, int faceMask) { return true; }
        /// <summary>
        /// The shader is only stored, because nothing is rendered with it.
        /// </summary>
        public void SetReplacementShader(Shader shader, string replacementTag) { m_ReplacementShader = shader; m_ReplacementTag = replacementTag; }
        public void ResetReplacementShader() { m_ReplacementShader = null; m_ReplacementTag = null; }
        public void ResetProjectionMatrix() { }
        public void ResetWorldToCameraMatrix() { }
        /// <summary>
        /// Unity copies all camera settings. This stub leaves out eventMask, useOcclusionCulling,
        /// hdr, layerCullSpherical and the replacement shader, and copies only the position and
        /// rotation of the transform.
        /// </summary>
        public void CopyFrom(Camera other)
        {
            if (other == null) return;
            fieldOfView = other.fieldOfView; nearClipPlane = other.nearClipPlane; farClipPlane = other.farClipPlane;
            orthographic = other.orthographic; orthographicSize = other.orthographicSize; depth = other.depth;
            cullingMask = other.cullingMask; clearFlags = other.clearFlags; backgroundColor = other.backgroundColor;
            targetTexture = other.targetTexture; rect = other.rect; depthTextureMode = other.depthTextureMode;
            renderingPath = other.renderingPath; m_Aspect = other.m_Aspect;
            layerCullDistances = (float[])other.layerCullDistances.Clone();
            transform.position = other.transform.position; transform.rotation = other.transform.rotation;
        }
    }

    public class Skybox : Behaviour
    {
        public Material material;
    }
}
