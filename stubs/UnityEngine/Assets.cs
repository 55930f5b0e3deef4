// Stand-in for UnityEngine (Unity engine): rendering, audio, animation, particles, physics, cameras,
// canvases and assets. They hold the values the game sets and draw or play nothing; WWW does a real GET.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Engine classes here keep the values the game sets and return them, reducing rendering, sound
    /// and animation to flags and dictionaries. Material and Animator turn names into ids through
    /// the one table in Shader, so a given name gets the same id from both.
    /// </summary>
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureFormat { ARGB32 = 5, RGBA32 = 4 }
    public enum WrapMode { Default = 0, Once = 1, Loop = 2 }
    public enum ParticleSystemShapeType { Sphere = 0, SkinnedMeshRenderer = 14 }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                int id;
                // Ids count up from 1 in the order names are first asked for, unlike Unity, where
                // Animator.StringToHash and Shader.PropertyToID give different numbers for a name.
                if (!ids.TryGetValue(name, out id)) ids[name] = id = ids.Count + 1;
                return id;
            }
        }
        /// <summary>
        /// Any name gives a new shader here, while Unity returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; }
    }

    public class Texture2D : Texture
    {
        byte[] data = new byte[0];
        internal Texture2D() { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }
        /// <summary>
        /// Returns the bytes last passed to LoadImage unchanged, and LoadImage neither decodes them
        /// nor sets width and height, unlike Unity, which encodes to PNG and resizes on load.
        /// </summary>
        public byte[] EncodeToPNG() { return data; }
        public bool LoadImage(byte[] bytes) { data = bytes; return true; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return new Sprite { texture = texture, rect = rect }; }
    }

    /// <summary>Holds the properties set on it by id (a name is turned into its id).</summary>
    public class Material : Object
    {
        readonly Dictionary<int, object> props = new Dictionary<int, object>();
        internal Material() { }
        public Material(Shader shader) { this.shader = shader; }
        public Shader shader { get; set; }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        T Get<T>(int id) { object v; return props.TryGetValue(id, out v) && v is T ? (T)v : default(T); }
        /// <summary>
        /// True only once the property has been set on this material, unlike Unity, which asks the
        /// shader.
        /// </summary>
        public bool HasProperty(int id) { return props.ContainsKey(id); }
        public bool HasProperty(string name) { return HasProperty(Shader.PropertyToID(name)); }
        public void SetColor(int id, Color c) { props[id] = c; }
        public void SetColor(string name, Color c) { SetColor(Shader.PropertyToID(name), c); }
        public Color GetColor(int id) { return Get<Color>(id); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public void SetFloat(int id, float v) { props[id] = v; }
        public void SetFloat(string name, float v) { SetFloat(Shader.PropertyToID(name), v); }
        public float GetFloat(int id) { return Get<float>(id); }
        public void SetInt(string name, int v) { SetFloat(name, v); }
        public void SetTexture(int id, Texture t) { props[id] = t; }
        public Texture GetTexture(int id) { return Get<Texture>(id); }
        public bool SetPass(int pass) { return true; }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int[] triangles { get; set; } = new int[0];
    }

    public class TextAsset : Object
    {
        public TextAsset() : this("") { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; private set; }
    }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class Renderer : Component
    {
        Material mat;
        public bool enabled { get; set; } = true;
        /// <summary>
        /// Material and sharedMaterial are one object here, unlike Unity, where reading material
        /// makes a per-renderer copy.
        /// </summary>
        public Material material { get { return mat ?? (mat = new Material()); } set { mat = value; } }
        public Material sharedMaterial { get { return material; } set { mat = value; } }
        public Material[] sharedMaterials { get { return new[] { material }; } set { mat = value.Length > 0 ? value[0] : null; } }
        public Material[] materials { get { return new[] { material }; } set { mat = value.Length > 0 ? value[0] : null; } }
        public string sortingLayerName { get; set; }
    }

    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class ParticleSystemRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] points = new Vector3[0];
        public bool useWorldSpace { get; set; }
        public int positionCount
        {
            get { return points.Length; }
            set { Array.Resize(ref points, value); }
        }
        public void SetPosition(int index, Vector3 position) { points[index] = position; }
        public Vector3 GetPosition(int index) { return points[index]; }
    }

    public class TrailRenderer : Renderer
    {
        public float widthMultiplier { get; set; } = 1f;
        public void Clear() { }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool detectCollisions { get; set; } = true;
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius) { }
    }

    /// <summary>Plays nothing; isPlaying follows Play/Stop.</summary>
    public class ParticleSystem : Component
    {
        float duration = 5f, startLifetime = 5f, simulationSpeed = 1f, startDelay, shapeRadius = 1f;
        bool playOnAwake = true, playing;
        ParticleSystemShapeType shapeType;
        SkinnedMeshRenderer shapeMesh;

        public bool isPlaying { get { return playing; } }
        public MainModule main { get { return new MainModule(this); } }
        public ShapeModule shape { get { return new ShapeModule(this); } }
        public void Play() { playing = true; }
        public void Play(bool withChildren) { playing = true; }
        public void Stop() { playing = false; }
        public void Stop(bool withChildren) { playing = false; }
        public void Clear() { }
        public void Clear(bool withChildren) { }
        public void Simulate(float t) { }

        public struct MinMaxCurve
        {
            public float constant;
            public MinMaxCurve(float constant) { this.constant = constant; }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get { return ps.duration; } set { ps.duration = value; } }
            public bool playOnAwake { get { return ps.playOnAwake; } set { ps.playOnAwake = value; } }
            public MinMaxCurve startLifetime { get { return ps.startLifetime; } set { ps.startLifetime = value.constant; } }
            public MinMaxCurve startDelay { get { return ps.startDelay; } set { ps.startDelay = value.constant; } }
            public float simulationSpeed { get { return ps.simulationSpeed; } set { ps.simulationSpeed = value; } }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public float radius { get { return ps.shapeRadius; } set { ps.shapeRadius = value; } }
            public ParticleSystemShapeType shapeType { get { return ps.shapeType; } set { ps.shapeType = value; } }
            public SkinnedMeshRenderer skinnedMeshRenderer { get { return ps.shapeMesh; } set { ps.shapeMesh = value; } }
        }
    }

    public class Camera : Behaviour
    {
        public float aspect { get; set; } = 9f / 16f;
        public int pixelWidth { get { return Screen.width; } }
        public int pixelHeight { get { return Screen.height; } }
        public Rect pixelRect { get { return new Rect(0, 0, pixelWidth, pixelHeight); } }
        /// <summary>
        /// Returns the point unchanged, while Unity projects it through the camera.
        /// </summary>
        public Vector3 WorldToScreenPoint(Vector3 p) { return p; }
        public Vector3 WorldToViewportPoint(Vector3 p) { return new Vector3(p.x / pixelWidth, p.y / pixelHeight, p.z); }
        /// <summary>The battle field lies on the ground (y = 0) under the camera: a screen point (x, y) is a straight-down ray onto the ground at (x, y).</summary>
        public Ray ScreenPointToRay(Vector3 p) { return new Ray(new Vector3(p.x, 100f, p.y), Vector3.down); }
    }

    public class Canvas : Behaviour
    {
        static Camera blankCamera;
        Camera cam;
        public static void ForceUpdateCanvases() { }
        public float scaleFactor { get; set; } = 1f;

        /// <summary>The scenes that set each canvas' camera are missing: unset, it is a blank placeholder camera.</summary>
        public Camera worldCamera
        {
            get { return cam ?? blankCamera ?? (blankCamera = (Camera)Cloning.Placeholder(typeof(Camera), "Canvas Camera")); }
            set { cam = value; }
        }
        public bool overrideSorting { get; set; }
        public string sortingLayerName { get; set; }
    }

    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            return cam != null ? (Vector2)cam.WorldToScreenPoint(worldPoint) : (Vector2)worldPoint;
        }

        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            // Always succeeds with the point copied, unlike Unity, which returns false when the
            // ray misses the rectangle's plane.
            worldPoint = screenPoint;
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }

    public static class GL
    {
        public const int TRIANGLES = 4;
        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex(Vector3 v) { }
        public static void Color(Color c) { }
        public static void LoadOrtho() { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
    }

    /// <summary>Holds parameter values and triggers; plays nothing.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<int, float> floats = new Dictionary<int, float>();
        public float speed { get; set; } = 1f;
        /// <summary>
        /// Always empty and triggers are dropped, unlike Unity, which lists the controller's
        /// parameters.
        /// </summary>
        public AnimatorControllerParameter[] parameters { get { return new AnimatorControllerParameter[0]; } }
        public static int StringToHash(string name) { return Shader.PropertyToID(name); }
        public void SetTrigger(int id) { }
        public void SetTrigger(string name) { }
        public void ResetTrigger(int id) { }
        public void SetBool(int id, bool value) { floats[id] = value ? 1f : 0f; }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetFloat(int id, float value) { floats[id] = value; }
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public float GetFloat(int id) { float v; return floats.TryGetValue(id, out v) ? v : 0f; }
    }

    public class AnimatorControllerParameter
    {
        public int nameHash { get; set; }
    }

    public class AnimationState
    {
        public float speed { get; set; } = 1f;
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public float length { get; set; }
        public float time { get; set; }
    }

    public class Animation : Behaviour
    {
        readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
        public AnimationState this[string name]
        {
            get
            {
                AnimationState s;
                // Any name gets a fresh state, unlike Unity, which gives null for an unknown clip.
                if (!states.TryGetValue(name, out s)) states[name] = s = new AnimationState();
                return s;
            }
        }
        public bool Play(string animation) { return true; }
        public void CrossFade(string animation, float fadeLength) { }
    }

    /// <summary>Plays nothing; isPlaying follows Play/Pause/Stop.</summary>
    public class AudioSource : Behaviour
    {
        bool playing;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public float spatialBlend { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float spread { get; set; }
        public Audio.AudioMixerGroup outputAudioMixerGroup { get; set; }
        public bool isPlaying { get { return playing; } }
        public void Play() { playing = true; }
        public void PlayOneShot(AudioClip clip) { }
        public void Pause() { playing = false; }
        public void UnPause() { playing = true; }
        public void Stop() { playing = false; }
    }

    /// <summary>A real GET of the bytes on a worker, done on the loop's thread (EngineLoop.Post); a coroutine waits on it.</summary>
    public class WWW : CustomYieldInstruction
    {
        static readonly System.Net.Http.HttpClient client = new System.Net.Http.HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        byte[] bytes;
        bool done;

        public WWW(string url)
        {
            client.GetByteArrayAsync(url).ContinueWith(t => EngineLoop.Post(() =>
            {
                if (t.IsFaulted || t.IsCanceled) error = t.Exception != null ? t.Exception.GetBaseException().Message : "Request timeout";
                else bytes = t.Result;
                done = true;
            }));
        }
        public override bool keepWaiting { get { return !done; } }
        public string error { get; private set; }
        public Texture2D texture { get { if (bytes == null || bytes.Length == 0) return null; var tex = new Texture2D(2, 2, TextureFormat.ARGB32, false); tex.LoadImage(bytes); return tex; } }
        /// <summary>Form encoding: a space becomes "+".</summary>
        public static string EscapeURL(string s) { return System.Net.WebUtility.UrlEncode(s); }
        public void LoadImageIntoTexture(Texture2D tex) { if (bytes != null) tex.LoadImage(bytes); }
    }
}
