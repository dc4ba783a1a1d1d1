// Stand-in for the Unity engine (UnityEngine): physics, rendering, camera, animation, audio and particles, kept plain:
// they keep the values set on them, and a body moves by its velocity and gravity; overlapping 2D circles and boxes get
// their enter messages, with no collision solving.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Rigidbody2D : Component
	{
		Vector2 m_Force;
		float m_Torque;
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public float gravityScale { get; set; } = 1f;
		public bool isKinematic { get; set; }
		public Vector2 velocity { get; set; }
		public float angularVelocity { get; set; }

		public void AddForce(Vector2 force) { m_Force += force; }
		/// <summary>
		/// The position is ignored here, so an off-centre push adds no torque, unlike Unity, which
		/// also turns the body.
		/// </summary>
		public void AddForceAtPosition(Vector2 force, Vector2 position) { m_Force += force; }
		public void AddTorque(float torque) { m_Torque += torque; }

		internal void Step(float dt)
		{
			if (isKinematic)
			{
				m_Force = Vector2.zero;
				m_Torque = 0f;
				return;
			}
			float inverseMass = mass > 0f ? 1f / mass : 0f;
			velocity = (velocity + (Physics2D.gravity * gravityScale + m_Force * inverseMass) * dt) * (1f / (1f + drag * dt));
			angularVelocity = (angularVelocity + m_Torque * inverseMass * dt) * (1f / (1f + angularDrag * dt));
			m_Force = Vector2.zero;
			m_Torque = 0f;
			transform.position += (Vector3)(velocity * dt);
			transform.Rotate(new Vector3(0f, 0f, angularVelocity * dt));
		}
	}

	/// <summary>2D physics: gravity, the layer collision matrix (set by the project's settings, here the host) and a
	/// plain contact pass, with no solving.</summary>
	public static class Physics2D
	{
		static readonly HashSet<(int, int)> s_IgnoredLayers = new HashSet<(int, int)>();
		static HashSet<(Collider2D, Collider2D)> s_Touching = new HashSet<(Collider2D, Collider2D)>();

		/// <summary>
		/// Gravity is fixed and has no setter here, unlike Unity, where Physics2D.gravity can be
		/// set (its default is the same).
		/// </summary>
		public static Vector2 gravity { get { return new Vector2(0f, -9.81f); } }

		public static void IgnoreLayerCollision(int layer1, int layer2)
		{
			s_IgnoredLayers.Add((Math.Min(layer1, layer2), Math.Max(layer1, layer2)));
		}

		public static bool GetIgnoreLayerCollision(int layer1, int layer2)
		{
			return s_IgnoredLayers.Contains((Math.Min(layer1, layer2), Math.Max(layer1, layer2)));
		}

		/// <summary>
		/// Always returns no hits here, unlike Unity, which returns the colliders along the ray.
		/// </summary>
		public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) { return new RaycastHit2D[0]; }

		/// <summary>
		/// Where two enabled circles or boxes begin to overlap, one of them on a moving (not kinematic) body of its own
		/// and their layers colliding, each side's object gets the enter message once: OnTriggerEnter2D with the other
		/// collider when either is a trigger, else OnCollisionEnter2D with a Collision2D naming the other, the contact
		/// point and its own velocity relative to the other's.
		/// </summary>
		internal static void Contacts(IEnumerable<Collider2D> live)
		{
			Collider2D[] shapes = live.Where(c => c.enabled && (c is CircleCollider2D || c is BoxCollider2D)).ToArray();
			HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();
			for (int i = 0; i < shapes.Length; i++)
			{
				for (int j = i + 1; j < shapes.Length; j++)
				{
					Collider2D a = shapes[i], b = shapes[j];
					Rigidbody2D bodyA = Body(a), bodyB = Body(b);
					if (bodyA == bodyB || !IsMoving(bodyA) && !IsMoving(bodyB) || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)
						|| !Touch(a, b, out Vector2 point))
						continue;
					touching.Add((a, b));
					if (s_Touching.Contains((a, b)))
						continue;
					Vector2 velocityA = bodyA != null ? bodyA.velocity : Vector2.zero, velocityB = bodyB != null ? bodyB.velocity : Vector2.zero;
					Enter(a, b, point, velocityA - velocityB);
					Enter(b, a, point, velocityB - velocityA);
				}
			}
			s_Touching = touching;
		}

		/// <summary>Whether the shapes overlap: one holds the point of the other nearest its centre, which is then the contact.</summary>
		static bool Touch(Collider2D a, Collider2D b, out Vector2 point)
		{
			point = b.Closest(a.Centre);
			if ((a.Closest(point) - point).sqrMagnitude < 1e-8f)
				return true;
			point = a.Closest(b.Centre);
			return (b.Closest(point) - point).sqrMagnitude < 1e-8f;
		}

		/// <summary>The body a collider belongs to: on its object or the nearest parent.</summary>
		static Rigidbody2D Body(Collider2D collider)
		{
			for (Transform t = collider.transform; t != null; t = t.parent)
			{
				Rigidbody2D body = t.GetComponent<Rigidbody2D>();
				if (body != null)
					return body;
			}
			return null;
		}

		static bool IsMoving(Rigidbody2D body) { return body != null && !body.isKinematic; }

		static void Enter(Collider2D self, Collider2D other, Vector2 point, Vector2 relativeVelocity)
		{
			if (self.m_Destroyed || other.m_Destroyed)
				return;
			if (self.isTrigger || other.isTrigger)
				self.gameObject.SendMessage("OnTriggerEnter2D", other, SendMessageOptions.DontRequireReceiver);
			else
				self.gameObject.SendMessage("OnCollisionEnter2D", new Collision2D
				{
					collider = other,
					relativeVelocity = relativeVelocity,
					contacts = new ContactPoint2D[] { new ContactPoint2D(point, self) }
				}, SendMessageOptions.DontRequireReceiver);
		}
	}

	public static class Physics
	{
		public static Vector3 gravity { get { return new Vector3(0f, -9.81f, 0f); } }

		/// <summary>
		/// Always misses here, unlike Unity, which tests the scene's colliders.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			hitInfo = new RaycastHit();
			return false;
		}
	}

	public class PhysicsMaterial2D : Object
	{
		PhysicsMaterial2D() { }
		public PhysicsMaterial2D(string name) { this.name = name; }
		public float bounciness { get; set; }
		public float friction { get; set; } = 0.4f;
	}

	public class Collision2D
	{
		public Collider2D collider { get; internal set; }
		public ContactPoint2D[] contacts { get; internal set; } = new ContactPoint2D[0];
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Vector2 relativeVelocity { get; internal set; }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
	}

	public class BoxCollider : Collider { }

	public class SphereCollider : Collider { }

	public class Collider2D : Behaviour
	{
		public bool isTrigger { get; set; }
		public PhysicsMaterial2D sharedMaterial { get; set; }

		/// <summary>The shape's centre in the world, and its point nearest to p (p itself when inside).</summary>
		internal virtual Vector2 Centre { get { return transform.position; } }
		internal virtual Vector2 Closest(Vector2 p) { return Centre; }
	}

	public class CircleCollider2D : Collider2D
	{
		public Vector2 center { get; set; }
		public float radius { get; set; } = 0.5f;

		internal override Vector2 Centre { get { return transform.TransformPoint(center); } }

		internal override Vector2 Closest(Vector2 p)
		{
			Vector3 scale = transform.lossyScale;
			float worldRadius = radius * Math.Max(Math.Abs(scale.x), Math.Abs(scale.y));
			Vector2 offset = p - Centre;
			return offset.magnitude <= worldRadius ? p : Centre + offset.normalized * worldRadius;
		}
	}

	/// <summary>A box of that size round its centre, scaled with its object, upright.</summary>
	public class BoxCollider2D : Collider2D
	{
		public Vector2 center { get; set; }
		public Vector2 size { get; set; } = Vector2.one;

		internal override Vector2 Centre { get { return transform.TransformPoint(center); } }

		internal override Vector2 Closest(Vector2 p)
		{
			Vector3 scale = transform.lossyScale;
			Vector2 half = new Vector2(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y)) * 0.5f, c = Centre;
			return new Vector2(Math.Clamp(p.x, c.x - half.x, c.x + half.x), Math.Clamp(p.y, c.y - half.y, c.y + half.y));
		}
	}

	public class PolygonCollider2D : Collider2D
	{
		List<Vector2[]> m_Paths = new List<Vector2[]> { new Vector2[0] };
		public int pathCount { get { return m_Paths.Count; } }
		public Vector2[] points { get { return m_Paths[0]; } }

		public void SetPath(int index, Vector2[] points)
		{
			while (m_Paths.Count <= index)
				m_Paths.Add(new Vector2[0]);
			m_Paths[index] = points;
		}
	}

	public class EdgeCollider2D : Collider2D { }

	public class Joint2D : Behaviour
	{
		public Rigidbody2D connectedBody { get; set; }
	}

	public class AnchoredJoint2D : Joint2D
	{
		public Vector2 anchor { get; set; }
	}

	public class HingeJoint2D : AnchoredJoint2D { }

	public class SpringJoint2D : AnchoredJoint2D
	{
		public float dampingRatio { get; set; }
		public float distance { get; set; } = 1f;
		public float frequency { get; set; } = 10f;
	}

	public class Renderer : Component
	{
		Material m_Material;
		public bool enabled { get; set; } = true;
		public string sortingLayerName { get; set; } = "Default";
		public int sortingOrder { get; set; }
		public Material sharedMaterial { get { return m_Material; } }

		public Material material
		{
			// A new material with no shader is made only when none is set, and sharedMaterial
			// returns that same instance, unlike Unity, where reading material clones the shared
			// material for this renderer.
			get { return m_Material ?? (m_Material = new Material((Shader)null)); }
			set { m_Material = value; }
		}

		/// <summary>A renderer draws a unit shape at its transform, so its bounds are its scale around its position.</summary>
		public Bounds bounds { get { return new Bounds(transform.position, transform.lossyScale); } }
	}

	public class SpriteRenderer : Renderer
	{
		public Color color { get; set; } = Color.white;
		public Sprite sprite { get; set; }
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer { }

	public class TrailRenderer : Renderer { }

	public class ParticleSystemRenderer : Renderer { }

	public class ParticleRenderer : Renderer { }

	public class LineRenderer : Renderer
	{
		Vector3[] m_Positions = new Vector3[0];
		public bool useWorldSpace { get; set; } = true;
		public void SetVertexCount(int count) { Array.Resize(ref m_Positions, count); }
		public void SetPosition(int index, Vector3 position) { m_Positions[index] = position; }
		/// <summary>
		/// Colours and widths are ignored here, and only the positions are kept, unlike Unity,
		/// which draws the line with them.
		/// </summary>
		public void SetColors(Color start, Color end) { }
		public void SetWidth(float start, float end) { }
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;
		public Mesh mesh { get { return m_Mesh ?? (m_Mesh = new Mesh()); } }
	}

	public class Camera : Behaviour
	{
		public static Camera main
		{
			get
			{
				// When no enabled camera is tagged MainCamera, this falls back to the first
				// enabled camera, unlike Unity, which returns null.
				Camera[] cameras = FindObjectsOfType(typeof(Camera)).Cast<Camera>().Where(c => c.enabled).ToArray();
				return cameras.FirstOrDefault(c => c.gameObject.tag == "MainCamera") ?? cameras.FirstOrDefault();
			}
		}

		public int cullingMask { get; set; } = -1;
		public float nearClipPlane { get { return 0.3f; } }
		public float orthographicSize { get; set; } = 5f;
		public Rect pixelRect { get; set; }

		/// <summary>An orthographic view of orthographicSize half-height centred on the camera.</summary>
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			float aspect = (float)Screen.width / Screen.height;
			Vector3 centre = transform.position;
			return new Vector3(centre.x + (position.x / Screen.width * 2f - 1f) * orthographicSize * aspect,
				centre.y + (position.y / Screen.height * 2f - 1f) * orthographicSize, centre.z + position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			float aspect = (float)Screen.width / Screen.height;
			Vector3 offset = position - transform.position;
			return new Vector3((offset.x / (orthographicSize * aspect) + 1f) * 0.5f * Screen.width,
				(offset.y / orthographicSize + 1f) * 0.5f * Screen.height, offset.z);
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane)), transform.forward);
		}
	}

	public struct AnimatorStateInfo
	{
		public int nameHash { get; internal set; }
	}

	public class Animator : Behaviour
	{
		readonly Dictionary<string, object> m_Parameters = new Dictionary<string, object>();
		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public float speed { get; set; } = 1f;

		/// <summary>A stable hash of a state or parameter name (FNV-1a).</summary>
		public static int StringToHash(string name)
		{
			uint hash = 2166136261;
			foreach (char c in name)
				hash = (hash ^ c) * 16777619;
			return (int)hash;
		}

		public bool GetBool(string name) { return m_Parameters.TryGetValue(name, out object v) && v is bool b && b; }
		public float GetFloat(string name) { return m_Parameters.TryGetValue(name, out object v) && v is float f ? f : 0f; }
		public void SetBool(string name, bool value) { m_Parameters[name] = value; }
		public void SetFloat(string name, float value) { m_Parameters[name] = value; }
		public void SetInteger(string name, int value) { m_Parameters[name] = value; }
		public void SetTrigger(string name) { m_Parameters[name] = true; }
		/// <summary>
		/// Always returns a default state with hash 0 here, unlike Unity, which reports the state
		/// playing on the layer.
		/// </summary>
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
		public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return new AnimatorStateInfo(); }
	}

	public class AnimationState
	{
		/// <summary>
		/// Always 0 here, unlike Unity, which gives the clip's length.
		/// </summary>
		public float length { get { return 0f; } }
		public float time { get; set; }
	}

	public class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> m_States = new Dictionary<string, AnimationState>();

		public AnimationState this[string name]
		{
			get
			{
				if (name == null)
					return null;
				if (!m_States.TryGetValue(name, out AnimationState state))
					m_States[name] = state = new AnimationState();
				return state;
			}
		}

		/// <summary>
		/// Plays nothing and always reports success, unlike Unity, where Play returns false when
		/// there is no clip to play.
		/// </summary>
		public bool Play() { return true; }
		public bool Play(string animation) { return true; }
		public void Sample() { }
	}

	/// <summary>Keeps what is played: the clip, whether it plays (until stopped) and loops. A one-shot plays over the
	/// clip and leaves it as it is.</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool mute { get; set; }
		public bool loop { get; set; }
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = clip != null; }
		/// <summary>
		/// Does nothing here, while Unity plays the clip over the current one.
		/// </summary>
		public void PlayOneShot(AudioClip clip) { }
		public void Stop() { isPlaying = false; }
	}

	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public float size { get; set; }
		}

		/// <summary>
		/// The duration is fixed, and the system never holds particles here, so GetParticles always
		/// fills none, unlike Unity, where these follow the emission.
		/// </summary>
		public float duration { get { return 5f; } }
		public int particleCount { get { return 0; } }
		public float startLifetime { get; set; } = 5f;
		public float startRotation { get; set; }
		public float startSize { get; set; } = 1f;
		public float startSpeed { get; set; } = 5f;
		public int GetParticles(Particle[] particles) { return 0; }
		public void SetParticles(Particle[] particles, int size) { }
		public void Stop() { }
	}
}
