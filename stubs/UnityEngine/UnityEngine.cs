// A stand-in for the Unity engine: only what Ball Catch's scripts and its example call, doing the real work.
// Player is not Unity API: it runs the frames, as the Unity player does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;

namespace UnityEngine
{
    public record struct Vector3(float x, float y, float z)
    {
        public static Vector3 zero => new(0, 0, 0);
        public static Vector3 one => new(1, 1, 1);
    }

    public record struct Vector2(float x, float y)
    {
        public static Vector2 left => new(-1, 0);
        public static Vector2 right => new(1, 0);
        public static Vector2 operator *(Vector2 v, float f) => new(v.x * f, v.y * f);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
    }

    public struct Quaternion { public static Quaternion identity; }

    public record struct Color(float r, float g, float b, float a = 1);

    public static class Random
    {
        static readonly System.Random random = new();
        public static int Range(int min, int max) => random.Next(min, max);

        public static Color ColorHSV()
        {
            float h = random.NextSingle() * 6, s = random.NextSingle(), v = random.NextSingle();
            float F(float n) { float k = (n + h) % 6; return v - v * s * Math.Clamp(Math.Min(k, 4 - k), 0, 1); }
            return new Color(F(5), F(3), F(1));
        }
    }

    public static class Debug { public static void Log(object message) => Console.WriteLine(message); }

    public static class Time
    {
        public static float time, timeScale = 1;
        /// <summary>
        /// Each frame lasts a fixed 1/60 s times timeScale here, whereas Unity measures the real
        /// frame time.
        /// </summary>
        public static float deltaTime => timeScale / 60;
    }

    public enum KeyCode { LeftArrow, RightArrow, Space, Escape }

    public static class Input
    {
        public static HashSet<KeyCode> held = new(), down = new(); // set by the player
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
    }

    public class WaitForSeconds(float seconds) { public float seconds = seconds; }
    public class WaitForEndOfFrame { }

    public static class PlayerPrefs
    {
        static Dictionary<string, int> prefs = new();
        static string file => Environment.GetEnvironmentVariable("PLAYERPREFS") ?? "playerprefs.txt";

