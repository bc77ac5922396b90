// Stand-in for the engine's player loop (UnityEngine), written for this project: frames at a fixed step on a main-loop task scheduler, script lifecycle, coroutines, deferred destroys, scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class EngineLoop
	{
		public static event Action FrameUpdate;
		public static event Action<bool> ApplicationPause;
		public static float FixedStep = 1f / 30;
		// the project's script execution order: scripts of these types start after all others
		public static readonly HashSet<Type> StartLast = new HashSet<Type>();

		internal static readonly List<GameObject> roots = new List<GameObject>();
		internal static int suspend;
		internal static string activeScene = "";
		static bool building, inFrame;
		static string pendingScene;
		static readonly List<MonoBehaviour> live = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, double>> destroys = new List<KeyValuePair<Object, double>>();
		static readonly List<Action> actions = new List<Action>();
		static readonly LoopScheduler scheduler = new LoopScheduler();
		static Thread loopThread;

		internal static TaskScheduler Scheduler { get { return scheduler; } }

		const int Awake = 0, OnEnable = 1, Start = 2, Update = 3, LateUpdate = 4, OnDisable = 5, OnDestroy = 6, OnApplicationPause = 7;
		static readonly string[] names = { "Awake", "OnEnable", "Start", "Update", "LateUpdate", "OnDisable", "OnDestroy", "OnApplicationPause" };
		static readonly Dictionary<Type, MethodInfo[]> methods = new Dictionary<Type, MethodInfo[]>();

		public static IEnumerable<GameObject> RootObjects { get { return roots.FindAll(g => !g.dead); } }

		public static void RunOnMainThread(Action a)
		{
			lock (actions) actions.Add(a);
		}

		/// <summary>
		/// Each call advances every clock by exactly FixedStep, with game time scaled by timeScale,
		/// whatever real time has passed; the engine measures the real frame time instead, and no
		/// FixedUpdate is ever called here.
		/// </summary>
		public static void RunFrame()
		{
			Time.frameCount++;
			Time.unscaled += FixedStep;
			Time.unscaledDeltaTime = FixedStep;
			Time.deltaTime = FixedStep * Time.timeScale;
			Time.game += Time.deltaTime;
			InLoop(FrameBody);
		}

		// takes a prefab out of the scene: no lifecycle, not a root, survives scene loads
		public static void MakeAsset(GameObject go)
		{
			go.asset = true;
			roots.Remove(go);
		}

		public static void SendApplicationPause(bool paused)
		{
			InLoop(() =>
			{
				if (ApplicationPause != null) ApplicationPause(paused);
				foreach (MonoBehaviour mb in live.ToArray())
					if (!mb.dead && mb.gameObject.activeInHierarchy) Call(mb, Method(mb, OnApplicationPause), paused);
			});
		}

		static void InLoop(Action a)
		{
			if (TaskScheduler.Current == scheduler)
			{
				a();
				return;
			}
			if (loopThread == null) loopThread = Thread.CurrentThread;
			var task = new Task(a);
			task.RunSynchronously(scheduler);
			if (Thread.CurrentThread == loopThread) scheduler.Drain();
			if (task.IsFaulted) ExceptionDispatchInfo.Capture(task.Exception.InnerException).Throw();
		}

		static void FrameBody()
		{
			inFrame = true;
			Action[] queued;
			lock (actions)
			{
				queued = actions.ToArray();
				actions.Clear();
			}
			foreach (Action a in queued) Safe(a);
			scheduler.Drain();
			// Execution order has only two tiers here: StartLast types start after all others, and
			// otherwise scripts go in the order they woke. Update and LateUpdate follow waking
			// order alone, while the engine applies its execution order to every event.
			for (int i = 0; i < live.Count; i++)
				if (!StartLast.Contains(live[i].GetType())) StartScript(live[i]);
			for (int i = 0; i < live.Count; i++) StartScript(live[i]);
			RunAll(Update);
			StepCoroutines(false);
			if (FrameUpdate != null) foreach (Action a in FrameUpdate.GetInvocationList()) Safe(a);
			RunAll(LateUpdate);
			StepCoroutines(true);
			for (bool any = true; any;)
			{
				any = false;
				foreach (var d in destroys.ToArray())
				{
					if (d.Value > Time.game + 1e-6) continue;
					destroys.Remove(d);
					DestroyNow(d.Key);
					any = true;
				}
			}
			live.RemoveAll(mb => mb.dead);
			coroutines.RemoveAll(c => c.done);
			if (pendingScene != null)
			{
				string scene = pendingScene;
				pendingScene = null;
				LoadNow(scene);
			}
			inFrame = false;
		}

		static void StartScript(MonoBehaviour mb)
		{
			if (mb.started || !Ready(mb)) return;
			mb.started = true;
			IEnumerator routine = Call(mb, Method(mb, Start)) as IEnumerator;
			if (routine != null) StartCoroutine(mb, routine);
		}

		static void RunAll(int which)
		{
			int n = live.Count;
			for (int i = 0; i < n; i++)
			{
				MonoBehaviour mb = live[i];
				if (mb.started && Ready(mb)) Call(mb, Method(mb, which));
			}
		}

		static bool Ready(MonoBehaviour mb)
		{
			return !mb.dead && mb.enabled && mb.gameObject.activeInHierarchy;
		}

		static void Safe(Action a)
		{
			try
			{
				a();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}

		// ---- lifecycle ----

		internal static bool Live(GameObject g)
		{
			return !building && suspend == 0 && !g.dead && g.activeInHierarchy && !g.IsAsset;
		}

		internal static void Activate(GameObject root)
		{
			if (!Live(root)) return;
			foreach (GameObject g in root.Subtree())
				if (!g.dead && g.activeInHierarchy)
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour) Wake((MonoBehaviour)c);
		}

		internal static void Wake(MonoBehaviour mb)
		{
			if (mb.dead) return;
			if (!mb.awoken)
			{
				mb.awoken = true;
				live.Add(mb);
				Call(mb, Method(mb, Awake));
			}
			if (mb.enabled && !mb.enableCalled && !mb.dead && mb.gameObject.activeInHierarchy)
			{
				mb.enableCalled = true;
				Call(mb, Method(mb, OnEnable));
			}
		}

		internal static void Deactivate(GameObject root)
		{
			foreach (GameObject g in root.Subtree())
				foreach (Component c in g.components.ToArray())
					if (c is MonoBehaviour) Disable((MonoBehaviour)c);
		}

		static void Disable(MonoBehaviour mb)
		{
			foreach (Coroutine co in coroutines) if (ReferenceEquals(co.owner, mb)) co.done = true;
			if (!mb.enableCalled) return;
			mb.enableCalled = false;
			Call(mb, Method(mb, OnDisable));
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (!mb.awoken || mb.dead) return;
			if (mb.enabled && !mb.enableCalled && mb.gameObject.activeInHierarchy)
			{
				mb.enableCalled = true;
				Call(mb, Method(mb, OnEnable));
			}
			else if (!mb.enabled && mb.enableCalled)
			{
				mb.enableCalled = false;
				Call(mb, Method(mb, OnDisable));
			}
		}

		static MethodInfo Method(MonoBehaviour mb, int which)
		{
			MethodInfo[] found;
			Type type = mb.GetType();
			if (!methods.TryGetValue(type, out found))
			{
				found = new MethodInfo[names.Length];
				for (int i = 0; i < names.Length; i++) found[i] = FindMethod(type, names[i], i == OnApplicationPause ? new[] { typeof(bool) } : Type.EmptyTypes);
				methods[type] = found;
			}
			return found[which];
		}

		internal static MethodInfo FindMethod(Type type, string name, Type[] args)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
				if (m != null) return m;
			}
			return null;
		}

		internal static object Call(MonoBehaviour mb, MethodInfo m, params object[] args)
		{
			if (m == null) return null;
			try
			{
				return m.Invoke(mb, BindingFlags.DoNotWrapExceptions, null, args.Length == 0 ? null : args, null);
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				return null;
			}
		}

		// ---- destroy ----

		internal static void QueueDestroy(Object obj, float delay)
		{
			destroys.Add(new KeyValuePair<Object, double>(obj, Time.game + delay));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.dead) return;
			GameObject go = obj as GameObject;
			// Destroying a Transform destroys its whole game object here; the engine refuses and
			// logs an error.
			if (go == null && obj is Transform) go = ((Transform)obj).gameObject;
			if (go != null)
			{
				List<GameObject> all = go.Subtree();
				foreach (GameObject g in all)
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour) Disable((MonoBehaviour)c);
				foreach (GameObject g in all)
					foreach (Component c in g.components.ToArray())
						if (c is MonoBehaviour && ((MonoBehaviour)c).awoken) Call((MonoBehaviour)c, Method((MonoBehaviour)c, OnDestroy));
				Transform p = go.transform.parentT;
				if (p != null) p.children.Remove(go.transform);
				roots.Remove(go);
				foreach (GameObject g in all)
				{
					g.dead = true;
					foreach (Component c in g.components) c.dead = true;
				}
				return;
			}
			MonoBehaviour mb = obj as MonoBehaviour;
			if (mb != null)
			{
				Disable(mb);
				if (mb.awoken) Call(mb, Method(mb, OnDestroy));
			}
			Component comp = obj as Component;
			if (comp != null) comp.gameObject.components.Remove(comp);
			obj.dead = true;
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine { owner = owner };
			co.stack.Add(routine);
			coroutines.Add(co);
			Step(co);
			return co;
		}

		static void StepCoroutines(bool endOfFrame)
		{
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done) continue;
				if (co.owner.dead || !co.owner.gameObject.activeInHierarchy)
				{
					co.done = true;
					continue;
				}
				bool ready = endOfFrame ? co.endOfFrame
					: !co.endOfFrame && co.frame < Time.frameCount && (co.waitFor == null || co.waitFor.done) && Time.game + 1e-6 >= co.until;
				if (ready) Step(co);
			}
		}

		static void Step(Coroutine co)
		{
			co.waitFor = null;
			co.until = 0;
			co.endOfFrame = false;
			co.frame = Time.frameCount;
			while (!co.done)
			{
				IEnumerator top = co.stack[co.stack.Count - 1];
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					co.done = true;
					return;
				}
				if (!more)
				{
					co.stack.RemoveAt(co.stack.Count - 1);
					if (co.stack.Count == 0) co.done = true;
					continue;
				}
				object y = top.Current;
				if (y is WaitForSeconds) co.until = Time.game + ((WaitForSeconds)y).seconds;
				else if (y is WaitForEndOfFrame) co.endOfFrame = true;
				else if (y is Coroutine) co.waitFor = (Coroutine)y;
				else if (y is IEnumerator)
				{
					co.stack.Add((IEnumerator)y);
					continue;
				}
				return;
			}
		}

		// ---- scenes ----

		internal static void LoadScene(string name)
		{
			InLoop(() =>
			{
				if (inFrame)
				{
					pendingScene = name;
					return;
				}
				inFrame = true;
				try
				{
					LoadNow(name);
				}
				finally
				{
					inFrame = false;
				}
			});
		}

		static void LoadNow(string name)
		{
			foreach (GameObject g in roots.ToArray()) if (!g.keep) DestroyNow(g);
			activeScene = name;
			building = true;
			try
			{
				if (SceneManager.SceneBuilder != null) SceneManager.SceneBuilder(name);
			}
			finally
			{
				building = false;
			}
			foreach (GameObject g in roots.ToArray()) Activate(g);
		}

		sealed class LoopScheduler : TaskScheduler
		{
			readonly Queue<Task> queue = new Queue<Task>();

			protected override void QueueTask(Task task)
			{
				lock (queue) queue.Enqueue(task);
			}

			protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
			{
				return Thread.CurrentThread == loopThread && TryExecuteTask(task);
			}

			protected override IEnumerable<Task> GetScheduledTasks()
			{
				lock (queue) return queue.ToArray();
			}

			internal void Drain()
			{
				while (true)
				{
					Task t;
					lock (queue)
					{
						if (queue.Count == 0) return;
						t = queue.Dequeue();
					}
					if (TryExecuteTask(t) && t.IsFaulted) Debug.LogException(t.Exception.InnerException);
				}
			}
		}
	}

	public static class Time
	{
		internal static double game, unscaled;

		public static float time { get { return (float)game; } }
		public static float deltaTime { get; internal set; }
		public static float unscaledTime { get { return (float)unscaled; } }
		public static float unscaledDeltaTime { get; internal set; }
		/// <summary>
		/// Advances by the fixed step once a frame here rather than with the wall clock, so it
		/// stands still within a frame, unlike the engine's.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)unscaled; } }
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal readonly List<IEnumerator> stack = new List<IEnumerator>();
		internal Coroutine waitFor;
		internal double until;
		internal int frame;
		internal bool endOfFrame, done;

		internal Coroutine()
		{
		}
	}

	// a nested routine that waits while keepWaiting is true (checked once a frame)
	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }

		public GameObject[] GetRootGameObjects()
		{
			return EngineLoop.roots.FindAll(g => !g.dead && !g.keep).ToArray();
		}
	}

	public static class SceneManager
	{
		// set by the start: builds the named scene's objects
		public static Action<string> SceneBuilder;

		/// <summary>
		/// Loads at once when called outside a frame, and at the end of the current frame when
		/// called during one; the engine loads in the next frame. The objects come from
		/// SceneBuilder, so a null builder leaves an empty scene.
		/// </summary>
		public static void LoadScene(string sceneName)
		{
			EngineLoop.LoadScene(sceneName);
		}

		public static Scene GetActiveScene()
		{
			return new Scene { name = EngineLoop.activeScene };
		}
	}
}
