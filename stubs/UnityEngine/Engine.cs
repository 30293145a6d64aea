// Stand-in for the engine's clock, application, log, scene loading and 2D physics queries, plus
// Engine: the host's handle that ticks frames (Start, Update, coroutines) as the engine's loop would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float timeSinceLevelLoad { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Application
    {
        public static string version { get; set; } = "1.0";
        /// <summary>Settable so the host can point the game's data folders where it wants.</summary>
        public static string persistentDataPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "PersistentData");
        public static string streamingAssetsPath { get; set; } = Path.Combine(Directory.GetCurrentDirectory(), "StreamingAssets");
        public static event Action<string, string, LogType> logMessageReceived;

        public static void Quit()
        {
            foreach (var go in GameObject.all.ToList()) go.SendMessage("OnApplicationQuit");
        }

        internal static void Log(object message, LogType type)
        {
            (type == LogType.Log ? Console.Out : Console.Error).WriteLine(type == LogType.Log ? $"{message}" : $"[{type}] {message}");
            logMessageReceived?.Invoke($"{message}", "", type);
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Application.Log(message, LogType.Log); }
        public static void LogWarning(object message) { Application.Log(message, LogType.Warning); }
        public static void LogError(object message) { Application.Log(message, LogType.Error); }
        public static void LogException(Exception e) { Application.Log(e.Message, LogType.Exception); }
    }

    /// <summary>The host's side of the engine: ticks frames and clears the world.</summary>
    public static class Engine
    {
        /// <summary>Raised at the end of every frame, after Update and coroutines (tweens hook in here).</summary>
        public static event Action FrameEnded;

        public static void Frame(float deltaTime = 1f / 60f)
        {
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;
            var live = Live();
            foreach (var b in live.Where(b => !b.started)) { b.started = true; b.gameObject.Send(b, "Start", null); }
            foreach (var b in live.Where(Runs)) b.gameObject.Send(b, "Update", null);
            foreach (var b in live.Where(Runs))
                foreach (var co in b.coroutines.ToList())
                    if (!MonoBehaviour.Step(co)) b.coroutines.Remove(co);
            FrameEnded?.Invoke();
        }

        public static void Frames(int count, float deltaTime = 1f / 60f)
        {
            for (int i = 0; i < count; i++) Frame(deltaTime);
        }

        static List<MonoBehaviour> Live()
        {
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<MonoBehaviour>().Where(b => b.enabled)).ToList();
        }

        static bool Runs(MonoBehaviour b) { return b && b.enabled && b.gameObject.activeInHierarchy; }

        /// <summary>Destroys every object, kept ones too, and restarts the clocks.</summary>
        public static void Reset()
        {
            foreach (var go in GameObject.all.Where(g => g.transform.parent == null).ToList()) Object.Destroy(go);
            Time.time = Time.timeSinceLevelLoad = 0;
            Time.timeScale = 1f;
        }
    }

    public enum ForceMode2D { Force, Impulse }

    public class Rigidbody2D : Component
    {
        public float mass = 1f;
        public Vector2 velocity { get; set; }
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            velocity += force * ((mode == ForceMode2D.Impulse ? 1f : Time.deltaTime) / mass);
        }
    }

    public class Collider2D : Behaviour { }

    public struct ContactPoint2D
    {
        public Vector2 normal;
    }

    /// <summary>What the host reports when physics would find a contact.</summary>
    public class Collision2D
    {
        public GameObject gameObject;
        public Vector2 relativeVelocity;
        public ContactPoint2D[] contacts = new ContactPoint2D[0];
    }

    public static class Physics2D
    {
        /// <summary>Enabled colliders on active objects whose position lies within the circle.</summary>
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius)
        {
            return GameObject.all.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider2D>())
                .Where(c => c.enabled && Vector3.Distance(c.transform.position, point) <= radius).ToArray();
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Destroys the objects not kept with DontDestroyOnLoad and restarts the level clock.</summary>
        public static void LoadScene(string sceneName)
        {
            foreach (var go in GameObject.all.Where(g => g.transform.parent == null && !g.kept).ToList()) Object.Destroy(go);
            Time.timeSinceLevelLoad = 0;
        }
    }
}
