// Stand-in for the Unity engine's own part: the scene list, scene loading and the frame loop, as the
// host program's entry into the stand-in (what a Unity player does, not Unity itself).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Host
	{
		sealed class Scene { public int index; public string name; public Action build; }

		static readonly List<Scene> s_scenes = new List<Scene>();
		static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<Object> s_destroyQueue = new List<Object>();
		static readonly List<(Scene scene, bool additive, AsyncOperation op)> s_loads = new List<(Scene, bool, AsyncOperation)>();
		static readonly List<Action> s_posted = new List<Action>();
		static readonly Dictionary<Type, int> s_order = new Dictionary<Type, int>();
		static readonly Dictionary<(Type, string), MethodInfo> s_messages = new Dictionary<(Type, string), MethodInfo>();
		static List<Component> s_building;

		internal static int s_loadedLevel = -1;
		internal static string s_loadedLevelName = string.Empty;

		/// <summary>True once Application.Quit was called and OnApplicationQuit has been sent.</summary>
		public static bool quit { get; private set; }

		/// <summary>Registers a scene of the build list; index -1 keeps it out of the numbered list.</summary>
		public static void RegisterScene(int index, string name, Action build)
		{
			s_scenes.Add(new Scene { index = index, name = name, build = build });
		}

		/// <summary>Sets a script's execution order, as the project settings would (lower runs first).</summary>
		public static void SetExecutionOrder(Type type, int order) { s_order[type] = order; }

		internal static int levelCount { get { return s_scenes.Count(s => s.index >= 0); } }

		/// <summary>Destroys every object and forgets the scenes, clocks and input: a fresh player.</summary>
		public static void Reset()
		{
			foreach (GameObject go in s_objects.Where(o => o.transform.parent == null).ToList()) Destroy(go, true);
			s_objects.Clear(); s_behaviours.Clear(); s_coroutines.Clear(); s_destroyQueue.Clear();
			s_scenes.Clear(); s_loads.Clear(); s_posted.Clear(); s_order.Clear();
			s_loadedLevel = -1; s_loadedLevelName = string.Empty; quit = false;
			Time.Reset(); Input.Feed(null, null); Application.s_openedURL = null; Application.s_quitRequested = false; PlayerPrefs.DeleteAll();
		}

		/// <summary>Loads a scene now, as the player does with the first scene of the build list.</summary>
		public static void LoadScene(int index) { Load(s_scenes.First(s => s.index == index), false); }

		/// <summary>Marks an object and its children as a prefab: outside the scene until instantiated.</summary>
		public static GameObject Prefab(GameObject go)
		{
			foreach (GameObject o in go.Hierarchy(true)) { o.m_prefab = true; s_objects.Remove(o); }
			return go;
		}

		/// <summary>Runs an action at the start of the next frame (an answer from a service).</summary>
		public static void Post(Action action) { s_posted.Add(action); }

		/// <summary>Steps one frame of the given length with that frame's touches and pressed keys.</summary>
		public static void Step(float seconds, Touch[] touches = null, KeyCode[] keys = null)
		{
			Input.Feed(touches, keys);
			foreach (var load in s_loads.ToList()) { s_loads.Remove(load); Load(load.scene, load.additive); load.op.isDone = true; }
			foreach (Action action in s_posted.ToList()) { s_posted.Remove(action); action(); }
			Time.Advance(seconds);

			foreach (MonoBehaviour b in Ordered().Where(b => !b.m_started && Live(b)).ToList())
			{
				if (!Live(b)) continue;
				b.m_started = true;
				Call(b, "Start");
			}
			// FixedUpdate and the physics step run once per frame here, with that frame's own
			// delta, and not at all while timeScale is 0; Unity runs them zero or more times a
			// frame at a fixed timestep.
			if (Time.timeScale > 0f)
			{
				Send("FixedUpdate");
				Physics.Step(Time.deltaTime);
			}
			Send("Update");
			foreach (Coroutine c in s_coroutines.ToList())
			{
				if (c.m_wakeTime <= Time.time && c.m_frame < Time.frameCount && s_coroutines.Contains(c)) Resume(c);
			}
			GUI.drawn.Clear();
			// OnGUI is sent once per frame here; Unity calls it at least twice a frame, for the
			// layout and repaint events, and once more for each input event.
			Send("OnGUI");
			foreach (Object o in s_destroyQueue.ToList()) Destroy(o, true);
			s_destroyQueue.Clear();
			if (Application.s_quitRequested && !quit)
			{
				foreach (MonoBehaviour b in s_behaviours.ToList()) Call(b, "OnApplicationQuit");
				quit = true;
			}
		}

		/// <summary>Sends OnApplicationPause to every script, as the player does when the app is paused or resumed.</summary>
		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour b in s_behaviours.ToList()) Call(b, "OnApplicationPause", paused);
		}

		internal static void RequestLoad(string name, int index, bool additive, AsyncOperation op)
		{
			Scene scene = s_scenes.FirstOrDefault(s => name != null ? s.name == name : s.index == index);
			if (scene == null) { Debug.LogError("Scene not in the build list: " + (name ?? index.ToString())); return; }
			s_loads.Add((scene, additive, op ?? new AsyncOperation()));
		}

		static void Load(Scene scene, bool additive)
		{
			if (!additive)
			{
				foreach (GameObject go in s_objects.Where(o => o.transform.parent == null && !o.m_keep).ToList()) Destroy(go, true);
				s_loadedLevel = scene.index;
				s_loadedLevelName = scene.name;
			}
			s_building = new List<Component>();
			try { scene.build(); }
			finally
			{
				List<Component> built = s_building;
				s_building = null;
				foreach (Component c in built.Where(c => c.gameObject.activeInHierarchy && !c.gameObject.m_prefab)) Wake(c);
			}
		}

		internal static void Created(GameObject go) { s_objects.Add(go); }

		internal static void Added(Component c)
		{
			if (s_building != null) { s_building.Add(c); return; }
			if (c.gameObject.activeInHierarchy && !c.gameObject.m_prefab) Wake(c);
		}

		static void Wake(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null || b.m_awoken || b.m_destroyed) return;
			b.m_awoken = true;
			s_behaviours.Add(b);
			Call(b, "Awake");
			if (b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnEnable");
		}

		internal static void ActivationChanged(GameObject root, bool active)
		{
			foreach (GameObject go in Affected(root, root).ToList())
			{
				if (go.m_prefab) continue;
				foreach (MonoBehaviour b in go.m_components.OfType<MonoBehaviour>().ToList())
				{
					if (active && !b.m_awoken) { if (s_building == null) Wake(b); }
					else if (b.m_awoken && b.enabled) Call(b, active ? "OnEnable" : "OnDisable");
					if (!active) s_coroutines.RemoveAll(c => c.m_owner == b);
				}
			}
		}

		static IEnumerable<GameObject> Affected(GameObject go, GameObject root)
		{
			if (go != root && !go.m_activeSelf) yield break;
			yield return go;
			foreach (Transform child in go.transform.m_children.ToList())
			{
				foreach (GameObject o in Affected(child.gameObject, root)) yield return o;
			}
		}

		internal static void EnabledChanged(Behaviour behaviour)
		{
			MonoBehaviour b = behaviour as MonoBehaviour;
			if (b != null && b.m_awoken && b.gameObject.activeInHierarchy) Call(b, b.enabled ? "OnEnable" : "OnDisable");
		}

		internal static void Destroy(Object obj, bool now)
		{
			if (!obj) return;
			if (!now) { s_destroyQueue.Add(obj); return; }
			GameObject go = obj as GameObject;
			if (go == null)
			{
				Component c = (Component)obj;
				Kill(c);
				c.gameObject.m_components.Remove(c);
				return;
			}
			foreach (GameObject o in go.Hierarchy(true).Reverse().ToList())
			{
				foreach (Component c in o.m_components.ToList()) Kill(c);
				o.m_destroyed = true;
				s_objects.Remove(o);
			}
			if (go.transform.parent != null) go.transform.parent.m_children.Remove(go.transform);
		}

		static void Kill(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null && b.m_awoken)
			{
				if (b.enabled && b.gameObject.activeInHierarchy) Call(b, "OnDisable");
				Call(b, "OnDestroy");
				s_behaviours.Remove(b);
				s_coroutines.RemoveAll(co => co.m_owner == b);
			}
			c.m_destroyed = true;
		}

		internal static IEnumerable<Component> Find(Type type)
		{
			return s_objects.Where(o => o.activeInHierarchy).SelectMany(o => o.m_components).Where(c => type.IsInstanceOfType(c) && !c.m_destroyed);
		}

		internal static Object Clone(Object original)
		{
			GameObject source = original as GameObject ?? ((Component)original).gameObject;
			var map = new Dictionary<Object, Object>();
			var pairs = new List<(Component from, Component to)>();
			List<Component> building = s_building;
			s_building = new List<Component>();
			GameObject copy = Copy(source, null, map, pairs);
			foreach (var (from, to) in pairs) CopyFields(from, to, map);
			List<Component> built = s_building;
			s_building = building;
			foreach (Component c in built)
			{
				if (s_building != null) s_building.Add(c);
				else if (c.gameObject.activeInHierarchy) Wake(c);
			}
			return original is GameObject ? copy : map[original];
		}

		static GameObject Copy(GameObject source, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
		{
			// The copy keeps the source's name exactly; Unity's Instantiate appends (Clone) to the
			// name of the copied root.
			GameObject go = new GameObject(source.name) { layer = source.layer, tag = source.tag };
			go.m_activeSelf = source.m_activeSelf;
			map[source] = go;
			if (parent != null) go.transform.parent = parent;
			foreach (Component c in source.m_components)
			{
				Component n = c is Transform ? go.transform : go.AddComponentRaw(c.GetType());
				map[c] = n;
				pairs.Add((c, n));
			}
			foreach (Transform child in source.transform.m_children) Copy(child.gameObject, go.transform, map, pairs);
			go.transform.localPosition = source.transform.localPosition;
			go.transform.localRotation = source.transform.localRotation;
			go.transform.localScale = source.transform.localScale;
			return go;
		}

		static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
		{
			if (from is Transform) return;
			for (Type t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Assembly == typeof(Host).Assembly;
					if (!serialized || f.Name == "m_awoken" || f.Name == "m_started") continue;
					object value = f.GetValue(from);
					Object o = value as Object;
					if (!ReferenceEquals(o, null) && map.TryGetValue(o, out Object mapped)) value = mapped;
					// Values that are not Unity objects are assigned as they are, so a list or
					// array field is shared by the original and the copy; Unity serializes such
					// fields and gives the copy its own.
					f.SetValue(to, value);
				}
			}
		}

		internal static Component AddComponentRaw(this GameObject go, Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			go.Attach(c);
			s_building.Add(c);
			return c;
		}

		static bool Live(MonoBehaviour b) { return b.m_awoken && !b.m_destroyed && b.enabled && b.gameObject.activeInHierarchy; }

		static IEnumerable<MonoBehaviour> Ordered()
		{
			return s_behaviours.OrderBy(b => s_order.TryGetValue(b.GetType(), out int o) ? o : 0);
		}

		static void Send(string message)
		{
			// A behaviour that becomes live during the pass gets its first call in the next frame.
			foreach (MonoBehaviour b in Ordered().Where(b => b.m_started && Live(b)).ToList())
			{
				if (Live(b)) Call(b, message);
			}
		}

		internal static MethodInfo Message(Type type, string name)
		{
			if (s_messages.TryGetValue((type, name), out MethodInfo found)) return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
				if (found != null) break;
			}
			return s_messages[(type, name)] = found;
		}

		static void Call(MonoBehaviour b, string name, object arg = null)
		{
			MethodInfo m = Message(b.GetType(), name);
			if (m == null) return;
			// An exception thrown by a message leaves Step at once and skips the rest of the
			// frame; Unity logs it and goes on calling the other scripts.
			try { m.Invoke(b, m.GetParameters().Length == 0 ? null : new[] { arg }); }
			catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine c = new Coroutine { m_owner = owner, m_routine = routine };
			s_coroutines.Add(c);
			Resume(c);
			return c;
		}

		static void Resume(Coroutine c)
		{
			if (!c.m_routine.MoveNext()) { s_coroutines.Remove(c); return; }
			// Any yielded value other than WaitForSeconds, including a nested coroutine, waits one
			// frame here; Unity waits for a nested coroutine to finish.
			WaitForSeconds wait = c.m_routine.Current as WaitForSeconds;
			c.m_wakeTime = Time.time + (wait != null ? wait.m_seconds : 0f);
			c.m_frame = Time.frameCount;
		}
	}
}
