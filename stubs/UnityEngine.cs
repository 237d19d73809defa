// A plain stand-in for the Unity engine, not the engine itself: just the members the game's scripts
// call and the few the start needs to play the host's part. No rendering, gravity, collisions or sound.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public static Vector3 forward => new Vector3(0f, 0f, 1f);
    public static Vector3 operator *(Vector3 v, float f) => new Vector3(v.x * f, v.y * f, v.z * f);
}

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 down => new Vector2(0f, -1f);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
}

public struct Quaternion
{
    public static Quaternion identity;
}

public class Transform
{
    public Vector3 position;
    public Vector3 eulerAngles;
}

public class Object
{
    public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
    {
        GameObject copy = new GameObject();
        copy.transform.position = position;
        foreach(Component component in original.components)
        {
            Component clone = (Component)component.MemberwiseClone();
            clone.gameObject = copy;
            copy.components.Add(clone);
        }
        PlayerLoop.scene.Add(copy);
        return copy;
    }

    public static void Destroy(Object obj, float t)
    {
        ((GameObject)obj).destroyTime = PlayerLoop.time + t;
    }
}

public class GameObject : Object
{
    public Transform transform = new Transform();
    internal List<Component> components = new List<Component>();
    internal float destroyTime = float.MaxValue;

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public T AddComponent<T>() where T : Component, new()
    {
        T component = new T { gameObject = this };
        components.Add(component);
        return component;
    }
}

public class Component : Object
{
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

public class MonoBehaviour : Component
{
    internal bool started;
}

public class Camera : Component
{
    public float orthographicSize;

    public static Camera main;

    // An 800 x 600 pixel screen centred on the camera, its height spanning 2 x orthographicSize.
    public Vector3 ScreenToWorldPoint(Vector3 pixel)
    {
        float unit = orthographicSize / 300f;
        return new Vector3(transform.position.x + (pixel.x - 400f) * unit, transform.position.y + (pixel.y - 300f) * unit, 0f);
    }
}

public class AudioSource : Component
{
    public bool isPlaying;

    // There is no sound device: playing only marks the source.
    public void Play() => isPlaying = true;
}

public class Collider2D : Component
{
}

public struct RaycastHit2D
{
    public Collider2D collider;
}

// Each live collider is a 1 x 1 square around its object's position, rotation left out.
public static class Physics2D
{
    private static IEnumerable<Collider2D> Colliders => PlayerLoop.scene.Select(o => o.GetComponent<Collider2D>()).Where(c => c != null);

    public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
    {
        RaycastHit2D hit = new RaycastHit2D();
        foreach(Collider2D collider in Colliders)
        {
            // The ray's stretch inside the square, narrowed axis by axis; a parallel axis divides to infinities.
            Vector2 centre = collider.transform.position;
            float near = 0f, far = distance;
            foreach((float o, float d, float c) in new[] { (origin.x, direction.x, centre.x), (origin.y, direction.y, centre.y) })
            {
                float a = (c - 0.5f - o) / d, b = (c + 0.5f - o) / d;
                near = Math.Max(near, Math.Min(a, b));
                far = Math.Min(far, Math.Max(a, b));
            }
            if(near <= far)
            {
                distance = near;
                hit.collider = collider;
            }
        }
        return hit;
    }

    public static Collider2D OverlapPoint(Vector2 point) => Colliders.FirstOrDefault(c =>
        Math.Abs(point.x - c.transform.position.x) <= 0.5f && Math.Abs(point.y - c.transform.position.y) <= 0.5f);
}

public enum KeyCode { Escape, Equals, Minus }

// State that the host sets for the next frame (one button, the left); the frame clears all but the pointer.
public static class Input
{
    public static Vector3 mousePosition;
    public static HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
    public static bool buttonDown, buttonUp;

    public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
    public static bool GetMouseButtonDown(int button) => buttonDown;
    public static bool GetMouseButtonUp(int button) => buttonUp;
}

public static class Time
{
    public static float deltaTime;
}

public static class Application
{
    public static string persistentDataPath = ".";
    public static void Quit() => PlayerLoop.quit = true;
}

public static class Random
{
    private static System.Random random = new System.Random();

    public static int Range(int min, int max) => random.Next(min, max);

    // Both ends can come out.
    public static float Range(float min, float max) => min + (max - min) * random.Next(0x1000001) / 0x1000000;
}

// The host's side: the live scene and one frame of the player loop.
public static class PlayerLoop
{
    public static List<GameObject> scene = new List<GameObject>();
    public static float time;
    public static bool quit;

    public static void Frame(float deltaTime)
    {
        Time.deltaTime = deltaTime;
        time += deltaTime;
        List<MonoBehaviour> behaviours = scene.SelectMany(o => o.components.OfType<MonoBehaviour>()).ToList();
        foreach(MonoBehaviour behaviour in behaviours.Where(b => !b.started))
        {
            behaviour.started = true;
            Call(behaviour, "Start");
        }
        foreach(MonoBehaviour behaviour in behaviours)
        {
            Call(behaviour, "Update");
        }
        scene.RemoveAll(o => o.destroyTime <= time);
        Input.keysDown.Clear();
        Input.buttonDown = Input.buttonUp = false;
    }

    private static void Call(MonoBehaviour behaviour, string name) =>
        behaviour.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null);
}
