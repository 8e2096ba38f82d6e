/*
 * Second help page shown as a popup; Back swaps it for the first page, while Next, Escape or skip
 * close it. The selection clip is set to its "unlock" or "lock" frame depending on
 * GameDemo.IsLeoUnlocked().
 */
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using Game;

namespace Gui
{
	class GuiPopupHelp02 : GuiScreen
	{
		// Constructor:
		public GuiPopupHelp02(string nameClip, int x = 0, int y = 0) : base(nameClip)
		{			
			AddControl("text", "mcTextTitle", "", "STR_HELP_TITLE");
			AddControl("text", "mcTextPower", "", "STR_HELP_KEYPOWER");
			AddControl("text", "mcTextGlitch", "", "STR_HELP_GLITCH");
			AddControl("text", "mcPerkTitle", "", "STR_HELP_PERK_TITLE");
			AddControl("text", "mcSelectTitle", "", "STR_HELP_SELECT_TITLE");
			AddControl("text", "mcGlitchTitle", "", "STR_HELP_GLITCH_TITLE");
			AddControl("button", "btnBack", "", "");
			AddControl("button", "btnNext", "", "");

			MovieClip mcHelpSelection =  GetChild<MovieClip>("mcHelpSelection");
			mcHelpSelection.gotoAndStop(GameDemo.IsLeoUnlocked() ? "unlock" : "lock");
		}
		
		public override bool HandleKeyboardEvents()
		{
			bool handled = base.HandleKeyboardEvents();
			
			if (!handled && m_state == ST_MAINFRAME)
			{
			if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape))
				{
					// Escape here closes the help through btnNext, the same as finishing it,
					// instead of going back to page one.
					OnClickControl(GetControl("btnNext"));
					handled = true;
				}
			}
			return handled;
		}
		
		public override void OnPressSkipScreen()
		{
			base.OnPressSkipScreen();
			OnClickControl(GetControl("btnNext"));
		}
		
		protected override void OnOverControl(controls.GuiControl control)
		{
			AudioManager.instance.PlaySound("snd_lru_interface_over");
		}
		
		protected override void OnClickControl(controls.GuiControl control)
		{
			if (control.name == "btnBack")
			{
				AudioManager.instance.PlaySound("snd_lru_interface_prev");
				// Same swap as on page one: the parent is read before DropPopup and then given the
				// first page.
				GuiScreen parent = screenParent;
				screenParent.DropPopup();
				parent.AddPopup(typeof(GuiPopupHelp), "Swf/lru_combatsim_gui.swf:mcGuiScreensHelp");
			}
			else
			{
				// Any control other than btnBack ends the help, and OnLastFrame drops this popup.
				AudioManager.instance.PlaySound("snd_lru_interface_next");
				SetState(ST_TRANSITION_END);
			}
		}
		
		protected override void OnLastFrame()
		{
			screenParent.DropPopup();
		}
	}
}
