// The game's save data: keys kept across runs in one text file, one escaped key=value a line.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace Obnotia.Modules
{
	public static class SStorage
	{
		private static string m_filePath;
		private static Dictionary<string, string> m_values;

		static SStorage()
		{
			filePath = "save.txt";
		}

		// The save file (save.txt in the working directory unless the host's --save names another). Setting it reads
		// the keys kept there.
		public static string filePath
		{
			get { return m_filePath; }
			set
			{
				m_filePath = value;
				m_values = new Dictionary<string, string>();
				if (File.Exists(value))
				{
					foreach (string line in File.ReadAllLines(value))
					{
						int eq = line.IndexOf('=');
						if (eq > 0)
						{
							m_values[Uri.UnescapeDataString(line.Substring(0, eq))] = Uri.UnescapeDataString(line.Substring(eq + 1));
						}
					}
				}
			}
		}

		public static int LoadInt(string key, int def)
		{
			int value;
			string text;
			if (m_values.TryGetValue(key, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			return def;
		}

		public static string LoadString(string key, string def)
		{
			string text;
			return m_values.TryGetValue(key, out text) ? text : def;
		}

		public static void SaveInt(string key, int value)
		{
			SaveString(key, value.ToString(CultureInfo.InvariantCulture));
		}

		public static void SaveString(string key, string value)
		{
			m_values[key] = value;
			Write();
		}

		public static void Clear()
		{
			m_values.Clear();
			Write();
		}

		// Every change is written at once: the game has no save point of its own.
		private static void Write()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> pair in m_values)
			{
				lines.Add(Uri.EscapeDataString(pair.Key) + "=" + Uri.EscapeDataString(pair.Value));
			}
			File.WriteAllLines(m_filePath, lines);
		}
	}
}
