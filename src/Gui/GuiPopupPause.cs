/*
 * Pause menu shown over the game. Building it pauses the game and sets the two sound buttons, and
 * clicks or keys then lead it to its end transition. Reset and Quit each open a confirm pop-up
 * whose OK callback ends this menu, while Help opens the first help page on top of it. OnLastFrame
 * acts on the last control clicked: Continue drops this pop-up, Reset reloads the level scene and
 * Quit loads the main menu scene, and after any of these the game is unpaused.
 */
using pumpkin.display;
using pumpkin.events;
using Game;

namespace Gui
{
	/// <summary>
	/// Pause menu. The game is paused on construction and unpaused in OnLastFrame, whichever button
	/// closed the menu.
	/// </summary>
	class GuiPopupPause : GuiScreen
	{
		// Constructor:
		public GuiPopupPause(string nameClip, int x = 0, int y = 0) : base(nameClip)
		{			
			AddControl("text", "mcTextTitle", "", "STR_PAUSE_TITLE");
			AddControl("button", "btnContinue", "", "");
			AddControl("button", "btnHelp", "", "");
			AddControl("button", "btnReset", "", "");
			AddControl("button", "btnQuit", "", "");
			AddControl("button", "btnSoundOff", "", "");
			AddControl("button", "btnSoundOn", "", "");

			// btnSoundOff is visible when muteBg is false, but btnSoundOn is visible when muteFx
			// is true, so the two are read from different flags.
			GetControl("btnSoundOff").visible = !Game.AudioManager.muteBg;
			GetControl("btnSoundOn").visible = Game.AudioManager.muteFx;
			GuiGame.instance.OnPause(true);
		}
		
		public override void OnPressSkipScreen()
		{
			base.OnPressSkipScreen();
			// Skip acts the same as Continue, so it resumes the game.
			OnClickControl(GetControl("btnContinue"));
		}
		
		public override bool HandleKeyboardEvents()
		{
			bool handled = base.HandleKeyboardEvents();
			
			if (!handled && m_state == ST_MAINFRAME)
			{
				// Escape resumes only when the base handler did not use the key and the menu is in
				// its main-frame state.
				if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Escape))
				{
				OnClickControl(GetControl("btnContinue"));
				handled = true;
				}
			}
			return handled;
		}
		
		protected override void OnOverControl(controls.GuiControl control)
		{
			AudioManager.instance.PlaySound("snd_lru_interface_over");
		}
		
		protected override void OnClickControl(controls.GuiControl control)
		{
			base.OnClickControl(control);
			
			switch (control.name)
			{
			case "btnContinue":
				AudioManager.instance.PlaySound("snd_lru_interface_resume");
				SetState(ST_TRANSITION_END);
				break;
			case "btnReset":
				AudioManager.instance.PlaySound("snd_lru_interface_next");
				// Reset and Quit wait for a confirm pop-up. Its OK callback ends this menu, and
				// cancel leaves no callback set, so the menu stays open.
				AddPopup(typeof(GuiPopupConfirm), "Swf/lru_combatsim_content.swf:mcGuiPopupConfirm");
				(m_popup as GuiPopupConfirm).SetTitle("STR_RESTART_TITLE");
				(m_popup as GuiPopupConfirm).callbackConfirm = OnRestartLevel;
				break;
			case "btnHelp":
				AudioManager.instance.PlaySound("snd_lru_interface_next");
				AddPopup(typeof(GuiPopupHelp), "Swf/lru_combatsim_gui.swf:mcGuiScreensHelp");
				break;
			case "btnQuit":
				AudioManager.instance.PlaySound("snd_lru_interface_next");
				AddPopup(typeof(GuiPopupConfirm), "Swf/lru_combatsim_content.swf:mcGuiPopupConfirm");
				(m_popup as GuiPopupConfirm).SetTitle("STR_QUIT_TITLE");
				(m_popup as GuiPopupConfirm).callbackConfirm = OnQuitLevel;
				break;
			case "btnSoundOff":
				// The two sound buttons swap visibility on each click, so only one of them shows
				// afterwards.
				AudioManager.instance.SetMute(true);
				GetControl("btnSoundOff").visible = false;
				GetControl("btnSoundOn").visible = true;
				break;
			case "btnSoundOn":
				AudioManager.instance.SetMute(false);
				GetControl("btnSoundOff").visible = true;
				GetControl("btnSoundOn").visible = false;
				break;
			}
		}
		
		/// <summary>
		/// Both confirm callbacks only start the end transition. OnLastFrame tells restart from
		/// quit by the last control clicked.
		/// </summary>
		private void OnRestartLevel()
		{
			SetState(ST_TRANSITION_END);
		}

		private void OnQuitLevel()
		{
			SetState(ST_TRANSITION_END);
		}
		
		protected override void OnLastFrame()
		{
			switch (m_lastControlClicked)
			{
			case "btnContinue":
				screenParent.DropPopup();
				break;
			case "btnReset":
				// Turning off the first-help flag stops it from reappearing after a restart. Bonus
				// and mission levels load different scenes.
				GuiGame.enableFirstHelp = false;
				if (GuiGame.instance.game.isLevelBonus)
				{
					// Scene names use one-based numbers, so indexLevel 0 reloads "Labrats_bonus1"
					// or "Labrats_Lv1".
					GuiManager.instance.LoadScene("Labrats_bonus" + (GameDemo.indexLevel +1), GuiManager.SC_GAME_BONUS);
				}
				else
				{
					GuiManager.instance.LoadScene("Labrats_Lv" + (GameDemo.indexLevel +1), GuiManager.SC_GAME);				
				}
				break;
			case "btnQuit":
				GuiManager.instance.LoadScene("SceneContent", GuiManager.SC_MAINMENU);
				break;
			}
			// Unpausing runs after the switch for every branch, including after a scene load has
			// been requested.
			GuiGame.instance.OnPause(false);
		}
	}
}
