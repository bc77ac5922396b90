// Stand-in for the engine's scene objects (UnityEngine), written for this project: GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NoClone] internal readonly List<Component> components = new List<Component>();
		[NoClone] internal bool keep;
		[NoClone] internal bool asset;
		[NoClone] internal bool active = true;
		public string tag = "Untagged";

		public GameObject(string name)
		{
			this.name = name;
			// New objects start with a RectTransform here, where Unity gives a plain Transform to
			// any object not made as UI.
			Attach(new RectTransform());
			EngineLoop.roots.Add(this);
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public GameObject gameObject { get { return this; } }

		public bool activeSelf
		{
			get { return active; }
			internal set { active = value; }
		}

		public bool activeInHierarchy
		{
			get
			{
				Transform p = transform.parentT;
				return active && (p == null || p.gameObject.activeInHierarchy);
			}
		}

		internal bool IsAsset { get { return transform.root.gameObject.asset; } }

		public void SetActive(bool value)
		{
			if (active == value) return;
			active = value;
			if (value) EngineLoop.Activate(this);
			else EngineLoop.Deactivate(this);
		}

		internal void Attach(Component c)
		{
			c.owner = this;
			components.Add(c);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return transform;
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && EngineLoop.Live(this)) EngineLoop.Wake(mb);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components) if (c is T) return (T)(object)c;
			return default(T);
		}

		public T[] GetComponents<T>()
		{
			var list = new List<T>();
			foreach (Component c in components) if (c is T) list.Add((T)(object)c);
			return list.ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			// the object itself is searched whatever its state (MPlayerEdit looks under a player area it has just hidden)
			var all = new List<T>(GetComponents<T>());
			foreach (Transform child in transform.children) child.gameObject.Collect(all, includeInactive);
			return all.Count > 0 ? all[0] : default(T);
		}

		// hierarchy pre-order: this object's components, then each child's subtree in child order; without
		// includeInactive only objects active themselves count, so an inactive parent hides nothing below a
		// search started under it (PlayerController.Start reads its parts while the player is hidden)
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var list = new List<T>();
			Collect(list, includeInactive);
			return list.ToArray();
		}

		void Collect<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !active) return;
			foreach (Component c in components) if (c is T) list.Add((T)(object)c);
			foreach (Transform child in transform.children) child.gameObject.Collect(list, includeInactive);
		}

		/// <summary>
		/// Inactive objects are searched too, while Unity's GetComponentInParent by default returns
		/// components only from active objects.
		/// </summary>
		public T GetComponentInParent<T>()
		{
			for (Transform t = transform; t != null; t = t.parentT)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		internal List<GameObject> Subtree()
		{
			var list = new List<GameObject>();
			AddSubtree(list);
			return list;
		}

		void AddSubtree(List<GameObject> list)
		{
			list.Add(this);
			foreach (Transform child in transform.children) child.gameObject.AddSubtree(list);
		}

		/// <summary>
		/// A tag that matches no object gives null, and the tag is never checked against a tag
		/// list, unlike Unity, which throws for a tag that is not defined.
		/// </summary>
		public static GameObject FindWithTag(string tag)
		{
			foreach (GameObject root in EngineLoop.RootObjects)
				foreach (GameObject g in root.Subtree())
					if (g.tag == tag && g.activeInHierarchy) return g;
			return null;
		}

		// calls the named parameterless method on every script of this object (the start's taps use it)
		public void SendMessage(string methodName)
		{
			foreach (Component c in components.ToArray())
				if (c is MonoBehaviour && !c.dead) EngineLoop.Call((MonoBehaviour)c, EngineLoop.FindMethod(c.GetType(), methodName, Type.EmptyTypes));
		}
	}

	public class Component : Object
	{
		[NoClone] internal GameObject owner;

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner.transform; } }

		public override string name
		{
			get { return owner.name; }
			set { owner.name = value; }
		}

		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return owner.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
		public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component
	{
		bool isEnabled = true;

		public bool enabled
		{
			get { return isEnabled; }
			set
			{
				if (isEnabled == value) return;
				isEnabled = value;
				if (this is MonoBehaviour) EngineLoop.EnabledChanged((MonoBehaviour)this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		[NoClone] internal bool awoken;
		[NoClone] internal bool started;
		[NoClone] internal bool enableCalled;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			return EngineLoop.StartCoroutine(this, routine);
		}

		public static void print(object message)
		{
			Debug.Log(message);
		}
	}
}
