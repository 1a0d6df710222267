// Stand-in for Unity's rendering assets and statics (Texture, Texture2D, RenderTexture, Cubemap, Material, Shader, Mesh, Graphics, GL, RenderSettings, Profiler; engine stand-in): keeps values, draws nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Keeps textures, materials and meshes as plain in-memory data so pixel, property and triangle
    /// edits can be read back, while Graphics, GL, Blit and shader keywords do nothing and no GPU
    /// work happens.
    /// </summary>
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14 }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, DefaultHDR = 9 }
    public enum RenderTextureReadWrite { Default = 0, Linear = 1, sRGB = 2 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }
    public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
    public enum CubemapFace { PositiveX = 0, NegativeX = 1, PositiveY = 2, NegativeY = 3, PositiveZ = 4, NegativeZ = 5 }

    public class Texture : Object
    {
        protected int m_Width, m_Height;
        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public FilterMode filterMode = FilterMode.Bilinear;
        public TextureWrapMode wrapMode = TextureWrapMode.Repeat;
        public int anisoLevel = 1;
        public float mipMapBias;
    }

    public class Texture2D : Texture
    {
        private Color[] m_Pixels;
        private TextureFormat m_Format;
        private bool m_MipMap;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            m_Width = Math.Max(0, width); m_Height = Math.Max(0, height); m_Format = format; m_MipMap = mipmap;
            m_Pixels = new Color[m_Width * m_Height];
        }

        public TextureFormat format { get { return m_Format; } }
        public int mipmapCount { get { return m_MipMap ? 1 + (int)Math.Floor(Math.Log(Math.Max(1, Math.Max(m_Width, m_Height)), 2)) : 1; } }

        private int Index(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0) return -1;
            if (wrapMode == TextureWrapMode.Clamp) { x = Mathf.Clamp(x, 0, m_Width - 1); y = Mathf.Clamp(y, 0, m_Height - 1); }
            else { x = ((x % m_Width) + m_Width) % m_Width; y = ((y % m_Height) + m_Height) % m_Height; }
            return y * m_Width + x;
        }

        public Color GetPixel(int x, int y) { int i = Index(x, y); return i < 0 ? new Color(0, 0, 0, 0) : m_Pixels[i]; }
        public void SetPixel(int x, int y, Color color) { int i = Index(x, y); if (i >= 0) m_Pixels[i] = color; }
        /// <summary>
        /// Samples one texel, with no interpolation; Unity blends the four nearest texels.
        /// </summary>
        public Color GetPixelBilinear(float u, float v) { return GetPixel((int)(u * m_Width), (int)(v * m_Height)); }
        public Color[] GetPixels() { return (Color[])m_Pixels.Clone(); }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = GetPixel(x + i, y + j);
            return r;
        }
        public void SetPixels(Color[] colors) { if (colors != null) Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length)); }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++) for (int i = 0; i < blockWidth; i++) SetPixel(x + i, y + j, colors[j * blockWidth + i]);
        }
        public Color32[] GetPixels32()
        {
            Color32[] r = new Color32[m_Pixels.Length];
            for (int i = 0; i < r.Length; i++) r[i] = m_Pixels[i];
            return r;
        }
        public void SetPixels32(Color32[] colors)
        {
            if (colors == null) return;
            for (int i = 0; i < colors.Length && i < m_Pixels.Length; i++) m_Pixels[i] = colors[i];
        }
        /// <summary>
        /// Uploads nothing, since no GPU copy exists; pixel reads already see SetPixel changes.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int width, int height)
        {
            m_Width = Math.Max(0, width); m_Height = Math.Max(0, height); m_Pixels = new Color[m_Width * m_Height];
            return true;
        }
        public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) { m_Format = format; m_MipMap = hasMipMap; return Resize(width, height); }
        /// <summary>
        /// Leaves format and pixels unchanged; Unity converts the texture to a DXT format.
        /// </summary>
        public void Compress(bool highQuality) { }

        // Nothing is rendered, so what is read back is opaque black.
        public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, true); }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            int w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++) for (int i = 0; i < w; i++)
            {
                int x = destX + i, y = destY + j;
                if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = new Color(0, 0, 0, 1);
            }
        }

        // A minimal PNG: 8-bit RGBA, no filtering, zlib-compressed.
        public byte[] EncodeToPNG()
        {
            MemoryStream raw = new MemoryStream();
            for (int y = m_Height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < m_Width; x++)
                {
                    Color32 c = m_Pixels[y * m_Width + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
                }
            }
            MemoryStream z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) { raw.Position = 0; raw.CopyTo(zs); }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            byte[] ihdr = new byte[13];
            WriteBE(ihdr, 0, (uint)m_Width); WriteBE(ihdr, 4, (uint)m_Height);
            ihdr[8] = 8; ihdr[9] = 6; ihdr[10] = 0; ihdr[11] = 0; ihdr[12] = 0;
            WriteChunk(png, "IHDR", ihdr);
            WriteChunk(png, "IDAT", z.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        // Reads a PNG written by EncodeToPNG (8-bit RGB/RGBA, any filter); other data leaves the texture unchanged and returns false.
        public bool LoadImage(byte[] data)
        {
            try
            {
                if (data == null || data.Length < 8 || data[0] != 137 || data[1] != 80) return false;
                int pos = 8, w = 0, h = 0, colorType = 0; MemoryStream idat = new MemoryStream();
                while (pos + 8 <= data.Length)
                {
                    int len = (int)ReadBE(data, pos); string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                    if (type == "IHDR") { w = (int)ReadBE(data, pos + 8); h = (int)ReadBE(data, pos + 12); if (data[pos + 16] != 8) return false; colorType = data[pos + 17]; if (data[pos + 20] != 0) return false; }
                    else if (type == "IDAT") idat.Write(data, pos + 8, len);
                    else if (type == "IEND") break;
                    pos += 12 + len;
                }
                int bpp = colorType == 6 ? 4 : colorType == 2 ? 3 : 0;
                if (bpp == 0 || w <= 0 || h <= 0) return false;
                idat.Position = 0; MemoryStream raw = new MemoryStream();
                using (ZLibStream zs = new ZLibStream(idat, CompressionMode.Decompress)) zs.CopyTo(raw);
                byte[] r = raw.ToArray(); int stride = w * bpp; byte[] prev = new byte[stride], cur = new byte[stride];
                Resize(w, h);
                for (int row = 0; row < h; row++)
                {
                    int f = r[row * (stride + 1)];
                    Array.Copy(r, row * (stride + 1) + 1, cur, 0, stride);
                    for (int i = 0; i < stride; i++)
                    {
                        int a = i >= bpp ? cur[i - bpp] : 0, b = prev[i], c = i >= bpp ? prev[i - bpp] : 0, p;
                        if (f == 1) p = a; else if (f == 2) p = b; else if (f == 3) p = (a + b) / 2;
                        else if (f == 4) { int pa = Math.Abs(b - c), pb = Math.Abs(a - c), pc = Math.Abs(a + b - 2 * c); p = (pa <= pb && pa <= pc) ? a : (pb <= pc ? b : c); }
                        else p = 0;
                        cur[i] = (byte)(cur[i] + p);
                    }
                    int y = h - 1 - row;
                    for (int x = 0; x < w; x++)
                        m_Pixels[y * w + x] = new Color32(cur[x * bpp], cur[x * bpp + 1], cur[x * bpp + 2], bpp == 4 ? cur[x * bpp + 3] : (byte)255);
                    byte[] t = prev; prev = cur; cur = t;
                }
                return true;
            }
            catch (Exception) { return false; }
        }

        private static void WriteBE(byte[] b, int o, uint v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
        private static uint ReadBE(byte[] b, int o) { return (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]); }
        private static void WriteChunk(Stream s, string type, byte[] body)
        {
            byte[] head = new byte[8]; WriteBE(head, 0, (uint)body.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8); s.Write(body, 0, body.Length);
            uint crc = 0xffffffffu;
            for (int i = 4; i < 8 + body.Length; i++)
            {
                crc ^= i < 8 ? head[i] : body[i - 8];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xedb88320u ^ (crc >> 1) : crc >> 1;
            }
            byte[] c = new byte[4]; WriteBE(c, 0, crc ^ 0xffffffffu); s.Write(c, 0, 4);
        }
    }

    public class Cubemap : Texture
    {
        public TextureFormat format;
        public Cubemap(int size, TextureFormat format, bool mipmap) { m_Width = m_Height = size; this.format = format; }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        private static readonly List<RenderTexture> s_Temporary = new List<RenderTexture>();
        private bool m_Created;
        public static RenderTexture active;
        public int depth;
        public RenderTextureFormat format;
        public bool isPowerOfTwo;
        public bool isCubemap;
        public bool useMipMap;
        public int antiAliasing = 1;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth, format, RenderTextureReadWrite.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
        {
            m_Width = width; m_Height = height; this.depth = depth; this.format = format;
        }

        /// <summary>
        /// Only sets a flag; no GPU surface is allocated as in Unity.
        /// </summary>
        public bool Create() { m_Created = true; return true; }
        public void Release() { m_Created = false; }
        public bool IsCreated() { return m_Created; }
        public void DiscardContents() { }
        public void MarkRestoreExpected() { }

        public static RenderTexture GetTemporary(int width, int height) { return GetTemporary(width, height, 0, RenderTextureFormat.Default); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) { return GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default); }
        /// <summary>
        /// Always builds a new texture; Unity hands back a released temporary of matching size and
        /// format when one exists.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            RenderTexture rt = new RenderTexture(width, height, depthBuffer, format);
            s_Temporary.Add(rt);
            return rt;
        }
        public static void ReleaseTemporary(RenderTexture temp) { s_Temporary.Remove(temp); if (temp != null) temp.Release(); }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();
        public static int globalMaximumLOD = int.MaxValue;
        public int maximumLOD = int.MaxValue;
        /// <summary>
        /// Always true; Unity reports whether the shader runs on the current hardware.
        /// </summary>
        public bool isSupported { get { return true; } }
        public int renderQueue = 2000;

        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader s;
            // An unknown name creates and caches a new shader, where Unity returns null.
            if (!s_Shaders.TryGetValue(name, out s) || s == null) { s = new Shader(); s.name = name; s_Shaders[name] = s; }
            return s;
        }
        public static int PropertyToID(string name) { return name == null ? 0 : name.GetHashCode(); }

        public static void SetGlobalColor(string propertyName, Color color) { s_Globals[propertyName] = color; }
        public static void SetGlobalVector(string propertyName, Vector4 vec) { s_Globals[propertyName] = vec; }
        public static void SetGlobalFloat(string propertyName, float value) { s_Globals[propertyName] = value; }
        public static void SetGlobalInt(string propertyName, int value) { s_Globals[propertyName] = (float)value; }
        public static void SetGlobalTexture(string propertyName, Texture tex) { s_Globals[propertyName] = tex; }
        public static void SetGlobalMatrix(string propertyName, Matrix4x4 mat) { s_Globals[propertyName] = mat; }
        public static void EnableKeyword(string keyword) { }
        public static void DisableKeyword(string keyword) { }
        public static void WarmupAllShaders() { }
    }

    public class Material : Object
    {
        private Shader m_Shader;
        private readonly Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, Vector4> m_Vectors = new Dictionary<string, Vector4>();
        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private readonly Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Vector2> m_Offsets = new Dictionary<string, Vector2>();
        private readonly Dictionary<string, Vector2> m_Scales = new Dictionary<string, Vector2>();
        private int m_RenderQueue = -1;

        /// <summary>
        /// The shader source in contents is ignored; Unity compiles it into the material's shader.
        /// </summary>
        public Material(string contents) { m_Shader = Shader.Find("Hidden/Material From String"); name = ""; }
        public Material(Shader shader) { m_Shader = shader; name = ""; }
        public Material(Material source) { m_Shader = source != null ? source.m_Shader : null; name = source != null ? (source.name ?? "") : ""; CopyPropertiesFromMaterial(source); if (source != null) m_RenderQueue = source.m_RenderQueue; }

        public Shader shader { get { return m_Shader; } set { m_Shader = value; } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
        public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }
        public int renderQueue { get { return m_RenderQueue >= 0 ? m_RenderQueue : (m_Shader != null ? m_Shader.renderQueue : 2000); } set { m_RenderQueue = value; } }
        /// <summary>
        /// Always 1; Unity reports the shader's pass count.
        /// </summary>
        public int passCount { get { return 1; } }

        public void SetColor(string propertyName, Color color) { m_Colors[propertyName] = color; m_Vectors[propertyName] = new Vector4(color.r, color.g, color.b, color.a); }
        public Color GetColor(string propertyName)
        {
            Color c; if (m_Colors.TryGetValue(propertyName, out c)) return c;
            Vector4 v; if (m_Vectors.TryGetValue(propertyName, out v)) return new Color(v.x, v.y, v.z, v.w);
            return Color.white;
        }
        public void SetVector(string propertyName, Vector4 vector) { m_Vectors[propertyName] = vector; m_Colors[propertyName] = new Color(vector.x, vector.y, vector.z, vector.w); }
        public Vector4 GetVector(string propertyName)
        {
            Vector4 v; if (m_Vectors.TryGetValue(propertyName, out v)) return v;
            return new Vector4(0, 0, 0, 0);
        }
        public void SetFloat(string propertyName, float value) { m_Floats[propertyName] = value; }
        public float GetFloat(string propertyName) { float f; return m_Floats.TryGetValue(propertyName, out f) ? f : 0f; }
        public void SetInt(string propertyName, int value) { m_Floats[propertyName] = value; }
        public int GetInt(string propertyName) { return (int)GetFloat(propertyName); }
        public void SetTexture(string propertyName, Texture texture) { m_Textures[propertyName] = texture; }
        public Texture GetTexture(string propertyName) { Texture t; return m_Textures.TryGetValue(propertyName, out t) ? t : null; }
        public void SetTextureOffset(string propertyName, Vector2 offset) { m_Offsets[propertyName] = offset; }
        public Vector2 GetTextureOffset(string propertyName) { Vector2 v; return m_Offsets.TryGetValue(propertyName, out v) ? v : new Vector2(0, 0); }
        public void SetTextureScale(string propertyName, Vector2 scale) { m_Scales[propertyName] = scale; }
        public Vector2 GetTextureScale(string propertyName) { Vector2 v; return m_Scales.TryGetValue(propertyName, out v) ? v : new Vector2(1, 1); }
        /// <summary>
        /// Ignored, so the matrix is not kept; Unity stores it on the material.
        /// </summary>
        public void SetMatrix(string propertyName, Matrix4x4 matrix) { }
        public bool HasProperty(string propertyName)
        {
            // Answers from properties already set plus _Color and _MainTex; Unity checks the
            // properties the shader declares.
            return m_Colors.ContainsKey(propertyName) || m_Vectors.ContainsKey(propertyName) || m_Floats.ContainsKey(propertyName)
                || m_Textures.ContainsKey(propertyName) || propertyName == "_Color" || propertyName == "_MainTex";
        }
        /// <summary>
        /// Always true and binds nothing; Unity activates the pass for GL drawing.
        /// </summary>
        public bool SetPass(int pass) { return true; }
        public void EnableKeyword(string keyword) { }
        public void DisableKeyword(string keyword) { }
        public void Lerp(Material start, Material end, float t)
        {
            foreach (KeyValuePair<string, Color> kv in start.m_Colors) SetColor(kv.Key, Color.Lerp(kv.Value, end.GetColor(kv.Key), t));
            foreach (KeyValuePair<string, float> kv in start.m_Floats) SetFloat(kv.Key, Mathf.Lerp(kv.Value, end.GetFloat(kv.Key), t));
        }
        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            foreach (KeyValuePair<string, Color> kv in mat.m_Colors) m_Colors[kv.Key] = kv.Value;
            foreach (KeyValuePair<string, Vector4> kv in mat.m_Vectors) m_Vectors[kv.Key] = kv.Value;
            foreach (KeyValuePair<string, float> kv in mat.m_Floats) m_Floats[kv.Key] = kv.Value;
            foreach (KeyValuePair<string, Texture> kv in mat.m_Textures) m_Textures[kv.Key] = kv.Value;
            foreach (KeyValuePair<string, Vector2> kv in mat.m_Offsets) m_Offsets[kv.Key] = kv.Value;
            foreach (KeyValuePair<string, Vector2> kv in mat.m_Scales) m_Scales[kv.Key] = kv.Value;
        }
    }

    public class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        public Vector3[] normals = new Vector3[0];
        public Vector4[] tangents = new Vector4[0];
        public Vector2[] uv = new Vector2[0];
        public Vector2[] uv2 = new Vector2[0];
        public Vector2[] uv1 { get { return uv2; } set { uv2 = value; } }
        public Color[] colors = new Color[0];
        /// <summary>
        /// colors and colors32 are separate arrays here; in Unity they set the same vertex colours,
        /// so writing one changes the other.
        /// </summary>
        public Color32[] colors32 = new Color32[0];
        public Bounds bounds;

        public Mesh() { name = ""; }

        public Vector3[] vertices { get { return (Vector3[])m_Vertices.Clone(); } set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; } }
        public int vertexCount { get { return m_Vertices.Length; } }
        public int[] triangles
        {
            get { List<int> all = new List<int>(); foreach (int[] t in m_SubMeshes) all.AddRange(t); return all.ToArray(); }
            set { m_SubMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] }; }
        }
        public int subMeshCount
        {
            get { return m_SubMeshes.Count; }
            set { while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]); while (m_SubMeshes.Count > value && m_SubMeshes.Count > 1) m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1); }
        }
        public int[] GetTriangles(int submesh) { return submesh >= 0 && submesh < m_SubMeshes.Count ? (int[])m_SubMeshes[submesh].Clone() : new int[0]; }
        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0) return;
            if (submesh >= m_SubMeshes.Count) subMeshCount = submesh + 1;
            m_SubMeshes[submesh] = triangles != null ? (int[])triangles.Clone() : new int[0];
        }
        public int[] GetIndices(int submesh) { return GetTriangles(submesh); }
        public void Clear() { Clear(true); }
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0]; m_SubMeshes = new List<int[]> { new int[0] };
            normals = new Vector3[0]; tangents = new Vector4[0]; uv = new Vector2[0]; uv2 = new Vector2[0]; colors = new Color[0]; colors32 = new Color32[0];
            bounds = new Bounds();
        }
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = new Bounds(); return; }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (Vector3 v in m_Vertices)
            {
                min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
                max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
            }
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }
        /// <summary>
        /// Only resizes the array, leaving zero normals; Unity computes them from the triangles.
        /// </summary>
        public void RecalculateNormals() { if (normals.Length != m_Vertices.Length) normals = new Vector3[m_Vertices.Length]; }
        public void Optimize() { }
        public void MarkDynamic() { }
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
        public static void Blit(Texture source, Material mat) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
        public static void DrawTexture(Rect screenRect, Texture texture) { }
        public static void DrawTexture(Rect screenRect, Texture texture, Material mat) { }
    }

    public static class GL
    {
        public const int TRIANGLES = 4, TRIANGLE_STRIP = 5, QUADS = 7, LINES = 1;
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void LoadOrtho() { }
        public static void LoadIdentity() { }
        public static void LoadPixelMatrix() { }
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Vertex(Vector3 v) { }
        public static void TexCoord2(float x, float y) { }
        public static void TexCoord(Vector3 v) { }
        public static void Color(Color c) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void Viewport(Rect pixelRect) { }
        public static void MultMatrix(Matrix4x4 mat) { }
    }

    public static class RenderSettings
    {
        public static bool fog;
        public static Color fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity = 0.01f;
        public static float fogStartDistance;
        public static float fogEndDistance = 300f;
        public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Material skybox;
        public static float haloStrength = 0.5f;
        public static float flareStrength = 1f;
    }

    public enum LightmapsMode { Single = 0, Dual = 1, Directional = 2 }
    public class LightmapData { public Texture2D lightmapFar; public Texture2D lightmapNear; }
    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps = new LightmapData[0];
        public static LightmapsMode lightmapsMode = LightmapsMode.Single;
    }

    public static class Profiler
    {
        public static bool enabled;
        /// <summary>
        /// Always 0; Unity reports the object's native memory use.
        /// </summary>
        public static int GetRuntimeMemorySize(Object o) { return 0; }
        public static void BeginSample(string name) { }
        public static void EndSample() { }
        public static uint usedHeapSize { get { return (uint)Math.Min(uint.MaxValue, GC.GetTotalMemory(false)); } }
    }
}
