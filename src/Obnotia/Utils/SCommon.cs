// Framework helpers: typed reads from decoded JSON tables, wave cell parameters, random numbers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Obnotia.Utils
{
	public static class SCommon
	{
		// JSON numbers arrive as boxed floats; a missing key gives 0.
		public static int GetInt(Hashtable table, string key)
		{
			return (int)GetFloat(table, key);
		}

		public static float GetFloat(Hashtable table, string key)
		{
			object value = table == null ? null : table[key];
			return value == null ? 0f : Convert.ToSingle(value, CultureInfo.InvariantCulture);
		}

		// A missing key gives "", never null.
		public static string GetString(Hashtable table, string key)
		{
			return GetOptionalString(table, key, "");
		}

		public static string GetOptionalString(Hashtable table, string key, string def)
		{
			object value = table == null ? null : table[key];
			return value == null ? def : Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		// A wave cell: key=value pairs separated by ';', e.g. "id=xp;ox=0.5". Pairs without '='
		// are skipped, and an empty cell gives an empty dictionary.
		public static Dictionary<string, string> GetParams(string text)
		{
			Dictionary<string, string> result = new Dictionary<string, string>();
			foreach (string pair in text.Split(';'))
			{
				int eq = pair.IndexOf('=');
				if (eq > 0)
				{
					result[pair.Substring(0, eq).Trim()] = pair.Substring(eq + 1).Trim();
				}
			}
			return result;
		}

		// min..max-1: the engine's one random sequence, so a fixed seed repeats a run.
		public static int GetRandom(int min, int max)
		{
			return UnityEngine.Random.Range(min, max);
		}

		// An index in 0..length-1 other than excluded (-1 excludes none); length 1 gives 0.
		public static int GetRandomArrayIndex(int length, int excluded)
		{
			if (length <= 1)
			{
				return 0;
			}
			if (excluded < 0 || excluded >= length)
			{
				return GetRandom(0, length);
			}
			int index = GetRandom(0, length - 1);
			return index >= excluded ? index + 1 : index;
		}

		public static float Clamp(float value, float min, float max)
		{
			return value < min ? min : (value > max ? max : value);
		}
	}
}
