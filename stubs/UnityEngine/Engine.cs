// Stand-in for Unity's engine, not Unity's code: the members that only the host needs (scene
// builders by name, one frame, the key and mouse feed, whether Quit was called) and the messages
// that the engine sends to scripts by name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>A frame lasts 1/60 s.</summary>
        internal const float FrameTime = 1f / 60f;

        /// <summary>Builders of the scenes by name: each makes every object and sets every field.</summary>
        public static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();

        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static string PendingScene;
        internal static string SceneName { get; private set; }
        public static bool QuitCalled { get; internal set; }

        static bool _building;
        static float _fixedTime;
        static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();

        /// <summary>Drops the scene, the input, the pause and the quit, as at a new start.</summary>
        public static void Reset()
        {
            Objects.Clear();
            Physics.Clear();
            PendingScene = SceneName = null;
            QuitCalled = false;
            Time.timeScale = 1f;
            _fixedTime = 0f;
            Input.Held.Clear();
            Input.WasHeld.Clear();
            Input.MouseX = Input.MouseY = 0f;
        }

        public static void Hold(KeyCode key) => Input.Held.Add(key);
        public static void Release(KeyCode key) => Input.Held.Remove(key);

        /// <summary>The mouse move of the next frame.</summary>
        public static void Look(float dx, float dy)
        {
            Input.MouseX = dx;
            Input.MouseY = dy;
        }

        /// <summary>Load a scene asked for; Start; the fixed steps that the scaled time allows;
        /// Update; LateUpdate; then input moves on.</summary>
        public static void Frame()
        {
            if (PendingScene != null)
                Load();

            foreach (var behaviour in Live())
                if (!behaviour.Started && IsLive(behaviour))
                {
                    behaviour.Started = true;
                    Send(behaviour, "Start");
                }

            _fixedTime += FrameTime * Time.timeScale;
            while (_fixedTime >= Time.fixedDeltaTime - 1e-5f)
            {
                _fixedTime -= Time.fixedDeltaTime;
                SendAll("FixedUpdate");
                Physics.Step();
            }

            SendAll("Update");
            SendAll("LateUpdate");

            Input.WasHeld.Clear();
            Input.WasHeld.UnionWith(Input.Held);
            Input.MouseX = Input.MouseY = 0f;
        }

        static void Load()
        {
            if (!Scenes.TryGetValue(PendingScene, out var build))
                throw new ArgumentException("No scene named " + PendingScene);
            SceneName = PendingScene;
            PendingScene = null;
            Objects.Clear();
            Physics.Clear();
            _building = true;
            build();
            _building = false;
            for (int i = 0; i < Objects.Count; i++)
                if (Objects[i].activeInHierarchy)
                    foreach (var component in Objects[i].Components.ToArray())
                        Awake(component);
        }

        /// <summary>Awake once per script, when its object is first active in the hierarchy, and
        /// never while a scene is being built.</summary>
        internal static void Awake(Component component)
        {
            if (_building || component is not MonoBehaviour behaviour || behaviour.Awoken)
                return;
            behaviour.Awoken = true;
            Send(behaviour, "Awake");
        }

        internal static void AwakeTree(GameObject gameObject)
        {
            if (!gameObject.activeInHierarchy)
                return;
            foreach (var component in gameObject.Components.ToArray())
                Awake(component);
            foreach (var child in gameObject.transform.Children.ToArray())
                AwakeTree(child.gameObject);
        }

        static MonoBehaviour[] Live() => Object.FindObjectsOfType<MonoBehaviour>();

        static bool IsLive(MonoBehaviour behaviour) => behaviour.enabled && behaviour.gameObject.activeInHierarchy;

        static void SendAll(string message)
        {
            foreach (var behaviour in Live())
                if (behaviour.Started && IsLive(behaviour))
                    Send(behaviour, message);
        }

        /// <summary>Sends a message to every active, enabled script on the object.</summary>
        internal static void Send(GameObject gameObject, string message, object argument)
        {
            foreach (var behaviour in gameObject.Components.OfType<MonoBehaviour>().ToArray())
                if (IsLive(behaviour))
                    Send(behaviour, message, argument);
        }

        static void Send(MonoBehaviour behaviour, string message, params object[] arguments)
        {
            var key = (behaviour.GetType(), message);
            if (!Methods.TryGetValue(key, out var method))
                Methods[key] = method = key.Item1.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (method == null)
                return;
            try
            {
                method.Invoke(behaviour, method.GetParameters().Length == 0 ? null : arguments);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }
    }
}
