/*
 * Drives a tooltip movie clip through a small state machine: hidden at frame 1, playing up to the
 * main frame, held there, then playing on to the last frame and hiding again. Show switches
 * between appearing and ending, SetState applies each state's clip command once, and Update must
 * be called every frame to poll the clip's frame and advance the state. Free hides the clip and
 * drops the reference to it.
 */
using pumpkin.display;

namespace Gui {
	public class TooltipPanel
	{
		public const int ST_INIT = 1;
		public const int ST_STARTING = 2;
		public const int ST_MAINFRAME = 3;
		public const int ST_ENDING = 4;
		public const int ST_END = 5;
		public const int ST_BACKWARD_INIT = 6;

		protected MovieClip m_clip;
		protected int m_state;
		protected int m_mainFrame;

		public TooltipPanel(MovieClip panel, int mainFrame, string idText)
		{
			// defines initial vars
			m_clip = panel;

			MovieClip cTextInfo = m_clip.getChildByName<MovieClip>("mcTextInfo");
			pumpkin.text.TextField tfInfo = cTextInfo.getChildByName<pumpkin.text.TextField>("txtInfo");
			GuiManager.instance.LocalizeTextField(tfInfo, idText, "");
			
			m_mainFrame = mainFrame;
			// -1 matches no state, so the guard in SetState doesn't skip the first ST_INIT.
			m_state = -1;
			SetState(ST_INIT);
		}
		
		public void Show(bool show)
		{
			// If ending has not yet passed the main frame, the state just goes back to starting,
			// without restarting from frame 1 or playing the sound again.
			if( show )
			{
				// if its going backward and is over the mainframe, just readjust to forward
				if( m_state == ST_ENDING && m_clip.currentFrame <= m_mainFrame )
				{
					m_state = ST_STARTING;
				}
				else
				{
					SetState(ST_STARTING);
					Game.AudioManager.instance.PlaySound("snd_lru_scenario_popup");
				}
			}
			else
			{
				SetState(ST_ENDING);
			}
		}

		protected void SetState(int state)
		{
			// Setting the current state again does nothing, so calling Show(true) while the
			// tooltip is already appearing doesn't restart the clip.
			if( m_state != state )
			{
				m_state = state;
				switch( m_state )
				{
				case ST_INIT:
					m_clip.gotoAndStop(1);
					m_clip.visible = false;
					break;
				case ST_STARTING:
					m_clip.visible = true;
					m_clip.gotoAndPlay(1);
					break;
				case ST_MAINFRAME:
					m_clip.currentFrame = m_mainFrame;
					m_clip.stop();
					break;
				case ST_ENDING:
					m_clip.play();
					break;
				case ST_END:
					m_clip.gotoAndStop(1);
					m_clip.visible = false;
					break;
				case ST_BACKWARD_INIT:
					m_clip.playBackwards();
					break;
				}
			}
		}

		public void Update(float dt)
		{
			switch( m_state )
			{
			case ST_STARTING: // wait to reach the frame "mainframe"
				if( m_clip.currentFrame == m_mainFrame )
					SetState(ST_MAINFRAME);
				break;
				
			case ST_ENDING: // wait to reach the last frame
				if( m_clip.currentFrame == m_clip.totalFrames )
					SetState(ST_END);
				break;

			case ST_BACKWARD_INIT: // wait to reach the frame 1 (back backward)
				if( m_clip.currentFrame == 1 )
					SetState(ST_INIT);
				break;
			}
		}

		public void Free()
		{
			SetState(ST_END);
			m_clip = null;
		}
	}
}
