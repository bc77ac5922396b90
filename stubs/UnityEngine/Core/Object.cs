// Stand-in for the engine's object base (UnityEngine.Object), written for this project: null-on-destroy identity, Instantiate (deep clone with reference remapping), Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	// engine bookkeeping that a clone rebuilds instead of copying
	[AttributeUsage(AttributeTargets.Field)]
	internal class NoCloneAttribute : Attribute
	{
	}

	public class Object
	{
		[NoClone] internal bool dead;
		[NoClone] string objectName;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		static bool IsNull(Object o)
		{
			return (object)o == null || o.dead;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			return an || bn ? an && bn : ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		public override bool Equals(object o)
		{
			return o is Object ? this == (Object)o : o == null && dead;
		}

		public override int GetHashCode() { return base.GetHashCode(); }

		public static T Instantiate<T>(T original) where T : Object
		{
			return Clone(original);
		}

		public static void Destroy(Object obj, float t = 0f)
		{
			if (!IsNull(obj)) EngineLoop.QueueDestroy(obj, t);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject g = target as GameObject ?? (target as Component)?.gameObject;
			// A child object marks its whole root to be kept, whereas Unity's DontDestroyOnLoad
			// works only on root objects and just warns for a child.
			if (g != null) g.transform.root.gameObject.keep = true;
		}

		static T Clone<T>(T original) where T : Object
		{
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				// Objects outside a hierarchy get a shallow copy, so the clone shares any list or
				// class field with the original, unlike Unity, which copies them by serialization.
				var copy = (Object)original.MemberwiseClone();
				copy.name = original.name + "(Clone)";
				return (T)copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			var pairs = new List<Component>();
			GameObject clone;
			EngineLoop.suspend++;
			try
			{
				clone = CloneTree(source, null, map, pairs);
				foreach (Component c in pairs) CopyFields(c, map[c], map);
				clone.name = source.name + "(Clone)";
			}
			finally
			{
				EngineLoop.suspend--;
			}
			EngineLoop.Activate(clone);
			return original is GameObject ? (T)(object)clone : (T)map[original];
		}

		static GameObject CloneTree(GameObject s, Transform parent, Dictionary<object, object> map, List<Component> pairs)
		{
			var g = new GameObject(s.name);
			g.tag = s.tag;
			g.activeSelf = s.activeSelf;
			if (parent != null) g.transform.SetParent(parent, false);
			map[s] = g;
			map[s.transform] = g.transform;
			pairs.Add(s.transform);
			for (int i = 1; i < s.components.Count; i++)
			{
				Component c = s.components[i];
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				g.Attach(n);
				map[c] = n;
				pairs.Add(c);
			}
			foreach (Transform child in s.transform.children.ToArray()) CloneTree(child.gameObject, g.transform, map, pairs);
			return g;
		}

		// scripts: public or [SerializeField] fields of serializable types; stand-in types: every field but bookkeeping
		static void CopyFields(object s, object d, Dictionary<object, object> map)
		{
			for (Type t = s.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool engine = t.Namespace != null; // the scripts have no namespace
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NoCloneAttribute), false)) continue;
					if (!engine && (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || !Serialized(f.FieldType))) continue;
					f.SetValue(d, CopyValue(f.GetValue(s), map));
				}
			}
		}

		static bool Serialized(Type t)
		{
			if (t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && Serialized(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0]);
			return DeepCopied(t);
		}

		static bool DeepCopied(Type t)
		{
			return t.IsClass && !typeof(Delegate).IsAssignableFrom(t) && (t.IsDefined(typeof(SerializableAttribute), false) || t.Namespace != null && t.Namespace.StartsWith("UnityEngine") && t.Assembly == typeof(Object).Assembly);
		}

		static object CopyValue(object v, Dictionary<object, object> map)
		{
			// A null field stays null on the clone, where Unity's serializer turns null arrays,
			// lists and serializable class fields into empty or new ones.
			if (v == null || v is string || v.GetType().IsValueType) return v;
			object seen;
			if (map.TryGetValue(v, out seen)) return seen;
			if (v is Object) return v;
			Delegate del = v as Delegate;
			if (del != null)
			{
				Delegate result = null;
				foreach (Delegate one in del.GetInvocationList())
				{
					object target;
					if (one.Target is Object && map.TryGetValue(one.Target, out target)) result = Delegate.Combine(result, Delegate.CreateDelegate(one.GetType(), target, one.Method));
					else result = Delegate.Combine(result, one);
				}
				return result;
			}
			Type t = v.GetType();
			if (v is Array)
			{
				var a = (Array)v;
				Array na = Array.CreateInstance(t.GetElementType(), a.Length);
				map[v] = na;
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var nl = (IList)Activator.CreateInstance(t);
				map[v] = nl;
				foreach (object e in (IList)v) nl.Add(CopyValue(e, map));
				return nl;
			}
			if (!DeepCopied(t)) return v;
			object n = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			map[v] = n;
			CopyFields(v, n, map);
			return n;
		}
	}
}
