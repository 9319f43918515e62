// Stand-in for the Unity engine: the frame loop (Start, Update, FixedUpdate, coroutines, Invoke,
// Destroy at the end of the frame), time, logging, the data path and Resources.
// FrameLoop is the small API that the example and the tests drive it with.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class FrameLoop
	{
		internal class Pending { public MonoBehaviour owner; public string method; public float due; }

		internal static readonly List<GameObject> scene = new List<GameObject>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Pending> invokes = new List<Pending>();
		internal static readonly List<Object> destroyQueue = new List<Object>();
		static readonly ConcurrentQueue<Action> mainThread = new ConcurrentQueue<Action>();
		internal static int inFlight, generation;
		internal static readonly System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();

		// Runs on the frame loop's thread at the start of the next frame.
		internal static void Post(Action action) { mainThread.Enqueue(action); }

		internal static void Guard(Action action)
		{
			try { action(); }
			catch (Exception e) { Debug.Log((e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e).ToString()); }
		}

		// One frame: queued completions, Start, Update, FixedUpdate, Invoke, coroutines, Destroy.
		public static void Frame()
		{
			while (mainThread.TryDequeue(out var action)) Guard(action);
			var live = Behaviours();
			foreach (var mb in live) if (!mb.started && Runs(mb)) { mb.started = true; mb.Call("Start"); }
			foreach (var mb in live) if (mb.started && Runs(mb)) mb.Call("Update");
			foreach (var mb in live) if (mb.started && Runs(mb)) mb.Call("FixedUpdate");
			foreach (var p in invokes.Where(p => p.due <= Time.time).ToList())
			{
				invokes.Remove(p);
				if (p.owner) p.owner.Call(p.method);
			}
			foreach (var c in coroutines.ToList())
				if (coroutines.Contains(c) && c.Ready()) Step(c);
			foreach (var o in destroyQueue.ToList()) Remove(o);
			destroyQueue.Clear();
		}

		static List<MonoBehaviour> Behaviours()
		{
			return scene.ToList().SelectMany(g => g.components.OfType<MonoBehaviour>().ToList()).ToList();
		}

		static bool Runs(MonoBehaviour mb) { return !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy; }

		internal static void Step(Coroutine c)
		{
			try
			{
				while (c.stack.Count > 0)
				{
					var top = c.stack.Peek();
					if (!top.MoveNext()) { c.stack.Pop(); continue; }
					var y = top.Current;
					if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { c.stack.Push(nested); continue; }
					c.Wait(y);
					return;
				}
			}
			catch (Exception e) { Debug.Log(e.ToString()); c.stack.Clear(); }
			coroutines.Remove(c);
			c.done = true;
		}

		static void Remove(Object o)
		{
			if (o.destroyed) return;
			if (o is GameObject go)
			{
				go.RemoveFromScene();
				go.transform.SetParent(null, false);
				foreach (var g in GameObject.Walk(go).ToList())
				{
					g.destroyed = true;
					foreach (var c in g.components) { c.destroyed = true; if (c is MonoBehaviour mb) mb.Call("OnDestroy"); }
				}
			}
			else if (o is Component comp)
			{
				if (comp is MonoBehaviour mb && comp.gameObject.activeInHierarchy) mb.Sleep();
				comp.gameObject.components.Remove(comp);
				comp.destroyed = true;
			}
			coroutines.RemoveAll(c => c.owner.destroyed);
		}

		// Nothing waits on the network or on a time that is near: only on the player, on a time two
		// seconds or more away (a message that hides itself later), or on nothing at all.
		public static bool Quiet
		{
			get
			{
				float near = Time.time + 2;
				return inFlight == 0 && mainThread.IsEmpty && destroyQueue.Count == 0 && invokes.All(p => p.due > near)
					&& coroutines.All(c => c.waiting is WaitUntil || (c.waiting is WaitForSeconds && c.resumeAt > near));
			}
		}

		// Runs frames in real time until done() holds or the seconds have passed; tells which.
		public static bool RunUntil(Func<bool> done, double seconds)
		{
			var end = clock.Elapsed.TotalSeconds + seconds;
			while (clock.Elapsed.TotalSeconds < end)
			{
				Frame();
				if (done()) return true;
				System.Threading.Thread.Sleep(5);
			}
			return false;
		}

		public static void RunFor(double seconds) { RunUntil(() => false, seconds); }

		// Lets frames run until the scene has been quiet for a few frames, or the seconds have passed.
		public static bool RunUntilQuiet(double seconds)
		{
			int quietFrames = 0;
			return RunUntil(() => (quietFrames = Quiet ? quietFrames + 1 : 0) >= 5, seconds);
		}

		// Takes a scene object out of the scene as a template (a prefab) that Instantiate copies.
		public static void MakePrefab(GameObject go)
		{
			go.transform.SetParent(null, false);
			go.RemoveFromScene();
		}

		// Unloads the scene: every object, coroutine and pending call goes.
		public static void Clear()
		{
			foreach (var g in scene.ToList()) if (g.transform.parent == null) Remove(g);
			scene.Clear(); coroutines.Clear(); invokes.Clear(); destroyQueue.Clear();
			while (mainThread.TryDequeue(out _)) { }
			generation++;
			inFlight = 0;
		}
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal IEnumerator root;
		internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal object waiting;
		internal float resumeAt;
		internal bool done;

		internal void Wait(object y)
		{
			waiting = y;
			if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
		}

		internal bool Ready()
		{
			switch (waiting)
			{
				case WaitForSeconds _: return Time.time >= resumeAt;
				case CustomYieldInstruction cy: return !cy.keepWaiting;
				case AsyncOperation op: return op.isDone;
				case Coroutine co: return co.done;
				default: return true;
			}
		}
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public abstract class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}

	public sealed class WaitUntil : CustomYieldInstruction
	{
		readonly Func<bool> predicate;
		public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
		public override bool keepWaiting { get { return !predicate(); } }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal Func<bool> done;
		public bool isDone { get { return done(); } }
	}

	public static class Time
	{
		public static float time { get { return (float)FrameLoop.clock.Elapsed.TotalSeconds; } }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.Error.WriteLine(message); }
	}

	public static class Application
	{
		public static string persistentDataPath
		{
			get
			{
				var path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path)) path = Path.Combine(Environment.CurrentDirectory, "persistent");
				Directory.CreateDirectory(path);
				return path;
			}
		}
	}

	public static class Screen
	{
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
	}

	public static class Resources
	{
		// Reads <output folder>/Resources/<path>.png, where Assembly-CSharp's build copies its Resources.
		public static T Load<T>(string path) where T : Object
		{
			var file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png");
			if (!File.Exists(file)) return null;
			var tex = new Texture2D(2, 2);
			tex.LoadImage(File.ReadAllBytes(file));
			if (typeof(T) == typeof(Texture2D)) return tex as T;
			return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0, 0)) as T;
		}
	}
}

namespace UnityEngine.SceneManagement
{
	// The scripts name this namespace; nothing in it is called.
	public static class SceneManager { }
}
