// Stand-in for the Unity engine (UnityEngine): the base object, its null-equality, Instantiate, Destroy and lookups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		string m_Name = "";
		internal bool m_Destroyed;

		public Object() { }

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return m_Name; }
		internal virtual void SetName(string value) { m_Name = value ?? ""; }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_Destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn)
				return an && bn;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return !IsNull(o); }

		public override bool Equals(object other)
		{
			if (other == null)
				return IsNull(this);
			return other is Object o && this == o;
		}

		public override int GetHashCode() { return base.GetHashCode(); }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj)
		{
			if (IsNull(obj))
				return;
			EngineLoop.QueueDestroy(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null)
				go.transform.root.gameObject.m_Persistent = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] all = FindObjectsOfType(type);
			return all.Length > 0 ? all[0] : null;
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in EngineLoop.AllObjects())
			{
				if (!go.activeInHierarchy)
					continue;
				if (type.IsInstanceOfType(go))
					found.Add(go);
				foreach (Component c in go.m_Components)
					if (type.IsInstanceOfType(c) && !c.m_Destroyed)
						found.Add(c);
			}
			// As in the engine, the array is of the type asked for, so it casts to that type's array.
			Object[] typed = (Object[])Array.CreateInstance(type, found.Count);
			found.CopyTo(typed);
			return typed;
		}

		public static Object Instantiate(Object original)
		{
			return Instantiate(original, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return Instantiate(original, (Vector3?)position, (Quaternion?)rotation);
		}

		static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			if (IsNull(original))
				throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject source = original as GameObject ?? (original as Component)?.gameObject;
			if (source == null)
			{
				// A non-GameObject is copied with a shallow MemberwiseClone, so any arrays, lists
				// and class instances it holds stay shared with the original, unlike Unity, which
				// gives the copy its own serialized data.
				Object asset = (Object)original.MemberwiseClone();
				asset.name = original.name + "(Clone)";
				return asset;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = source.CloneHierarchy(map);
			clone.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
				if (pair.Key is Component && !(pair.Key is Transform))
					CopyFields(pair.Key, pair.Value, map);
			Transform t = clone.transform;
			t.SetParentRaw(null);
			if (position.HasValue)
			{
				t.localPosition = position.Value;
				t.localRotation = rotation.Value;
			}
			else
			{
				t.localPosition = source.transform.position;
				t.localRotation = source.transform.rotation;
			}
			clone.RefreshState();
			return original is Component ? map[original] : clone;
		}

		/// <summary>Copies the fields a scene file would keep: every field of the stand-ins' own types but their
		/// bookkeeping, the public fields of the game's types; references into the cloned hierarchy point at the clones.</summary>
		static void CopyFields(Object from, Object to, Dictionary<Object, Object> map)
		{
			for (Type t = from.GetType(); t != typeof(Component) && t != null; t = t.BaseType)
			{
				bool own = EngineLoop.IsStandInType(t);
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					// For the game's types only public fields are copied, so a private field
					// marked SerializeField is not carried over from the original, unlike Unity,
					// which copies it.
					if (f.IsInitOnly || f.IsNotSerialized || (!own && !f.IsPublic))
						continue;
					f.SetValue(to, Remap(f.GetValue(from), map));
				}
			}
		}

		static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o)
				return map.TryGetValue(o, out Object c) ? c : o;
			if (value is Array array && typeof(Object).IsAssignableFrom(array.GetType().GetElementType()))
			{
				Array copy = (Array)array.Clone();
				for (int i = 0; i < copy.Length; i++)
					copy.SetValue(Remap(copy.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && value.GetType().IsGenericType && IsCopiedByValue(value.GetType().GetGenericArguments()[0]))
			{
				IList copy = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in list)
					copy.Add(item is Object ? Remap(item, map) : CopyPlain(item, map));
				return copy;
			}
			// Arrays of non-Object elements, lists of other element types and plain class
			// instances come back as the same reference, so clone and original share them, unlike
			// Unity, which gives the clone its own copies.
			return value;
		}

		/// <summary>Objects, and the stand-ins' plain classes (such as an event's target and method), which a scene file
		/// keeps by value.</summary>
		static bool IsCopiedByValue(Type element)
		{
			return typeof(Object).IsAssignableFrom(element) || (element.IsClass && EngineLoop.IsStandInType(element));
		}

		static object CopyPlain(object item, Dictionary<Object, Object> map)
		{
			if (item == null)
				return null;
			object copy = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(item, null);
			foreach (FieldInfo f in item.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				f.SetValue(copy, Remap(f.GetValue(item), map));
			return copy;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public class HideInInspector : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public class ExecuteInEditMode : Attribute { }

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public enum PrimitiveType { Sphere }

	public class YieldInstruction { }

	public class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public class AsyncOperation : YieldInstruction
	{
		internal bool m_Done;
		public bool isDone { get { return m_Done; } }
	}

	/// <summary>A running coroutine; yielding it waits until it ends.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal bool m_Done;
		internal object m_Wait;
		internal int m_ResumeFrame;
		internal float m_ResumeTime;
		internal Coroutine() { }
	}
}
