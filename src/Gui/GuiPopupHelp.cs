/*
 * First of two help pages shown as a popup; Next replaces it with the second page, while Back or
 * Escape close it.
 */
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using Game;

namespace Gui
{
	class GuiPopupHelp : GuiScreen
	{
		// Constructor:
		public GuiPopupHelp(string nameClip, int x = 0, int y = 0) : base(nameClip)
		{			
			AddControl("text", "mcTextTitle", "", "STR_HELP_TITLE");
			AddControl("text", "mcTextAttack", "", "STR_HELP_KEYATTACK");
			AddControl("text", "mcAttackTitle", "", "STR_HELP_ATTACK_TITLE");
			AddControl("text", "mcShieldTitle", "", "STR_HELP_SHIELD_TITLE");
			AddControl("text", "mcDodgeTitle", "", "STR_HELP_DODGE_TITLE");
			AddControl("button", "btnNext", "", "");
			AddControl("button", "btnBack", "", "");
		}
		
		public override bool HandleKeyboardEvents()
		{
			bool handled = base.HandleKeyboardEvents();
			
			if (!handled && m_state == ST_MAINFRAME)
			{
			if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape))
				{
					OnClickControl(GetControl("btnBack"));
					handled = true;
				}
			}
			return handled;
		}
		
		public override void OnPressSkipScreen()
		{
			base.OnPressSkipScreen();
			// Skipping the screen moves on to the second page.
			OnClickControl(GetControl("btnNext"));
		}
		
		protected override void OnOverControl(controls.GuiControl control)
		{
			AudioManager.instance.PlaySound("snd_lru_interface_over");
		}

		protected override void OnClickControl(controls.GuiControl control)
		{
			if (control.name == "btnNext")
			{
				AudioManager.instance.PlaySound("snd_lru_interface_next");
				// The parent is kept in a local before DropPopup, so the second page is added to
				// the same parent this popup belonged to.
				GuiScreen parent = screenParent;
				screenParent.DropPopup();
				parent.AddPopup(typeof(GuiPopupHelp02), "Swf/lru_combatsim_gui.swf:mcGuiScreensHelp02");
			}
			else
			{
				// Every control other than btnNext, btnBack included, closes the help, and
				// OnLastFrame then drops the popup.
				AudioManager.instance.PlaySound("snd_lru_interface_prev");
				SetState(ST_TRANSITION_END);
			}
		}

		protected override void OnLastFrame()
		{
			screenParent.DropPopup();
		}
	}
}
