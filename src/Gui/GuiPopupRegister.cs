/*
 * Collects a name, age and state in a popup and records the result through GameDemo. OK runs
 * ValidateFields, which copies each accepted field into GameDemo in turn, and only a full pass
 * saves the registration as accepted; No saves it as declined. The state list is a combo box
 * filled from a comma-separated localized string, and it closes on a selection or on a click
 * outside it. After the closing transition, OnLastFrame drops the popup and then calls callbackOk
 * or callbackCancel according to the last button clicked.
 */
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;
using pumpkin.utils;
using System;
using Game;

namespace Gui
{
	class GuiPopupRegister : GuiScreen
	{
		public delegate void CallbackFunction();
		public CallbackFunction callbackOk;
		public CallbackFunction callbackCancel;
		protected TextField m_textName;
		protected TextField m_textAge;
		protected controls.GuiText m_textState;
		protected controls.GuiButton m_btnState;
		protected GuiComboBox m_comboBox;
		
		// Constructor:
		public GuiPopupRegister(string nameClip, int x = 0, int y = 0) : base(nameClip)
		{			
			AddControl("text", "mcTextTitle", "", "STR_REGISTER_TITLE");
			AddControl("text", "mcLblMessage", "", "STR_REGISTER_MESSAGE");
			AddControl("text", "mcLblName", "", "STR_REGISTER_NAME");
			AddControl("text", "mcLblPleaseName", "", "STR_REGISTER_PLEASENAME");
			AddControl("text", "mcLblAge", "", "STR_REGISTER_AGE");
			AddControl("text", "mcLblPleaseAge", "", "STR_REGISTER_PLEASEAGE");
			AddControl("text", "mcLblState", "", "STR_REGISTER_STATE");
			AddControl("text", "mcLblPleaseState", "", "STR_REGISTER_PLEASESTATE");
			AddControl("text", "mcLblNo", "", "STR_REGISTER_NOTHANKS");
			AddControl("text", "mcLblOk", "", "STR_REGISTER_OK");
			AddControl("text", "mcTextState", "", "STR_REGISTER_STATEEMPTY");
			AddControl("button", "btnNo", "", "");
			AddControl("button", "btnOk", "", "");
			AddControl("button", "btnStateCombo", "", "");
			
			GetControl("mcLblPleaseName").visible = false;
			GetControl("mcLblPleaseAge").visible = false;
			GetControl("mcLblPleaseState").visible = false;

			string validChars = "";
			m_textName = GetChild<TextField>("txtName");
			m_textAge = GetChild<TextField>("txtAge");
			m_textState = GetControl<controls.GuiText>("mcTextState");

			m_textName.text = "";
			m_textName.maxChars = 15;
			m_textName.cursor = new MovieClip("Swf/lru_combatsim_content.swf:mcCursor");
			validChars = GuiManager.instance.GetText("STR_REGISTER_NAME_VALIDCHARS");
			// An empty valid-characters string sets null, which leaves the field without a
			// character filter; the age field is handled the same way.
			m_textName.validChars = (validChars.Length > 0 ? validChars : null);

			m_textAge.text = "";
			m_textAge.maxChars = 2;
			m_textAge.cursor = new MovieClip("Swf/lru_combatsim_content.swf:mcCursor");
			validChars = GuiManager.instance.GetText("STR_REGISTER_AGE_VALIDCHARS");
			m_textAge.validChars = (validChars.Length > 0 ? validChars : null);

			m_btnState = GetControl<controls.GuiButton>("btnStateCombo");
			// Items are split on commas only, so "A,B,C" gives three entries.
			string[] items = GuiManager.instance.GetText("STR_REGISTER_STATESLIST").Split(new char[] {','});
			m_comboBox = new GuiComboBox(GetChild<pumpkin.display.MovieClip>("mcComboBox"), 5, items);
			m_comboBox.OnSelectItem = OnItemStateSelected;
			m_comboBox.visible = false;
		}
		
