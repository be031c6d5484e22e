// Stand-in for the Unity engine; no part of the plug-in. Nothing is drawn: values are kept.
using System.Collections;
using System.Globalization;
using System.Reflection;

namespace UnityEngine;

public class Object
{
    public string name { get; set; }
    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)original.Copy(parent);
    internal virtual Object Copy(Transform parent) => (Object)MemberwiseClone();
    public static void Destroy(Object obj) => obj.Kill();
    internal virtual void Kill() { }
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject, new() => new T();
}

public class Sprite : Object { }

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    internal override void Kill() => gameObject.comps.Remove(this);
}

public class MonoBehaviour : Component
{
    internal static readonly List<MonoBehaviour> Live = new();
    // Found by name, as the engine does.
    internal void Call(string method) =>
        GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(this, null);
    internal override void Kill() { base.Kill(); if (Live.Remove(this)) Call("OnDestroy"); }
}

public class GameObject : Object
{
    internal readonly List<Component> comps = new();
    public Transform transform { get; }
    public GameObject(string name) { this.name = name; transform = AddComponent<Transform>(); }
    public T AddComponent<T>() where T : Component, new() => (T)Add(new T());
    public T GetComponent<T>() => comps.OfType<T>().FirstOrDefault();

    private Component Add(Component c)
    {
        c.gameObject = this;
        comps.Add(c);
        if (c is MonoBehaviour b) { MonoBehaviour.Live.Add(b); b.Call("Awake"); }
        return c;
    }

    internal override Object Copy(Transform parent)
    {
        var g = new GameObject(name);
        g.transform.SetParent(parent);
        foreach (var c in comps.Where(c => c is not Transform)) g.Add((Component)c.Copy(null));
        return g;
    }

    internal override void Kill()
    {
        transform.SetParent(null);
        foreach (var k in transform.kids.ToArray()) k.gameObject.Kill();
        foreach (var c in comps.ToArray()) c.Kill();
    }
}

public class Transform : Component, IEnumerable
{
    internal readonly List<Transform> kids = new();
    public Vector3 localPosition;
    public Transform parent { get; private set; }
    public Vector3 position => localPosition; // the callers' are roots
    public void SetParent(Transform p) { parent?.kids.Remove(this); parent = p; p?.kids.Add(this); }
    public Transform Find(string n) => kids.FirstOrDefault(k => k.gameObject.name == n);
    public IEnumerator GetEnumerator() => kids.ToList().GetEnumerator();
}

public struct Vector3(float x, float y, float z)
{
    public float x = x, y = y, z = z;
}

public struct Color(float r, float g, float b, float a = 1f)
{
    public float r = r, g = g, b = b, a = a;
    public static Color Lerp(Color a, Color b, float t) => new(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
}

public static class ColorUtility
{
    public static bool TryParseHtmlString(string s, out Color color)
    {
        color = default;
        string h = s?.StartsWith('#') == true ? s[1..] : "";
        if (h.Length == 3) h = string.Concat(h.Select(c => new string(c, 2)));
        if (h.Length == 6) h += "FF";
        if (h.Length != 8 || !uint.TryParse(h, NumberStyles.AllowHexSpecifier, null, out var v)) return false;
        color = new((v >> 24) / 255f, (v >> 16 & 255) / 255f, (v >> 8 & 255) / 255f, (v & 255) / 255f);
        return true;
    }
}

public enum KeyCode { H = 104, J = 106, LeftShift = 304 }

public static class Input
{
    internal static HashSet<KeyCode> down = new(), held = new();
    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);
}

public static class Time
{
    public static float deltaTime, time;
}

public sealed class Light : Component
{
    public Color color;
    public float range, intensity;
}

public sealed class ParticleSystem : Component
{
    public MainModule main { get; private set; } = new();
    public EmissionModule emission { get; private set; } = new();
    public ShapeModule shape { get; private set; } = new();
    public int particleCount { get; private set; }
    public void Emit(int count) => particleCount += count;

    internal override Object Copy(Transform parent)
    {
        var c = (ParticleSystem)base.Copy(parent);
        (c.main, c.emission, c.shape) = (main with { }, emission with { }, shape with { });
        return c;
    }

    public record MainModule { public MinMaxGradient startColor; public MinMaxCurve startSize, startLifetime, startSpeed; }
    public record EmissionModule { public MinMaxCurve rateOverTime; }
    public record ShapeModule { public float radius; }

    public struct MinMaxCurve
    {
        public float constant;
        public static implicit operator MinMaxCurve(float constant) => new() { constant = constant };
    }

    public struct MinMaxGradient
    {
        public Color color;
        public static implicit operator MinMaxGradient(Color color) => new() { color = color };
    }
}

// The host's part plays frames here (no Unity type): the last key goes down, the others are held.
public static class Frame
{
    public static void Play(float deltaTime, params KeyCode[] keys)
    {
        Time.deltaTime = deltaTime;
        Time.time += deltaTime;
        Input.held = keys.ToHashSet();
        Input.down = keys.TakeLast(1).ToHashSet();
        foreach (var b in MonoBehaviour.Live.ToArray()) b.Call("Update");
    }
}
