/*
 * Shows five achievements, each with an earned button and an "_off" button, of which one is hidden
 * per trophy. Exactly one trophy is selected at a time, showing a large trophy clip and three
 * level markers. The constructor adds the controls, attaches a logo sprite when its texture was
 * loaded, and fetches the clip arrays. InitializeTrophiesState then hides the unused button
 * variants and selects the first earned trophy. Trophy buttons, arrow buttons and arrow keys all
 * lead to SelectAchievement, and Back or skip ends the screen toward the map.
 */
using Gui.controls;

namespace Gui {
	public class GuiTrophies : GuiScreen {
		private pumpkin.display.MovieClip[] m_bigTrophies = null;
		private pumpkin.display.MovieClip[,] m_smallTrophies = null;
		private int m_indexTrophySelected = 0;
		// logo clip
		protected pumpkin.display.Sprite m_externalLogo = null;

		public GuiTrophies(string nameClip) : base(nameClip) {
			AddControl("text", "mcTextTitle", "", "STR_TP_TITLE");
			AddControl("text", "mcTextName", "", "STR_TP_NAME_1");
			AddControl("text", "mcTextDescription", "", "STR_TP_INFO_1");
			AddControl("button", "btnRight", "", "");
			AddControl("button", "btnLeft", "", "");
			AddControl("button", "btnBack", "", "");
			
			m_externalLogo = null;
			UnityEngine.Texture2D txLogo = Gui.GuiManager.instance.loaderManager.GetTextureData("davenport_logo");
			if (txLogo != null) {
				// The logo is added only if the loader has the texture; it is drawn with full UVs
				// at the texture's pixel size and detached again in Free.
				m_externalLogo = new pumpkin.display.Sprite();
				m_externalLogo.graphics.drawRectUV(txLogo, new UnityEngine.Rect(0, 0, 1, 1), new UnityEngine.Rect(0, 0, txLogo.width, txLogo.height));
				GetChild<pumpkin.display.MovieClip>("mcDavenportLogo").addChild(m_externalLogo);
			}
			
			// control trophies
			m_bigTrophies = new pumpkin.display.MovieClip[5];
			// Clips are indexed from 0 while their names count from 1, so [1, 2] is
			// "mcTrophy2Level3".
			m_smallTrophies = new pumpkin.display.MovieClip[5, 3];
			for (int i = 4; i >= 0; i--) {
				AddControl("button", "btnTrophy" + (i + 1), "", "");
				// Both button variants carry the trophy index, so a click on either maps back to
				// the same trophy.
				GetControl<GuiButton>("btnTrophy" + (i + 1)).index = i;
				AddControl("button", "btnTrophy" + (i + 1) + "_off", "", "");
				GetControl<GuiButton>("btnTrophy" + (i + 1) + "_off").index = i;
				m_bigTrophies[i] = GetChild<pumpkin.display.MovieClip>("mcTrophy" + (i + 1) + "_level");
				m_bigTrophies[i].visible = false;
				
				for (int j = 0; j < 3; j++) {
					m_smallTrophies[i, j] = GetChild<pumpkin.display.MovieClip>("mcTrophy" + (i + 1) + "Level" + (j + 1));
					m_smallTrophies[i, j].visible = false;
				}
			}
			
			// Set to -1 so the first SelectAchievement call skips the deselect step.
			m_indexTrophySelected = -1;
			InitializeTrophiesState();
		}
		/* ========================================================================== TROPHIES ========================================================================== */
		private void InitializeTrophiesState() {
			// A trophy with earned level above 0 keeps its normal button; otherwise it keeps its
			// "_off" button. Selection starts on the first earned trophy, for example index 2 if
			// only 2 and 4 are earned, and on 0 when none are.
			int firstTrophyEnabled = -1;
			for (int i = 0; i < 5; i++) {
				if (Game.Achievements.instance.GetLevelAchievementEarned(i) > 0) {
					if (firstTrophyEnabled == -1) {
						firstTrophyEnabled = i;
					}
					GetControl<GuiButton>("btnTrophy" + (i + 1) + "_off").visible = false;
				} else {
					GetControl<GuiButton>("btnTrophy" + (i + 1)).visible = false;
				}
			}
			SelectAchievement(firstTrophyEnabled >= 0 ? firstTrophyEnabled : 0);
		}
		
