// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour
using System;
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
	public class Object
	{
		internal string m_name = "";
		internal bool m_destroyed;

		public virtual string name
		{
			get { return m_name; }
			set { m_name = value; }
		}

		public static void Destroy(Object obj)
		{
			if (obj != null)
			{
				Engine.m_destroyQueue.Add(obj);
			}
		}

		public static void DontDestroyOnLoad(Object obj)
		{
			GameObject go = obj is Component ? ((Component)obj).gameObject : obj as GameObject;
			if (go != null)
			{
				go.m_keep = true;
			}
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object copy = Instantiate(original);
			GameObject go = copy is Component ? ((Component)copy).gameObject : copy as GameObject;
			if (go != null)
			{
				go.transform.position = position;
				go.transform.rotation = rotation;
			}
			return copy;
		}

		public static Object Instantiate(Object original)
		{
			GameObject go = original is Component ? ((Component)original).gameObject : original as GameObject;
			if (go == null)
			{
				// Unity's Instantiate throws an ArgumentException for a null original, but this
				// stub returns null instead. It also returns null for any object that is neither a
				// GameObject nor a Component.
				return null;
			}
			GameObject copy = go.Copy(null);
			copy.m_name = go.m_name + "(Clone)";
			Engine.AddToScene(copy);
			if (original is Component)
			{
				return copy.GetComponent(original.GetType());
			}
			return copy;
		}

		public static implicit operator bool(Object obj)
		{
			return !ReferenceEquals(obj, null) && !obj.m_destroyed;
		}

		// As in Unity, a destroyed object equals null.
		public static bool operator ==(Object a, Object b)
		{
			if (ReferenceEquals(a, b))
			{
				return true;
			}
			return !(bool)a && !(bool)b && (ReferenceEquals(a, null) || ReferenceEquals(b, null));
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public override bool Equals(object o)
		{
			return o is Object ? this == (Object)o : base.Equals(o);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public override string ToString()
		{
			return name + " (" + GetType().Name + ")";
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> m_components = new List<Component>();
		internal bool m_active = true;
		internal bool m_keep;
		internal bool m_scene;
		private Transform m_transform;

		public string tag = "Untagged";

		public GameObject(string name) : this(name, true)
		{
		}

		internal GameObject(string name, bool inScene)
		{
			m_name = name;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			if (inScene)
			{
				Engine.AddToScene(this);
			}
		}

		public Transform transform
		{
			get { return m_transform; }
		}

		public bool activeInHierarchy
		{
			get { return m_active && (m_transform.m_parent == null || m_transform.m_parent.gameObject.activeInHierarchy); }
		}

		public void SetActive(bool value)
		{
			m_active = value;
			if (value && m_scene && activeInHierarchy)
			{
				Engine.AwakeTree(this);
			}
		}

		public Animation animation
		{
			get { return GetComponent<Animation>(); }
		}

		public Camera camera
		{
			get { return GetComponent<Camera>(); }
		}

		public AudioSource audio
		{
			get { return GetComponent<AudioSource>(); }
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
			{
				if (type.IsInstanceOfType(c) && !c.m_destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_components)
			{
				if ((c.GetType().Name == type || c.GetType().FullName == type) && !c.m_destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			c.m_gameObject = this;
			m_components.Add(c);
			if (m_scene && activeInHierarchy)
			{
				Engine.AwakeTree(this);
			}
			return c;
		}

		// A deep copy of this object, its components and children (not in the scene).
		internal GameObject Copy(Transform parent)
		{
			GameObject copy = new GameObject(m_name, false);
			copy.tag = tag;
			copy.m_active = m_active;
			Transform t = copy.m_transform;
			t.m_localPosition = m_transform.m_localPosition;
			t.m_rotation = m_transform.m_rotation;
			t.m_localScale = m_transform.m_localScale;
			t.m_parent = parent;
			if (parent != null)
			{
				parent.m_children.Add(t);
			}
			foreach (Component c in m_components)
			{
				if (c != m_transform && !c.m_destroyed)
				{
					copy.m_components.Add(c.Clone(copy));
				}
			}
			foreach (Transform child in m_transform.m_children)
			{
				child.gameObject.Copy(t);
			}
			return copy;
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.m_objects)
			{
				if (name.IndexOf('/') < 0 ? go.m_name == name : go.transform.m_parent == null)
				{
					GameObject found = go;
					if (name.IndexOf('/') >= 0)
					{
						string path = name.TrimStart('/');
						int cut = path.IndexOf('/');
						Transform t = cut < 0 || path.Substring(0, cut) != go.m_name ? null : go.transform.Find(path.Substring(cut + 1));
						found = t == null ? null : t.gameObject;
					}
					if (found != null && !found.m_destroyed && found.activeInHierarchy)
					{
						return found;
					}
				}
			}
			return null;
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			GameObject[] all = FindGameObjectsWithTag(tag);
			return all.Length > 0 ? all[0] : null;
		}

		/// <summary>
		/// A tag that is not defined gives an empty array here, unlike Unity, which throws a
		/// UnityException.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in Engine.m_objects)
			{
				if (go.tag == tag && !go.m_destroyed && go.activeInHierarchy)
				{
					found.Add(go);
				}
			}
			return found.ToArray();
		}
	}

	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject
		{
			get { return m_gameObject; }
		}

		public Transform transform
		{
			get { return m_gameObject == null ? null : m_gameObject.transform; }
		}

		public Animation animation
		{
			get { return m_gameObject == null ? null : m_gameObject.animation; }
		}

		public AudioSource audio
		{
			get { return m_gameObject == null ? null : m_gameObject.audio; }
		}

		public override string name
		{
			get { return m_gameObject == null ? m_name : m_gameObject.name; }
			set { if (m_gameObject != null) m_gameObject.name = value; }
		}

		public T GetComponent<T>() where T : Component
		{
			return m_gameObject == null ? null : m_gameObject.GetComponent<T>();
		}

		internal virtual Component Clone(GameObject owner)
		{
			// MemberwiseClone copies fields shallowly, so reference-typed fields of the copy share
			// the original's objects. Unity's Instantiate gives serialized lists and arrays of the
			// clone their own copies, and points references inside the copied hierarchy at the
			// copies.
			Component c = (Component)MemberwiseClone();
			c.m_gameObject = owner;
			return c;
		}

		// Advances the component by dt seconds of game time (animations, sound, sequencers).
		internal virtual void Tick(float dt)
		{
		}
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;
		internal bool m_started;

		internal override Component Clone(GameObject owner)
		{
			MonoBehaviour c = (MonoBehaviour)base.Clone(owner);
			c.m_awoken = false;
			c.m_started = false;
			return c;
		}
	}
}
