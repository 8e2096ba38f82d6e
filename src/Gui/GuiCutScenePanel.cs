/*
 * Drives one segment of a shared cut-scene clip through five states by polling its current frame
 * in Update. Start plays from the init frame to the main frame, where the panel stops and fires
 * the main-frame callback. Continue plays from the main frame to the end frame, where the panel
 * stops and fires the end-frame callback. The owner must call Update every frame for either
 * callback to fire.
 */
using pumpkin.display;
using UnityEngine;

namespace Gui
{
	//! Each code represent the state of a scene
	public class GuiCutScenePanel
	{
		public delegate void CallbackFunction(GuiCutScenePanel scenePanel);
	
		//! States of panel
		public const int ST_INIT			= 1;
		public const int ST_INIT_TRANSITION = 2;
		public const int ST_MAINFRAME		= 3;
		public const int ST_END_TRANSITION	= 4;
		public const int ST_END				= 5;
		
		protected int m_initFrame;
		protected int m_endFrame;
		protected int m_mainFrame;
		protected int m_state;
		
		//! Clip of panel
		protected MovieClip m_clip;
		
		protected CallbackFunction m_callbackMainFrame;
		protected CallbackFunction m_callbackEndFrame;
		
		//! Constructor
		public GuiCutScenePanel(MovieClip clip, int initFrame, int mainFrame, int endFrame, CallbackFunction callbackMainFrame=null, CallbackFunction callbackEndFrame=null)
		{
			m_clip = clip;
			m_initFrame = initFrame;
			m_endFrame = endFrame;
			m_mainFrame = mainFrame;
			m_callbackMainFrame = callbackMainFrame;
			m_callbackEndFrame = callbackEndFrame;
			m_state = ST_INIT;
		}
		
		// Property
		public int state
		{
			get { return m_state; }
		}
		
		public void Start()
		{
			m_clip.gotoAndStop(m_initFrame);
			m_state = ST_INIT_TRANSITION;
			// When the init and main frames match, the clip stays stopped and the next Update
			// finds it already on the main frame.
			if (m_initFrame != m_mainFrame) m_clip.play();
		}
		
		public void Continue()
		{
			m_clip.gotoAndStop(m_mainFrame);
			m_state = ST_END_TRANSITION;
			// When the main and end frames match, the end callback fires on the next Update
			// without playing.
			if (m_endFrame != m_mainFrame) m_clip.play();
		}
		
		public void Update(float dt)
		{
			switch( m_state )
			{
			case ST_INIT_TRANSITION:
				if (m_clip.currentFrame == m_mainFrame)
				{
					m_clip.stop();
					m_state = ST_MAINFRAME;
					if (m_callbackMainFrame != null) m_callbackMainFrame(this);
				}
				break;
			case ST_MAINFRAME: break;
			case ST_END_TRANSITION:
				if (m_clip.currentFrame == m_endFrame)
				{
					m_clip.stop();
					m_state = ST_END;
					if (m_callbackEndFrame != null) m_callbackEndFrame(this);
				}
				break;
			default: break;
			}
		}
		
		public void Free()
		{
			m_clip = null;
			m_callbackMainFrame = null;
			m_callbackEndFrame = null;
		}
	}
}
