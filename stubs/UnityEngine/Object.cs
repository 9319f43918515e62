// Stand-in for the Unity engine: objects, game objects, components and the scene they live in.
// Only the members that the project's scripts call, plus FrameLoop (Loop.cs) to drive it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextId = 1;
		readonly int instanceId = nextId++;
		internal bool destroyed;
		string objectName = "";

		public virtual string name { get { return objectName; } set { objectName = value; } }

		public int GetInstanceID() { return instanceId; }

		static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
		public static implicit operator bool(Object o) { return Alive(o); }
		public static bool operator ==(Object a, Object b)
		{
			if (!Alive(a) || !Alive(b)) return Alive(a) == Alive(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return o is Object other ? this == other : false; }
		public override int GetHashCode() { return instanceId; }

		public static void Destroy(Object obj) { if (Alive(obj)) FrameLoop.destroyQueue.Add(obj); }

		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (var go in FrameLoop.scene.ToList())
				if (go.activeInHierarchy)
					foreach (var c in go.components)
						if (c is T t) return t;
			return null;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			var go = original is Component oc ? oc.gameObject : original as GameObject;
			var map = new Dictionary<Object, Object>();
			var clone = GameObject.CloneTree(go, map);
			foreach (var pair in map)
				if (pair.Value is Component comp) GameObject.Remap(comp, map);
			clone.name = go.name + "(Clone)";
			clone.AddToScene();
			return (T)map[original];
		}

		/// <summary>
		/// The rotation is ignored in this stub, unlike Unity, which gives the clone that rotation;
		/// the position is also set only after Instantiate has run the clone's Awake and OnEnable,
		/// so those see the original's position, whereas Unity places the clone first.
		/// </summary>
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			var t = Instantiate(original);
			(t is Component c ? c.gameObject : t as GameObject).transform.position = position;
			return t;
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf = true;
		internal bool inScene;
		public string tag = "Untagged";
		public Transform transform { get; private set; }
		public GameObject gameObject { get { return this; } }

		public GameObject(string name)
		{
			this.name = name;
			// Every GameObject here gets a RectTransform, where Unity gives objects made this way
			// a plain Transform.
			transform = new RectTransform();
			transform.gameObject = this;
			components.Add(transform);
			inScene = true;
			FrameLoop.scene.Add(this);
		}
		GameObject(string name, bool template) { this.name = name; }

		public bool activeInHierarchy
		{
			get { return inScene && !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			if (activeSelf == value) return;
			var before = Walk(this).Where(g => g.activeInHierarchy).ToList();
			activeSelf = value;
			if (value) { foreach (var g in Walk(this)) if (g.activeInHierarchy) g.Wake(); }
			else foreach (var g in before) g.Sleep();
		}

		internal static IEnumerable<GameObject> Walk(GameObject root)
		{
			yield return root;
			foreach (var child in root.transform.children.ToList())
				foreach (var g in Walk(child.gameObject)) yield return g;
		}

		internal void Wake()
		{
			foreach (var c in components.ToList())
				if (c is MonoBehaviour mb) mb.Wake();
		}

		void Sleep()
		{
			foreach (var c in components.ToList())
				if (c is MonoBehaviour mb) mb.Sleep();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			var c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			components.Add(c);
			if (c is MonoBehaviour mb && activeInHierarchy) mb.Wake();
			return c;
		}

		public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }

		public T GetComponentInChildren<T>()
		{
			foreach (var g in Walk(this))
				foreach (var c in g.components) if (c is T t) return t;
			return default(T);
		}

		public T GetComponentInParent<T>()
		{
			for (var t = transform; t != null; t = t.parent)
				foreach (var c in t.gameObject.components) if (c is T found) return found;
			return default(T);
		}

		public static GameObject Find(string name)
		{
			return FrameLoop.scene.FirstOrDefault(g => g.name == name && g.activeInHierarchy);
		}

		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			return FrameLoop.scene.Where(g => g.tag == tag && g.activeInHierarchy).ToArray();
		}

		internal void AddToScene()
		{
			foreach (var g in Walk(this)) { g.inScene = true; FrameLoop.scene.Add(g); }
			foreach (var g in Walk(this)) if (g.activeInHierarchy) g.Wake();
		}

		internal void RemoveFromScene()
		{
			foreach (var g in Walk(this).ToList())
			{
				if (g.activeInHierarchy) g.Sleep();
				g.inScene = false;
				FrameLoop.scene.Remove(g);
			}
		}

		internal static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
		{
			var copy = new GameObject(source.name, true) { activeSelf = source.activeSelf, tag = source.tag };
			map[source] = copy;
			foreach (var c in source.components)
			{
				var cc = c.CloneComponent();
				cc.gameObject = copy;
				if (cc is Transform t) { t.children = new List<Transform>(); t.parent = null; copy.transform = t; }
				copy.components.Add(cc);
				map[c] = cc;
			}
			foreach (var child in source.transform.children)
			{
				var cg = CloneTree(child.gameObject, map);
				cg.transform.parent = copy.transform;
				copy.transform.children.Add(cg.transform);
			}
			return copy;
		}

		// Fields that point inside the original point at the clone's parts.
		internal static void Remap(Component comp, Dictionary<Object, Object> map)
		{
			for (var type = comp.GetType(); type != null && type != typeof(Component); type = type.BaseType)
				foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (f.GetValue(comp) is Object o && !(o is Transform && f.Name == "parent") && map.TryGetValue(o, out var mapped))
						f.SetValue(comp, mapped);
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		public GameObject gameObject { get { return go; } internal set { go = value; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }
		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return go.GetComponentInChildren<T>(); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
		internal virtual Component CloneComponent() { return (Component)MemberwiseClone(); }
	}

	public class Behaviour : Component
	{
		/// <summary>
		/// A plain field in this stub: changing enabled calls neither OnEnable nor OnDisable, as
		/// setting it does in Unity.
		/// </summary>
		public bool enabled = true;
	}

	public class Transform : Component
	{
		internal Transform parent;
		internal List<Transform> children = new List<Transform>();
		public Vector3 localPosition;
		public Vector3 localScale = new Vector3(1, 1, 1);

		public Vector3 position
		{
			// Only parent offsets are summed, and Unity also applies parent rotation and scale: a
			// child at local (1,0,0) under a parent at (5,0,0) with scale 2 is at (6,0,0) here and
			// at (7,0,0) in Unity.
			get { return parent == null ? localPosition : parent.position + localPosition; }
			set { localPosition = parent == null ? value : value - parent.position; }
		}

		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		public void SetParent(Transform p, bool worldPositionStays)
		{
			var world = position;
			if (parent != null) parent.children.Remove(this);
			parent = p;
			if (p != null) p.children.Add(this);
			if (worldPositionStays) position = world;
		}
	}

	public class RectTransform : Transform
	{
		public Vector2 sizeDelta = new Vector2(100, 100);
		public Rect rect { get { return new Rect(-sizeDelta.x / 2, -sizeDelta.y / 2, sizeDelta.x, sizeDelta.y); } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		internal readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();

		public static void print(object message) { Debug.Log(message); }

		internal void Call(string method)
		{
			if (!methods.TryGetValue(method, out var m))
			{
				for (var t = GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				methods[method] = m;
			}
			if (m != null) FrameLoop.Guard(() => m.Invoke(this, null));
		}

		internal void Wake()
		{
			if (!awoken) { awoken = true; Call("Awake"); }
			if (enabled && !destroyed) Call("OnEnable");
		}

		internal void Sleep()
		{
			FrameLoop.coroutines.RemoveAll(c => c.owner == this);
			if (enabled) Call("OnDisable");
		}

		public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
		{
			var c = new Coroutine { owner = this, root = routine };
			c.stack.Push(routine);
			FrameLoop.coroutines.Add(c);
			FrameLoop.Step(c);
			return c;
		}

		public void StopCoroutine(System.Collections.IEnumerator routine)
		{
			FrameLoop.coroutines.RemoveAll(c => c.root == routine);
		}

		public void Invoke(string methodName, float time)
		{
			FrameLoop.invokes.Add(new FrameLoop.Pending { owner = this, method = methodName, due = Time.time + time });
		}

		public void CancelInvoke(string methodName)
		{
			FrameLoop.invokes.RemoveAll(p => p.owner == this && p.method == methodName);
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		/// <summary>
		/// The listed types are discarded, so AddComponent adds none of them, whereas Unity adds
		/// required components that are missing.
		/// </summary>
		public RequireComponent(params Type[] types) { }
	}

	public class Collision
	{
		public GameObject gameObject;
	}
}
