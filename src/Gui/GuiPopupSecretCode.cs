/*
 * Runs a popup where the player types a code that is compared, ignoring case, with six localized
 * code texts; a match enables the matching cheat and shows its info text, and a miss shows a
 * denial text. The Enter button and the Return key both lead through OnClickControl to
 * GetIndexCode, then to OnValidCodeEntered or OnCodeError. Update hides the Enter button and label
 * while the field is empty, and gives the field keyboard focus whenever m_returnTextFocus is set.
 * Cancel, or Escape through the skip key, starts the closing transition, and OnLastFrame drops the
 * popup before calling callbackEnd.
 */
using System;
using Gui.controls;

namespace Gui
{
	class GuiPopupSecretCode : GuiScreen
	{
		/// <summary>
		/// Each value is the index of the matching text in m_codeBaseTexts, so these constants and
		/// that array must stay in the same order.
		/// </summary>
		protected const int CODE_LEO = 0;
		protected const int CODE_INVINCIBLE = 1;
		protected const int CODE_SHIELD = 2;
		protected const int CODE_GLITCH = 3;
		protected const int CODE_STATS = 4;
		protected const int CODE_PERK = 5;

		public delegate void CallbackFunction();
		public CallbackFunction	callbackEnd;
		
		protected pumpkin.text.TextField m_textCode;
		protected string[] m_codeBaseTexts;
		protected bool m_returnTextFocus;

		public GuiPopupSecretCode(string nameClip, int x = 0, int y = 0)
			: base(nameClip)
		{			
			AddControl("text", "mcTextTitle", "", "STR_SC_TITLE");
			AddControl("text", "mcLblEnter", "", "STR_SC_BTNENTER");
			AddControl("text", "mcTxtMessage", "", "STR_EMPTY");
			AddControl("text", "mcTxtMessage2", "", "STR_EMPTY");
			AddControl("text", "mcTxtMessage3", "", "STR_SC_INSERT_CODE");
			AddControl("button", "btnEnter", "", "");
			AddControl("button", "btnCancel", "", "");

			pumpkin.display.MovieClip cursor = new pumpkin.display.MovieClip("Swf/lru_combatsim_content.swf:mcCursor");
			m_textCode = GetChild<pumpkin.text.TextField>("txtCode");
			m_textCode.cursor = cursor;
			m_textCode.text = "";
			m_textCode.maxChars = Game.GameDemo.settings.secretCodeMaxChars;
			string validChars =  GuiManager.instance.GetText("STR_SC_VALIDCHARS");
			// An empty localized list becomes null instead of an empty set of valid characters.
			m_textCode.validChars = (validChars.Length > 0)? validChars : null;

			// Set so that the first main-frame Update gives the text field keyboard focus.
			m_returnTextFocus = true;

			skipKeyCode = UnityEngine.KeyCode.Escape;
			// Lowercased here because OnClickControl lowercases the input before lookup, which
			// makes the compare ignore case.
			m_codeBaseTexts = new string[6] {
				GuiManager.instance.GetText("STR_SC_LEO_CODE").ToLower(),
				GuiManager.instance.GetText("STR_SC_INVINCIBLE_CODE").ToLower(),
				GuiManager.instance.GetText("STR_SC_SHIELD_CODE").ToLower(),
				GuiManager.instance.GetText("STR_SC_GOODGLITCH_CODE").ToLower(),
				GuiManager.instance.GetText("STR_SC_MAXSTATS_CODE").ToLower(),
				GuiManager.instance.GetText("STR_SC_PERK_CODE").ToLower()
			};
		}

		/// <summary>
		/// Returns the index of the exact match, or -1 when none matches; the last entry whose
		/// text matches wins, so a duplicate code text resolves to the higher index.
		/// </summary>
		protected int GetIndexCode(string strCode)
		{
			for( int i = m_codeBaseTexts.Length-1; i >= 0; --i )
				if( m_codeBaseTexts[i] == strCode )
					return i;

			return -1;
		}

		public override bool HandleKeyboardEvents()
		{
			bool processEvent = base.HandleKeyboardEvents();
			// Return only acts when the base handler has not consumed the event and the popup is
			// fully shown, and it takes the same path as clicking Enter.
			if( !processEvent && m_state == ST_MAINFRAME && UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Return) )
			{
				OnClickControl( GetControl("btnEnter") );
				processEvent = true;
			}

			return processEvent;
		}

