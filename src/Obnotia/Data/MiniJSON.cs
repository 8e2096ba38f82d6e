// The studio's JSON reader: objects as Hashtable, arrays as ArrayList, numbers as boxed float.
using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace Obnotia.Data
{
	/// <summary>
	/// Every parse shares the static fields below, so each JsonDecode call resets them and the
	/// error getters describe only the most recent call.
	/// </summary>
	public static class MiniJSON
	{
		private static string m_json;
		private static int m_index;
		/// <summary>
		/// -1 when the last decode succeeded or none has run; otherwise the index where parsing
		/// stopped.
		/// </summary>
		private static int m_lastErrorIndex = -1;

		// Returns null, and records where it stopped, on empty or malformed input; never throws.
		public static object JsonDecode(string json)
		{
			// Null input is read as empty text, which fails at index 0 because ParseValue finds
			// '\0'.
			m_json = json ?? "";
			m_index = 0;
			m_lastErrorIndex = -1;
			try
			{
				object value = ParseValue();
				// Rejects trailing text: for "1 2" Peek finds '2' after the value, so the call
				// fails at index 2.
				if (Peek() != '\0')
				{
					throw new FormatException();
				}
				return value;
			}
			catch (FormatException)
			{
				m_lastErrorIndex = m_index;
				return null;
			}
		}

		/// <summary>
		/// Tells a decoded JSON null (-1 here) from a failure, since JsonDecode returns null for
		/// both.
		/// </summary>
		public static int GetLastErrorIndex()
		{
			return m_lastErrorIndex;
		}

		// About 20 characters of the input around the last error, "" after a success.
		public static string GetLastErrorSnippet()
		{
			if (m_lastErrorIndex < 0)
			{
				return "";
			}
			// At error index 25 of a 100-character text the snippet spans 15..34; near either end
			// it is clamped.
			int start = Math.Max(0, Math.Min(m_lastErrorIndex, m_json.Length) - 10);
			return m_json.Substring(start, Math.Min(20, m_json.Length - start));
		}

		// Skips white space and returns the next character without taking it ('\0' at the end).
		private static char Peek()
		{
			while (m_index < m_json.Length && char.IsWhiteSpace(m_json[m_index]))
			{
				m_index++;
			}
			return m_index < m_json.Length ? m_json[m_index] : '\0';
		}

		private static bool Accept(char c)
		{
			if (Peek() != c)
			{
				return false;
			}
			m_index++;
			return true;
		}

		private static void Expect(char c)
		{
			if (!Accept(c))
			{
				throw new FormatException();
			}
		}

		private static object ParseValue()
		{
			char c = Peek();
			switch (c)
			{
				case '{': return ParseObject();
				case '[': return ParseArray();
				case '"': return ParseString();
				case 't': return ParseWord("true", true);
				case 'f': return ParseWord("false", false);
				case 'n': return ParseWord("null", null);
			}
			if (c == '-' || char.IsDigit(c))
			{
				return ParseNumber();
			}
			throw new FormatException();
		}

		private static Hashtable ParseObject()
		{
			Hashtable table = new Hashtable();
			Expect('{');
			// Handles {} before the loop, which needs a key; a trailing comma fails since
			// ParseString then expects a quote.
			if (Accept('}'))
			{
				return table;
			}
			do
			{
				string key = ParseString();
				Expect(':');
				table[key] = ParseValue();
			}
			while (Accept(','));
			Expect('}');
			return table;
		}

		private static ArrayList ParseArray()
		{
			ArrayList list = new ArrayList();
			Expect('[');
			if (Accept(']'))
			{
				return list;
			}
			do
			{
				list.Add(ParseValue());
			}
			while (Accept(','));
			Expect(']');
			return list;
		}

		private static string ParseString()
		{
			// Expect skips white space before the opening quote; inside the string Read takes
			// every character as it is.
			Expect('"');
			StringBuilder text = new StringBuilder();
			while (true)
			{
				char c = Read();
				if (c == '"')
				{
					return text.ToString();
				}
				if (c == '\\')
				{
					c = Read();
					switch (c)
					{
						case 'b': c = '\b'; break;
						case 'f': c = '\f'; break;
						case 'n': c = '\n'; break;
						case 'r': c = '\r'; break;
						case 't': c = '\t'; break;
						case 'u':
							if (m_index + 4 > m_json.Length)
							{
								throw new FormatException();
							}
							c = (char)int.Parse(m_json.Substring(m_index, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture);
							m_index += 4;
							break;
					}
					// Any other escaped character ('"', '\\', '/') stands for itself.
				}
				text.Append(c);
			}
		}

		private static char Read()
		{
			if (m_index >= m_json.Length)
			{
				throw new FormatException();
			}
			return m_json[m_index++];
		}

		private static object ParseWord(string word, object value)
		{
			// Matches only the word's letters, so "trueX" parses true here and fails afterwards on
			// the 'X'.
			if (string.CompareOrdinal(m_json, m_index, word, 0, word.Length) != 0)
			{
				throw new FormatException();
			}
			m_index += word.Length;
			return value;
		}

		// Numbers are read with the invariant culture whatever the machine's locale.
		private static object ParseNumber()
		{
			int start = m_index;
			// Takes the whole run of number characters and lets float.TryParse judge it, so "1-2"
			// fails as one token.
			while (m_index < m_json.Length && "+-.eE0123456789".IndexOf(m_json[m_index]) >= 0)
			{
				m_index++;
			}
			float value;
			if (!float.TryParse(m_json.Substring(start, m_index - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				m_index = start;
				throw new FormatException();
			}
			return value;
		}
	}
}
