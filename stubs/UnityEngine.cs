// Stand-in for the Unity engine, which can't run here: the types and members that the game's scripts
// use, with the behaviour they rely on, and a plain frame loop (Engine) that the host drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

#pragma warning disable CS0660, CS0661 // == is approximate, as Unity's is; nothing hashes these types

/// <summary>
/// Imitates the Unity engine for the game's scripts over one static scene: Engine.Frame advances
/// the clocks, sends Start to scripts not yet started, then FixedUpdate, moves bodies and reports
/// new contacts, sends Update, resumes due coroutines and finally destroys what Destroy queued for
/// that time; Engine.Unload empties the scene between sessions.
/// </summary>
public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero => new Vector2(0, 0);
    public float magnitude => MathF.Sqrt(x * x + y * y);
    public static bool operator ==(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y).magnitude < 1e-5f;
    public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
}

public struct Quaternion { }

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public static Color white => new Color(1, 1, 1, 1);
    public static Color operator -(Color p, Color q) => new Color(p.r - q.r, p.g - q.g, p.b - q.b, p.a - q.a);
    public static bool operator ==(Color p, Color q)
    {
        Color d = p - q;
        return MathF.Sqrt(d.r * d.r + d.g * d.g + d.b * d.b + d.a * d.a) < 1e-5f;
    }
    public static bool operator !=(Color p, Color q) => !(p == q);
    public static Color Lerp(Color from, Color to, float t)
    {
        t = Mathf.Clamp(t, 0, 1);
        return new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
    }
    public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
}

public static class Mathf
{
    public static float Abs(float f) => Math.Abs(f);
    public static float Sign(float f) => f >= 0 ? 1 : -1; // 1 for zero, as Unity's
    public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
}

public static class Random
{
    static readonly System.Random source = new();
    public static int Range(int min, int max) => source.Next(min, max);
    public static float Range(float min, float max) => min + (float)source.NextDouble() * (max - min);
    public static float value => (float)source.NextDouble();
}

public static class Time
{
    public static float timeScale = 1;
    public static float deltaTime { get; internal set; }
    public static float realtimeSinceStartup { get; internal set; }
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
}

public static class PlayerPrefs
{
    static string path = "PlayerPrefs.txt";
    static Dictionary<string, int> values;
    // The host's choice of file; setting it drops what was read.
    public static string FilePath { get => path; set { path = value; values = null; } }

    static Dictionary<string, int> Values => values ??= File.Exists(path)
        ? File.ReadLines(path).Select(line => line.Split('\t')).ToDictionary(pair => pair[0], pair => int.Parse(pair[1]))
        : new Dictionary<string, int>();
    public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out int value) ? value : defaultValue;
    public static void SetInt(string key, int value) => Values[key] = value;
    /// <summary>
    /// Only Save writes the file: Unity also writes preferences when the application quits, while
    /// Engine.Unload saves nothing.
    /// </summary>
    public static void Save() => File.WriteAllLines(path, Values.Select(pair => pair.Key + "\t" + pair.Value));
}

// Set by the host for each frame.
public static class Input
{
    public static Touch[] touches = new Touch[0];
    public static Vector3 acceleration;
    public static int touchCount => touches.Length;
    public static Touch GetTouch(int index) => touches[index];
}

public record struct Touch(TouchPhase phase, Vector2 position, int tapCount);

public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

public class Object
{
    internal bool destroyed;
    public virtual string name { get; set; }
    // A destroyed object equals null, as in Unity.
    public static bool operator ==(Object a, Object b) => a is null || a.destroyed ? b is null || b.destroyed : ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);

    // Public fields that point into the original point into the copy.
    public static GameObject Instantiate(GameObject original)
    {
        // The copy is always active, unlike Unity, where a clone of an inactive object such as the
        // host's prefabs starts inactive; only public fields are carried over, where Unity copies
        // serialized ones, private [SerializeField] fields included.
        GameObject copy = new GameObject(original.name + "(Clone)") { tag = original.tag };
        copy.components.Clear();
        foreach (Component part in original.components)
            copy.Add((Component)Activator.CreateInstance(part.GetType()));
        for (int i = 0; i < copy.components.Count; i++)
            foreach (FieldInfo field in copy.components[i].GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                object value = field.GetValue(original.components[i]);
                if (ReferenceEquals(value, original))
                    value = copy;
                else if (value is Component part && part.gameObject == original)
                    value = copy.components[original.components.IndexOf(part)];
                field.SetValue(copy.components[i], value);
            }
        return copy;
    }
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        GameObject copy = Instantiate(original);
        copy.transform.position = position;
        copy.transform.rotation = rotation;
        return copy;
    }
    // At the end of the frame, t scaled seconds from now.
    public static void Destroy(Object obj, float t = 0) => Engine.doomed.Add((obj, Engine.time + t));
}

