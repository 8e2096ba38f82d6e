// Stand-in for the Unity engine: Resources and WWW (files read from Application.dataPath, http posted through HttpClient)
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using StandIn;

namespace UnityEngine
{
	public static class Resources
	{
		internal static Dictionary<string, Object> m_cache = new Dictionary<string, Object>();

		// <path>.json is a prefab, <path>.png a Texture2D, <path>.wav an AudioClip; null when absent.
		public static Object Load(string path, Type type)
		{
			string file = Application.dataPath + "/Resources/" + path;
			string ext = type == typeof(GameObject) ? ".json" : typeof(Texture).IsAssignableFrom(type) ? ".png" : type == typeof(AudioClip) ? ".wav" : null;
			if (ext == null)
			{
				ext = File.Exists(file + ".json") ? ".json" : File.Exists(file + ".png") ? ".png" : ".wav";
			}
			Object obj;
			if (!m_cache.TryGetValue(file + ext, out obj) && File.Exists(file + ext))
			{
				byte[] bytes = File.ReadAllBytes(file + ext);
				string name = Path.GetFileName(path);
				obj = ext == ".json" ? Engine.LoadObject(bytes) : ext == ".png" ? Engine.LoadTexture(bytes) : Engine.LoadAudioClip(bytes, name);
				obj.m_name = name;
				m_cache[file + ext] = obj;
			}
			return obj;
		}
	}

	public class WWW
	{
		private volatile bool m_done;
		private string m_error;
		private byte[] m_bytes;
		private string m_url;
		private Task m_task;

		public WWW(string url) : this(url, null, null)
		{
		}

		public WWW(string url, byte[] postData, Hashtable headers)
		{
			m_url = url;
			if (url.StartsWith("http://") || url.StartsWith("https://"))
			{
				m_task = Task.Run(() => Send(postData, headers));
				return;
			}
			if (File.Exists(url))
			{
				m_bytes = File.ReadAllBytes(url);
			}
			else
			{
				m_error = "Couldn't open file " + url + ": file not found";
			}
			m_done = true;
		}

		private async Task Send(byte[] postData, Hashtable headers)
		{
			try
			{
				HttpRequestMessage request = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, m_url);
				if (postData != null)
				{
					request.Content = new ByteArrayContent(postData);
				}
				if (headers != null)
				{
					foreach (DictionaryEntry h in headers)
					{
						string key = h.Key.ToString();
						if (key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase) && request.Content != null)
						{
							request.Content.Headers.TryAddWithoutValidation(key, h.Value.ToString());
						}
						else
						{
							request.Headers.TryAddWithoutValidation(key, h.Value.ToString());
						}
					}
				}
				HttpResponseMessage response = await Engine.m_http.SendAsync(request);
				m_bytes = await response.Content.ReadAsByteArrayAsync();
				if (!response.IsSuccessStatusCode)
				{
					m_error = (int)response.StatusCode + " " + response.ReasonPhrase;
				}
			}
			catch (Exception e)
			{
				m_error = e.Message;
			}
			m_done = true;
		}

		// The host's frames take no real time: each poll lets the request run for at most one engine
		// frame (1/30 s) of real time, as it would between two polls in the engine.
		public bool isDone
		{
			get
			{
				if (!m_done && m_task != null)
				{
					m_task.Wait(33);
				}
				return m_done;
			}
		}

		public float progress
		{
			// Jumps from 0 straight to 1 when the request ends, unlike Unity, whose progress
			// climbs through fractions as the bytes arrive.
			get { return m_done ? 1 : 0; }
		}

		public string error
		{
			get { return m_done ? m_error : null; }
		}

		public string text
		{
			get { return m_done && m_bytes != null ? Encoding.UTF8.GetString(m_bytes).TrimStart('\uFEFF') : ""; }
		}

		public Texture2D texture
		{
			// The texture holds only the width and height read from the bytes, unlike Unity, whose
			// texture carries the decoded pixels.
			get { return m_done && m_bytes != null ? Engine.LoadTexture(m_bytes) : null; }
		}

		// Drops the downloaded bytes; what was already read from them stays.
		public void Dispose()
		{
			m_bytes = null;
		}

		/// <summary>
		/// threeD is ignored here, unlike Unity, where it decides whether the clip plays as a 3D
		/// sound.
		/// </summary>
		public AudioClip GetAudioClip(bool threeD)
		{
			if (!m_done || m_bytes == null)
			{
				return null;
			}
			return Engine.LoadAudioClip(m_bytes, Path.GetFileNameWithoutExtension(m_url));
		}
	}
}
