// Stand-in for the uSequencer cut-scene plug-in: USSequencer and USTimelineContainer (a clock over a placeholder duration; animates nothing)
using UnityEngine;

public class USSequencer : MonoBehaviour
{
	private float m_duration;
	private float m_runningTime;
	private bool m_playing;
	private USTimelineContainer[] m_containers;

	public USSequencer()
	{
		Timelines = 6;
	}

	public float Duration
	{
		get { return m_duration; }
		set { m_duration = value; }
	}

	public float RunningTime
	{
		get { return m_runningTime; }
	}

	public bool IsPlaying
	{
		get { return m_playing; }
	}

	// The number of timeline containers (placeholder key "timelines").
	public int Timelines
	{
		get { return m_containers.Length; }
		set
		{
			m_containers = new USTimelineContainer[value];
			for (int i = 0; i < value; i++)
			{
				m_containers[i] = new USTimelineContainer();
			}
		}
	}

	public USTimelineContainer[] SortedTimelineContainers
	{
		get { return m_containers; }
	}

	public void Play()
	{
		m_playing = true;
	}

	public void Stop()
	{
		m_playing = false;
		m_runningTime = 0;
	}

	internal override Component Clone(GameObject owner)
	{
		USSequencer s = (USSequencer)base.Clone(owner);
		s.Timelines = m_containers.Length;
		return s;
	}

	internal override void Tick(float dt)
	{
		if (!m_playing)
		{
			return;
		}
		m_runningTime += dt;
		if (m_runningTime >= m_duration)
		{
			m_runningTime = m_duration;
			m_playing = false;
		}
	}
}

public class USTimelineContainer : MonoBehaviour
{
	private Transform m_affectedObject;

	public Transform AffectedObject
	{
		get { return m_affectedObject; }
		set { m_affectedObject = value; }
	}
}
