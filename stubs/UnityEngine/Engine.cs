// Stand-in for the Unity engine: the frame loop, scene loading and the placeholder loader the host drives.
//
// Placeholder format (System.Text.Json; keys starting with "_" are comments):
//   object:  {"_": "placeholder: what this is", "name": "x", "tag": "Player", "active": false,
//             "components": ["Camera", "Gui.GuiManager", {"type": "USSequencer", "duration": 4, "timelines": 6}],
//             "animations": {"stand": 1.0, "win": 2.5}, "children": [ ...objects... ]}
//   - "active" defaults to true, "tag" to "Untagged"; "animations" adds an Animation with those clips (name: seconds).
//   - a component is a type name: a UnityEngine type by simple name ("Camera", "AudioSource", "ParticleSystem"),
//     a global type ("USSequencer") or a full name ("Gui.GuiManager"), looked up in all loaded assemblies;
//     in the object form the other keys set the component's public fields/properties of that name
//     (case-insensitive; numbers, strings, bools): e.g. ParticleSystem "duration" (seconds alive),
//     USSequencer "duration" (seconds) and "timelines" (timeline container count, default 6).
//   scene:   Application.dataPath + "/Scenes/<Name>.json" = {"_": "...", "objects": [ ...root objects... ]}
//   prefab:  Application.dataPath + "/Resources/<path>.json" = one object (see Resources.Load).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using UnityEngine;

namespace StandIn
{
	public static class Engine
	{
		public static float frameTime = 1f / 30f;
		public static int streamFrames = 0;

		internal static List<GameObject> m_objects = new List<GameObject>();
		internal static List<UnityEngine.Object> m_destroyQueue = new List<UnityEngine.Object>();
		internal static string m_levelToLoad;
		internal static string m_firstScene;
		internal static HttpClient m_http = new HttpClient();
		private static List<Action> m_inputQueue = new List<Action>();
		private static Dictionary<string, MethodInfo> m_messages = new Dictionary<string, MethodInfo>();

		public static void Start(string dataPath, string firstScene)
		{
			m_objects.Clear();
			m_destroyQueue.Clear();
			m_inputQueue.Clear();
			Resources.m_cache.Clear();
			Input.m_held.Clear();
			Time.frameCount = 0;
			Time.timeScale = 1;
			Application.dataPath = dataPath;
			m_firstScene = firstScene;
			m_levelToLoad = null;
			LoadScene(firstScene);
		}

		public static void Frame()
		{
			ApplyInput();
			Time.deltaTime = frameTime * Time.timeScale;
			List<MonoBehaviour> behaviours = Behaviours();
			foreach (MonoBehaviour b in behaviours)
			{
				if (!b.m_started && Live(b))
				{
					Awake(b);
					b.m_started = true;
					Send(b, "Start");
				}
			}
			foreach (MonoBehaviour b in behaviours)
			{
				if (b.m_started && Live(b))
				{
					Send(b, "Update");
				}
			}
			foreach (GameObject go in m_objects.ToArray())
			{
				if (!go.m_destroyed && go.activeInHierarchy)
				{
					foreach (Component c in go.m_components.ToArray())
					{
						c.Tick(Time.deltaTime);
					}
				}
			}
			foreach (MonoBehaviour b in Behaviours())
			{
				Camera camera = b.gameObject.camera;
				if (Live(b) && camera != null && camera.enabled)
				{
					Send(b, "OnPreRender");
				}
			}
			foreach (MonoBehaviour b in Behaviours())
			{
				if (Live(b))
				{
					Send(b, "OnGUI");
				}
			}
			ProcessDestroys();
			if (m_levelToLoad != null)
			{
				string level = m_levelToLoad;
				m_levelToLoad = null;
				foreach (GameObject go in m_objects.ToArray())
				{
					if (go.transform.m_parent == null && !go.m_keep)
					{
						m_destroyQueue.Add(go);
					}
				}
				ProcessDestroys();
				LoadScene(level);
				// A copy that destroyed itself in Awake (a singleton's guard) is gone before the message.
				ProcessDestroys();
				foreach (MonoBehaviour b in Behaviours())
				{
					Send(b, "OnLevelWasLoaded");
				}
			}
			Time.frameCount++;
		}

		public static void KeyDown(KeyCode k)
		{
			m_inputQueue.Add(() =>
			{
				Input.m_down.Add(k);
				Input.m_held.Add(k);
				// Unity puts '\b' in inputString for backspace.
				if (k == KeyCode.Backspace)
				{
					Input.m_inputString += "\b";
				}
			});
		}

