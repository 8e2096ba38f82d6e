/*
 * Asks a yes/no question in a popup with a settable title and runs callbackConfirm or
 * callbackCancel after it closes. OK and Cancel both start the closing transition. OnLastFrame
 * then picks the callback from the last clicked control, drops the popup and calls it.
 */
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using Game;

namespace Gui
{
	class GuiPopupConfirm : GuiScreen
	{
		public delegate void CallbackFunction();
		public CallbackFunction callbackConfirm;
		public CallbackFunction callbackCancel;

		// Constructor:
		public GuiPopupConfirm(string nameClip, int x = 0, int y = 0) : base(nameClip)
		{			
			AddControl("text", "mcTextTitle", "", "STR_EMPTY");
			AddControl("button", "btnOk", "", "");
			AddControl("button", "btnCancel", "", "");
		}

		public void SetTitle(string idText)
		{
			(GetControl("mcTextTitle") as controls.GuiText).SetText(idText);
		}

		public override void OnPressSkipScreen()
		{
			base.OnPressSkipScreen();
			// Skipping the screen counts as confirming.
			OnClickControl(GetControl("btnOk"));
		}

		public override bool HandleKeyboardEvents()
		{
			bool handled = base.HandleKeyboardEvents();

			// Escape cancels only once the popup rests on its main frame and the base handler has
			// not used the key.
			if (!handled && m_state == ST_MAINFRAME)
			{
				if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape))
				{
					OnClickControl(GetControl("btnCancel"));
					handled = true;
				}
			}
			return handled;
		}

		protected override void OnOverControl(controls.GuiControl control)
		{
			AudioManager.instance.PlaySound("snd_lru_interface_over");
		}

		// Events:
		protected override void OnClickControl(controls.GuiControl control)
		{
			base.OnClickControl(control);
			switch (control.name)
			{
			case "btnOk":
				AudioManager.instance.PlaySound("snd_lru_interface_next");
				SetState(ST_TRANSITION_END);
				break;
			case "btnCancel":
				AudioManager.instance.PlaySound("snd_lru_interface_resume");
				SetState(ST_TRANSITION_END);
				break;
			}
		}

		protected override void OnLastFrame()
		{
			// The callback is chosen before DropPopup and called after it, so it runs with this
			// popup already removed from its parent.
			CallbackFunction callback = null;
			if (m_lastControlClicked == "btnOk")
			{
				callback = callbackConfirm;
			}
			else if (m_lastControlClicked == "btnCancel")
			{
				callback = callbackCancel;
			}
			screenParent.DropPopup();
			if (callback != null) callback();
		}

		public override void Free()
		{
			callbackConfirm = null;
			callbackCancel = null;
			base.Free();
		}
	}
}
