// Stand-in for the Unity engine: the members the scripts call, Unity's player loop
// (Application.RunFrame, Application.Quit) and real vector maths.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

#pragma warning disable CS0660, CS0661
public class Object
{
    internal bool destroyed;
    static bool Alive(Object o) => o is not null && !o.destroyed;
    // As in Unity, a destroyed object equals null.
    public static bool operator ==(Object a, Object b) => ReferenceEquals(a, b) || !Alive(a) && !Alive(b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    /// <summary>
    /// Destroys at once, unlike Unity, which waits until the end of the frame. Child objects are
    /// not destroyed here, while Unity destroys them along with their parent.
    /// </summary>
    public static void Destroy(GameObject obj)
    {
        foreach (var script in obj.components.OfType<MonoBehaviour>())
        {
            script.Enable(false);
            script.Send("OnDestroy");
        }
        obj.destroyed = true;
        obj.components.ForEach(c => c.destroyed = true);
        Application.objects.Remove(obj);
    }
    /// <summary>
    /// Empty in this stub. Unity keeps the object alive across scene loads, but here there is only
    /// one scene.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) { }
    /// <summary>
    /// Shallow-copies every component but the Transform and copies no child objects. Unity instead
    /// clones the whole hierarchy along with its serialized fields.
    /// </summary>
    public static GameObject Instantiate(GameObject original, Transform parent)
    {
        var copy = new GameObject();
        foreach (var component in original.components.Skip(1)) copy.Add((Component)component.MemberwiseClone());
        parent.children.Add(copy.transform);
        return copy;
    }
}

public class GameObject : Object
{
    internal readonly List<Component> components = new();
    public string tag;
    public bool activeSelf { get; private set; } = true;
    public Transform transform => (Transform)components[0];
    public GameObject()
    {
        Add(new Transform());
        Application.objects.Add(this);
    }
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type type) => Add((Component)Activator.CreateInstance(type));
    internal Component Add(Component component)
    {
        component.gameObject = this;
        components.Add(component);
        if (component is MonoBehaviour script)
        {
            script.Send("Awake");
            if (!destroyed && activeSelf) script.Enable(true);
        }
        return component;
    }
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public void SetActive(bool value)
    {
        activeSelf = value;
        foreach (var script in components.OfType<MonoBehaviour>()) script.Enable(value);
    }
    public static GameObject FindGameObjectWithTag(string tag) => Application.objects.FirstOrDefault(o => o.tag == tag);
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class Transform : Component
{
    internal readonly List<Transform> children = new();
    public Vector3 position;
    public Quaternion rotation = Quaternion.Euler(0, 0, 0);
    public Vector3 eulerAngles => rotation.eulerAngles;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
}

public class MonoBehaviour : Component
{
    internal bool started, enabledNow;
    // Unity calls a script's messages by name, private ones included.
    internal void Send(string message) =>
        GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null);
    internal void Enable(bool on)
    {
        if (enabledNow == on) return;
        enabledNow = on;
        Send(on ? "OnEnable" : "OnDisable");
    }
}

public static class Application
{
    internal static readonly List<GameObject> objects = new();
    static List<MonoBehaviour> Scripts() =>
        objects.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();

    // One frame: Start once before a script's first Update, then Update, on active objects.
    public static void RunFrame()
    {
        foreach (var script in Scripts().Where(s => !s.started))
        {
            script.started = true;
            script.Send("Start");
        }
        foreach (var script in Scripts().Where(s => !s.destroyed)) script.Send("Update");
        Input.keys.Clear();
    }

    public static void Quit()
    {
        Scripts().ForEach(script => script.Send("OnApplicationQuit"));
        objects.ToList().ForEach(Object.Destroy);
        Input.keys.Clear();
        Input.axes.Clear();
    }
}

public static class Time
{
    /// <summary>
    /// A fixed step of 0.02 seconds, where Unity measures the time each frame took.
    /// </summary>
    public static float deltaTime => 0.02f;
}

public enum KeyCode { Return = 13 }

