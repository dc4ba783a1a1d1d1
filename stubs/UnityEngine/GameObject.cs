// Stand-in for the Unity engine (UnityEngine): game objects, components, the transform hierarchy and behaviours.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized] internal List<Component> m_Components = new List<Component>();
		[NonSerialized] internal bool m_Persistent;
		internal bool m_ActiveSelf = true;
		Transform m_Transform;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			m_Transform = (Transform)AddComponentRaw(typeof(Transform));
			EngineLoop.Register(this);
		}

		/// <summary>
		/// Every primitive gets a MeshFilter, a MeshRenderer and a SphereCollider whatever the
		/// type, and no mesh is assigned, unlike Unity, which gives each shape its own mesh and a
		/// collider that fits it, such as a box for a cube.
		/// </summary>
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			go.AddComponent<SphereCollider>();
			return go;
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_Transform; } }
		public int layer { get; set; }
		/// <summary>
		/// Any string is accepted, unlike Unity, which rejects a tag that is not defined in the
		/// project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return m_ActiveSelf; } }

		public bool activeInHierarchy
		{
			get
			{
				// A destroyed object reads as inactive here, where Unity throws a
				// MissingReferenceException when a destroyed object is used.
				if (m_Destroyed)
					return false;
				Transform parent = m_Transform.parent;
				return m_ActiveSelf && (parent == null || parent.gameObject.activeInHierarchy);
			}
		}

		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody2D rigidbody2D { get { return GetComponent<Rigidbody2D>(); } }

		public void SetActive(bool value)
		{
			if (m_ActiveSelf == value)
				return;
			m_ActiveSelf = value;
			RefreshState();
		}

		/// <summary>A new component, its null public arrays made empty as the engine's serializer leaves them.</summary>
		internal Component AddComponentRaw(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			foreach (System.Reflection.FieldInfo f in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
				if (f.FieldType.IsArray && f.GetValue(c) == null)
					f.SetValue(c, Array.CreateInstance(f.FieldType.GetElementType(), 0));
			c.m_GameObject = this;
			m_Components.Add(c);
			return c;
		}

		public Component AddComponent(Type componentType)
		{
			Component c = AddComponentRaw(componentType);
			EngineLoop.RefreshComponent(c);
			return c;
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(string className) { return AddComponent(EngineLoop.FindType(className)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
				if (type.IsInstanceOfType(c) && !c.m_Destroyed)
					return c;
			return null;
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

		public T[] GetComponents<T>() where T : Component
		{
			return m_Components.Where(c => c is T && !c.m_Destroyed).Cast<T>().ToArray();
		}

		public Component GetComponentInChildren(Type type) { return GetComponentsInChildren(type, false).FirstOrDefault(); }

		public T GetComponentInChildren<T>() where T : Component { return (T)GetComponentInChildren(typeof(T)); }

		public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }

		internal Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			foreach (GameObject go in SelfAndDescendants())
				if (includeInactive || go.activeInHierarchy)
					foreach (Component c in go.m_Components)
						if (type.IsInstanceOfType(c) && !c.m_Destroyed)
							found.Add(c);
			return found.ToArray();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component
		{
			return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
		}

		public T[] GetComponentsInChildren<T>() where T : Component { return GetComponentsInChildren<T>(false); }

		public void SendMessage(string methodName) { EngineLoop.SendMessage(this, methodName, null, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value) { EngineLoop.SendMessage(this, methodName, value, SendMessageOptions.RequireReceiver); }

		public void SendMessage(string methodName, object value, SendMessageOptions options) { EngineLoop.SendMessage(this, methodName, value, options); }

		internal IEnumerable<GameObject> SelfAndDescendants()
		{
			yield return this;
			foreach (Transform child in m_Transform.m_Children.ToArray())
				foreach (GameObject go in child.gameObject.SelfAndDescendants())
					yield return go;
		}

		/// <summary>Runs Awake, OnEnable and OnDisable for every component below this object whose state changed.</summary>
		internal void RefreshState()
		{
			foreach (GameObject go in SelfAndDescendants())
				foreach (Component c in go.m_Components.ToArray())
					EngineLoop.RefreshComponent(c);
		}

		/// <summary>Copies this object and its children with fresh components, before their fields are copied.</summary>
		internal GameObject CloneHierarchy(Dictionary<Object, Object> map)
		{
			GameObject clone = new GameObject(name);
			clone.m_ActiveSelf = m_ActiveSelf;
			clone.layer = layer;
			clone.tag = tag;
			map[this] = clone;
			map[m_Transform] = clone.m_Transform;
			clone.m_Transform.m_LocalPosition = m_Transform.m_LocalPosition;
			clone.m_Transform.m_LocalRotation = m_Transform.m_LocalRotation;
			clone.m_Transform.m_LocalScale = m_Transform.m_LocalScale;
			foreach (Component c in m_Components)
				if (!(c is Transform) && !c.m_Destroyed)
					map[c] = clone.AddComponentRaw(c.GetType());
			foreach (Transform child in m_Transform.m_Children)
				child.gameObject.CloneHierarchy(map).m_Transform.SetParentRaw(clone.m_Transform);
			return clone;
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject m_GameObject;
		[NonSerialized] internal bool m_Awoken;
		[NonSerialized] internal bool m_EnableCalled;
		[NonSerialized] internal bool m_Started;

		internal override string GetName() { return m_GameObject != null ? m_GameObject.name : base.GetName(); }
		internal override void SetName(string value) { if (m_GameObject != null) m_GameObject.name = value; else base.SetName(value); }

		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Collider2D collider2D { get { return GetComponent<Collider2D>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody2D rigidbody2D { get { return GetComponent<Rigidbody2D>(); } }

		public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
		public T GetComponent<T>() where T : Component { return m_GameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() where T : Component { return m_GameObject.GetComponents<T>(); }
		public Component GetComponentInChildren(Type type) { return m_GameObject.GetComponentInChildren(type); }
		public T GetComponentInChildren<T>() where T : Component { return m_GameObject.GetComponentInChildren<T>(); }
		public Component[] GetComponentsInChildren(Type type) { return m_GameObject.GetComponentsInChildren(type); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return m_GameObject.GetComponentsInChildren(type, includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>() where T : Component { return m_GameObject.GetComponentsInChildren<T>(); }

		public void SendMessage(string methodName) { m_GameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { m_GameObject.SendMessage(methodName, value, options); }
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (m_Enabled == value)
					return;
				m_Enabled = value;
				if (m_GameObject != null)
					EngineLoop.RefreshComponent(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return EngineLoop.StartCoroutine(this, routine, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			object routine = EngineLoop.Call(this, methodName, value);
			return EngineLoop.StartCoroutine(this, (IEnumerator)routine, methodName);
		}

		public void StopCoroutine(string methodName) { EngineLoop.StopCoroutines(this, methodName); }
	}

	public class Transform : Component, IEnumerable
	{
		internal Vector3 m_LocalPosition = Vector3.zero;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;
		[NonSerialized] internal Transform m_Parent;
		[NonSerialized] internal List<Transform> m_Children = new List<Transform>();

		public Transform parent
		{
			get { return m_Parent; }
			set
			{
				Vector3 position = this.position;
				Quaternion rotation = this.rotation;
				Vector3 scale = lossyScale;
				SetParentRaw(value);
				this.position = position;
				this.rotation = rotation;
				Vector3 parentScale = m_Parent != null ? m_Parent.lossyScale : Vector3.one;
				m_LocalScale = new Vector3(Divide(scale.x, parentScale.x), Divide(scale.y, parentScale.y), Divide(scale.z, parentScale.z));
				gameObject.RefreshState();
			}
		}

		static float Divide(float a, float b) { return b == 0f ? 0f : a / b; }

		internal void SetParentRaw(Transform value)
		{
			if (m_Parent != null)
				m_Parent.m_Children.Remove(this);
			m_Parent = value;
			if (value != null)
				value.m_Children.Add(this);
		}

		public Transform root { get { return m_Parent == null ? this : m_Parent.root; } }
		public int childCount { get { return m_Children.Count; } }
		public Transform GetChild(int index) { return m_Children[index]; }
		public IEnumerator GetEnumerator() { return m_Children.ToList().GetEnumerator(); }

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
		public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }

		public Vector3 position
		{
			get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}

		/// <summary>
		/// Internal here, unlike Unity, where lossyScale is public; it multiplies the local scales
		/// up to the root and takes no account of rotation.
		/// </summary>
		internal Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }

		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 right { get { return rotation * Vector3.right; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 local = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, point);
			return m_Parent == null ? local : m_Parent.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 inParent = m_Parent == null ? point : m_Parent.InverseTransformPoint(point);
			Vector3 unrotated = Quaternion.Inverse(m_LocalRotation) * (inParent - m_LocalPosition);
			return new Vector3(Divide(unrotated.x, m_LocalScale.x), Divide(unrotated.y, m_LocalScale.y), Divide(unrotated.z, m_LocalScale.z));
		}

		public Vector3 TransformDirection(Vector3 direction) { return rotation * direction; }

		public void LookAt(Vector3 worldPosition)
		{
			Vector3 forward = worldPosition - position;
			if (forward != Vector3.zero)
				rotation = Quaternion.LookRotation(forward);
		}

		public void Rotate(Vector3 eulerAngles) { m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulerAngles); }

		public Transform Find(string name)
		{
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				current = current.m_Children.FirstOrDefault(c => c.name == part);
				if (current == null)
					return null;
			}
			return current;
		}

		public Transform FindChild(string name) { return Find(name); }
	}
}
