// Stand-in for the Unity engine: Animation, AnimationState, WrapMode (placeholder clips: a name and a length, no curves)
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Only three of Unity's wrap modes; Unity also has Clamp, PingPong and ClampForever, which
	/// this stub lacks.
	/// </summary>
	public enum WrapMode
	{
		Default = 0,
		Once = 1,
		Loop = 2
	}

	public class AnimationState
	{
		internal bool m_enabled;
		internal float m_length;
		internal string m_name;

		public float speed = 1;
		public float time;
		public WrapMode wrapMode;

		public float length
		{
			get { return m_length; }
		}

		public string name
		{
			get { return m_name; }
		}

		public bool enabled
		{
			get { return m_enabled; }
			set { m_enabled = value; }
		}

		internal void Advance(float dt)
		{
			time += dt * speed;
			if (time >= 0 && time <= m_length)
			{
				return;
			}
			if (wrapMode == WrapMode.Loop && m_length > 0)
			{
				time = ((time % m_length) + m_length) % m_length;
			}
			else
			{
				// Unity rewinds a clip that played to its end and stops it.
				time = 0;
				m_enabled = false;
			}
		}
	}

	public class Animation : Behaviour, IEnumerable
	{
		internal List<AnimationState> m_states = new List<AnimationState>();

		internal void AddClip(string name, float length)
		{
			AnimationState s = new AnimationState();
			s.m_name = name;
			s.m_length = length;
			m_states.Add(s);
		}

		public AnimationState this[string name]
		{
			get
			{
				foreach (AnimationState s in m_states)
				{
					if (s.m_name == name)
					{
						return s;
					}
				}
				return null;
			}
		}

		public bool isPlaying
		{
			get
			{
				foreach (AnimationState s in m_states)
				{
					if (s.m_enabled)
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsPlaying(string name)
		{
			AnimationState s = this[name];
			return s != null && s.m_enabled;
		}

		// Stops the other clips and plays this one from its current time at its speed.
		public bool Play(string name)
		{
			AnimationState state = this[name];
			if (state == null)
			{
				Debug.LogWarning("The animation state " + name + " could not be played because it couldn't be found!");
				return false;
			}
			foreach (AnimationState s in m_states)
			{
				if (s != state && s.m_enabled)
				{
					s.m_enabled = false;
					s.time = 0;
				}
			}
			state.m_enabled = true;
			return true;
		}

		public void Stop()
		{
			foreach (AnimationState s in m_states)
			{
				s.m_enabled = false;
				s.time = 0;
			}
		}

		public IEnumerator GetEnumerator()
		{
			return m_states.GetEnumerator();
		}

		internal override Component Clone(GameObject owner)
		{
			Animation a = (Animation)base.Clone(owner);
			a.m_states = new List<AnimationState>();
			foreach (AnimationState s in m_states)
			{
				a.AddClip(s.m_name, s.m_length);
			}
			return a;
		}

		/// <summary>
		/// Advances enabled clips even when this Animation component is disabled; Unity does not
		/// advance a disabled Animation.
		/// </summary>
		internal override void Tick(float dt)
		{
			foreach (AnimationState s in m_states)
			{
				if (s.m_enabled)
				{
					s.Advance(dt);
				}
			}
		}
	}
}
