/*
 * Wraps a named child clip as a clickable button whose frames 1 to 5 show the normal, over, down,
 * disabled and selected looks. The constructor attaches mouse listeners to the clip's
 * "mcCollision" child; if that fails, the button is disabled and an error is reported. The
 * handlers change the frame and call OnControlOver or OnControlClicked only while both m_enabled
 * and m_eventsEnabled are set. A selected button keeps its selected frame. After a click, the next
 * mouse move over the button restores the over frame.
 */
using pumpkin;
using pumpkin.text;
using pumpkin.events;
using pumpkin.display;

using Obnotia.Core;




namespace Gui.controls
{
	public class GuiButton : GuiControl
	{
		public int index;

		//--internal variables---
		protected bool		m_isSelected = false;
		protected bool		m_isMouseOnButton = false;
		protected bool		m_checkOver = false;

		//-----------------------------------------------------------

		//Constructor
		public GuiButton(MovieClip clip, string linkedSymbol) : base(clip)
		{
			//Find the symbol
			MovieClip button = m_clip.getChildByName<MovieClip>(linkedSymbol);
			// m_child is assigned only on success. SetState returns early while m_child is null,
			// so a failed button never changes frame.
			if (RegisterButtonEvents(button))
			{
				m_child = button;
				SetState(STATE_NORMAL);
			}
			else
			{
				enabled = false;
				SApplication.Error("GuiButton::RegisterButtonEvents() - Could not register the button: '"+linkedSymbol+"' on the symbol: '"+m_clip.getSymbolName()+"'");
			}

			//set values
			name = linkedSymbol;
			this.index = 0;

			this.type = TYPE_BUTTON;
		}





		//--------------------BEHAVIOUR --------------------
		public override bool enabled
		{
			get
			{
				return base.enabled;
			}
			set
			{
				base.enabled = value;
				// Changing enabled always moves the button to the normal or disabled frame.
				SetState(m_enabled ? STATE_NORMAL : STATE_DISABLED);
			}
		}



		public bool selected
		{
			get
			{
				return m_isSelected;
			}
			set
			{
				m_isSelected = value;
				// A disabled button keeps its disabled frame.
				SetState(!m_enabled ? STATE_DISABLED : m_isSelected ? STATE_SELECTED : STATE_NORMAL);
			}
		}





		//--------------------- BUTTONS ------------------------
		protected override void SetState(int state)
		{
			if(m_child==null)return;

			// The base call stores the new state, and the switch then reads m_state to pick the
			// frame.
			base.SetState(state);

			switch(m_state)
			{
				case STATE_NORMAL:
					(m_child as MovieClip).gotoAndStop(1);
				break;
				case STATE_OVER:
					(m_child as MovieClip).gotoAndStop(2);
				break;
				case STATE_DOWN:
					(m_child as MovieClip).gotoAndStop(3);
				break;
				case STATE_DISABLED:
					(m_child as MovieClip).gotoAndStop(4);
				break;
				case STATE_SELECTED:
					(m_child as MovieClip).gotoAndStop(5);
				break;
			}

		}



		//-------------RESGISTER BUTTONS EVENTS ---------------
		protected bool RegisterButtonEvents(MovieClip button)
		{
			if(button==null)
			{
				SApplication.Error("GuiButton::RegisterButtonEvents() - Error while trying to register a button");
				return false;
			}

			//The button is ok, let's go with the events
			MovieClip collision = button.getChildByName<MovieClip>("mcCollision");

			//Error!!
			if(collision==null)
			{
				SApplication.Error("GuiButton::RegisterButtonEvents() - Missing button collision!");
				return false;
			}

			collision.addEventListener		(MouseEvent.MOUSE_ENTER, 		OnButtonEnter);
			collision.addEventListener		(MouseEvent.MOUSE_LEAVE,		OnButtonLeave);
			collision.addEventListener		(MouseEvent.MOUSE_DOWN,			OnButtonDown);
			collision.addEventListener		(MouseEvent.MOUSE_UP,			OnButtonClick);

			collision.addEventListener		(MouseEvent.MOUSE_MOVE,			OnButtonMove);

			return true;
		}


		protected void OnButtonEnter	(CEvent e)
		{
			if(m_enabled && m_eventsEnabled)
			{
				SetState(m_isSelected ? STATE_SELECTED : STATE_OVER );
				OnControlOver(this);
			}

			// Tracked even while disabled, so OnButtonMove knows whether the pointer is inside.
			m_isMouseOnButton = true;							
		}


		protected void OnButtonDown	(CEvent e)
		{
			if(m_enabled && m_eventsEnabled)
			{
				// A selected button moves to STATE_SELECTED rather than STATE_DOWN here, so
				// OnButtonClick's STATE_DOWN check stops it from firing a click.
				SetState(m_isSelected ? STATE_SELECTED : STATE_DOWN );
			}
		}


		protected void OnButtonLeave	(CEvent e)
		{
			if(m_enabled && m_eventsEnabled)
			{
				SetState(m_isSelected ? STATE_SELECTED : STATE_NORMAL );	
			}

			m_isMouseOnButton = false;
		}


		protected void OnButtonClick	(CEvent e)
		{
			//Last state was pressed?
			if(m_enabled && m_eventsEnabled && m_state == STATE_DOWN)
			{
				SetState(m_isSelected ? STATE_SELECTED : STATE_NORMAL );	
			
				//Only when the mouse is removed, the button action is executed
				m_checkOver = true;

				OnControlClicked(this);
			}
		}


		protected void OnButtonMove	(CEvent e)
		{
			// After a click the frame is normal, so the first move with the pointer still inside
			// calls OnButtonEnter again. That shows the over frame and repeats the over callback.
			if(m_checkOver && m_isMouseOnButton && m_state != STATE_OVER)
			{
				m_checkOver = false;
				OnButtonEnter(null);
			}
		}

	}
}
