/*
 * Base state machine for screen transitions. It runs from ST_INIT to ST_TRANSITION_IN, then to
 * ST_STAND or, for continuous transitions, straight to ST_TRANSITION_OUT, and then to ST_END.
 * Subclasses animate in Update and call OnTransitionEnd when a phase finishes; each callback fires
 * after the state has moved on.
 */
using UnityEngine;
using pumpkin.events;

using Gui.controls;


namespace Gui.transitions
{
	class GuiTransition
	{
		public  delegate void CallbackFunction(GuiTransition transition);
		
		//States
		public const int ST_INIT 			= 1;
		public const int ST_TRANSITION_IN 	= 2;
		public const int ST_STAND 			= 3;
		public const int ST_TRANSITION_OUT 	= 4;
		public const int ST_END 			= 5;
		
		//Vars
		 protected int m_state;
		 protected CallbackFunction m_OnEndTransitionIn;
		 protected CallbackFunction m_OnEndTransitionOut;
		 protected bool m_isContinuous;

		//Constructors
		public GuiTransition(CallbackFunction callbackIn, CallbackFunction callbackOut, bool continuous)
		{
			m_OnEndTransitionIn		= callbackIn;
			m_OnEndTransitionOut	= callbackOut;
			m_isContinuous 			= continuous;
			m_state = ST_INIT;
		}




		//Call this to start transition IN
		virtual public void StartTransitionIn(CallbackFunction callback = null)
		{
			// A null argument keeps the callback given to the constructor.
			if(callback!=null)
				m_OnEndTransitionIn = callback;

			m_state = ST_TRANSITION_IN;
		}



		//Call this to start transition OUT
		virtual public void StartTransitionOut(CallbackFunction callback = null)
		{
			if(callback!=null)
				m_OnEndTransitionOut = callback;
			
			m_state = ST_TRANSITION_OUT;
		}
		
		
		//Call this when a transition is over
		protected void OnTransitionEnd()
		{
			if(m_state == ST_TRANSITION_IN)
			{
				// The state is set before the callback runs, so the callback sees the next phase.
				m_state = (m_isContinuous) ? ST_TRANSITION_OUT : ST_STAND;
				
				if(m_OnEndTransitionIn!=null)
					m_OnEndTransitionIn(this);
			}
			else if(m_state == ST_TRANSITION_OUT)
			{
				m_state = ST_END;
				
				if(m_OnEndTransitionOut!=null)
					m_OnEndTransitionOut(this);
			}
		}
		
		
		
		//-------------------- MAIN METHODS ----------------------
		virtual public void Update (float dt) {}
		/// <summary>
		/// Empty hooks for subclasses; the base class draws and animates nothing.
		/// </summary>
		virtual public void OnDraw () {}
		virtual public void Free () 
		{
			// Clearing the callbacks releases the objects they point to.
			m_OnEndTransitionIn 	= null;
			m_OnEndTransitionOut 	= null;
		}
	}
}