public class GameObject : Object
{
    internal readonly List<Component> components = new();
    public string tag = "Untagged";
    public bool activeSelf { get; private set; } = true;
    public GameObject(string name)
    {
        this.name = name;
        Add(new Transform());
        Engine.objects.Add(this);
    }
    public Transform transform => GetComponent<Transform>();
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    /// <summary>
    /// No Awake or OnEnable is sent, unlike Unity, which calls them as the component is added.
    /// </summary>
    public T AddComponent<T>() where T : Component, new() => (T)Add(new T());
    /// <summary>
    /// Only the flag changes; Unity would also send OnEnable or OnDisable.
    /// </summary>
    public void SetActive(bool value) => activeSelf = value;
    public static GameObject FindWithTag(string tag) => Engine.objects.FirstOrDefault(o => o.activeSelf && o.tag == tag);
    internal Component Add(Component part)
    {
        part.gameObject = this;
        components.Add(part);
        return part;
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class Transform : Component
{
    public Vector3 position, eulerAngles, localScale = new Vector3(1, 1, 1);
    public Quaternion rotation;
}

public class MonoBehaviour : Component
{
    internal bool started;
    public void StartCoroutine(IEnumerator routine) => Engine.Step(new Engine.Routine(this, null, routine));
    public void StartCoroutine(string methodName) => Engine.Step(new Engine.Routine(this, methodName, (IEnumerator)Engine.Send(this, methodName)));
    public void StopCoroutine(string methodName)
    {
        foreach (Engine.Routine routine in Engine.routines.Where(r => r.owner == this && r.name == methodName))
            routine.stopped = true;
    }
}

public class WaitForSeconds
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

// An orthographic camera of size 5 on a 480 x 800 pixel screen: 80 pixels a unit.
public class Camera : Component
{
    public static Camera main => GameObject.FindWithTag("MainCamera")?.GetComponent<Camera>();
    /// <summary>
    /// The result's z is always the camera's, whereas Unity adds the input z as distance from the
    /// camera.
    /// </summary>
    public Vector3 ScreenToWorldPoint(Vector3 position) =>
        new Vector3(transform.position.x + (position.x - 240) / 80, transform.position.y + (position.y - 400) / 80, transform.position.z);
}

public class Sprite : Object { }

public class SpriteRenderer : Component
{
    public Color color = Color.white;
    public Sprite sprite;
}

public class AudioClip : Object { }

public class AudioSource : Component
{
    public AudioClip clip;
    public bool enabled = true;
    public void Play() => Debug.Log($"Play: {clip.name} on {name}");
}

/// <summary>
/// No gravity, mass or drag: unlike Unity's default Rigidbody2D, a body moves only by its velocity.
/// </summary>
public class Rigidbody2D : Component
{
    public Vector2 velocity;
}

public class BoxCollider2D : Component
{
    public Vector2 size = new Vector2(1, 1);
}

public record Collision2D(BoxCollider2D collider, ContactPoint2D[] contacts);

public record struct ContactPoint2D(Vector2 point);

public record struct RaycastHit2D(Transform transform);

public static class Physics2D
{
    // Only a zero direction is served: the collider under the point.
    public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
    {
        BoxCollider2D under = Engine.Live<BoxCollider2D>().FirstOrDefault(c =>
        {
            var box = Engine.Box(c);
            return box.left <= origin.x && origin.x <= box.right && box.bottom <= origin.y && origin.y <= box.top;
        });
        return new RaycastHit2D(under?.transform);
    }
}

// The host's side of the engine: runs the frames and unloads the scene.
public static class Engine
{
    public static readonly List<GameObject> objects = new();
    internal static readonly List<Routine> routines = new();
    internal static readonly List<(Object target, float time)> doomed = new();
    static readonly HashSet<(BoxCollider2D, BoxCollider2D)> contacts = new();
    internal static float time;

    internal record Routine(MonoBehaviour owner, string name, IEnumerator body)
    {
        public float time;
        public bool stopped;
    }

    public static void Frame(float seconds)
    {
        Time.realtimeSinceStartup += seconds;
        Time.deltaTime = seconds * Time.timeScale;
        time += Time.deltaTime;
        List<MonoBehaviour> scripts = Live<MonoBehaviour>();
        foreach (MonoBehaviour script in scripts.Where(s => !s.started))
        {
            script.started = true;
            Send(script, "Start");
        }
        // Once per frame here; Unity runs FixedUpdate on a fixed timestep, zero or more times a
        // frame.
        foreach (MonoBehaviour script in scripts)
            Send(script, "FixedUpdate");
        foreach (Rigidbody2D body in Live<Rigidbody2D>())
            Move(body);
        foreach (MonoBehaviour script in scripts)
            Send(script, "Update");
        foreach (Routine routine in routines.Where(r => time > r.time).ToList())
            Step(routine);
        foreach (var due in doomed.Where(d => d.time <= time).ToList())
        {
            doomed.Remove(due);
            Kill(due.target);
        }
    }

    // Destroys every object, as quitting does, and starts an empty scene.
    public static void Unload()
    {
        foreach (GameObject live in objects.ToList())
            Kill(live);
        routines.Clear();
        doomed.Clear();
        contacts.Clear();
        time = Time.deltaTime = Time.realtimeSinceStartup = 0;
        Time.timeScale = 1;
    }

    internal static List<T> Live<T>() => objects.Where(o => o.activeSelf).SelectMany(o => o.components.OfType<T>()).ToList();

    // Private methods are reached by name, as Unity does.
    internal static object Send(MonoBehaviour script, string method, params object[] arguments) => script.destroyed ? null :
        script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(script, BindingFlags.DoNotWrapExceptions, null, arguments, null);

    internal static void Step(Routine routine)
    {
        if (routine.stopped || routine.owner.destroyed || !routine.body.MoveNext() || routine.stopped)
        {
            routines.Remove(routine);
            return;
        }
        if (!routines.Contains(routine))
            routines.Add(routine);
        routine.time = time + (routine.body.Current is WaitForSeconds wait ? wait.seconds : 0);
    }

    // A collider that the body comes into contact with stops it and gets OnCollisionEnter2D once.
    static void Move(Rigidbody2D body)
    {
        Transform place = body.transform;
        Vector3 before = place.position;
        place.position = new Vector3(before.x + body.velocity.x * Time.deltaTime, before.y + body.velocity.y * Time.deltaTime, before.z);
        BoxCollider2D own = body.GetComponent<BoxCollider2D>();
        if (own == null)
            return;
        bool blocked = false;
        foreach (BoxCollider2D other in Live<BoxCollider2D>().Where(c => c != own))
        {
            var (a, b) = (Box(own), Box(other));
            float left = Math.Max(a.left, b.left), right = Math.Min(a.right, b.right);
            float bottom = Math.Max(a.bottom, b.bottom), top = Math.Min(a.top, b.top);
            if (left >= right || bottom >= top)
            {
                contacts.Remove((own, other));
                continue;
            }
            blocked = true;
            if (contacts.Add((own, other)))
            {
                Collision2D collision = new Collision2D(other, new[] { new ContactPoint2D(new Vector2((left + right) / 2, (bottom + top) / 2)) });
                // Only the moving body's scripts are told; Unity also sends OnCollisionEnter2D to
                // the other object.
                foreach (MonoBehaviour script in body.gameObject.components.OfType<MonoBehaviour>().ToList())
                    Send(script, "OnCollisionEnter2D", collision);
            }
        }
        if (blocked)
        {
            place.position = before;
            body.velocity = Vector2.zero;
        }
    }

    internal static (float left, float bottom, float right, float top) Box(BoxCollider2D collider)
    {
        Transform place = collider.transform;
        float halfWidth = collider.size.x * place.localScale.x / 2, halfHeight = collider.size.y * place.localScale.y / 2;
        return (place.position.x - halfWidth, place.position.y - halfHeight, place.position.x + halfWidth, place.position.y + halfHeight);
    }

    static void Kill(Object target)
    {
        // A component passed to Destroy is ignored, unlike Unity, which removes it from its
        // object.
        if (target is not GameObject gone || gone.destroyed)
            return;
        gone.destroyed = true;
        objects.Remove(gone);
        foreach (Component part in gone.components)
        {
            if (part is MonoBehaviour script)
                Send(script, "OnDestroy");
            part.destroyed = true;
        }
    }
}
