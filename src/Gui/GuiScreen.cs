/*
 * Base class for a screen backed by one movie clip and run as a state machine. A screen goes from
 * ST_INIT to an opening transition that plays until the frame recorded by SetMainFrame, then to
 * ST_MAINFRAME where controls update and take input, then to a closing transition that plays to
 * the last frame before OnLastFrame. Subclasses hook OnInit, OnMainFrame, OnLastFrame and the
 * control callbacks, and register controls by name with AddControl. A screen owns at most one
 * popup; Update, key handling and OnPreRender are forwarded to it, and while it is open key input
 * goes to the popup instead of this screen.
 */
using System;
using System.Collections.Generic;
using Game;
using Gui.controls;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using pumpkin.swf;
using Obnotia;
using Obnotia.Base;
using Obnotia.Core;
using UnityEngine;
using EventDispatcher=pumpkin.events.EventDispatcher;

using Color = UnityEngine.Color;

namespace Gui
{
	public class GuiScreen
	{
		//! State of game
		protected const int ST_INIT	= 1;
		protected const int ST_TRANSITION_INIT = 2;
		protected const int ST_MAINFRAME = 3;
		protected const int ST_TRANSITION_END = 4;
		protected const int ST_END = 5;
		
		// Keyboard controls
		public KeyCode skipKeyCode = KeyCode.Space;
		
		// Screens
		public GuiScreen screenParent = null;
		
		// Attributes
		private MovieClip m_clip;
		protected GuiScreen m_popup;
		protected bool m_buttonsEventsEnabled;
		protected string m_lastControlClicked;
		protected bool m_skipScreenEnabled;
		private int m_mainFrame;
		protected int m_state;
		protected bool m_isPaused;
		protected Dictionary<string, GuiControl> m_controls;
		
		//! Constructor
		public GuiScreen(string nameClip)
		{
			m_clip = new MovieClip(nameClip);
			m_clip.stop();
			m_popup = null;
			screenParent = null;
			m_buttonsEventsEnabled = true;
			m_mainFrame = 0;
			m_lastControlClicked = "";
			m_skipScreenEnabled = false;
			m_controls = new Dictionary<string, GuiControl>();
			m_isPaused = false;
			m_state = ST_INIT;
			// OnInit is virtual and runs before any subclass constructor body; the base version
			// starts the opening transition, and an override that skips it leaves the screen in
			// ST_INIT.
			OnInit();
		}
		
		public MovieClip clip
		{
			get { return m_clip; }
		}
		public GuiScreen popup
		{
			get { return m_popup; }
		}
		public bool isPaused
		{
			get { return m_isPaused; }
		}
		
		public void SetVisible(bool visible)
		{
			if (m_clip.visible != visible) m_clip.visible = visible;
		}
		
		protected void SetState(int state)
		{
			// Re-entering the current state does nothing, so entry actions such as rewinding the
			// clip run only once.
			if (m_state == state)
				return;

			int prevState = m_state;
			m_state = state;
			
			switch( m_state )
			{
			case ST_TRANSITION_INIT:
				// A one-frame clip cannot play on to a later frame, so its main frame is set to 1
				// and the next Update enters ST_MAINFRAME.
				m_clip.gotoAndPlay(1);
				if (m_clip.totalFrames == 1)
				{
					SetMainFrame(1);
					m_clip.stop();
				}
				break;
			case ST_MAINFRAME:
				m_clip.stop();
				break;
			case ST_TRANSITION_END:
				SetButtonsEventsEnabled(false);
				m_skipScreenEnabled = false;
				// If the clip is already on its last frame it is left stopped, and the next Update
				// reaches ST_END straight away.
				if (m_clip.currentFrame < m_clip.totalFrames)
					m_clip.play();
				break;
			case ST_END:
				m_clip.stop();
				break;
			default:
				// States without an entry action, such as ST_INIT, are refused and the previous
				// state is kept.
				m_state = prevState;
				break;
			}
		}
		
		protected void SetMainFrame(int frame)
		{
			m_mainFrame = frame;
			// Buttons stay disabled until OnMainFrame turns them back on.
			if (m_mainFrame > 1) SetButtonsEventsEnabled(false);
		}
		
