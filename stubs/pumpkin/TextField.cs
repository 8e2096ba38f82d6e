// Stand-in for the uniSWF plug-in: TextField (pumpkin.text), fed with typed characters while it has the stage focus
using pumpkin.display;

namespace pumpkin.text
{
	public class TextField : DisplayObject
	{
		// 0: no limit
		public int maxChars;
		// null or "": any character
		public string validChars;
		public DisplayObject cursor;
		public bool mouseEnabled = true;
		public bool mouseChildrenEnabled = true;

		private string m_text = "";

		public string text
		{
			get { return m_text; }
			set { m_text = value ?? ""; }
		}

		// Characters of one engine frame; '\b' deletes the last one, other control characters are ignored
		internal void TypeChars(string chars)
		{
			foreach (char c in chars)
			{
				if (c == '\b')
				{
					if (m_text.Length > 0)
						m_text = m_text.Substring(0, m_text.Length - 1);
				}
				else if (!char.IsControl(c) && (maxChars == 0 || m_text.Length < maxChars) && (string.IsNullOrEmpty(validChars) || validChars.IndexOf(c) >= 0))
					m_text += c;
			}
		}
	}
}