		public override bool HandleKeyboardEvents()
		{
			bool handled = base.HandleKeyboardEvents();
			
			// Keys are handled only on the main frame and only when the base handler has not taken
			// them.
			if (handled || m_state != ST_MAINFRAME) return handled;

			if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Return))
			{
				OnClickControl(GetControl("btnOk"));
				handled = true;
			}
			else if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Tab))
			{
				// Tab swaps focus between the name and age fields. With nothing focused, it goes
				// to the first empty field, or to the name field when both are filled. Focus on
				// any other object leaves the key unhandled.
				if (clip.stage.focus != null)
				{
					if (clip.stage.focus.name == m_textName.name)
					{
						clip.stage.focus = m_textAge;
						handled = true;
					}
					else if (clip.stage.focus.name == m_textAge.name)
					{
						clip.stage.focus = m_textName;
						handled = true;
					}
				}
				else
				{
					if (m_textName.text.Length == 0)
					{
						clip.stage.focus = m_textName;
						handled = true;
					}
					else if (m_textAge.text.Length == 0)
					{
						clip.stage.focus = m_textAge;
						handled = true;
					}
					else
					{
						clip.stage.focus = m_textName;
						handled = true;
					}
				}
			}
			return handled;
		}
		
		protected bool ValidateFields()
		{
			GetControl("mcLblPleaseName").visible = false;
			GetControl("mcLblPleaseAge").visible = false;
			GetControl("mcLblPleaseState").visible = false;
			
			if (m_textName.text.Length == 0)
			{
				GetControl("mcLblPleaseName").visible = true;
                m_textName.stage.focus = m_textName;
				return false;
			}
			// Each value is stored as soon as it passes, so a filled name with an empty age still
			// writes wsUserName before returning false.
			GameDemo.wsUserName = m_textName.text;
			if (m_textAge.text.Length == 0)
			{
				GetControl("mcLblPleaseAge").visible = true;
				m_textAge.stage.focus = m_textAge;
				return false;
			}
			GameDemo.wsUserAge = m_textAge.text;
			// The check uses the combo's selected item, but the saved value is the text shown in
			// mcTextState, which OnItemStateSelected sets.
			if (m_comboBox.GetItemSelected().Length == 0)
			{
				GetControl("mcLblPleaseState").visible = true;
				return false;
			}
			GameDemo.wsUserState = m_textState.text;
			return true;
		}
		
		
		protected void OnItemStateSelected(string state)
		{
			m_textState.SetText("STR_EMPTY", state);
			m_comboBox.visible = false;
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
				// A failed validation leaves the popup open with the matching hint shown.
				if (ValidateFields())
				{
					GameDemo.SaveWebServicesRegistration(true);
					SetState(ST_TRANSITION_END);
				}
				break;
			case "btnNo":
				AudioManager.instance.PlaySound("snd_lru_interface_next");
				GameDemo.SaveWebServicesRegistration(false);
				SetState(ST_TRANSITION_END);
				break;
			case "btnStateCombo":
				m_comboBox.visible = !m_comboBox.visible;
				break;
			}
		}

		protected override void OnLastFrame()
		{
			CallbackFunction callback = null;
			if (m_lastControlClicked == "btnOk")
			{
				callback = callbackOk;
			}
			else if (m_lastControlClicked == "btnNo")
			{
				callback = callbackCancel;
			}
			screenParent.DropPopup();
			if (callback != null) callback();
		}

		public override void Update (float dt)
		{
			if (m_state == ST_TRANSITION_INIT)
			{
				// Focus is pushed to the name field on every frame of the opening transition.
				m_textName.stage.focus = m_textName;
			}
			
			if (m_comboBox.visible)
			{
				m_comboBox.Update(dt);
				// A mouse press closes the open list unless it lands on the list or the state
				// button is down, so a press on that button is left to the toggle in
				// OnClickControl. The y coordinate is passed as 683 minus Unity's mouse y, which
				// inverts its axis.
				if (UnityEngine.Input.GetMouseButtonDown(0) &&
				    m_btnState.GetState() != controls.GuiControl.STATE_DOWN &&
				    !m_comboBox.HitTest(UnityEngine.Input.mousePosition.x, 683f - UnityEngine.Input.mousePosition.y))
				{
					m_comboBox.visible = false;
				}
			}
			
			base.Update(dt);
		}

		public override void Free()
		{
			callbackOk = null;
			callbackCancel = null;
			m_textName = null;
			m_textAge = null;
			m_textState = null;
			m_btnState = null;
			base.Free();
		}
	}
}
