// Per-actor timer queue: each event fires on the observer once its time (ms) has run out in Update.
using System.Collections.Generic;
using System.Linq;

namespace Obnotia.Game
{
	public class SEventGenerator
	{
		private class PendingEvent
		{
			public int id;
			public float remaining;
			public float total;
			public bool continuous;
			public bool reporting;
			public object[] parameters;
		}

		private SIEventObserver m_observer;
		private List<PendingEvent> m_events = new List<PendingEvent>();

		public SEventGenerator(SIEventObserver observer)
		{
			m_observer = observer;
		}

		// Scheduling an id that is still pending replaces it, so its timer restarts.
		public void ScheduleEvent(int id, float time, params object[] parameters)
		{
			Add(id, time, false, false, parameters);
		}

		// Fires every period until cancelled; at most once per Update, so a period <= 0 fires
		// every Update.
		public void ScheduleContinuousEvent(int id, float period, params object[] parameters)
		{
			Add(id, period > 0 ? period : 0, true, false, parameters);
		}

		// Like ScheduleEvent, and reports OnEventProgress each Update, ending with 0 before OnEvent.
		public void ScheduleReportingEvent(int id, float time, params object[] parameters)
		{
			Add(id, time, false, true, parameters);
		}

		// Removes the pending event without firing it, whatever the flag says.
		public void CancelEvent(int id, bool flag = true)
		{
			m_events.RemoveAll(e => e.id == id);
		}

		// Ids firstId..lastId inclusive.
		public void CancelEvents(int firstId, int lastId)
		{
			m_events.RemoveAll(e => e.id >= firstId && e.id <= lastId);
		}

		public void CancelAllEvents()
		{
			m_events.Clear();
		}

		// Multiplies the remaining time of the pending events with ids firstId..lastId inclusive.
		public void ScaleTimes(float factor, int firstId, int lastId)
		{
			foreach (PendingEvent e in m_events)
			{
				if (e.id >= firstId && e.id <= lastId)
				{
					e.remaining *= factor;
				}
			}
		}

		// 0 when nothing with that id is pending.
		public float GetRemainingTime(int id)
		{
			PendingEvent e = m_events.Find(p => p.id == id);
			return e == null ? 0 : e.remaining;
		}

		public void Update(float dt)
		{
			foreach (PendingEvent e in m_events)
			{
				e.remaining -= dt;
			}
			// Handlers schedule and cancel while this runs, so it walks a snapshot in expiry order
			// (the sort is stable: events due together fire in the order they were scheduled).
			foreach (PendingEvent e in m_events.OrderBy(p => p.remaining).ToList())
			{
				if (!m_events.Contains(e))
				{
					// cancelled or replaced by an earlier handler
					continue;
				}
				if (e.remaining > 0)
				{
					if (e.reporting)
					{
						m_observer.OnEventProgress(e.id, e.remaining, e.total);
					}
					continue;
				}
				if (e.reporting)
				{
					m_observer.OnEventProgress(e.id, 0, e.total);
				}
				if (e.continuous)
				{
					e.remaining = System.Math.Max(e.remaining + e.total, 0);
				}
				else
				{
					m_events.Remove(e);
				}
				m_observer.OnEvent(e.id, e.parameters);
			}
		}

		public void Free()
		{
			m_events.Clear();
			m_observer = null;
		}

		private void Add(int id, float time, bool continuous, bool reporting, object[] parameters)
		{
			CancelEvent(id);
			m_events.Add(new PendingEvent { id = id, remaining = time, total = time, continuous = continuous, reporting = reporting, parameters = parameters });
		}
	}
}
