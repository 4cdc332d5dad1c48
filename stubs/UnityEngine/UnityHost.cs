// Stand-in for Unity's engine (not the real engine): the player loop. It wakes, starts and
// updates scripts, runs coroutines, destroys objects at the end of a frame and copies prefabs.
// The start and the tests drive it frame by frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    /// <summary>
    /// Each frame adds 1/60 s of game time, then runs steps in this order: Start on woken, active
    /// scripts, the input, Update on the scripts present when the frame began, coroutines that are
    /// due, then timed destroys. Messages are found by reflection and cached per type and name,
    /// including a cached null for a missing method. An exception thrown inside a message is
    /// rethrown with its own stack trace, whereas Unity logs it and goes on. A coroutine resumes no
    /// sooner than the next frame, and only once game time reaches its WaitForSeconds. Destroying a
    /// GameObject first destroys its children, then its components. OnDestroy runs only on scripts
    /// that were woken, and destroying a script drops its coroutines. Instantiate copies public
    /// fields and [SerializeField] fields, skipping readonly ones, and points references into the
    /// copied hierarchy at their copies.
    /// </summary>
    public static class UnityHost
    {
        public const float FrameTime = 1f / 60f;

        class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator body;
            public string methodName;
            public int resumeFrame;
            public float resumeTime;
        }

        class PendingDestroy
        {
            public Object target;
            public float time;
        }

        static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static List<Routine> routines = new List<Routine>();
        static List<PendingDestroy> pendingDestroys = new List<PendingDestroy>();
        static Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static int frameCount;

        // Forgets every object, the clock, the social platform and what PlayerPrefs read, as a
        // new run of the program would.
        public static void Reset()
        {
            behaviours.Clear();
            routines.Clear();
            pendingDestroys.Clear();
            frameCount = 0;
            Time.time = 0f;
            Social.Active = new LocalPlatform();
            PlayerPrefs.Forget();
        }

        // True while a coroutine runs or a timed Destroy waits.
        public static bool Busy
        {
            get { return routines.Count > 0 || pendingDestroys.Count > 0; }
        }

        // Runs frames until nothing is busy, or for maxSeconds of game time. The player's input,
        // if any, comes in the first frame, after Start and before Update, as Unity's does.
        public static void RunUntilIdle(float maxSeconds, Action input)
        {
            float end = Time.time + maxSeconds;
            Frame(input);
            while (Busy && Time.time < end)
            {
                Frame(null);
            }
        }

        static void Frame(Action input)
        {
            frameCount += 1;
            Time.time += FrameTime;

            MonoBehaviour[] current = behaviours.ToArray();
            foreach (MonoBehaviour behaviour in current)
            {
                if (Alive(behaviour) && !behaviour.started)
                {
                    behaviour.started = true;
                    Call(behaviour, "Start");
                }
            }
            if (input != null)
                input();
            foreach (MonoBehaviour behaviour in current)
            {
                if (Alive(behaviour) && behaviour.started)
                    Call(behaviour, "Update");
            }

            foreach (Routine routine in routines.ToArray())
            {
                if (routines.Contains(routine) && routine.resumeFrame <= frameCount && Time.time >= routine.resumeTime)
                    Advance(routine);
            }

            foreach (PendingDestroy pending in pendingDestroys.ToArray())
            {
                if (pending.time <= Time.time)
                {
                    pendingDestroys.Remove(pending);
                    DestroyNow(pending.target);
                }
            }
        }

        static bool Alive(MonoBehaviour behaviour)
        {
            return behaviour != null && behaviour.awoken && behaviour.gameObject.activeInHierarchy;
        }

        // The script's method of that name, public or not, looked up once a type.
        internal static MethodInfo FindMethod(Type type, string methodName)
        {
            (Type, string) key = (type, methodName);
            MethodInfo method;
            if (!messages.TryGetValue(key, out method))
            {
                method = type.GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                messages[key] = method;
            }
            return method;
        }

        internal static void Call(Component component, string methodName)
        {
            MethodInfo method = FindMethod(component.GetType(), methodName);
            if (method == null)
                return;
            try
            {
                method.Invoke(component, null);
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        internal static void Register(MonoBehaviour behaviour)
        {
            behaviours.Add(behaviour);
        }

        // Calls Awake once on every script of the hierarchy that is active.
        internal static void Awaken(GameObject gameObject)
        {
            if (!gameObject.activeInHierarchy)
                return;
            foreach (MonoBehaviour behaviour in gameObject.GetComponentsInChildren<MonoBehaviour>())
            {
                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    Call(behaviour, "Awake");
                }
            }
        }

        internal static void StartCoroutine(MonoBehaviour owner, IEnumerator body, string methodName = null)
        {
            Routine routine = new Routine();
            routine.owner = owner;
            routine.body = body;
            routine.methodName = methodName;
            routines.Add(routine);
            Advance(routine);
        }

        internal static void StopCoroutine(MonoBehaviour owner, string methodName)
        {
            routines.RemoveAll(r => ReferenceEquals(r.owner, owner) && r.methodName == methodName);
        }

        // Runs to the next yield: null waits a frame, WaitForSeconds waits that much game time.
        static void Advance(Routine routine)
        {
            if (routine.owner == null || !routine.body.MoveNext())
            {
                routines.Remove(routine);
                return;
            }
            routine.resumeFrame = frameCount + 1;
            WaitForSeconds wait = routine.body.Current as WaitForSeconds;
            routine.resumeTime = wait != null ? Time.time + wait.seconds : 0f;
        }

        internal static void Destroy(Object target, float delay)
        {
            PendingDestroy pending = new PendingDestroy();
            pending.target = target;
            pending.time = Time.time + delay;
            pendingDestroys.Add(pending);
        }

        static void DestroyNow(Object target)
        {
            if (target is null || target.destroyed)
                return;
            GameObject gameObject = target as GameObject;
            if (gameObject != null)
            {
                foreach (Transform child in gameObject.transform.children.ToArray())
                    DestroyNow(child.gameObject);
                foreach (Component component in gameObject.components.ToArray())
                    DestroyNow(component);
                gameObject.transform.Attach(null);
                gameObject.destroyed = true;
                return;
            }
            Component destroyed = (Component)target;
            MonoBehaviour behaviour = destroyed as MonoBehaviour;
            // OnDestroy runs while the object still stands.
            if (behaviour is not null && behaviour.awoken)
                Call(behaviour, "OnDestroy");
            destroyed.destroyed = true;
            destroyed.gameObject.components.Remove(destroyed);
            if (behaviour is not null)
            {
                behaviours.Remove(behaviour);
                routines.RemoveAll(r => ReferenceEquals(r.owner, behaviour));
            }
        }

        // Copies the whole hierarchy: fresh components whose field initialisers run, then the
        // serialized fields (public or [SerializeField]) copied, with references into the
        // original hierarchy pointed at the copy. The copy keeps its local position under parent.
        internal static GameObject Instantiate(GameObject original, Transform parent)
        {
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = Clone(original, copies);
            copy.name = original.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in copies)
            {
                if (pair.Key is Component)
                    CopyFields(pair.Key, pair.Value, copies);
            }
            copy.transform.Attach(parent);
            Awaken(copy);
            return copy;
        }

        static GameObject Clone(GameObject original, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(original.name);
            copies[original] = copy;
            copy.active = original.activeSelf;
            foreach (Component component in original.components)
            {
                if (component.GetType() == typeof(Transform))
                {
                    copies[component] = copy.transform;
                    continue;
                }
                Component fresh = (Component)Activator.CreateInstance(component.GetType());
                copy.Attach(fresh);
                copies[component] = fresh;
            }
            foreach (Transform child in original.transform.children)
                Clone(child.gameObject, copies).transform.Attach(copy.transform);
            return copy;
        }

        static void CopyFields(Object from, Object to, Dictionary<Object, Object> copies)
        {
            for (Type type = from.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false)))
                        continue;
                    object value = field.GetValue(from);
                    Object reference = value as Object;
                    Object copied;
                    if (reference is not null && copies.TryGetValue(reference, out copied))
                        value = copied;
                    field.SetValue(to, value);
                }
            }
        }
    }
}
