/*
 * Shows one line of dialogue with a character face and voice sound, and calls the supplied
 * callback after the popup has been dropped. The popup closes on Escape, on skip, or after a set
 * time. SetMessageData sets the face, text, timer and callback, and Update counts time while the
 * main frame shows.
 */
using pumpkin.display;
using pumpkin.events;
using Game;

namespace Gui
{
	class GuiPopupDialog : GuiScreen
	{
		public delegate void CallbackDialog();

		const string CHAR_ADAM = "adam";
		const string CHAR_BREE = "bree";
		const string CHAR_CHASE = "chase";
		const string CHAR_LEO = "leo";
		const string CHAR_DAVE = "davenport";
		const string CHAR_EDDY = "eddy";
		const string CHAR_PLAYER = "player";

		public CallbackDialog callback;
		protected float m_timeDialog;
		protected float m_timerElapse;
		protected bool m_isTimerEnabled;

		public GuiPopupDialog(string nameClip, int x = 0, int y = 0) : base(nameClip)
		{			
			m_timerElapse = 0;
			SetMainFrame(6);
			AddControl("clip", "mcGuiDialogueFace", "gui_dialogue_face", "");
			AddControl("clip", "mcGuiPopupSupport", "gui_dialogue_support", "");
			AddControl("text_2", "mcInfoDialogue", "gui_txt_dialog_info", "STR_EMPTY");
			AddControl("text_2", "mcInfoSkip", "gui_txt_dialog_spacebar", "STR_DIALOG_CONTINUE");
			m_isTimerEnabled = false;
		}
				
		public void SetMessageData(string character, string message, float time, CallbackDialog callbackFunc)
		{
			// "player" is resolved to the current player's character and the method runs again
			// with that name; any unmatched player id maps to leo.
			if (character == CHAR_PLAYER)
			{
				switch (GameDemo.idPlayer)
				{
				case Player.ADAM: character = CHAR_ADAM; break;
				case Player.BREE: character = CHAR_BREE; break;
				case Player.CHASE: character = CHAR_CHASE; break;
				default: character = CHAR_LEO; break;
				}
				SetMessageData(character, message, time, callbackFunc);
				return;
			}
				
			switch (character)
			{
			case CHAR_ADAM:
				AudioManager.instance.PlaySound("snd_lru_scenario_adam");
				break;
			case CHAR_BREE:
				AudioManager.instance.PlaySound("snd_lru_scenario_bree");
				break;
			case CHAR_CHASE:
				AudioManager.instance.PlaySound("snd_lru_scenario_chase");
				break;
			case CHAR_LEO:
				AudioManager.instance.PlaySound("snd_lru_scenario_leo");
				break;
			case CHAR_DAVE:
				AudioManager.instance.PlaySound("snd_lru_scenario_davenport");
				break;
			case CHAR_EDDY:
				AudioManager.instance.PlaySound("snd_lru_scenario_ted");
				break;
			default:
				// An unsupported name logs a warning and falls back to the eddy face and its
				// sound.
				Obnotia.Core.SApplication.Warn("GuiPopupDialog::SetMessageData() - Charcter not supported: '" + character +"'");
				character = CHAR_EDDY;
				AudioManager.instance.PlaySound("snd_lru_scenario_ted");
				break;
			}

			(GetControl("mcGuiDialogueFace") as controls.GuiClip).GotoAndStop(character);
			(GetControl("mcInfoDialogue") as controls.GuiText2).SetText(message);
			m_timeDialog = time;
			// A time of zero or less turns off auto-close and shows the skip hint instead, leaving
			// Escape or skip as the ways out.
			m_isTimerEnabled = m_timeDialog > 0;
			callback = callbackFunc;
			GetControl("mcInfoSkip").visible = !m_isTimerEnabled;
		}

		public override bool HandleKeyboardEvents()
		{
			bool handled = base.HandleKeyboardEvents();
			
			if (!handled && m_state == ST_MAINFRAME)
			{
				if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape))
				{
				SetState(ST_TRANSITION_END);
				handled = true;
				}
			}
			return handled;
		}

		public override void OnPressSkipScreen()
		{
			base.OnPressSkipScreen();
			SetState(ST_TRANSITION_END);
		}

		protected override void OnLastFrame()
		{
			// The callback is copied first because DropPopup frees this screen.
			CallbackDialog tmpCallback = callback;
			screenParent.DropPopup();
			if (tmpCallback != null)
			{
				tmpCallback();
			}
		}
		
		public override void Update (float dt)
		{
			if (m_isTimerEnabled && m_state == ST_MAINFRAME)
			{
				m_timerElapse += dt;
				// Elapsed time must exceed the limit: with time 3 and dt 0.5, the sixth frame
				// reaches exactly 3.0 and the seventh, at 3.5, starts closing.
				if (m_timerElapse > m_timeDialog)
				{
					SetState(ST_TRANSITION_END);
				}
			}
			base.Update(dt);
		}
	}
}
