// Stand-in for the rest of Unity's runtime API (UnityEngine) that the scripts call: cameras, meshes
// and physics raycasts, resources, JSON, input, screen, application, logging, and GL drawing, which
// only counts what would be drawn. Also UnityEngine.Rendering, Networking, SceneManagement and
// Scripting.
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
    }

    public class TextAsset : Object
    {
        public string text { get; }
        public TextAsset(string text) { this.text = text; }
    }

    public static class Resources
    {
        /// <summary>Reads Resources/PATH.json, .xml or .txt as a TextAsset and .png as a Texture2D,
        /// beside the running program; null when absent.</summary>
        public static T Load<T>(string path) where T : Object
        {
            var root = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            var file = new[] { ".json", ".xml", ".txt", ".png" }.Select(e => root + e).FirstOrDefault(File.Exists);
            if (file == null) return null;
            Object asset;
            if (file.EndsWith(".png"))
            {
                var b = File.ReadAllBytes(file);
                int Big(int at) => b[at] << 24 | b[at + 1] << 16 | b[at + 2] << 8 | b[at + 3];
                // The texture gets only a width and height and keeps no pixels, unlike a Unity
                // texture asset.
                asset = new Texture2D(Big(16), Big(20));
            }
            else asset = new TextAsset(File.ReadAllText(file));
            asset.name = Path.GetFileName(path);
            return asset as T;
        }
    }

    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
    }

    public class Shader : Object
    {
        /// <summary>
        /// Always gives a shader, whereas Unity's Shader.Find gives null for an unknown name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        public Shader shader;
        public Material(Shader shader) { this.shader = shader; }
        /// <summary>
        /// SetInt is ignored here, and SetPass always reports success.
        /// </summary>
        public void SetInt(string name, int value) { }
        public bool SetPass(int pass) => true;
    }

    /// <summary>Draws nothing: counts the strips, lines and vertices of the current frame.</summary>
    public static class GL
    {
        public const int LINES = 1, LINE_STRIP = 2;
        internal static int strips, lines, vertices;
        static int mode, lineVertices;
        internal static void Reset() { strips = lines = vertices = lineVertices = 0; }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
        public static void MultMatrix(Matrix4x4 m) { }
        public static void Color(Color c) { }
        public static void Begin(int mode)
        {
            GL.mode = mode;
            if (mode == LINE_STRIP) strips++;
        }
        public static void End() { }
        public static void Vertex3(float x, float y, float z)
        {
            vertices++;
            if (mode == LINES && ++lineVertices % 2 == 0) lines++;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices = new Vector3[0];
        public int[] triangles = new int[0];
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
        public Mesh sharedMesh { get => mesh; set => mesh = value; }
    }

    public class MeshCollider : Component
    {
        public Mesh sharedMesh;
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Transform transform;
    }

    public static class Physics
    {
        /// <summary>The nearest hit on the triangles of the active mesh colliders, in world space.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = default;
            float best = float.MaxValue;
            foreach (var mc in Engine.Active<MeshCollider>().Where(c => c.sharedMesh != null))
            {
                var m = mc.transform.localToWorldMatrix;
                var v = mc.sharedMesh.vertices.Select(m.MultiplyPoint).ToArray();
                var tri = mc.sharedMesh.triangles;
                for (int i = 0; i + 2 < tri.Length; i += 3)
                {
                    Vector3 a = v[tri[i]], e1 = v[tri[i + 1]] - a, e2 = v[tri[i + 2]] - a;
                    var p = Vector3.Cross(ray.direction, e2);
                    var det = Vector3.Dot(e1, p);
                    // Both faces of a triangle are hit here; by default Unity does not hit mesh
                    // colliders from behind, since Physics.queriesHitBackfaces is false.
                    if (Math.Abs(det) < 1e-12f) continue;
                    var s = ray.origin - a;
                    var u = Vector3.Dot(s, p) / det;
                    var q = Vector3.Cross(s, e1);
                    var w = Vector3.Dot(ray.direction, q) / det;
                    var t = Vector3.Dot(e2, q) / det;
                    if (u < 0 || w < 0 || u + w > 1 || t <= 0 || t >= best) continue;
                    best = t;
                    hitInfo = new RaycastHit { point = ray.GetPoint(t), normal = Vector3.Cross(e1, e2).normalized, distance = t, transform = mc.transform };
                }
            }
            return best < float.MaxValue;
        }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public RenderTexture targetTexture;
        /// <summary>
        /// Takes the first enabled active camera and ignores the MainCamera tag that Unity's
        /// Camera.main requires.
        /// </summary>
        public static Camera main => Engine.Active<Camera>().FirstOrDefault(c => c.enabled);
        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;

        /// <summary>A ray from the camera through a pixel, looking along the camera's +Z.</summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float w = pixelWidth, h = pixelHeight, tan = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            var d = new Vector3((pos.x / w * 2 - 1) * tan * w / h, (pos.y / h * 2 - 1) * tan, 1);
            return new Ray(transform.position, transform.rotation * d);
        }
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera;
    }

    public static class RectTransformUtility
    {
        /// <summary>For an overlay canvas (no camera) the screen point is a world point.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.worldToLocalMatrix.MultiplyPoint(screenPoint);
            return true;
        }
    }

    public static class Input
    {
        internal static bool[] buttons = new bool[3];
        public static Vector3 mousePosition { get; internal set; }
        public static Vector2 mouseScrollDelta => scrollDelta;
        internal static Vector2 scrollDelta;
        public static bool GetMouseButton(int button) => buttons[button];
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 96, whereas Unity reports the device's value.
        /// </summary>
        public static float dpi => 96;
        public static int width { get; private set; } = 1200;
        public static int height { get; private set; } = 700;
        public static void SetResolution(int width, int height, bool fullscreen) { Screen.width = width; Screen.height = height; }
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');
        /// <summary>
        /// In Unity this is a StreamingAssets folder inside the data folder; here it is the program
        /// folder itself.
        /// </summary>
        public static string streamingAssetsPath => dataPath;
        /// <summary>No browser here: prints the address.</summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public static class Time
    {
        public static int frameCount { get; internal set; }
        internal static double lastFrame;
    }

    public class AsyncOperation { }
}

namespace UnityEngine.Rendering
{
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum CullMode { Off = 0 }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data;
    }

    public class UnityWebRequest
    {
        string url;
        public DownloadHandler downloadHandler = new DownloadHandler();
        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        public AsyncOperation SendWebRequest()
        {
            // Blocks until the download ends and throws on failure, whereas Unity returns at once
            // and reports errors on the request.
            using (var http = new HttpClient()) downloadHandler.data = http.GetByteArrayAsync(url).Result;
            return new AsyncOperation();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager { }
}

namespace UnityEngine.Scripting
{
    public class PreserveAttribute : Attribute { }
}
