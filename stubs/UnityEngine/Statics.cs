// Stand-in for the Unity engine: Time, Screen, Application, Debug, GUI and its skin types
using StandIn;

namespace UnityEngine
{
	public static class Time
	{
		public static float deltaTime;
		public static float timeScale = 1;
		public static int frameCount;
	}

	public static class Screen
	{
		public static int width = 1024;
		public static int height = 683;
	}

	public static class Application
	{
		public static string dataPath = "";
		public static string loadedLevelName = "";
		public static int targetFrameRate = -1;

		// Takes effect at the end of the frame.
		public static void LoadLevel(string name)
		{
			if (!Engine.SceneExists(name))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			Engine.m_levelToLoad = name;
		}

		public static bool CanStreamedLevelBeLoaded(string name)
		{
			return GetStreamProgressForLevel(name) >= 1;
		}

		public static float GetStreamProgressForLevel(string name)
		{
			if (!Engine.SceneExists(name))
			{
				return 0;
			}
			if (Engine.streamFrames <= 0 || name == Engine.m_firstScene)
			{
				return 1;
			}
			// Progress here is frames elapsed over Engine.streamFrames, not download progress as
			// in Unity. With 60 stream frames, frame 30 gives 0.5, and frame 60 or later gives 1.
			return Mathf.Min(1, (float)Time.frameCount / Engine.streamFrames);
		}
	}

	public static class Debug
	{
		public static void LogWarning(object message)
		{
			System.Console.WriteLine("[warning] " + message);
		}

		public static void LogError(object message)
		{
			System.Console.WriteLine("[error] " + message);
		}
	}

	// Draws nothing.
	public static class GUI
	{
		public static Color color = Color.white;
		public static GUISkin skin = new GUISkin();

		public static void DrawTexture(Rect position, Texture image)
		{
		}

		public static void Box(Rect position, GUIContent content)
		{
		}
	}

	public class GUISkin
	{
		public GUIStyle box = new GUIStyle();
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
	}

	public class GUIStyleState
	{
		public Texture2D background;
	}

	public class GUIContent
	{
		public static GUIContent none = new GUIContent();
	}
}