		/// <summary>
		/// Every index from 0 to 5 sets a message, so only an index outside that range returns
		/// false, with nothing changed.
		/// </summary>
		protected bool OnValidCodeEntered(int code)
		{
			Game.AudioManager.instance.PlaySound("snd_lru_scenario_code_right");
			// choose a case
			string message = "";
			switch( code )
			{
			case CODE_LEO:
				message = "STR_SC_LEO_INFO";
				Game.GameDemo.OnCheatEnabled(Game.GameDemo.CHEAT_LEO_UNLOCKED);
				break;
			case CODE_INVINCIBLE:
				message = "STR_SC_INVINCIBLE_INFO";
				Game.GameDemo.OnCheatEnabled(Game.GameDemo.CHEAT_INVINCIBILITY);
				break;
			case CODE_SHIELD:
				message = "STR_SC_SHIELD_INFO";
				Game.GameDemo.OnCheatEnabled(Game.GameDemo.CHEAT_INFINITE_SHIELD);
				break;
			case CODE_GLITCH:
				message = "STR_SC_GOODGLITCH_INFO";
				Game.GameDemo.OnCheatEnabled(Game.GameDemo.CHEAT_GOOD_GLITCHES);
				break;
			case CODE_STATS:
				message = "STR_SC_MAXSTATS_INFO";
				Game.GameDemo.OnCheatEnabled(Game.GameDemo.CHEAT_MAXIMIZE_STATES);
				break;
			case CODE_PERK:
				message = "STR_SC_PERK_INFO";
				Game.GameDemo.OnCheatEnabled(Game.GameDemo.CHEAT_UNLIMIT_PERKS);
				break;
			}

			// display messages if entered valid code
			if( message.Length > 0 )
			{
				// The field is emptied too, or Update would show the enter button again at once.
				m_textCode.text = "";
				GetControl("btnEnter").visible = false;
				GetControl("mcLblEnter").visible = false;
				GetControl<GuiText>("mcTxtMessage").SetText(message, "");
				GetControl<GuiText>("mcTxtMessage3").SetText("STR_SC_CODE_ACCEPTED", "");
				GetControl<GuiText>("mcTxtMessage2").SetText("STR_EMPTY", "");
				return true;
			}
			return false;
		}

		/// <summary>
		/// Clears the other two message lines and asks Update to hand focus back to the field.
		/// </summary>
		protected void OnCodeError()
		{
			GetControl<GuiText>("mcTxtMessage").SetText("STR_EMPTY", "");
			GetControl<GuiText>("mcTxtMessage2").SetText("STR_SC_CODE_DENIED", "");
			GetControl<GuiText>("mcTxtMessage3").SetText("STR_EMPTY", "");
			m_returnTextFocus = true;
			Game.AudioManager.instance.PlaySound("snd_lru_scenario_code_wrong");
		}

		public override void OnPressSkipScreen()
		{
			base.OnPressSkipScreen();
			// Routes Escape through the Cancel path, so it plays the same sound and starts the
			// same closing transition.
			OnClickControl(GetControl("btnCancel"));
		}

		protected override void OnOverControl(GuiControl control)
		{
			Game.AudioManager.instance.PlaySound("snd_lru_interface_over");
		}

		protected override void OnClickControl(GuiControl control)
		{
			switch( control.name )
			{
			case "btnCancel":
				Game.AudioManager.instance.PlaySound("snd_lru_interface_resume");
				SetState(ST_TRANSITION_END);
				break;

			case "btnEnter":
				// The entered text is lowercased to match the lowercased code texts; for example
				// "ABC" and "abc" find the same index.
				int code = GetIndexCode(m_textCode.text.ToLower());
				if( code >= 0 )
				{
					bool codeOk = OnValidCodeEntered(code);
					// The flag is OR-ed, so once any code succeeds it stays true.
					Game.GameDemo.someCheatCodeEnabled |= codeOk;
				}
				else
					OnCodeError();
				break;
			}
		}
		
		protected override void OnLastFrame()
		{
			// Free clears callbackEnd, so the callback is read before DropPopup in case dropping
			// the popup frees it.
			CallbackFunction	tempEndCallback = callbackEnd;
			screenParent.DropPopup();
			if( tempEndCallback != null ) 
				tempEndCallback();
		}
		
		public override void Update(float dt)
		{
			if( m_state == ST_MAINFRAME )
			{
				if( m_returnTextFocus )
				{
					m_textCode.stage.focus = m_textCode;
					m_returnTextFocus = false;
				}

				// Checked on every main-frame update; the visibility test makes the reset run once
				// per change instead of every frame.
				if( m_textCode.text.Length == 0 )
				{
					if( GetControl("btnEnter").visible )
					{
						GetControl("btnEnter").visible = false;
						GetControl("mcLblEnter").visible = false;
						GetControl<GuiText>("mcTxtMessage3").SetText("STR_SC_INSERT_CODE", "");
						GetControl<GuiText>("mcTxtMessage2").SetText("STR_EMPTY", "");
						GetControl<GuiText>("mcTxtMessage").SetText("STR_EMPTY", "");
					}
				}
				else if( !GetControl("btnEnter").visible )
				{
					// show buttons
					GetControl("btnEnter").visible = true;
					GetControl("mcLblEnter").visible = true;
				}
			}

			base.Update(dt);
		}
		
		public override void Free()
		{
			callbackEnd = null;
			m_codeBaseTexts = null;
			m_textCode = null;

			base.Free();
		}
	}
}