		public T GetChild<T>(string name) where T : DisplayObject
		{
			if (m_clip != null)
			{
				return m_clip.getChildByName<T>(name);
			}
			return null;
		}
		
		// Return the pointer of control by id
		public T GetControl<T>(string id) where T : GuiControl
		{
			GuiControl control = GetControl(id);
			// Returns null both when the id is unknown, which GetControl warns about, and when the
			// control has another type, which is logged as an error.
			if (control as T == null)
			{
				if (control != null)
				{
					SApplication.Error("GuiScreen::GetControl<" + typeof(T) + ">( " + id + " ) - failed to cast: " + control.GetType());
				}
				return null;
			}
			return control as T;
		}

		// Return the pointer of control by id
		public GuiControl GetControl(string id)
		{
			if (m_controls.ContainsKey(id))
				return m_controls[id];
			SApplication.Warn( "GuiScreen::GetControl() - Control unknown: '"+id+"'" );
			return null;
		}
		
		public bool AddControl(string typeControl, string id, string link="", string textId="")
		{
			GuiControl control = null;
			switch( typeControl )
			{
			case GuiControl.TYPE_BUTTON:
				control = new GuiButton( m_clip, id );
				control.OnClick = OnClickControl;
				control.OnOver = OnOverControl;
				control.eventsEnabled = m_buttonsEventsEnabled;
				break;
			case GuiControl.TYPE_TEXT:
				control = new GuiText( m_clip, id, textId );
				break;
            case GuiControl.TYPE_TEXT_2:
                // The named clip's first child is removed before the clip is wrapped.
                m_clip.getChildByName<MovieClip>(id).removeChildAt(0);
                control = new GuiText2(m_clip.getChildByName<MovieClip>(id), link, textId);
                break;
            case GuiControl.TYPE_CLIP:
                m_clip.getChildByName<MovieClip>(id).removeChildAt(0);
                control = new GuiClip(m_clip.getChildByName<MovieClip>(id), link);
                break;
			}
			
			if (control == null)
			{
				SApplication.Warn( "GuiScreen::AddControl() - Control type undefined: '"+typeControl+"'" );
				return false;
			}
			
			// On a duplicate id the new control is freed and the one already registered is kept.
			if (m_controls.ContainsKey(id))
			{
				SApplication.Error( "GuiScreen::AddControl() - Duplicated control: '"+id+"'" );
				control.Free();
				return false;
			}
			
			control.name = id;
			m_controls[control.name] = control;
			return true;
		}
		
		public void SetButtonsEventsEnabled(bool enabled)
		{
			m_buttonsEventsEnabled = enabled;
			foreach (var pair in m_controls)
			{
				if (pair.Value.type == GuiControl.TYPE_BUTTON)
					pair.Value.eventsEnabled = m_buttonsEventsEnabled;
            }
		}

		public virtual void AddPopup(Type type, string nameClip, int x=0, int y=0, MovieClip canvas=null)
		{
			if (m_clip == null) return;
			
			DropPopup();
			// The popup type needs a constructor taking the clip name and x and y as integers; any
			// previous popup has been freed just before.
			m_popup = Activator.CreateInstance(type, new object[]{nameClip,x,y}) as GuiScreen;
			m_popup.screenParent = this;
			// With a canvas the popup is parented there instead of this screen's clip; DropPopup
			// removes it from whichever parent it has.
			if (canvas != null)
				canvas.addChild( m_popup.clip );
			else
				m_clip.addChild( m_popup.clip );
		}
		
		// Erase popup
		public void DropPopup()
		{
			if (m_clip == null) return;
			
			if (m_popup != null)
			{
				if (m_popup.clip.parent != null)
					m_popup.clip.parent.removeChild(m_popup.clip);
				m_popup.Free();
				m_popup = null;
			}
		}

		public virtual void SetPause(bool pause)
		{
			m_isPaused = pause;
			// Pausing only stops or resumes the clip during the two transitions; in the main frame
			// the clip is already stopped.
			if (m_state == ST_TRANSITION_INIT  ||  m_state == ST_TRANSITION_END)
			{
				if (m_isPaused)
					m_clip.stop();
				else
					m_clip.play();
			}
		}
		
