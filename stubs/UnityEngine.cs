// Stand-in for the Unity engine (UnityEngine): the objects, components, maths, time and input
// that the game's scripts and the example call, behaving as the engine does, plainly. Not Unity's
// code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Unity.Netcode;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>
    /// Base of the engine's objects: a destroyed one compares equal to null.
    /// </summary>
    public class Object
    {
        [NonSerialized] internal bool destroyed;

        public virtual string name { get; set; }

        internal virtual bool gone => destroyed;

        // Scripts test "== null" to learn whether an object they still hold has been destroyed.
        public static bool operator ==(Object x, Object y)
        {
            bool xNull = (object)x == null || x.gone, yNull = (object)y == null || y.gone;
            return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public override bool Equals(object other) => base.Equals(other);

        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Copies the object with its children and components into the scene: references into the
        /// copied object point to the copies, and each copy has NetworkVariables of its own.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            var copies = new Dictionary<Object, Object>();
            GameObject copy = clone(original, copies);
            foreach (var pair in copies.Where(p => p.Key is Component))
            {
                for (Type type = pair.Key.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    // Every instance field not marked NonSerialized is copied, private ones
                    // included, whereas Unity's Instantiate copies only serialized fields, that is
                    // public ones or those marked SerializeField.
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.IsDefined(typeof(NonSerializedAttribute))))
                    {
                        object value = field.GetValue(pair.Key);
                        if (value is Object inside && copies.ContainsKey(inside))
                        {
                            value = copies[inside];
                        }
                        else if (value != null && value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(NetworkVariable<>))
                        {
                            value = Activator.CreateInstance(value.GetType(), value.GetType().GetProperty("Value").GetValue(value));
                        }
                        field.SetValue(pair.Value, value);
                    }
                }
            }
            copy.name = original.name + "(Clone)";
            copy.transform.parent = parent;
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        static GameObject clone(GameObject original, Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(original.name) { tag = original.tag, activeSelf = original.activeSelf };
            PlayerLoop.objects.Add(copy);
            copies[original] = copy;
            copies[original.transform] = copy.transform;
            foreach (Component component in original.components.Skip(1))
            {
                copies[component] = copy.AddComponent(component.GetType());
            }
            foreach (Transform child in original.transform.children)
            {
                clone(child.gameObject, copies).transform.parent = copy.transform;
            }
            return copy;
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            PlayerLoop.destroys.Add((obj, Time.time + t));
        }

        public static T[] FindObjectsOfType<T>() where T : Component
        {
            return PlayerLoop.objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components.OfType<T>()).ToArray();
        }
    }

    /// <summary>
    /// An object of the scene: a name, a tag, a transform and components. One made outside a scene
    /// build or Instantiate is a prefab, kept out of the scene.
    /// </summary>
    public sealed class GameObject : Object
    {
        public string tag = "Untagged";
        public readonly Transform transform;
        internal List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
            // An object made while the game is playing stays out of the scene here, so it gets no
            // frames and Find misses it, whereas Unity puts such an object in the active scene.
            if (SceneManager.building)
            {
                PlayerLoop.objects.Add(this);
            }
        }

        public bool activeSelf { get; internal set; } = true;

        internal bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        /// <summary>
        /// Only the flag changes; no OnEnable or OnDisable is sent, as Unity would send.
        /// </summary>
        public void SetActive(bool value)
        {
            activeSelf = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            // No Awake is sent, either here or by the frame loop, unlike Unity, which calls Awake
            // when a script is added to an active object.
            var component = (Component)Activator.CreateInstance(type, true);
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public T GetComponentInChildren<T>() where T : Component
        {
            // The object's own component is returned even when the object is inactive, whereas
            // Unity's GetComponentInChildren returns only components on active objects by default.
            T found = GetComponent<T>();
            foreach (Transform child in transform.children.Where(c => c.gameObject.activeSelf))
            {
                found ??= child.gameObject.GetComponentInChildren<T>();
            }
            return found;
        }

        /// <summary>
        /// Finds an active object by its name at any depth, or by a path "A/B/C" from a root.
        /// </summary>
        public static GameObject Find(string name)
        {
            string[] path = name.Split('/');
            return PlayerLoop.objects.FirstOrDefault(o => o.activeInHierarchy && o.hasPath(path));
        }

        bool hasPath(string[] path)
        {
            Transform step = transform;
            for (int i = path.Length - 1; i >= 0; i--, step = step.parent)
            {
                if (step == null || step.name != path[i])
                {
                    return false;
                }
            }
            return path.Length == 1 || step == null;
        }

        internal void destroy()
        {
            // No OnDestroy message is sent, unlike Unity.
            destroyed = true;
            PlayerLoop.objects.Remove(this);
            foreach (Transform child in transform.children)
            {
                child.gameObject.destroy();
            }
        }
    }

    /// <summary>
    /// A part of a GameObject; its name is the object's name.
    /// </summary>
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public string tag => gameObject.tag;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        internal override bool gone => gameObject.destroyed;

        public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() where T : Component => gameObject.GetComponentInChildren<T>();
    }

    /// <summary>
    /// A script: the frame loop sends it Start, Update, LateUpdate and the physics messages.
    /// </summary>
    public class MonoBehaviour : Component
    {
        [NonSerialized] internal bool started;

        public static void print(object message)
        {
            Console.Error.WriteLine(message);
        }

        public void StartCoroutine(IEnumerator routine)
        {
            PlayerLoop.resume(this, routine);
        }
    }

    /// <summary>
    /// Position, rotation and scale, relative to the parent.
    /// </summary>
    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        [NonSerialized] Transform parentTransform;
        [NonSerialized] internal List<Transform> children = new List<Transform>();

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : Vector3.Scale(Quaternion.Euler(0, 0, -parent.rotation.angle) * (value - parent.position), new Vector3(1 / parent.localScale.x, 1 / parent.localScale.y, 1 / parent.localScale.z));
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : Quaternion.Euler(0, 0, parent.rotation.angle + localRotation.angle);
            set => localRotation = parent == null ? value : Quaternion.Euler(0, 0, value.angle - parent.rotation.angle);
        }

        public Transform GetChild(int index) => children[index];

        public void Rotate(Vector3 eulers)
        {
            localRotation = Quaternion.Euler(0, 0, localRotation.angle + eulers.z);
        }

        public void Translate(Vector3 translation, Space relativeTo = Space.Self)
        {
            position += relativeTo == Space.Self ? rotation * translation : translation;
        }

        public Vector3 TransformPoint(Vector3 point) => position + rotation * Vector3.Scale(localScale, point);
    }

    public enum Space { World, Self }

    public class Camera : Component
    {
        /// <summary>
        /// The camera on the object tagged "MainCamera".
        /// </summary>
        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera");
    }

    public class Canvas : Component
    {
        public Camera worldCamera;
    }

    public class SpriteRenderer : Component
    {
        public Color color;
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);

        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);

        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 up => new Vector3(0, 1, 0);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static Vector3 Scale(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    /// <summary>
    /// A rotation. The game is 2D, so only the turn about z is kept, in degrees from 0 to 360.
    /// </summary>
    public struct Quaternion
    {
        internal float angle;

        public static Quaternion identity => new Quaternion();

        /// <summary>
        /// The x and y turns are dropped, unlike Unity, which keeps all three.
        /// </summary>
        public static Quaternion Euler(float x, float y, float z) => new Quaternion { angle = (z % 360 + 360) % 360 };

        public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

        public Vector3 eulerAngles => new Vector3(0, 0, angle);

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            double turn = rotation.angle * Math.PI / 180;
            return new Vector3((float)(point.x * Math.Cos(turn) - point.y * Math.Sin(turn)), (float)(point.x * Math.Sin(turn) + point.y * Math.Cos(turn)), point.z);
        }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>
        /// The maximum is never returned, because NextDouble stays below 1, though Unity's float
        /// Range may return it.
        /// </summary>
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);

        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    /// <summary>
    /// Frames run at a fixed 1/60 s.
    /// </summary>
    public static class Time
    {
        public static float time { get; internal set; }

        /// <summary>
        /// This value is fixed, whereas Unity's deltaTime is the measured time of the last frame.
        /// </summary>
        public static float deltaTime => 1f / 60;
    }

    public enum KeyCode { Space, Escape }

    /// <summary>
    /// The example sets the keys that go down for the next frame and the axes that are held.
    /// </summary>
    public static class Input
    {
        public static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        public static Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        /// <summary>
        /// An axis that was never set gives 0 here, with no smoothing; Unity throws for an axis not
        /// defined in its input settings and smooths keyboard axes.
        /// </summary>
        public static float GetAxis(string axisName) => axes.TryGetValue(axisName, out float value) ? value : 0f;
    }

    /// <summary>
    /// The example sets the graphics device: Null for a -nographics start.
    /// </summary>
    public static class SystemInfo
    {
        public static Rendering.GraphicsDeviceType graphicsDeviceType;
    }

    public static class Application
    {
        public static event Action quitting;

        public static void Quit()
        {
            // Only the quitting event is raised and the process goes on, unlike Unity, where the
            // player then exits.
            quitting?.Invoke();
        }
    }

    public class WaitForSeconds
    {
        internal float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { OpenGLCore, Null }
}
