// Stand-in for the uniSWF plug-in: MovieClip, built from the blank symbol lists under Resources/Swf
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine;
using pumpkin.swf;
using pumpkin.text;

namespace pumpkin.display
{
	public class MovieClip : Sprite
	{
		// Symbol lists by file, each read once
		private static Dictionary<string, JsonElement> m_symbolLists = new Dictionary<string, JsonElement>();

		public SwfURI swfUri;

		private int m_currentFrame = 1;
		private int m_totalFrames = 1;
		private bool m_isPlaying = true;
		private bool m_isBackwards;
		private Dictionary<string, int> m_labels = new Dictionary<string, int>();

		// uri is "Swf/<file>.swf:<symbol>"
		public MovieClip(string uri) : this(uri.Substring(0, uri.LastIndexOf(':')), uri.Substring(uri.LastIndexOf(':') + 1))
		{
		}

		public MovieClip(string swf, string linkage) : this(swf, linkage, FindSymbol(swf, linkage))
		{
		}

		private MovieClip(string swf, string linkage, JsonElement symbol)
		{
			swfUri = new SwfURI(swf, linkage);
			name = linkage;
			if (symbol.ValueKind != JsonValueKind.Object)
				return;
			JsonElement value;
			if (symbol.TryGetProperty("frames", out value))
				m_totalFrames = value.GetInt32();
			if (symbol.TryGetProperty("labels", out value))
			{
				foreach (JsonProperty label in value.EnumerateObject())
					m_labels[label.Name] = label.Value.GetInt32();
			}
			if (symbol.TryGetProperty("children", out value))
			{
				// A child names a symbol of the same list, "TextField", or is a symbol itself
				foreach (JsonProperty entry in value.EnumerateObject())
				{
					DisplayObject child;
					if (entry.Value.ValueKind == JsonValueKind.Object)
						child = new MovieClip(swf, entry.Name, entry.Value);
					else if (entry.Value.GetString() == "TextField")
						child = new TextField();
					else
						child = new MovieClip(swf, entry.Value.GetString());
					child.name = entry.Name;
					addChild(child);
				}
			}
		}

		private static JsonElement FindSymbol(string swf, string linkage)
		{
			string path = Application.dataPath + "/Resources/" + swf + ".json";
			if (!m_symbolLists.ContainsKey(path))
			{
				using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path)))
					m_symbolLists[path] = document.RootElement.GetProperty("symbols").Clone();
			}
			JsonElement symbol;
			if (!m_symbolLists[path].TryGetProperty(linkage, out symbol))
				Debug.LogError("MovieClip - symbol '" + linkage + "' not in " + swf);
			return symbol;
		}

		public int currentFrame
		{
			get { return m_currentFrame; }
			set { m_currentFrame = System.Math.Clamp(value, 1, m_totalFrames); }
		}

		public int totalFrames
		{
			get { return m_totalFrames; }
		}

		public string getSymbolName()
		{
			return swfUri.linkage;
		}

		public void gotoAndStop(int frame)
		{
			currentFrame = frame;
			m_isPlaying = false;
		}

		// An unknown label leaves the frame as it is
		public void gotoAndStop(string label)
		{
			if (m_labels.ContainsKey(label))
				currentFrame = m_labels[label];
			m_isPlaying = false;
		}

		public void gotoAndPlay(int frame)
		{
			currentFrame = frame;
			play();
		}

		public void play()
		{
			m_isPlaying = true;
			m_isBackwards = false;
		}

		public void playBackwards()
		{
			m_isPlaying = true;
			m_isBackwards = true;
		}

		public void stop()
		{
			m_isPlaying = false;
		}

		// One frame on, wrapping at the end (at the start when playing backwards)
		internal void Step()
		{
			if (!m_isPlaying)
				return;
			if (m_isBackwards)
				m_currentFrame = m_currentFrame > 1 ? m_currentFrame - 1 : m_totalFrames;
			else
				m_currentFrame = m_currentFrame < m_totalFrames ? m_currentFrame + 1 : 1;
		}
	}
}
