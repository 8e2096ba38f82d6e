// Tests of Obnotia.Game.SEventGenerator: order, restart, cancel, inclusive ranges, scaling, progress.
using System.Collections.Generic;
using Obnotia.Game;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The test class is its own observer, so every callback lands in m_log in call order.
	/// </summary>
	public class SEventGeneratorTests : SIEventObserver
	{
		private List<string> m_log = new List<string>();
		private SEventGenerator m_events;

		public SEventGeneratorTests()
		{
			m_events = new SEventGenerator(this);
		}

		void SIEventObserver.OnEvent(int idEvent, params object[] eventParameters)
		{
			m_log.Add(idEvent.ToString());
			// When 2 fires it cancels 3, even though 3 expires within the same Update.
			if (idEvent == 2)
			{
				// a handler cancelling an event due in the same Update
				m_events.CancelEvent(3);
			}
		}

		void SIEventObserver.OnEventProgress(int idEvent, float time, float totalTime)
		{
			m_log.Add(idEvent + ":" + time + "/" + totalTime);
		}

		[Fact]
		public void FiresInExpiryOrderThenScheduleOrder()
		{
			// 4 and 5 both expire at 10, before 1 at 30, and fire in the order they were
			// scheduled.
			m_events.ScheduleEvent(1, 30);
			m_events.ScheduleEvent(4, 10);
			m_events.ScheduleEvent(5, 10);
			m_events.Update(50);
			Assert.Equal(new[] { "4", "5", "1" }, m_log);
		}

		[Fact]
		public void EventCancelledByAnEarlierHandlerDoesNotFire()
		{
			m_events.ScheduleEvent(2, 10);
			m_events.ScheduleEvent(3, 20);
			m_events.Update(50);
			Assert.Equal(new[] { "2" }, m_log);
		}

		[Fact]
		public void ReschedulingRestartsTheTimer()
		{
			// Rescheduling at 60 restarts the full 100, so another 60 leaves 40, and the event
			// fires once at 160 rather than at 100.
			m_events.ScheduleEvent(1, 100);
			m_events.Update(60);
			m_events.ScheduleEvent(1, 100);
			m_events.Update(60);
			Assert.Equal(40, m_events.GetRemainingTime(1));
			m_events.Update(40);
			Assert.Equal(new[] { "1" }, m_log);
			Assert.Equal(0, m_events.GetRemainingTime(1));
		}

		[Fact]
		public void CancelAndScaleTakeInclusiveRanges()
		{
			// 199 to 203 are all due at 100. Scaling 200 to 202 by 2 moves them to 200, and
			// cancelling 201 to 203 removes those three. 6 is cancelled outright, so only 199
			// fires at 100 and 200 fires at 200.
			for (int id = 199; id <= 203; id++)
			{
				m_events.ScheduleEvent(id, 100);
			}
			m_events.ScheduleEvent(6, 100);
			m_events.CancelEvent(6, true);
			m_events.ScaleTimes(2, 200, 202);
			m_events.CancelEvents(201, 203);
			m_events.Update(100);
			Assert.Equal(new[] { "199" }, m_log);
			m_events.Update(100);
			Assert.Equal(new[] { "199", "200" }, m_log);
		}

		[Fact]
		public void ReportingEventSendsRemainingTimeThenZero()
		{
			// After 40, the progress call reports 60 of 100 left. The next 70 pass the deadline,
			// so it reports 0 and then fires.
			m_events.ScheduleReportingEvent(7, 100);
			m_events.Update(40);
			m_events.Update(70);
			Assert.Equal(new[] { "7:60/100", "7:0/100", "7" }, m_log);
		}
	}
}
