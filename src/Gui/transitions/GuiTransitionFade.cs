/*
 * Draws a full-screen black overlay through Unity's immediate GUI, using a 1x1 texture whose alpha
 * rises from 0 to 1 during the in phase and falls from 1 to 0 during the out phase. Each phase
 * spans timeMillisecs units of dt, and at its end OnTransitionEnd moves the base state machine on.
 */
using pumpkin.display;
using UnityEngine;

namespace Gui.transitions
{
	class GuiTransitionFade : GuiTransition
	{
		protected float m_alpha;
		protected float m_speed;

		//should be a parameter..
		private Color m_colorBg;
		private Texture2D m_textureBg;
		private Rect m_screenBounds;

		//Constructors
		public GuiTransitionFade(float timeMillisecs, CallbackFunction callbackIn, CallbackFunction callbackOut, bool continuous = true,  bool start = true):
						base(callbackIn, callbackOut, continuous)
		{
			// Alpha change per unit of dt. Example: 500 gives 0.002, so with a dt of 16 each frame
			// adds 0.032 and a phase takes about 32 frames.
			m_speed = 1 / timeMillisecs;
			m_alpha = 1;

			//should be a parameter
			m_colorBg = new Color(0,0,0,m_alpha);
			m_textureBg = new Texture2D(1,1);

			//should be parameter
			m_screenBounds = new Rect(0,0,Screen.width, Screen.height);

			// By default the fade starts immediately, which resets the alpha to 0.
			if(start)
				StartTransitionIn();
		}




		//Call this to start transition IN
		override public void StartTransitionIn(CallbackFunction callback = null)
		{
			base.StartTransitionIn(callback);
			m_alpha = 0;
		}
		
		//Call this to start transition OUT
		override public void StartTransitionOut(CallbackFunction callback = null)
		{
			base.StartTransitionOut(callback);
			m_alpha = 1;
		}



		override public void OnDraw()
		{
			// Nothing is drawn before start or after the end. In ST_STAND the overlay is drawn at
			// full alpha.
			if(!(m_state == ST_INIT || m_state == ST_END))
			{
				m_colorBg.a = m_alpha;
				// The single pixel is rewritten and uploaded with Apply on every draw so that it
				// carries the current alpha.
				m_textureBg.SetPixel(0,0, m_colorBg);
				m_textureBg.Apply();
				
				// Sets the current skin's box background to the texture before the box is drawn
				// over the whole screen.
				GUI.skin.box.normal.background = m_textureBg;
				GUI.Box(m_screenBounds, GUIContent.none);
			}
		}


		override public void Update (float dt)
		{
			switch(m_state)
			{
				case ST_TRANSITION_IN:

					m_alpha += m_speed * dt;
					
					//Over?
					if(m_alpha >= 1)
					{
						// Alpha is clamped to 1 before the phase ends, and to 0 in the out phase
						// below.
						m_alpha = 1;
						OnTransitionEnd();
					}
					
				break;
				
				case ST_TRANSITION_OUT:
					
					m_alpha -= m_speed * dt;
					
					if( m_alpha <= 0)
					{
						m_alpha = 0;
						OnTransitionEnd();
					}
					
					break;
			}
		}


		override public void Free ()
		{
			// The texture was created in the constructor, so it is destroyed here explicitly.
			Object.Destroy(m_textureBg);
			m_textureBg = null;
			base.Free();
		}
	}
}
