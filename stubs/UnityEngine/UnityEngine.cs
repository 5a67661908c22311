// Stand-in for the Unity engine (UnityEngine, .UI, .Networking): the members the launcher's scripts call, and Engine,
// a plain frame loop. Its screen is the console: Text and SetActive changes, OpenURL, SetResolution, Quit are printed.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class GameObject
    {
        public string name;
        public bool activeSelf;
        public Transform transform;
        List<Component> components = new List<Component>();

        public GameObject(string name, bool active = true)
        {
            this.name = name;
            activeSelf = active;
            transform = AddComponent<Transform>();
        }

        public T AddComponent<T>() where T : Component, new()
        {
            T component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour) Engine.Behaviours.Add(behaviour);
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SetActive(bool value)
        {
            if (activeSelf != value) Console.WriteLine(name + (value ? " shown" : " hidden"));
            activeSelf = value;
        }
    }

    public class Component
    {
        public GameObject gameObject;
        public Transform transform => gameObject.transform;
    }

    public class Transform : Component
    {
        public Quaternion rotation = Quaternion.Euler(0, 0, 0);
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Returns nothing, where Unity returns a Coroutine; as in Unity, the routine runs to its
        /// first yield at once.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => Engine.Step(routine);
    }

    public struct Quaternion
    {
        public System.Numerics.Quaternion Value;

        // Unity turns around z, x, then y
        public static Quaternion Euler(float x, float y, float z) =>
            new Quaternion { Value = System.Numerics.Quaternion.CreateFromYawPitchRoll(y * MathF.PI / 180, x * MathF.PI / 180, z * MathF.PI / 180) };

        public static Quaternion operator *(Quaternion a, Quaternion b) => new Quaternion { Value = a.Value * b.Value };
    }

    public struct Resolution
    {
        public int width, height;
    }

    // a plain display
    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920x1080 whatever the display, where Unity reports the monitor's real mode.
        /// </summary>
        public static Resolution currentResolution = new Resolution { width = 1920, height = 1080 };

        /// <summary>
        /// The fullscreen argument is ignored.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) => Console.WriteLine("SetResolution " + width + "x" + height);
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork }

    public static class Application
    {
        public static NetworkReachability internetReachability =>
            NetworkInterface.GetAllNetworkInterfaces().Any(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;

        public static void OpenURL(string url) => Console.WriteLine("OpenURL " + url);

        public static void Quit()
        {
            Console.WriteLine("Quit");
            Engine.Quitting = true;
        }
    }

    public class WaitForSeconds
    {
        public DateTime Until;

        /// <summary>
        /// Counted on the wall clock from construction, where Unity counts scaled game time from
        /// the yield.
        /// </summary>
        public WaitForSeconds(float seconds) => Until = DateTime.Now.AddSeconds(seconds);
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    // Each frame: the queued clicks, Start once for each enabled behaviour, Update for each enabled one, then the
    // coroutines whose wait is over.
    public static class Engine
    {
        public static List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        public static ConcurrentQueue<Action> Calls = new ConcurrentQueue<Action>();
        public static bool Quitting;
        static HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();
        static List<(IEnumerator routine, int frame)> routines = new List<(IEnumerator, int)>();
        static int frame;

        public static void Reset()
        {
            Behaviours.Clear();
            Calls.Clear();
            started.Clear();
            routines.Clear();
            Quitting = false;
        }

        // runs frames until Application.Quit, done() or the seconds pass
        public static void Run(Func<bool> done, int seconds = int.MaxValue)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!Quitting && !done() && DateTime.Now < end)
            {
                frame++;
                while (Calls.TryDequeue(out Action call)) Try(call);
                // Only Start and Update are called, and only the behaviour's enabled flag is
                // checked: unlike Unity, Awake, OnEnable and LateUpdate never run, and behaviours
                // on inactive objects still update.
                foreach (MonoBehaviour behaviour in Behaviours.ToArray())
                    if (behaviour.enabled && started.Add(behaviour)) Call(behaviour, "Start");
                foreach (MonoBehaviour behaviour in Behaviours.ToArray())
                    if (behaviour.enabled) Call(behaviour, "Update");
                foreach (var waiting in routines.ToArray())
                {
                    object wait = waiting.routine.Current;
                    if (waiting.frame < frame && (wait is WaitForSeconds w ? DateTime.Now >= w.Until : !(wait is Task t) || t.IsCompleted))
                    {
                        routines.Remove(waiting);
                        Step(waiting.routine);
                    }
                }
                Thread.Sleep(10);
            }
        }

        // runs a coroutine up to its next yield
        public static void Step(IEnumerator routine) => Try(() => { if (routine.MoveNext()) routines.Add((routine, frame)); });

        static void Call(MonoBehaviour behaviour, string method) =>
            Try(() => behaviour.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, null));

        // an exception is printed, as Unity logs it, and the loop goes on
        static void Try(Action action)
        {
            try { action(); }
            catch (Exception e)
            {
                if (e is TargetInvocationException) e = e.InnerException;
                Console.WriteLine(e.GetType().Name + ": " + e.Message);
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Slider : Component
    {
        public float maxValue = 1;
        float current;

        public float value { get => current; set => current = Math.Clamp(value, 0, maxValue); }
    }

    public class Text : Component
    {
        string current;

        public string text
        {
            get => current;
            set
            {
                if (current != value) Console.WriteLine(gameObject.name + ": " + value);
                current = value;
            }
        }
    }

    public class Button : Behaviour { }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data;

        internal virtual void Receive(byte[] body) => data = body;
    }

    public class DownloadHandlerFile : DownloadHandler
    {
        string path;

        public DownloadHandlerFile(string path) => this.path = path;

        internal override void Receive(byte[] body) => File.WriteAllBytes(path, body);
    }

    public class UnityWebRequest
    {
        static HttpClient client = new HttpClient();
        string url;
        public string error;
        public DownloadHandler downloadHandler = new DownloadHandler();

        public static UnityWebRequest Get(string url) => new UnityWebRequest { url = url };

        // yielded, the frame loop waits until it is done; a failed request is printed and sets error
        public Task SendWebRequest() => Task.Run(async () =>
        {
            try
            {
                Uri uri = new Uri(url);
                downloadHandler.Receive(uri.IsFile ? File.ReadAllBytes(uri.LocalPath) : await client.GetByteArrayAsync(uri));
            }
            catch (Exception e)
            {
                Console.WriteLine("UnityWebRequest " + url + ": " + (error = e.Message));
            }
        });
    }
}
