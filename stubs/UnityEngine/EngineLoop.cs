// Stand-in for the Unity engine (UnityEngine): the frame loop, messages, coroutines and scene loading.
// EngineLoop is the stand-in's own small API, called only by host/ and the tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		static readonly List<GameObject> s_Objects = new List<GameObject>();
		static readonly List<Object> s_DestroyQueue = new List<Object>();
		static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
		static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();
		static string s_PendingLevel;
		static readonly List<(string, AsyncOperation)> s_PendingAdditive = new List<(string, AsyncOperation)>();
		static float s_FixedTime;

		/// <summary>Scene name to the root component types that scene holds, filled by the host.</summary>
		public static readonly Dictionary<string, Type[]> Scenes = new Dictionary<string, Type[]>();

		/// <summary>The folder Application.persistentDataPath names; the setting PERSISTENT_DATA_PATH, else a temp folder.</summary>
		public static string PersistentDataPath = Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH")
			?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "game-persistent-data");

		/// <summary>Called when a scene's objects are built, before they wake, for the host to wire what a scene file holds
		/// beyond the placeholders.</summary>
		public static Action<string, Component[]> SceneBuilt;

		public static NetworkReachability Reachability = NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>Exceptions thrown by game code during frames, logged and kept here as the engine would go on.</summary>
		public static readonly List<Exception> Exceptions = new List<Exception>();

		internal static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();

		/// <summary>Makes Input.GetKeyDown(key) true during the next frame.</summary>
		public static void PressKey(KeyCode key) { s_KeysDown.Add(key); }

		/// <summary>Runs one frame: Start, FixedUpdate, bodies and contacts, Update, coroutines, LateUpdate, then destruction and scene loads.</summary>
		public static void RunFrame(float deltaTime)
		{
			Time.s_FrameCount++;
			Time.s_UnscaledTime += deltaTime;
			Time.s_UnscaledDeltaTime = deltaTime;
			Time.s_DeltaTime = deltaTime * Time.timeScale;
			Time.s_Time += Time.s_DeltaTime;
			CallStarts();
			while (s_FixedTime + Time.fixedDeltaTime <= Time.s_Time)
			{
				s_FixedTime += Time.fixedDeltaTime;
				Broadcast("FixedUpdate");
				foreach (Rigidbody2D body in LiveComponents<Rigidbody2D>())
					body.Step(Time.fixedDeltaTime);
				Physics2D.Contacts(LiveComponents<Collider2D>());
			}
			Broadcast("Update");
			RunCoroutines();
			Broadcast("LateUpdate");
			ProcessDestroyQueue();
			LoadPendingScenes();
			s_KeysDown.Clear();
		}

		/// <summary>Destroys every object and forgets the time and the pending work, for a fresh start.</summary>
		public static void Reset()
		{
			foreach (GameObject go in s_Objects.ToArray())
				if (go.transform.parent == null)
					DestroyNow(go);
			s_Objects.Clear();
			s_DestroyQueue.Clear();
			s_Coroutines.Clear();
			s_PendingAdditive.Clear();
			s_PendingLevel = null;
			Application.s_LoadedLevelName = "";
			Time.s_Time = Time.s_UnscaledTime = Time.s_DeltaTime = Time.s_UnscaledDeltaTime = s_FixedTime = 0f;
			Time.s_FrameCount = 0;
			Time.timeScale = 1f;
			PlayerPrefs.Forget();
			Exceptions.Clear();
		}

		internal static void Register(GameObject go) { s_Objects.Add(go); }

		internal static GameObject[] AllObjects() { return s_Objects.ToArray(); }

		internal static bool IsStandInType(Type t)
		{
			string assembly = t.Assembly.GetName().Name;
			return assembly == "UnityEngine" || assembly == "Stubs";
		}

		internal static Type FindType(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(name);
				if (t != null)
					return t;
			}
			return null;
		}

		static IEnumerable<T> LiveComponents<T>() where T : Component
		{
			foreach (GameObject go in AllObjects())
				if (go.activeInHierarchy)
					foreach (Component c in go.m_Components.ToArray())
						if (c is T t && !c.m_Destroyed)
							yield return t;
		}

		static bool IsRunning(Component c)
		{
			return !c.m_Destroyed && c.m_GameObject.activeInHierarchy && (!(c is Behaviour b) || b.enabled);
		}

		static void CallStarts()
		{
			foreach (MonoBehaviour mb in LiveComponents<MonoBehaviour>())
				if (!mb.m_Started && mb.m_Awoken && IsRunning(mb))
				{
					mb.m_Started = true;
					object result = Call(mb, "Start", null);
					if (result is IEnumerator routine)
						StartCoroutine(mb, routine, null);
				}
		}

		static void Broadcast(string message)
		{
			foreach (MonoBehaviour mb in LiveComponents<MonoBehaviour>())
				if (mb.m_Started && IsRunning(mb))
					Call(mb, message, null);
		}

		/// <summary>Runs Awake once the object is active, and OnEnable or OnDisable when the running state changed.</summary>
		internal static void RefreshComponent(Component c)
		{
			if (c.m_Destroyed || !(c is MonoBehaviour mb))
				return;
			bool active = c.m_GameObject.activeInHierarchy;
			if (active && !c.m_Awoken)
			{
				c.m_Awoken = true;
				Call(mb, "Awake", null);
			}
			bool running = active && mb.enabled && !c.m_Destroyed;
			if (running && !c.m_EnableCalled)
			{
				c.m_EnableCalled = true;
				Call(mb, "OnEnable", null);
			}
			else if (!running && c.m_EnableCalled)
			{
				c.m_EnableCalled = false;
				Call(mb, "OnDisable", null);
			}
			if (!active)
				s_Coroutines.RemoveAll(co => co.m_Owner == mb);
		}

		static MethodInfo FindMethod(Type type, string name)
		{
			if (s_Methods.TryGetValue((type, name), out MethodInfo found))
				return found;
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
				if (found != null)
					break;
			}
			s_Methods[(type, name)] = found;
			return found;
		}

		/// <summary>Calls a method by name as the engine does, logging what it throws.</summary>
		internal static object Call(Component target, string name, object value)
		{
			MethodInfo method = FindMethod(target.GetType(), name);
			if (method == null)
				return null;
			try
			{
				object[] args = method.GetParameters().Length == 1 ? new object[] { value } : null;
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				LogException(e.InnerException);
			}
			return null;
		}

		internal static void LogException(Exception e)
		{
			Exceptions.Add(e);
			Debug.LogError(e.ToString());
		}

		internal static void SendMessage(GameObject go, string name, object value, SendMessageOptions options)
		{
			bool received = false;
			if (go.activeInHierarchy)
				foreach (Component c in go.m_Components.ToArray())
					if (c is MonoBehaviour && !c.m_Destroyed && FindMethod(c.GetType(), name) != null)
					{
						received = true;
						Call(c, name, value);
					}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			Coroutine co = new Coroutine { m_Owner = owner, m_Routine = routine, m_MethodName = methodName };
			// A routine given to an owner on an inactive object comes back already marked done and
			// nothing is logged, where Unity logs an error that the coroutine couldn't be started
			// because the object is inactive.
			if (routine == null || !owner.m_GameObject.activeInHierarchy)
			{
				co.m_Done = true;
				return co;
			}
			s_Coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, string methodName)
		{
			foreach (Coroutine co in s_Coroutines.Where(c => c.m_Owner == owner && c.m_MethodName == methodName).ToArray())
			{
				co.m_Done = true;
				s_Coroutines.Remove(co);
			}
		}

		static void Advance(Coroutine co)
		{
			bool more;
			try
			{
				more = co.m_Routine.MoveNext();
			}
			catch (Exception e)
			{
				LogException(e);
				more = false;
			}
			if (!more)
			{
				co.m_Done = true;
				s_Coroutines.Remove(co);
				return;
			}
			object wait = co.m_Routine.Current;
			if (wait is IEnumerator nested)
				wait = StartCoroutine(co.m_Owner, nested, null);
			co.m_Wait = wait;
			co.m_ResumeFrame = Time.frameCount + 1;
			if (wait is WaitForSeconds seconds)
				co.m_ResumeTime = Time.time + seconds.m_Seconds;
		}

		static bool IsReady(Coroutine co)
		{
			if (Time.frameCount < co.m_ResumeFrame)
				return false;
			switch (co.m_Wait)
			{
			case WaitForSeconds _: return Time.time >= co.m_ResumeTime;
			case Coroutine other: return other.m_Done;
			case AsyncOperation op: return op.isDone;
			case WWW www: return www.isDone;
			default: return true;
			}
		}

		static void RunCoroutines()
		{
			foreach (Coroutine co in s_Coroutines.ToArray())
			{
				if (co.m_Done || !s_Coroutines.Contains(co))
					continue;
				if (co.m_Owner.m_Destroyed || !co.m_Owner.m_GameObject.activeInHierarchy)
				{
					s_Coroutines.Remove(co);
					continue;
				}
				if (IsReady(co))
					Advance(co);
			}
		}

		internal static void QueueDestroy(Object obj)
		{
			if (!s_DestroyQueue.Contains(obj))
				s_DestroyQueue.Add(obj);
		}

		static void ProcessDestroyQueue()
		{
			while (s_DestroyQueue.Count > 0)
			{
				Object obj = s_DestroyQueue[0];
				s_DestroyQueue.RemoveAt(0);
				DestroyNow(obj);
			}
		}

		static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed)
				return;
			if (obj is Component c && !(c is Transform))
			{
				DestroyComponent(c);
				return;
			}
			GameObject go = obj as GameObject ?? (obj as Transform)?.gameObject;
			if (go == null)
			{
				obj.m_Destroyed = true;
				return;
			}
			GameObject[] all = go.SelfAndDescendants().ToArray();
			foreach (GameObject each in all)
				foreach (Component comp in each.m_Components.ToArray())
					if (comp.m_EnableCalled && comp is MonoBehaviour)
					{
						comp.m_EnableCalled = false;
						Call(comp, "OnDisable", null);
					}
			foreach (GameObject each in all)
				foreach (Component comp in each.m_Components.ToArray())
					if (comp.m_Awoken && comp is MonoBehaviour)
						Call(comp, "OnDestroy", null);
			go.transform.SetParentRaw(null);
			foreach (GameObject each in all)
			{
				foreach (Component comp in each.m_Components)
					comp.m_Destroyed = true;
				each.m_Destroyed = true;
				s_Objects.Remove(each);
			}
			s_Coroutines.RemoveAll(co => co.m_Owner.m_Destroyed);
		}

		static void DestroyComponent(Component c)
		{
			if (c.m_EnableCalled)
			{
				c.m_EnableCalled = false;
				Call(c, "OnDisable", null);
			}
			if (c.m_Awoken)
				Call(c, "OnDestroy", null);
			c.m_Destroyed = true;
			c.m_GameObject.m_Components.Remove(c);
			s_Coroutines.RemoveAll(co => co.m_Owner == c);
		}

		internal static void RequestLevel(string name) { s_PendingLevel = name; }

		internal static AsyncOperation RequestLevelAdditive(string name)
		{
			AsyncOperation op = new AsyncOperation();
			s_PendingAdditive.Add((name, op));
			return op;
		}

		static void LoadPendingScenes()
		{
			if (s_PendingLevel != null)
			{
				string level = s_PendingLevel;
				s_PendingLevel = null;
				foreach (GameObject go in s_Objects.ToArray())
					if (go.transform.parent == null && !go.m_Persistent)
						DestroyNow(go);
				Application.s_LoadedLevelName = level;
				BuildScene(level);
			}
			foreach ((string name, AsyncOperation op) in s_PendingAdditive.ToArray())
			{
				s_PendingAdditive.Remove((name, op));
				BuildScene(name);
				op.m_Done = true;
			}
		}

		/// <summary>Creates the scene's root objects, gives each null public engine-object field (and each empty slot of
		/// such an array) the scene's own object of that type or a blank placeholder, as a scene file would have wired
		/// it, then wakes them.</summary>
		static void BuildScene(string name)
		{
			if (!Scenes.TryGetValue(name, out Type[] types))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			List<Component> roots = new List<Component>();
			foreach (Type type in types)
			{
				GameObject go = new GameObject(type.Name);
				go.m_ActiveSelf = false;
				roots.Add(go.AddComponentRaw(type));
			}
			foreach (Component root in roots)
				FillPlaceholders(root, roots, 0);
			SceneBuilt?.Invoke(name, roots.ToArray());
			foreach (Component root in roots)
				root.gameObject.m_ActiveSelf = true;
			foreach (Component root in roots)
				root.gameObject.RefreshState();
		}

		/// <summary>A prefab as a scene file refers to it: an object holding the component, its fields given placeholders,
		/// kept asleep under an inactive holder so that only its clones run.</summary>
		public static GameObject Prefab(Type componentType, string name)
		{
			GameObject holder = new GameObject("Prefab " + name) { m_Persistent = true };
			holder.m_ActiveSelf = false;
			return ((Component)Placeholder(componentType, name, holder, new List<Component>(), 0)).gameObject;
		}

		static void FillPlaceholders(Component c, List<Component> scene, int depth)
		{
			if (depth > 2)
				return;
			foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
			{
				Type t = f.FieldType;
				object value = f.GetValue(c);
				if (typeof(Object).IsAssignableFrom(t) && !(value is Object))
					f.SetValue(c, Placeholder(t, f.Name, c.gameObject, scene, depth));
				else if (value is Array array && typeof(Object).IsAssignableFrom(t.GetElementType()))
					for (int i = 0; i < array.Length; i++)
						if (!(array.GetValue(i) is Object))
							array.SetValue(Placeholder(t.GetElementType(), f.Name + i, c.gameObject, scene, depth), i);
			}
		}

		static Object Placeholder(Type t, string name, GameObject holder, List<Component> scene, int depth)
		{
			if (t.IsAbstract)
				return null;
			Component existing = IsStandInType(t) ? null : scene.FirstOrDefault(root => t.IsInstanceOfType(root));
			if (existing != null)
				return existing;
			if (t != typeof(GameObject) && !typeof(Component).IsAssignableFrom(t))
			{
				Object asset = (Object)Activator.CreateInstance(t, true);
				asset.name = name;
				return asset;
			}
			GameObject blank = new GameObject(name);
			blank.transform.SetParentRaw(holder.transform);
			if (t == typeof(GameObject))
				return blank;
			if (t == typeof(Transform))
				return blank.transform;
			Component placeholder = blank.AddComponentRaw(t);
			FillPlaceholders(placeholder, scene, depth + 1);
			return placeholder;
		}
	}

	public static class Time
	{
		internal static float s_Time, s_DeltaTime, s_UnscaledTime, s_UnscaledDeltaTime;
		internal static int s_FrameCount;
		public static float time { get { return s_Time; } }
		public static float deltaTime { get { return s_DeltaTime; } }
		public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
		/// <summary>
		/// Fixed at 0.02 seconds with no setter, unlike Unity, where the fixed timestep can be set;
		/// RunFrame steps FixedUpdate and the bodies by this value.
		/// </summary>
		public static float fixedDeltaTime { get { return 0.02f; } }
		/// <summary>
		/// Sums the deltas passed to RunFrame instead of reading a real clock as Unity does, so it
		/// moves only when frames are run and stands still between them.
		/// </summary>
		public static float realtimeSinceStartup { get { return s_UnscaledTime; } }
		public static int frameCount { get { return s_FrameCount; } }
		public static float timeScale { get; set; } = 1f;
	}

	public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }

	public static class Application
	{
		internal static string s_LoadedLevelName = "";
		public static string loadedLevelName { get { return s_LoadedLevelName; } }
		public static bool isPlaying { get { return true; } }
		/// <summary>
		/// Reports whatever EngineLoop.Reachability holds, rather than the device's real network
		/// state as in Unity.
		/// </summary>
		public static NetworkReachability internetReachability { get { return EngineLoop.Reachability; } }

		public static string persistentDataPath
		{
			get
			{
				System.IO.Directory.CreateDirectory(EngineLoop.PersistentDataPath);
				return EngineLoop.PersistentDataPath;
			}
		}

		/// <summary>The StreamingAssets folder beside the program, as the engine keeps it in the data folder.</summary>
		public static string streamingAssetsPath { get { return System.IO.Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

		/// <summary>
		/// Only writes the address to the console, where Unity hands it to the system to open.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

		/// <summary>Loads the level at the end of this frame, through the host's scene table.</summary>
		public static void LoadLevel(string name) { EngineLoop.RequestLevel(name); }

		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return EngineLoop.RequestLevelAdditive(name); }
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 1136 by 640 whatever the window, unlike Unity, which reports the current screen
		/// or window size.
		/// </summary>
		public static int width { get { return 1136; } }
		public static int height { get { return 640; } }
	}

	/// <summary>
	/// Only Escape is defined, unlike Unity's full list of keys.
	/// </summary>
	public enum KeyCode { Escape = 27 }

	public static class Input
	{
		/// <summary>
		/// True only for keys passed to EngineLoop.PressKey since the last frame ended, not for
		/// real keyboard input as in Unity.
		/// </summary>
		public static bool GetKeyDown(KeyCode key) { return EngineLoop.s_KeysDown.Contains(key); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }

		public static void Assert(bool condition)
		{
			if (!condition)
				LogError("Assertion failed");
		}
	}

	/// <summary>Keys and values kept in one file under the persistent data folder, as the engine keeps them on a device.</summary>
	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_Values;

		static string FilePath { get { return System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				if (s_Values == null)
					s_Values = System.IO.File.Exists(FilePath)
						? System.Text.Json.JsonSerializer.Deserialize<Dictionary<string, string>>(System.IO.File.ReadAllText(FilePath))
						: new Dictionary<string, string>();
				return s_Values;
			}
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static string GetString(string key) { return Values.TryGetValue(key, out string v) ? v : ""; }
		public static void SetString(string key, string value) { Values[key] = value; }
		public static void DeleteKey(string key) { Values.Remove(key); }
		public static void Save() { System.IO.File.WriteAllText(FilePath, System.Text.Json.JsonSerializer.Serialize(Values)); }

		internal static void Forget() { s_Values = null; }
	}

	public static class Resources
	{
		/// <summary>No asset is shipped: as in the engine, a path that holds nothing gives null.</summary>
		public static Object Load(string path) { return null; }

		/// <summary>
		/// Does nothing, unlike Unity, which frees the asset's loaded data.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }

		/// <summary>
		/// Comes back already done, where Unity finishes the unload over later frames.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation { m_Done = true }; }
	}
}