		public static void KeyUp(KeyCode k)
		{
			m_inputQueue.Add(() =>
			{
				Input.m_up.Add(k);
				Input.m_held.Remove(k);
			});
		}

		public static void Type(string text)
		{
			m_inputQueue.Add(() => Input.m_inputString += text);
		}

		private static void ApplyInput()
		{
			Input.ResetInputAxes();
			foreach (Action a in m_inputQueue)
			{
				a();
			}
			m_inputQueue.Clear();
		}

		private static bool Live(MonoBehaviour b)
		{
			return !b.m_destroyed && b.enabled && !b.gameObject.m_destroyed && b.gameObject.activeInHierarchy;
		}

		private static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (GameObject go in m_objects)
			{
				if (go.activeInHierarchy)
				{
					foreach (Component c in go.m_components)
					{
						if (c is MonoBehaviour)
						{
							list.Add((MonoBehaviour)c);
						}
					}
				}
			}
			return list;
		}

		// Calls an engine message (public or not, parameterless or, for OnLevelWasLoaded, (int)).
		private static void Send(MonoBehaviour b, string message)
		{
			if (b.m_destroyed || b.gameObject.m_destroyed)
			{
				return;
			}
			string key = b.GetType().FullName + "." + message;
			MethodInfo method;
			if (!m_messages.TryGetValue(key, out method))
			{
				for (System.Type t = b.GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
					method = t.GetMethod(message, flags, null, System.Type.EmptyTypes, null) ?? t.GetMethod(message, flags, null, new System.Type[] { typeof(int) }, null);
				}
				m_messages[key] = method;
			}
			if (method == null)
			{
				return;
			}
			try
			{
				method.Invoke(b, method.GetParameters().Length == 0 ? null : new object[] { 0 });
			}
			catch (TargetInvocationException e)
			{
				// Unity logs an exception thrown by a message and goes on with the frame.
				UnityEngine.Debug.LogError(e.InnerException);
			}
		}

		internal static void AddToScene(GameObject go)
		{
			Register(go);
			AwakeTree(go);
		}

		private static void Register(GameObject go)
		{
			go.m_scene = true;
			m_objects.Add(go);
			foreach (Transform child in go.transform.m_children)
			{
				Register(child.gameObject);
			}
		}

		// Awake on the behaviours not yet awoken of an active object and its active children.
		internal static void AwakeTree(GameObject go)
		{
			if (!go.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in go.m_components.ToArray())
			{
				if (c is MonoBehaviour)
				{
					Awake((MonoBehaviour)c);
				}
			}
			foreach (Transform child in go.transform.m_children.ToArray())
			{
				AwakeTree(child.gameObject);
			}
		}

		private static void Awake(MonoBehaviour b)
		{
			if (!b.m_awoken)
			{
				b.m_awoken = true;
				Send(b, "Awake");
			}
		}

		private static void ProcessDestroys()
		{
			while (m_destroyQueue.Count > 0)
			{
				UnityEngine.Object obj = m_destroyQueue[0];
				m_destroyQueue.RemoveAt(0);
				if (obj is GameObject)
				{
					GameObject go = (GameObject)obj;
					if (go.transform.m_parent != null)
					{
						go.transform.m_parent.m_children.Remove(go.transform);
					}
					DestroyTree(go);
				}
				else if (obj is Component && !(obj is Transform))
				{
					obj.m_destroyed = true;
					((Component)obj).gameObject.m_components.Remove((Component)obj);
				}
				else
				{
					obj.m_destroyed = true;
				}
			}
		}

		private static void DestroyTree(GameObject go)
		{
			go.m_destroyed = true;
			m_objects.Remove(go);
			foreach (Component c in go.m_components)
			{
				c.m_destroyed = true;
			}
			foreach (Transform child in go.transform.m_children)
			{
				DestroyTree(child.gameObject);
			}
		}

		internal static bool SceneExists(string name)
		{
			return File.Exists(Application.dataPath + "/Scenes/" + name + ".json");
		}