        public static void Load() => prefs = File.Exists(file)
            ? File.ReadAllLines(file).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1])) : new();
        public static bool HasKey(string key) => prefs.ContainsKey(key);
        public static int GetInt(string key) => prefs.GetValueOrDefault(key);
        public static void SetInt(string key, int value) => prefs[key] = value;
        public static void Save() => File.WriteAllLines(file, prefs.Select(p => p.Key + "=" + p.Value));
    }

    public enum RuntimePlatform { LinuxPlayer, WindowsPlayer, WindowsEditor, Android, WebGLPlayer }

    public static class Application
    {
        /// <summary>
        /// Fixed here; Unity takes the version from the project's player settings.
        /// </summary>
        public const string version = "1.0";
        public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public static string dataPath = Path.Combine(AppContext.BaseDirectory, AppDomain.CurrentDomain.FriendlyName + "_Data");
        public static bool quitting; // read by the player
        /// <summary>
        /// Only prints the URL, unlike Unity, which opens it.
        /// </summary>
        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);
        public static void Quit() => quitting = true;
    }

    public class WWW
    {
        static readonly HttpClient client = new();
        public string text, error;

        /// <summary>
        /// The download finishes inside the constructor, unlike Unity's WWW, which loads in the
        /// background and is waited on by yielding it.
        /// </summary>
        public WWW(string url)
        {
            string host = Environment.GetEnvironmentVariable("WWW_HOST");
            if (host != null) url = host + new Uri(url).PathAndQuery;
            try { text = client.GetStringAsync(url).Result; }
            catch (Exception e) { error = e.GetBaseException().Message; }
        }
    }

    public class Object
    {
        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            var clone = new GameObject(original.name + "(Clone)");
            clone.components = original.components.Select(c => (Component)c.MemberwiseClone()).ToList();
            clone.components.ForEach(c => c.gameObject = clone);
            clone.transform.position = position;
            return clone;
        }

        public static void Destroy(GameObject gameObject) => Player.destroyed.Add(gameObject);
        public static T[] FindObjectsOfType<T>() => Player.scene.Select(g => g.GetComponent<T>()).Where(c => c != null).ToArray();
    }

    public class GameObject : Object
    {
        public string name;
        public List<Component> components = new();
        internal bool visible;

        public GameObject(string name)
        {
            this.name = name;
            AddComponent<Transform>();
            Player.scene.Add(this);
        }

        public Transform transform => GetComponent<Transform>();
        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            return component;
        }
        public static GameObject Find(string name) => Player.scene.FirstOrDefault(g => g.name == name);
    }

    public class Component : Object
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Transform : Component
    {
        public Vector3 position, localScale = Vector3.one;
        public Transform parent;
        public void Translate(Vector3 v) => position = new(position.x + v.x, position.y + v.y, position.z + v.z);
    }

    public class Rigidbody2D : Component { public float gravityScale = 1; internal float speed; internal bool touching; }
    public class SpriteRenderer : Component { public Color color; }
    public class BoxCollider2D : Component { public Vector2 size = new(1, 1); }
    public class Collision2D { }

    public class MonoBehaviour : Component
    {
        internal bool started;

        public void StartCoroutine(string methodName) =>
            Player.Resume(new Player.Routine(this, methodName, (IEnumerator)Call(methodName)));
        public void StopCoroutine(string methodName) =>
            Player.routines.RemoveAll(r => r.owner == this && r.name == methodName);

        internal object Call(string method, params object[] args) => GetType()
            .GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, args);
    }

    public static class Player
    {
        public record Routine(MonoBehaviour owner, string name, IEnumerator steps) { public float at; }

        public static List<GameObject> scene = new();
        internal static List<GameObject> destroyed = new();
        internal static List<Routine> routines = new();

        public static void Begin()
        {
            scene.Clear();
            routines.Clear();
            Time.time = 0;
            Time.timeScale = 1;
            Application.quitting = false;
            PlayerPrefs.Load();
        }

        internal static void Resume(Routine routine)
        {
            if (!routine.steps.MoveNext()) return;
            routine.at = Time.time + (routine.steps.Current is WaitForSeconds wait ? wait.seconds : 0);
            routines.Add(routine);
        }

        public static void Frame()
        {
            Time.time += Time.deltaTime;
            var due = routines.Where(r => Time.time >= r.at - 0.001f).ToList();
            foreach (var b in Behaviours().Where(b => !b.started)) { b.started = true; b.Call("Start"); }
            foreach (var b in Behaviours()) b.Call("Update");
            foreach (var r in due.Where(routines.Remove)) Resume(r);
            foreach (var g in scene.ToList()) Move(g);
            destroyed.ForEach(g => scene.Remove(g));
            destroyed.Clear();
        }

        static void Move(GameObject g)
        {
            var body = g.GetComponent<Rigidbody2D>();
            var p = g.transform.position;
            if (body != null)
            {
                body.speed += 9.81f * body.gravityScale * Time.deltaTime;
                g.transform.position = p = p with { y = p.y - body.speed * Time.deltaTime };
                bool touching = scene.Any(o => o != g && Overlap(g, o));
                // Only the moving object's scripts get the message, with an empty Collision2D;
                // Unity sends it to both objects with contact details.
                if (touching && !body.touching) Send(g, "OnCollisionEnter2D", new Collision2D());
                body.touching = touching;
            }
            if (g.GetComponent<SpriteRenderer>() == null) return;
            // Visibility comes from a fixed box around the origin rather than from any camera as
            // in Unity.
            bool visible = Math.Abs(p.x) <= 9 && Math.Abs(p.y) <= 5;
            if (g.visible && !visible) Send(g, "OnBecameInvisible");
            g.visible = visible;
        }

        static bool Overlap(GameObject a, GameObject b)
        {
            BoxCollider2D ca = a.GetComponent<BoxCollider2D>(), cb = b.GetComponent<BoxCollider2D>();
            if (ca == null || cb == null) return false;
            Vector3 pa = a.transform.position, pb = b.transform.position;
            return Math.Abs(pa.x - pb.x) < (ca.size.x + cb.size.x) / 2 && Math.Abs(pa.y - pb.y) < (ca.size.y + cb.size.y) / 2;
        }

        public static void Quit() => Behaviours().ForEach(b => b.Call("OnApplicationQuit"));

        static List<MonoBehaviour> Behaviours() => scene.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();
        static void Send(GameObject g, string method, params object[] args) =>
            g.components.OfType<MonoBehaviour>().ToList().ForEach(b => b.Call(method, args));
    }
}

namespace UnityEngine.UI
{
    public class Text : Component { public string text; }
    public class Button : Component { }
}
