// Stand-in for Unity: the host's side of the engine (the scene, its frame loop and the inspector's
// field wiring) and scene loading, for the game scripts in src/ to run here.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    /// <summary>What the engine does around the scripts: holds the scene and runs its frames.</summary>
    public static class Engine
    {
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> destroyed = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frameCount;
        private static readonly HashSet<Component> woken = new HashSet<Component>();
        private static readonly HashSet<Component> started = new HashSet<Component>();
        private static readonly Dictionary<(System.Type, string), MethodInfo> messages = new Dictionary<(System.Type, string), MethodInfo>();

        /// <summary>Empties the scene and names the new one, as opening a scene does.</summary>
        public static void NewScene(string name)
        {
            objects.Clear();
            destroyed.Clear();
            coroutines.Clear();
            woken.Clear();
            started.Clear();
            SceneManager.current = name;
            SceneManager.loading = null;
        }

        /// <summary>Sets a field by name, private [SerializeField] ones too, as loading a scene does.</summary>
        public static void SetField(object target, string field, object value)
        {
            target.GetType().GetField(field, AnyInstance).SetValue(target, value);
        }

        /// <summary>Runs one frame of the given length, in seconds.</summary>
        public static void RunFrame(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            frameCount++;

            foreach (Behaviour behaviour in Components().OfType<Behaviour>())
            {
                if (woken.Add(behaviour)) Send(behaviour, "Awake");
            }
            foreach (Behaviour behaviour in Behaviours(false))
            {
                if (woken.Contains(behaviour) && started.Add(behaviour)) Send(behaviour, "Start");
            }

            Physics.Step();

            foreach (Behaviour behaviour in Behaviours(true))
            {
                Send(behaviour, "Update");
            }
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                // A routine started this frame has run its first step already.
                if (coroutine.startFrame != frameCount && !coroutine.routine.MoveNext())
                {
                    coroutines.Remove(coroutine);
                }
            }
            foreach (Behaviour behaviour in Behaviours(true))
            {
                Send(behaviour, "LateUpdate");
            }

            foreach (GameObject obj in destroyed)
            {
                Remove(obj);
            }
            destroyed.Clear();
            if (SceneManager.loading != null)
            {
                NewScene(SceneManager.loading);
            }
        }

        /// <summary>The components of the objects in play (active, with active parents).</summary>
        internal static List<Component> Components()
        {
            return objects.Where(o => o.activeInHierarchy).SelectMany(o => o.components).ToList();
        }

        private static List<Behaviour> Behaviours(bool startedOnly)
        {
            return Components().OfType<Behaviour>().Where(b => b.enabled && (!startedOnly || started.Contains(b))).ToList();
        }

        /// <summary>Calls the named method, public or private, if the component has it.</summary>
        internal static void Send(Component target, string method, params object[] args)
        {
            System.Type type = target.GetType();
            if (!messages.TryGetValue((type, method), out MethodInfo info))
            {
                info = type.GetMethod(method, AnyInstance);
                messages[(type, method)] = info;
            }
            info?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
        }

        private static void Remove(GameObject obj)
        {
            objects.Remove(obj);
            for (int i = 0; i < obj.transform.childCount; i++)
            {
                Remove(obj.transform.GetChild(i).gameObject);
            }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static string current;
        internal static string loading;

        /// <summary>At the end of the frame the current scene's objects are gone and this one is loaded.</summary>
        public static void LoadScene(string sceneName)
        {
            loading = sceneName;
        }

        public static Scene GetActiveScene()
        {
            return new Scene { name = current };
        }
    }
}