		private static void LoadScene(string name)
		{
			if (!SceneExists(name))
			{
				UnityEngine.Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			List<GameObject> roots = new List<GameObject>();
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllBytes(Application.dataPath + "/Scenes/" + name + ".json")))
			{
				foreach (JsonElement e in doc.RootElement.GetProperty("objects").EnumerateArray())
				{
					roots.Add(Build(e, null));
				}
			}
			Application.loadedLevelName = name;
			foreach (GameObject go in roots)
			{
				Register(go);
			}
			foreach (GameObject go in roots)
			{
				AwakeTree(go);
			}
		}

		internal static GameObject LoadObject(byte[] json)
		{
			using (JsonDocument doc = JsonDocument.Parse(json))
			{
				return Build(doc.RootElement, null);
			}
		}

		// Builds an object tree outside the scene.
		private static GameObject Build(JsonElement e, Transform parent)
		{
			JsonElement v;
			GameObject go = new GameObject(e.TryGetProperty("name", out v) ? v.GetString() : "GameObject", false);
			go.m_active = !e.TryGetProperty("active", out v) || v.GetBoolean();
			if (e.TryGetProperty("tag", out v))
			{
				go.tag = v.GetString();
			}
			if (parent != null)
			{
				go.transform.m_parent = parent;
				parent.m_children.Add(go.transform);
			}
			if (e.TryGetProperty("components", out v))
			{
				foreach (JsonElement c in v.EnumerateArray())
				{
					AddComponent(go, c);
				}
			}
			if (e.TryGetProperty("animations", out v))
			{
				Animation animation = go.animation ?? (Animation)AddComponent(go, "Animation");
				foreach (JsonProperty clip in v.EnumerateObject())
				{
					animation.AddClip(clip.Name, clip.Value.GetSingle());
				}
			}
			if (e.TryGetProperty("children", out v))
			{
				foreach (JsonElement c in v.EnumerateArray())
				{
					Build(c, go.transform);
				}
			}
			return go;
		}

		private static Component AddComponent(GameObject go, JsonElement e)
		{
			Component c = AddComponent(go, e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetProperty("type").GetString());
			if (c == null || e.ValueKind != JsonValueKind.Object)
			{
				return c;
			}
			foreach (JsonProperty p in e.EnumerateObject())
			{
				if (p.Name == "type" || p.Name.StartsWith("_"))
				{
					continue;
				}
				MemberInfo[] members = c.GetType().GetMember(p.Name, MemberTypes.Field | MemberTypes.Property, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
				if (members.Length == 0)
				{
					UnityEngine.Debug.LogWarning("placeholder: " + c.GetType().Name + " has no member " + p.Name);
					continue;
				}
				FieldInfo field = members[0] as FieldInfo;
				PropertyInfo property = members[0] as PropertyInfo;
				System.Type type = field != null ? field.FieldType : property.PropertyType;
				object value = p.Value.ValueKind == JsonValueKind.Number ? Convert.ChangeType(p.Value.GetDouble(), type)
					: p.Value.ValueKind == JsonValueKind.String ? (type.IsEnum ? Enum.Parse(type, p.Value.GetString()) : p.Value.GetString())
					: (object)p.Value.GetBoolean();
				if (field != null)
				{
					field.SetValue(c, value);
				}
				else
				{
					property.SetValue(c, value);
				}
			}
			return c;
		}

		private static Component AddComponent(GameObject go, string typeName)
		{
			System.Type type = null;
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				type = type ?? a.GetType(typeName) ?? a.GetType("UnityEngine." + typeName);
			}
			if (type == null || !typeof(Component).IsAssignableFrom(type))
			{
				UnityEngine.Debug.LogWarning("placeholder: unknown component type " + typeName + " on " + go.name);
				return null;
			}
			// Not in the scene yet while it is built, so nothing is awoken here.
			return go.AddComponent(type);
		}

		// Only the size, from the PNG's IHDR chunk.
		internal static Texture2D LoadTexture(byte[] png)
		{
			Texture2D t = new Texture2D();
			if (png.Length >= 24)
			{
				t.m_width = (png[16] << 24) | (png[17] << 16) | (png[18] << 8) | png[19];
				t.m_height = (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23];
			}
			return t;
		}

		// Only the length, from the WAV's "fmt " byte rate and "data" size.
		internal static AudioClip LoadAudioClip(byte[] wav, string name)
		{
			AudioClip clip = new AudioClip();
			clip.m_name = name;
			int byteRate = 0;
			for (int i = 12; i + 8 <= wav.Length; i += 8 + BitConverter.ToInt32(wav, i + 4))
			{
				string id = System.Text.Encoding.ASCII.GetString(wav, i, 4);
				if (id == "fmt ")
				{
					byteRate = BitConverter.ToInt32(wav, i + 16);
				}
				else if (id == "data" && byteRate > 0)
				{
					clip.m_length = (float)BitConverter.ToInt32(wav, i + 4) / byteRate;
				}
			}
			return clip;
		}
	}
}