		//! Super-impose for concrete classes
		public virtual void OnEndTransitionScene()
		{ }
		
		//! Super-impose to init your class
		protected virtual void OnInit()
		{
			SetState( ST_TRANSITION_INIT );
		}
		
		// Super-impose. Call when main frame
		protected virtual void OnMainFrame()
		{
			SetButtonsEventsEnabled(true);
			m_skipScreenEnabled = true;
		}
		
		// Super-impose. Call when last frame
		protected virtual void OnLastFrame()
		{ }
		
		// Super-impose. Call when a button is over
		protected virtual void OnOverControl(GuiControl control)
		{ }

		// Super-impose. Call when a button is clicked
		protected virtual void OnClickControl(GuiControl control)
		{
			m_lastControlClicked = control.name;
		}
		
		// Super-impose. Call when a key is pressed
		public virtual void OnPressSkipScreen()
		{
			// Disabling skip here lets only one press through until OnMainFrame enables it again.
			m_skipScreenEnabled = false;
		}
		
		// Super-impose to process the input controls
		public virtual void OnKeyDown(KeyCode keyCode)
		{
			if (m_popup == null)
			{
				// While a popup is open, key presses go to it instead of this screen.
				if (m_skipScreenEnabled  &&  keyCode == skipKeyCode)
					OnPressSkipScreen();
			}
			else
			{
				m_popup.OnKeyDown( keyCode );
			}
		}
		
		// Super-impose to process the input controls
		public virtual void OnKeyUp(KeyCode keyCode)
		{
			if (m_popup != null)
				m_popup.OnKeyUp( keyCode );
		}
		
		// Super-impose to process the input controls
		public virtual void OnPreRender()
		{
			if (m_popup != null)
				m_popup.OnPreRender();
			
			foreach (KeyValuePair<string, GuiControl> pair in m_controls)
                pair.Value.UpdateVisibility();
		}
		
		// Super-impose to process the input controls
		public virtual void OnGUI()
		{ }

		// Super-impose to process the input controls.  Return True when a key is pressed
		public virtual bool HandleKeyboardEvents()
		{
			// Keyboard input is ignored outside the main frame, so skip presses during transitions
			// are dropped.
			if (m_state != ST_MAINFRAME)
				return false;
			
			if (m_popup != null)
				return m_popup.HandleKeyboardEvents();
			
			// Only the skip key is checked, and a press returns true before the release check runs
			// in the same frame.
			if (Input.GetKeyDown( skipKeyCode ))
			{
				OnKeyDown( skipKeyCode );
				return true;
			}
			if (Input.GetKeyUp( skipKeyCode ))
			{
				OnKeyUp( skipKeyCode );
				return true;
			}
			return false;
		}
		
		// Super-impose
		public virtual void Update(float dt)
		{
			if (m_clip == null) return;
			
			// The popup updates before this screen, whatever this screen's state.
			if (m_popup != null)
				m_popup.Update(dt);
			
			switch( m_state )
			{
			case ST_TRANSITION_INIT:
				if (m_mainFrame == m_clip.currentFrame)
				{
					// SetState stops the clip on the main frame before OnMainFrame enables buttons
					// and skip.
					SetState( ST_MAINFRAME );
					OnMainFrame();
				}
				break;
			case ST_MAINFRAME:
				// Button's events
				foreach( KeyValuePair<string, GuiControl> pair in m_controls )
					pair.Value.Update( dt );
				break;
			case ST_TRANSITION_END:
				if (m_clip.currentFrame == m_clip.totalFrames)
				{
					// OnLastFrame runs only once, because the state leaves ST_TRANSITION_END here.
					SetState( ST_END );
					OnLastFrame();
				}
				break;
			}
		}
		
		public virtual void Free()
		{
			DropPopup();
			SetButtonsEventsEnabled(false);
			foreach( KeyValuePair<string, GuiControl> pair in m_controls )
				pair.Value.Free();
			// With the clip null, Update, AddPopup and DropPopup return early, and GetChild
			// returns null.
			m_clip = null;
			m_controls = null;
			screenParent = null;
		}
	}
}