		private void SelectAchievement(int index) {
			// Both variants are deselected because the visible one of the pair can differ from
			// trophy to trophy.
			if (m_indexTrophySelected >= 0) {
				GetControl<GuiButton>("btnTrophy" + (m_indexTrophySelected + 1)).selected = false;
				GetControl<GuiButton>("btnTrophy" + (m_indexTrophySelected + 1) + "_off").selected = false;
				m_bigTrophies[m_indexTrophySelected].visible = false;
				
				for (int j = 0; j < 3; j++) {
					m_smallTrophies[m_indexTrophySelected, j].visible = false;
				}
			}
			
			m_indexTrophySelected = index;
			int level = Game.Achievements.instance.GetLevelAchievementEarned(m_indexTrophySelected);
			// An unearned trophy uses its level-1 text ids with "_0" appended.
			if (level == 0) {
				GetControl<GuiText>("mcTextName").SetText(Game.Achievements.instance.GetIdName(m_indexTrophySelected, 1) + "_0", "", false);
				GetControl<GuiText>("mcTextDescription").SetText(Game.Achievements.instance.GetIdDescription(m_indexTrophySelected, 1) + "_0", "", false);
			} else {
				GetControl<GuiText>("mcTextName").SetText(Game.Achievements.instance.GetIdName(m_indexTrophySelected, level), "", false);
				GetControl<GuiText>("mcTextDescription").SetText(Game.Achievements.instance.GetIdDescription(m_indexTrophySelected, level), "", false);
			}
			
			GetControl<GuiButton>("btnTrophy" + (m_indexTrophySelected + 1)).selected = true;
			GetControl<GuiButton>("btnTrophy" + (m_indexTrophySelected + 1) + "_off").selected = true;
			m_bigTrophies[m_indexTrophySelected].visible = true;
			// Level 0 shows "disabled", 1 "bronze" and 2 "silver"; any other level, such as 3,
			// shows "gold".
			m_bigTrophies[m_indexTrophySelected].gotoAndStop(level == 2 ? "silver" : (level == 1 ? "bronze" : (level == 0 ? "disabled" : "gold")));
			for (int j = 0; j < 3; j++) {
				m_smallTrophies[m_indexTrophySelected, j].visible = true;
				// Marker j is on when level >= j + 1, so level 2 lights the first two of three.
				m_smallTrophies[m_indexTrophySelected, j].gotoAndStop(level >= (j + 1) ? "on" : "off");
			}
		}
		/* ========================================================================== HANDLE INPUTS ========================================================================== */
		public override bool HandleKeyboardEvents() {
			bool handled = base.HandleKeyboardEvents();
			if (!handled) {
				if (m_state == ST_MAINFRAME && UnityEngine.Input.anyKeyDown) {
					if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.RightArrow)) {
						OnClickControl(GetControl("btnRight"));
						handled = true;
					} else if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.LeftArrow)) {
						OnClickControl(GetControl("btnLeft"));
						handled = true;
					}
				}
			}
			return handled;
		}
		/* ========================================================================== EVENTS ========================================================================== */
		public override void OnPressSkipScreen() {
			base.OnPressSkipScreen();
			
			OnClickControl(GetControl("btnBack"));
		}

		protected override void OnOverControl(controls.GuiControl control) {		
			Game.AudioManager.instance.PlaySound("snd_lru_interface_over", 2);
		}
		
		protected override void OnClickControl(controls.GuiControl control) {
			GuiButton btnControl;
			int index;
			
			switch (control.name) {
				case "btnBack":
					Game.AudioManager.instance.PlaySound("snd_lru_interface_prev", 2);
					SetState(Gui.GuiScreen.ST_TRANSITION_END);
					break;
				case "btnRight":
					Game.AudioManager.instance.PlaySound("snd_lru_interface_next", 2);
					// Right wraps from 4 to 0 and left wraps from 0 to 4.
					SelectAchievement(m_indexTrophySelected + 1 >= 5 ? 0 : m_indexTrophySelected + 1);
					break;
				case "btnLeft":
					Game.AudioManager.instance.PlaySound("snd_lru_interface_next", 2);
					SelectAchievement(m_indexTrophySelected == 0 ? 4 : m_indexTrophySelected - 1);
					break;
			}
			
			// Both variants contain "btnTrophy", so this matches either one. Clicking the trophy
			// already selected plays no sound and changes nothing.
			if (control.name.Contains("btnTrophy")) {
				btnControl = control as GuiButton;
				index = btnControl.index;
				if (!btnControl.selected) {
					Game.AudioManager.instance.PlaySound("snd_lru_interface_next", 2);
					// new screen selection
					SelectAchievement(index);
				}
			}
		}
		
		protected override void OnLastFrame() {
			Gui.GuiManager.instance.GotoScreen(GuiManager.SC_METAMAP);
		}
		
		public override void Free() {
			m_bigTrophies = null;
			m_smallTrophies = null;
			
			if (m_externalLogo != null) {
				GetChild<pumpkin.display.MovieClip>("mcDavenportLogo").removeChild(m_externalLogo);
				m_externalLogo = null;
			}
			
			base.Free();
		}
	}
}