public static class Input
{
    internal static readonly HashSet<KeyCode> keys = new();
    internal static readonly Dictionary<string, float> axes = new();
    public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
    public static float GetAxisRaw(string axisName) => axes.GetValueOrDefault(axisName);
    // Set by the example or a test: a key pressed counts for the next frame, an axis stays held.
    public static void Press(KeyCode key) => keys.Add(key);
    public static void Hold(string axisName, float value) => axes[axisName] = value;
}

public static class Debug
{
    public static void Log(object message, Object context = null) => Console.WriteLine(message);
    public static void LogError(object message, Object context = null) => Console.Error.WriteLine(message);
}

public class SerializeField : Attribute { }
public class RequireComponent : Attribute
{
    /// <summary>
    /// Ignores its type, unlike Unity, which adds the required component when the script is added.
    /// </summary>
    public RequireComponent(Type type) { }
}
public struct LayerMask { }
public struct RaycastHit { }

public struct Color32
{
    public byte r, g, b, a;
    public Color32(byte r, byte g, byte b, byte a) => (this.r, this.g, this.b, this.a) = (r, g, b, a);
}

// Moves its transform; a flat floor at y = 0 is all there is to collide with.
public class CharacterController : Component
{
    public bool isGrounded { get; private set; }
    public void Move(Vector3 motion)
    {
        var to = transform.position + motion;
        isGrounded = to.y <= 0;
        transform.position = new Vector3(to.x, Math.Max(to.y, 0), to.z);
    }
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
    public static Vector3 forward => new Vector3(0, 0, 1);
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public Vector3 normalized => magnitude > 1e-5f ? this * (1 / magnitude) : default;
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public override string ToString() => $"({x:F2}, {y:F2}, {z:F2})";
}

public struct Quaternion
{
    public float x, y, z, w;
    public Quaternion(float x, float y, float z, float w) => (this.x, this.y, this.z, this.w) = (x, y, z, w);
    // Unity turns about z first, then x, then y.
    public static Quaternion Euler(float x, float y, float z) => Turn(y, 0, 1, 0) * Turn(x, 1, 0, 0) * Turn(z, 0, 0, 1);
    static Quaternion Turn(float degrees, float ax, float ay, float az)
    {
        float half = degrees / Mathf.Rad2Deg / 2, sin = MathF.Sin(half);
        return new Quaternion(ax * sin, ay * sin, az * sin, MathF.Cos(half));
    }
    public Vector3 eulerAngles => new Vector3(
        Degrees(MathF.Asin(Math.Clamp(2 * (w * x - y * z), -1, 1))),
        Degrees(MathF.Atan2(2 * (w * y + x * z), 1 - 2 * (x * x + y * y))),
        Degrees(MathF.Atan2(2 * (w * z + x * y), 1 - 2 * (x * x + z * z))));
    static float Degrees(float radians) => (radians * Mathf.Rad2Deg % 360 + 360) % 360;
    public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion(
        a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
        a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
        a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
        a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
    public static Vector3 operator *(Quaternion q, Vector3 v)
    {
        var turned = q * new Quaternion(v.x, v.y, v.z, 0) * new Quaternion(-q.x, -q.y, -q.z, q.w);
        return new Vector3(turned.x, turned.y, turned.z);
    }
}

public static class Mathf
{
    public const float Rad2Deg = 57.29578f;
    public static float Atan2(float y, float x) => MathF.Atan2(y, x);
    public static float Lerp(float a, float b, float t) => a + (b - a) * Math.Clamp(t, 0, 1);
    // A critically damped spring over smoothTime, toward the target the short way round 360.
    public static float SmoothDampAngle(float current, float target, ref float currentVelocity, float smoothTime)
    {
        // Uses an exact exponential where Unity's SmoothDampAngle uses a polynomial approximation,
        // and it has no maximum speed.
        float offset = ((current - target) % 360 + 540) % 360 - 180, omega = 2 / smoothTime, dt = Time.deltaTime;
        float decay = MathF.Exp(-omega * dt), push = (currentVelocity + omega * offset) * dt;
        currentVelocity = (currentVelocity - omega * push) * decay;
        return current - offset + (offset + push) * decay;
    }
}
