// Stand-in for the Unity engine: Camera, ParticleSystem, AudioSource and the assets (AudioClip, Texture, Texture2D, TextAsset, Shader)
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float depth;
	}

	// Alive for `duration` seconds after it is created (placeholder field; 0 = never alive).
	public class ParticleSystem : Component
	{
		public float duration;
		private float m_time;

		public bool IsAlive()
		{
			return m_time < duration;
		}

		internal override void Tick(float dt)
		{
			m_time += dt;
		}
	}

	// Plays nothing: it is playing for the clip's length after Play() (in real time, as sound ignores
	// Time.timeScale), or until Stop() when it loops.
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1;
		public bool loop;
		public bool mute;
		private bool m_playing;
		private float m_time;

		public bool isPlaying
		{
			get { return m_playing; }
		}

		public void Play()
		{
			m_playing = clip != null;
			m_time = 0;
		}

		public void Stop()
		{
			m_playing = false;
		}

		internal override void Tick(float dt)
		{
			m_time += StandIn.Engine.frameTime;
			if (m_playing && !loop && m_time >= clip.length)
			{
				m_playing = false;
			}
		}
	}

	public class AudioClip : Object
	{
		internal float m_length;

		public float length
		{
			get { return m_length; }
		}
	}

	public class Texture : Object
	{
		internal int m_width;
		internal int m_height;

		public int width
		{
			get { return m_width; }
		}

		public int height
		{
			get { return m_height; }
		}
	}

	public class Texture2D : Texture
	{
		internal Texture2D()
		{
		}

		public Texture2D(int width, int height)
		{
			m_width = width;
			m_height = height;
		}

		public void SetPixel(int x, int y, Color color)
		{
		}

		public void Apply()
		{
		}
	}

	public class TextAsset : Object
	{
	}

	public class Shader : Object
	{
	}
}
