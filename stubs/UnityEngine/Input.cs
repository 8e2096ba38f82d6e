// Stand-in for the Unity engine: Input and KeyCode (fed by the host through StandIn.Engine, applied at the start of each frame)
using System.Collections.Generic;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		Alpha5 = 53,
		Alpha6 = 54,
		Alpha7 = 55,
		Alpha8 = 56,
		Alpha9 = 57,
		A = 97,
		B = 98,
		C = 99,
		D = 100,
		E = 101,
		F = 102,
		G = 103,
		H = 104,
		I = 105,
		J = 106,
		K = 107,
		L = 108,
		M = 109,
		N = 110,
		O = 111,
		P = 112,
		Q = 113,
		R = 114,
		S = 115,
		T = 116,
		U = 117,
		V = 118,
		W = 119,
		X = 120,
		Y = 121,
		Z = 122,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276
	}

	public static class Input
	{
		internal static HashSet<KeyCode> m_held = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> m_down = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> m_up = new HashSet<KeyCode>();
		internal static string m_inputString = "";

		// The host's clicks go to the stage's clips, never through the engine's mouse: no button is
		// ever pressed and the pointer stays at the corner.
		public static bool anyKeyDown
		{
			get { return m_down.Count > 0; }
		}

		public static string inputString
		{
			get { return m_inputString; }
		}

		// Pixels from the bottom-left corner, as in Unity.
		public static Vector3 mousePosition
		{
			get { return new Vector3(); }
		}

		public static bool GetKey(KeyCode key)
		{
			return m_held.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return m_down.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return m_up.Contains(key);
		}

		public static bool GetMouseButtonDown(int button)
		{
			return false;
		}

		public static bool GetMouseButtonUp(int button)
		{
			return false;
		}

		public static float GetAxis(string axisName)
		{
			return 0;
		}

		// Clears this frame's key presses.
		public static void ResetInputAxes()
		{
			m_down.Clear();
			m_up.Clear();
			m_inputString = "";
		}
	}
}
