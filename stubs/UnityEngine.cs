// Stand-in for the Unity engine (UnityEngine), written from the game's calls: only the members that the game
// and the example call, in their plainest working form, with the engine's frame loop. It is not Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public string name;
        internal bool destroyed;

        public static implicit operator bool(Object obj) => obj != null;
        public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>
        /// Destroys at once, children first, and calls no OnDestroy, whereas Unity's Destroy waits
        /// until the end of the frame; only a GameObject is accepted here.
        /// </summary>
        public static void Destroy(GameObject obj)
        {
            foreach (Transform child in obj.transform.children.ToArray()) Destroy(child.gameObject);
            obj.transform.parent = null;
            foreach (Component component in obj.components) component.destroyed = true;
            obj.destroyed = true;
            GameObject.all.Remove(obj);
        }

        /// <summary>
        /// Does nothing, unlike Unity, which keeps the object through scene loads; no scene loads
        /// happen here.
        /// </summary>
        public static void DontDestroyOnLoad(Object target) { }

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
        {
            return GameObject.all.Where(obj => obj.activeInHierarchy).SelectMany(obj => obj.components.OfType<T>()).ToArray();
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation, Transform parent)
        {
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = Copy(original, copies);

            foreach (KeyValuePair<Object, Object> pair in copies)
            {
                for (Type type = pair.Key.GetType(); type != typeof(Object); type = type.BaseType)
                {
                    foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!field.IsPublic && !field.IsDefined(typeof(SerializeField))) continue;

                        object value = field.GetValue(pair.Key);
                        // An array or other reference that is not an Object inside the prefab is
                        // shared with the original, whereas Unity's serializer gives each copy its
                        // own array.
                        field.SetValue(pair.Value, value is Object obj && copies.TryGetValue(obj, out Object copied) ? copied : value);
                    }
                }
            }

            copy.transform.parent = parent;
            copy.transform.position = position;
            copy.transform.eulerAngles = rotation.eulerAngles;

            // Awake runs on every copied behaviour, including those on an object copied inactive,
            // which Unity would not wake until the object is activated.
            foreach (MonoBehaviour behaviour in copies.Values.OfType<MonoBehaviour>()) Engine.Call(behaviour, "Awake");
            return copy;
        }

        private static GameObject Copy(GameObject original, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(original.name);
            copy.SetActive(original.activeSelf);
            copies[original] = copy;

            foreach (Component component in original.components)
                copies[component] = component is Transform ? copy.transform : copy.Add(component.GetType());

            foreach (Transform child in original.transform.children)
                Copy(child.gameObject, copies).transform.parent = copy.transform;

            return copy;
        }
    }

    public class GameObject : Object
    {
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        // Prefabs stay out of the scene; their copies are in it
        internal bool isPrefab;

        public GameObject(string name)
        {
            this.name = name;
            transform = (Transform)Add(typeof(Transform));
            all.Add(this);
        }

        public Transform transform { get; }
        public bool activeSelf { get; private set; } = true;
        internal bool activeInHierarchy => activeSelf && (transform.parent ? transform.parent.gameObject.activeInHierarchy : !isPrefab);

        public void SetActive(bool value) => activeSelf = value;

        internal Component Add(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            component.name = name;
            components.Add(component);
            return component;
        }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Add(typeof(T));
            // Only Awake runs; Unity would call OnEnable next, and nothing in this stub ever calls
            // OnEnable.
            if (activeInHierarchy) Engine.Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
    }

    public class MonoBehaviour : Component
    {
        internal static readonly List<(MonoBehaviour owner, IEnumerator routine, float due)> coroutines = new List<(MonoBehaviour, IEnumerator, float)>();
        internal bool started;

        public void StartCoroutine(IEnumerator routine)
        {
            if (routine.MoveNext()) coroutines.Add((this, routine, Time.time + (routine.Current is WaitForSeconds wait ? wait.seconds : 0)));
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();
        private Transform parentTransform;

        public Vector3 localPosition;
        public Vector3 localEulerAngles;

        // Euler angles are added down the hierarchy: exact while parents turn only about y, as in this game
        public Vector3 eulerAngles
        {
            get => parentTransform ? parentTransform.eulerAngles + localEulerAngles : localEulerAngles;
            set => localEulerAngles = parentTransform ? value - parentTransform.eulerAngles : value;
        }

        public Quaternion rotation => new Quaternion { eulerAngles = eulerAngles };

        public Vector3 position
        {
            get => parentTransform ? parentTransform.position + parentTransform.rotation * localPosition : localPosition;
            set => localPosition = parentTransform ? parentTransform.InverseTransformVector(value - parentTransform.position) : value;
        }

        public Vector3 forward => rotation * new Vector3(0, 0, 1);

        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 worldPosition = position;
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
                position = worldPosition;
            }
        }

        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation)
        {
            this.localPosition = localPosition;
            localEulerAngles = localRotation.eulerAngles;
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 angles = eulerAngles;
            (vector.z, vector.x) = Quaternion.Turn(vector.z, vector.x, -angles.y);
            (vector.y, vector.z) = Quaternion.Turn(vector.y, vector.z, -angles.x);
            (vector.x, vector.y) = Quaternion.Turn(vector.x, vector.y, -angles.z);
            return vector;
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

        public static Vector2 zero => default;
        public static Vector2 down => new Vector2(0, -1);
        public float magnitude => MathF.Sqrt(Dot(this, this));
        public Vector2 normalized => magnitude == 0 ? zero : this * (1 / magnitude);

        public static float Dot(Vector2 a, Vector2 b) => a.x * b.x + a.y * b.y;
        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
        public static Vector2 operator *(float d, Vector2 a) => a * d;
    }

    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 zero => default;
        public float magnitude => MathF.Sqrt(Dot(this, this));
        public Vector3 normalized => magnitude == 0 ? zero : this * (1 / magnitude);

        public override string ToString() => FormattableString.Invariant($"({x:0.##}, {y:0.##}, {z:0.##})");

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);

        public static Vector3 SmoothDamp(Vector3 current, Vector3 target, ref Vector3 currentVelocity, float smoothTime)
        {
            // A straight step of deltaTime/smoothTime of the gap rather than Unity's spring, and
            // currentVelocity is only written, never read; a smoothTime of 0.1 closes a fifth of
            // the gap each frame.
            Vector3 next = current + (target - current) * Mathf.Clamp(Time.deltaTime / smoothTime, 0, 1);
            currentVelocity = (next - current) * (1 / Time.deltaTime);
            return next;
        }
    }

    public struct Quaternion
    {
        public static readonly Quaternion identity = new Quaternion();

        public Vector3 eulerAngles;

        // Turns about z, then x, then y: a positive y turns +z towards +x, a positive x turns +z downwards
        public static Vector3 operator *(Quaternion rotation, Vector3 vector)
        {
            Vector3 angles = rotation.eulerAngles;
            (vector.x, vector.y) = Turn(vector.x, vector.y, angles.z);
            (vector.y, vector.z) = Turn(vector.y, vector.z, angles.x);
            (vector.z, vector.x) = Turn(vector.z, vector.x, angles.y);
            return vector;
        }

        internal static (float, float) Turn(float a, float b, float degrees)
        {
            float radians = degrees * MathF.PI / 180, cos = MathF.Cos(radians), sin = MathF.Sin(radians);
            return (a * cos - b * sin, a * sin + b * cos);
        }
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }

    // Seeded, so that runs repeat
    public static class Random
    {
        private static readonly System.Random random = new System.Random(1);

        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);

        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (float)random.NextDouble() * (maxInclusive - minInclusive);
    }

    public static class Time
    {
        internal static int frameCount;

        public static float time => frameCount * deltaTime;
        /// <summary>
        /// Fixed at 0.02 s, so time is always frames times 0.02, whereas Unity measures each
        /// frame's real duration.
        /// </summary>
        public static float deltaTime => 0.02f;
        public static float fixedDeltaTime => 0.02f;
    }

    public enum KeyCode
    {
        Escape = 27,
        Space = 32,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        F = 102,
        Q = 113,
        Mouse0 = 323
    }

    // The example holds keys and sets axes; a key is down in the frame after it is pressed
    public static class Input
    {
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
        internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKey(KeyCode key) => keys.Contains(key);

        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);

        public static float GetAxis(string axisName) => axes.GetValueOrDefault(axisName);

        /// <summary>
        /// The same as GetAxis here; in Unity, GetAxis smooths keyboard axes and GetAxisRaw does
        /// not.
        /// </summary>
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);
    }

    public enum CursorLockMode
    {
        None,
        Locked
    }

    public static class Cursor
    {
        public static CursorLockMode lockState;
    }

    public static class Application
    {
        internal static bool quit;

        public static void Quit() => quit = true;
    }

    // A sphere around center, an offset from its transform
    public class Collider : Component
    {
        public Vector3 center;
        public float radius;
    }

    // The ground is the plane y = 0
    public class CharacterController : Collider
    {
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }

        public void Move(Vector3 motion)
        {
            Vector3 start = transform.position, end = start + motion;
            isGrounded = end.y <= 0;
            if (isGrounded) end.y = 0;

            transform.position = end;
            velocity = (end - start) * (1 / Time.deltaTime);
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
    }

    public static class Physics
    {
        // The nearest collider that the ray meets, leaving out any that the origin lies in
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default;
            direction = direction.normalized;

            foreach (Collider collider in Object.FindObjectsByType<Collider>(FindObjectsSortMode.None))
            {
                Vector3 toCenter = collider.transform.position + collider.center - origin;
                float along = Vector3.Dot(toCenter, direction), squaredRadius = collider.radius * collider.radius;
                float squaredMiss = Vector3.Dot(toCenter, toCenter) - along * along;

                if (Vector3.Dot(toCenter, toCenter) <= squaredRadius || squaredMiss > squaredRadius) continue;

                float distance = along - MathF.Sqrt(squaredRadius - squaredMiss);
                if (distance < 0 || distance > maxDistance) continue;

                maxDistance = distance;
                hitInfo.collider = collider;
            }

            return hitInfo.collider != null;
        }
    }

    public class Animator : Component
    {
        internal string state;

        public void Play(string stateName) => state = stateName;
    }

    public class Camera : Component
    {
        /// <summary>
        /// The first active camera, whereas Unity takes the camera tagged MainCamera.
        /// </summary>
        public static Camera main => FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault();
    }

    public class SerializeField : Attribute
    {
    }

    public class CreateAssetMenuAttribute : Attribute
    {
        public string fileName;
        public string menuName;
    }

    public enum FindObjectsSortMode
    {
        None
    }

    // The engine's frame loop, for the example and the tests: one call runs one frame
    public static class Engine
    {
        public static void Frame()
        {
            MonoBehaviour[] behaviours = Object.FindObjectsByType<MonoBehaviour>(FindObjectsSortMode.None);

            foreach (MonoBehaviour behaviour in behaviours.Where(behaviour => !behaviour.started))
            {
                behaviour.started = true;
                Call(behaviour, "Start");
            }

            // FixedUpdate runs exactly once per frame here, as fixedDeltaTime equals deltaTime;
            // Unity may run it zero or several times in a frame.
            foreach (MonoBehaviour behaviour in behaviours) Call(behaviour, "FixedUpdate");
            foreach (MonoBehaviour behaviour in behaviours) Call(behaviour, "Update");

            foreach (var coroutine in MonoBehaviour.coroutines.ToArray())
            {
                if (coroutine.owner && coroutine.due > Time.time + 0.001f) continue;

                MonoBehaviour.coroutines.Remove(coroutine);
                if (coroutine.owner) Run(() => coroutine.owner.StartCoroutine(coroutine.routine));
            }

            Input.keysDown.Clear();
            Time.frameCount++;
        }

        // A fresh scene: every object of the last one is destroyed
        public static void Reset()
        {
            foreach (GameObject obj in GameObject.all.ToArray()) if (obj) Object.Destroy(obj);

            Application.quit = false;
            Cursor.lockState = CursorLockMode.None;
        }

        internal static void Call(Component component, string method)
        {
            MethodInfo info = component.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (info != null && component) Run(() => info.Invoke(component, null));
        }

        // A script's exception is printed and the frame goes on, as in Unity
        internal static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception is TargetInvocationException ? exception.InnerException : exception);
            }
        }
    }
}
