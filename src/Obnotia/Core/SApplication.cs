// Application helpers of the framework: logging, prefab spawning and the build's scene list.
using UnityEngine;

namespace Obnotia.Core
{
	public static class SApplication
	{
		// The scenes in the game's build.
		private static readonly string[] m_scenes = { "SceneContent", "GuiLabScene", "Labrats_Lv1", "Labrats_Lv2", "Labrats_Lv3", "Labrats_bonus1", "Labrats_bonus2" };

		public static void Error(string message)
		{
			Debug.LogError(message);
		}

		public static void Warn(string message)
		{
			Debug.LogWarning(message);
		}

		// The prefab at a Resources path, with its own position and rotation; null if it is missing.
		public static GameObject Instantiate(string path)
		{
			GameObject prefab = LoadPrefab(path);
			return prefab == null ? null : (GameObject)Object.Instantiate(prefab);
		}

		// Keeps the prefab's own rotation.
		public static GameObject Instantiate(string path, Vector3 position)
		{
			GameObject prefab = LoadPrefab(path);
			return prefab == null ? null : (GameObject)Object.Instantiate(prefab, position, prefab.transform.rotation);
		}

		public static GameObject Instantiate(string path, Vector3 position, Quaternion rotation)
		{
			GameObject prefab = LoadPrefab(path);
			return prefab == null ? null : (GameObject)Object.Instantiate(prefab, position, rotation);
		}

		// Null is a no-op.
		public static void DestroyAndNull(ref GameObject obj)
		{
			if (obj != null)
			{
				Object.Destroy(obj);
			}
			obj = null;
		}

		// True for a scene of the build, streamed or not.
		public static bool CheckSceneInBuild(string sceneName)
		{
			return System.Array.IndexOf(m_scenes, sceneName) >= 0;
		}

		private static GameObject LoadPrefab(string path)
		{
			GameObject prefab = Resources.Load(path, typeof(GameObject)) as GameObject;
			if (prefab == null)
			{
				Error("SApplication::Instantiate() - prefab not found: " + path);
			}
			return prefab;
		}
	}
}
