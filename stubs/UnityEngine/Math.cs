// Stand-in for the Unity engine: the value types, Mathf, Mesh, sprites, asset-bundle manifests,
// and the microphone as a device stand-in (a silent input whose position advances with time).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Mathf
    {
        public static float Cos(float f) { return (float)Math.Cos(f); }
        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Sqrt(float f) { return (float)Math.Sqrt(f); }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
        public static float Round(float f) { return (float)Math.Round(f); }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static float Abs(float f) { return Math.Abs(f); }
        public static int Abs(int value) { return Math.Abs(value); }
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static float Clamp(float value, float min, float max) { return value < min ? min : value > max ? max : value; }
        public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
    }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }

        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0f); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }

        public Vector3 normalized
        {
            get
            {
                float length = Mathf.Sqrt(x * x + y * y + z * z);
                return length > 1e-5f ? this * (1f / length) : zero;
            }
        }

        public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
        public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
    }

    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Vector4 zero { get { return new Vector4(0f, 0f, 0f, 0f); } }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1f) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static implicit operator Color32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        private static byte ToByte(float f) { return (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f); }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public float xMin { get { return x; } }
        public float yMin { get { return y; } }
        public float xMax { get { return x + width; } }
        public float yMax { get { return y + height; } }
    }

    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector2 uv0;
    }

    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private int[] m_Triangles = new int[0];

        public Vector3[] vertices
        {
            get { return (Vector3[])m_Vertices.Clone(); }
            set { m_Vertices = (Vector3[])value.Clone(); }
        }

        // As in Unity, indices past the vertex count are refused with an error.
        public int[] triangles
        {
            get { return (int[])m_Triangles.Clone(); }
            set
            {
                if (value.Length % 3 != 0 || Array.Exists(value, i => i < 0 || i >= m_Vertices.Length))
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return;
                }
                m_Triangles = (int[])value.Clone();
            }
        }

        /// <summary>
        /// Any length is stored here and the same array is handed back, whereas Unity refuses uv or
        /// colors32 arrays whose length differs from the vertex count and copies arrays in and out.
        /// </summary>
        public Vector2[] uv { get; set; } = new Vector2[0];
        public Color32[] colors32 { get; set; } = new Color32[0];
        /// <summary>
        /// Normals and tangents can only be filled by the Recalculate methods here; Unity also lets
        /// them be assigned.
        /// </summary>
        public Vector3[] normals { get; private set; } = new Vector3[0];
        public Vector4[] tangents { get; private set; } = new Vector4[0];

        public void RecalculateNormals()
        {
            var sum = new Vector3[m_Vertices.Length];
            ForEachTriangle((a, b, c) =>
            {
                Vector3 n = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                sum[a] += n;
                sum[b] += n;
                sum[c] += n;
            });
            normals = Array.ConvertAll(sum, n => n.normalized);
        }

        // Tangents follow the uv's u direction across each triangle, made orthogonal to the normal.
        public void RecalculateTangents()
        {
            var sum = new Vector3[m_Vertices.Length];
            var tex = uv.Length == m_Vertices.Length ? uv : new Vector2[m_Vertices.Length];
            ForEachTriangle((a, b, c) =>
            {
                Vector3 e1 = m_Vertices[b] - m_Vertices[a], e2 = m_Vertices[c] - m_Vertices[a];
                Vector2 t1 = tex[b] - tex[a], t2 = tex[c] - tex[a];
                float det = t1.x * t2.y - t2.x * t1.y;
                Vector3 dir = (e1 * t2.y - e2 * t1.y) * (Math.Abs(det) > 1e-9f ? 1f / det : 0f);
                sum[a] += dir;
                sum[b] += dir;
                sum[c] += dir;
            });
            tangents = new Vector4[m_Vertices.Length];
            for (int i = 0; i < sum.Length; i++)
            {
                Vector3 n = i < normals.Length ? normals[i] : Vector3.zero;
                Vector3 t = (sum[i] - n * Vector3.Dot(n, sum[i])).normalized;
                // w is always 1 here; Unity sets it to 1 or -1 by the handedness of the uv
                // mapping.
                tangents[i] = new Vector4(t.x, t.y, t.z, 1f);
            }
        }

        private void ForEachTriangle(Action<int, int, int> action)
        {
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                action(m_Triangles[i], m_Triangles[i + 1], m_Triangles[i + 2]);
            }
        }
    }

    // No texture is loaded: a sprite is its rectangle on a texture of the given size.
    public class Sprite : Object
    {
        public Sprite(Rect textureRect, Vector2 textureSize)
        {
            this.textureRect = textureRect;
            this.textureSize = textureSize;
        }

        public Rect textureRect { get; private set; }
        public Vector2 textureSize { get; private set; }
    }

    public class AssetBundleManifest : Object
    {
        private readonly Dictionary<string, string[]> m_Dependencies;

        public AssetBundleManifest(Dictionary<string, string[]> bundleDependencies)
        {
            m_Dependencies = bundleDependencies;
        }

        public string[] GetAllAssetBundles()
        {
            return new List<string>(m_Dependencies.Keys).ToArray();
        }

        // Direct and indirect dependencies, as Unity gives them.
        public string[] GetAllDependencies(string assetBundleName)
        {
            var all = new List<string>();
            var pending = new Queue<string>(new[] { assetBundleName });
            while (pending.Count > 0)
            {
                if (!m_Dependencies.TryGetValue(pending.Dequeue(), out string[] direct))
                {
                    continue;
                }
                foreach (string dependency in direct)
                {
                    if (dependency != assetBundleName && !all.Contains(dependency))
                    {
                        all.Add(dependency);
                        pending.Enqueue(dependency);
                    }
                }
            }
            return all.ToArray();
        }
    }

    public sealed class AudioClip : Object
    {
        internal float[] m_Data;

        public int samples { get { return m_Data.Length / channels; } }
        public int channels { get; internal set; }
        public int frequency { get; internal set; }

        public bool GetData(float[] data, int offsetSamples)
        {
            for (int i = 0; i < data.Length; i++)
            {
                data[i] = m_Data[(offsetSamples * channels + i) % m_Data.Length];
            }
            return true;
        }
    }

    // Device stand-in: the default input records silence, and its position advances with engine time.
    public static class Microphone
    {
        private static AudioClip s_Clip;
        private static float s_StartTime;
        private static bool s_Loop;

        /// <summary>
        /// deviceName is ignored: every name, null included, gives the one silent input, and a
        /// second Start replaces the first recording for all names, whereas Unity records from the
        /// named device.
        /// </summary>
        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            s_Clip = new AudioClip { channels = 1, frequency = frequency, m_Data = new float[lengthSec * frequency] };
            s_StartTime = Time.time;
            s_Loop = loop;
            return s_Clip;
        }

        public static void End(string deviceName)
        {
            s_Clip = null;
        }

        public static bool IsRecording(string deviceName)
        {
            return s_Clip != null && (s_Loop || GetElapsedSamples() < s_Clip.samples);
        }

        public static int GetPosition(string deviceName)
        {
            if (s_Clip == null)
            {
                return 0;
            }
            long elapsed = GetElapsedSamples();
            return s_Loop ? (int)(elapsed % s_Clip.samples) : (int)Math.Min(elapsed, s_Clip.samples);
        }

        private static long GetElapsedSamples()
        {
            return (long)((Time.time - s_StartTime) * s_Clip.frequency);
        }
    }
}

namespace UnityEngine.Sprites
{
    public static class DataUtility
    {
        public static Vector4 GetOuterUV(Sprite sprite)
        {
            Rect r = sprite.textureRect;
            Vector2 size = sprite.textureSize;
            return new Vector4(r.xMin / size.x, r.yMin / size.y, r.xMax / size.x, r.yMax / size.y);
        }
    }
}
