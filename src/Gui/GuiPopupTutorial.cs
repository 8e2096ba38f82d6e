/*
 * Shows a tutorial clip whose content SetType swaps and localizes, and closes it either when a
 * countdown runs out or when SetCompleted is called. Update counts the timer down only in the main
 * frame, in the same units as dt, and OnLastFrame drops the popup once the end transition
 * finishes. Free passes the popup itself to callbackDestroy after the base cleanup.
 */
using pumpkin.display;
using Gui.controls;

namespace Gui
{	
	public class GuiPopupTutorial : GuiScreen
	{	
		public delegate void CallbackFunction(GuiPopupTutorial popup);
		public CallbackFunction	callbackDestroy;
		public static float	TIME_TUTORIAL = 4000;

		protected float m_timer;

		public bool isInMainFrame
		{
			get {
				return m_state == GuiScreen.ST_MAINFRAME;
			}
		}
		
		public GuiPopupTutorial(string nameClip, int x = 0, int y = 0)
			: base(nameClip)
		{
			m_timer = 0.0f;
			SetMainFrame(7);

			AddControl("clip", "mcGuiTutorial", "gui_hud_tutorial1", "");
		}

		/// <summary>
		/// Both text containers are optional in the chosen clip, and an empty id falls back to
		/// STR_EMPTY. A time of 0 or less turns off the automatic close.
		/// </summary>
		public void SetType(int type, string idTextBody, string idTextKey, float time = 0.0f)
		{
			GuiClip clipTutorial = GetControl("mcGuiTutorial") as GuiClip;
			clipTutorial.ChangeChild("gui_hud_tutorial" + type);
			pumpkin.text.TextField tfInfo = null;
			// for container Info
			MovieClip ctnInfo = clipTutorial.GetChildByName<MovieClip>("mcTextContentBody");
			if( ctnInfo != null )
			{
				tfInfo = ctnInfo.getChildByName<pumpkin.text.TextField>("txtInfo");
				GuiManager.instance.LocalizeTextField(tfInfo, idTextBody.Length > 0? idTextBody : "STR_EMPTY", "");
			}
			// for container keyboard
			ctnInfo = clipTutorial.GetChildByName<MovieClip>("mcTextContentKey");
			if( ctnInfo != null )
			{
				tfInfo = ctnInfo.getChildByName<pumpkin.text.TextField>("txtInfo");
				GuiManager.instance.LocalizeTextField(tfInfo, idTextKey.Length > 0? idTextKey : "STR_EMPTY", "");
			}

			m_timer = time;
		}

		public void SetCompleted()
		{
			// Ignored once closing has started, so repeated calls don't restart the transition.
			if( m_state != ST_TRANSITION_END && m_state != ST_END )
				SetState(ST_TRANSITION_END);
		}

		public override void SetPause(bool pause)
		{
			(GetControl("mcGuiTutorial") as GuiClip).SetPause(pause);
			base.SetPause(pause);
		}

		protected override void OnLastFrame()
		{
			screenParent.DropPopup();
		}

		public override void Update(float dt)
		{
			if( m_state == ST_MAINFRAME && m_timer > 0 )
			{
				m_timer -= dt;
				if( m_timer <= 0 )
				{
					SetState(ST_TRANSITION_END);
				}
			}

			base.Update(dt);
		}
		
		public override void Free()
		{
			// The callback is cleared before base.Free and called after it, so it runs once and
			// sees a popup that is already freed.
			CallbackFunction tempEndCallback = callbackDestroy;
			callbackDestroy = null;
			
			base.Free();
			
			if( tempEndCallback != null ) 
				tempEndCallback(this);
		}

	}
	
}
