// Stand-in for the Unity engine (UnityEngine and the namespaces under it that src/ imports).
// It is no engine: nothing is drawn, nothing moves on its own and there is no frame loop. Objects,
// their hierarchies and components, destroyed-object equality, coroutines (run to their end at
// once) and the placeholder asset bundle work, since the plug-in's results depend on them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed, bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Unity destroys an object only after the current frame's update, so it still compares
        /// unequal to null until then. This stub marks it destroyed at once. Unity also refuses to
        /// destroy a Transform; here a Transform falls to the last branch and is marked destroyed.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject go)
            {
                go.transform.parent = null;
                foreach (Transform t in go.GetComponentsInChildren<Transform>(true))
                {
                    t.gameObject.destroyed = true;
                    t.gameObject.components.ForEach(c => c.destroyed = true);
                }
            }
            else if (obj is Component c && obj is not Transform)
            {
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
            else if (obj != null)
            {
                obj.destroyed = true;
            }
        }

        public static GameObject Instantiate(GameObject original, Transform parent = null)
        {
            GameObject copy = Copy(original, parent);
            copy.name = original.name + "(Clone)";
            return copy;
        }

        /// <summary>
        /// Unity copies serialized fields deeply and calls Awake on the copies. Here each component
        /// is a shallow memberwise clone and no Awake runs. Of each transform, only the local
        /// position and scale are carried over.
        /// </summary>
        static GameObject Copy(GameObject original, Transform parent)
        {
            GameObject copy = new GameObject(original.name) { layer = original.layer, activeSelf = original.activeSelf };
            copy.transform.parent = parent;
            copy.transform.localPosition = original.transform.localPosition;
            copy.transform.localScale = original.transform.localScale;
            foreach (Component c in original.components.Where(x => x is not Transform))
            {
                Component cc = (Component)c.MemberwiseClone();
                cc.gameObject = copy;
                copy.components.Add(cc);
            }
            original.transform.children.ForEach(x => Copy(x.gameObject, copy.transform));
            return copy;
        }
    }

    public class GameObject : Object
    {
        // Objects made while the scene is loaded; loading another scene destroys them.
        internal static List<GameObject> sceneObjects = new List<GameObject>();
        internal static bool loadingAssets;
        internal List<Component> components = new List<Component>();
        public int layer;
        public bool activeSelf = true;
        public Transform transform { get; }
        public GameObject gameObject => this;

        public GameObject(string name = "New Game Object")
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            if (!loadingAssets)
            {
                sceneObjects.Add(this);
            }
        }

        public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Unity also calls OnEnable or OnDisable on the object's components; here only the flag
        /// changes.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Unity delays Awake until the object is active in the hierarchy, and it also calls
        /// OnEnable and later Start. Here Awake runs at once, even on an inactive object, and
        /// nothing else is called.
        /// </summary>
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type);
            c.gameObject = this;
            components.Add(c);
            // The engine calls Awake on the most derived class that has one.
            for (Type t = type; t != null; t = t.BaseType)
            {
                MethodInfo awake = t.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (awake != null)
                {
                    awake.Invoke(c, null);
                    break;
                }
            }
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return new T[0];
            }
            return components.OfType<T>().Concat(transform.children.SelectMany(x => x.gameObject.GetComponentsInChildren<T>(includeInactive))).ToArray();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Transform : Component
    {
        Transform _parent;
        internal List<Transform> children = new List<Transform>();
        public Vector3 position;
        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;

        /// <summary>
        /// Setting the parent in Unity keeps the world position and recomputes the local one. Here
        /// position and localPosition are independent fields, and neither changes.
        /// </summary>
        public Transform parent
        {
            get => _parent;
            set
            {
                _parent?.children.Remove(this);
                _parent = value;
                value?.children.Add(this);
            }
        }

        public int childCount => children.Count;

        public Transform Find(string path)
        {
            Transform found = this;
            foreach (string part in path.Split('/'))
            {
                found = found?.children.Find(x => x.gameObject.name == part);
            }
            return found;
        }
    }

    public class Behaviour : Component { }

    public class MonoBehaviour : Behaviour
    {
        internal static List<(Func<bool> condition, Action action)> waiting = new List<(Func<bool>, Action)>();

        // Runs the coroutine to its end at once: a yielded IEnumerator runs inline, yield
        // instructions are skipped. Actions waiting on a condition run once it holds.
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Stack<IEnumerator> stack = new Stack<IEnumerator>();
            stack.Push(routine);
            while (stack.Count > 0)
            {
                if (!stack.Peek().MoveNext())
                {
                    stack.Pop();
                }
                else if (stack.Peek().Current is IEnumerator inner)
                {
                    stack.Push(inner);
                }
            }
            foreach (var wait in waiting.Where(x => x.condition()).ToList())
            {
                waiting.Remove(wait);
                wait.action();
            }
            return new Coroutine();
        }
    }

    public class Coroutine : YieldInstruction { }
    public class YieldInstruction { }

    public class WaitForSeconds : YieldInstruction
    {
        public WaitForSeconds(float seconds) { }
    }

    public class WaitForEndOfFrame : YieldInstruction { }

    public class ScriptableObject : Object { }

    public class Renderer : Component
    {
        Material _material;
        public Material material
        {
            get => _material ??= new Material();
            set => _material = value;
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
    }

    public enum LineAlignment { View, TransformZ }

    public class LineRenderer : Renderer
    {
        public Color startColor, endColor;
        public float startWidth, endWidth, widthMultiplier = 1f;
        public AnimationCurve widthCurve;
        public LineAlignment alignment;
        public Vector3[] positions = new Vector3[0];
        public void SetPositions(Vector3[] positions) => this.positions = positions;
    }

    public class Material : Object
    {
        Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public Texture mainTexture;
        public void SetColor(string name, Color value) => colors[name] = value;
        public Color GetColor(string name) => colors.TryGetValue(name, out Color c) ? c : default;
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
    }

    public class Camera : Behaviour { }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public bool isPlaying;
    }

    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public int width, height;
        public FilterMode filterMode;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Only the size is read, from the PNG header; the pixels are not decoded.
        public bool LoadImage(byte[] data)
        {
            if (data.Length < 24)
            {
                return false;
            }
            width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture;

        /// <summary>
        /// Unity uses the rect to pick the part of the texture and the pivot to place the sprite;
        /// this stub ignores both.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, name = texture.name };
    }

    public class AssetBundle : Object
    {
        List<Object> assets = new List<Object>();

        // The placeholder bundle is text, one asset a line: its type, its name, then the child
        // paths it holds, each with the components on it after a colon ("Anim:Animator"; a path
        // left empty puts them on the root).
        public static AssetBundle LoadFromStream(Stream stream)
        {
            AssetBundle bundle = new AssetBundle();
            GameObject.loadingAssets = true;
            foreach (string line in new StreamReader(stream).ReadToEnd().Split('\n').Select(x => x.Trim()).Where(x => x.Length > 0))
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words[0] == "AudioClip")
                {
                    bundle.assets.Add(new AudioClip { name = words[1] });
                    continue;
                }
                GameObject root = new GameObject(words[1]);
                foreach (string[] child in words.Skip(2).Select(x => x.Split(':')))
                {
                    Transform t = root.transform;
                    foreach (string part in child[0].Split('/', StringSplitOptions.RemoveEmptyEntries))
                    {
                        t = t.Find(part) ?? new GameObject(part) { transform = { parent = t } }.transform;
                    }
                    foreach (string type in child.Length > 1 ? child[1].Split(',') : new string[0])
                    {
                        t.gameObject.AddComponent(Type.GetType("UnityEngine." + type));
                    }
                }
                bundle.assets.Add(root);
            }
            GameObject.loadingAssets = false;
            return bundle;
        }

        public T LoadAsset<T>(string name) where T : Object => assets.OfType<T>().FirstOrDefault(x => x.name == name);
    }

    public static class LayerMask
    {
        static readonly string[] layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "CardOffscreen", "CardOffscreenEmission" };
        public static int NameToLayer(string layerName) => Array.IndexOf(layers, layerName);
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0f)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0f, 0f, 0f);
        public static Vector3 one => new Vector3(1f, 1f, 1f);
        public static Vector3 up => new Vector3(0f, 1f, 0f);
        public static Vector3 down => new Vector3(0f, -1f, 0f);
        public static Vector3 right => new Vector3(1f, 0f, 0f);
        public static Vector3 forward => new Vector3(0f, 0f, 1f);
        public static Vector3 back => new Vector3(0f, 0f, -1f);
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f);
        public static Color red => new Color(1f, 0f, 0f);
        public static Color gray => new Color(0.5f, 0.5f, 0.5f);
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static implicit operator Color(Color32 c) => new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    public class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) => this.keys = keys;
    }

    public static class Mathf
    {
        public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0f, 1f);
        public static int Min(int a, int b) => Math.Min(a, b);
        public static int Max(int a, int b) => Math.Max(a, b);
    }

    public static class Time
    {
        // A fixed frame time: 60 frames a second.
        public static float deltaTime => 1f / 60f;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public static class SceneManager
    {
        static Scene active;

        // Loading a scene destroys every object of the one before it; assets stay.
        public static void LoadScene(string sceneName)
        {
            GameObject.sceneObjects.ForEach(Object.Destroy);
            GameObject.sceneObjects.Clear();
            MonoBehaviour.waiting.Clear();
            active = new Scene { name = sceneName };
        }

        public static Scene GetActiveScene() => active;
    }
}
