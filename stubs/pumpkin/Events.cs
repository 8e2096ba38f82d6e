// Stand-in for the uniSWF plug-in: events (pumpkin.events) sent to display objects
using System;
using System.Collections.Generic;

namespace pumpkin.events
{
	public class CEvent
	{
		public string type;
		// The dispatcher the listener was added on
		public object currentTarget;

		public CEvent(string type)
		{
			this.type = type;
		}
	}

	public class MouseEvent : CEvent
	{
		public const string MOUSE_ENTER = "mouseEnter";
		public const string MOUSE_LEAVE = "mouseLeave";
		public const string MOUSE_DOWN = "mouseDown";
		public const string MOUSE_UP = "mouseUp";
		public const string MOUSE_MOVE = "mouseMove";

		public MouseEvent(string type) : base(type)
		{
		}
	}

	public class EventDispatcher
	{
		private Dictionary<string, List<Action<CEvent>>> m_listeners = new Dictionary<string, List<Action<CEvent>>>();

		public void addEventListener(string type, Action<CEvent> listener)
		{
			if (!m_listeners.ContainsKey(type))
				m_listeners[type] = new List<Action<CEvent>>();
			m_listeners[type].Add(listener);
		}

		// Delegates compare equal when they name the same method on the same object
		public void removeEventListener(string type, Action<CEvent> listener)
		{
			if (m_listeners.ContainsKey(type))
				m_listeners[type].Remove(listener);
		}

		public void dispatchEvent(CEvent e)
		{
			e.currentTarget = this;
			if (!m_listeners.ContainsKey(e.type))
				return;
			// A listener may add or remove listeners while the event is delivered
			foreach (Action<CEvent> listener in m_listeners[e.type].ToArray())
				listener(e);
		}
	}
}
