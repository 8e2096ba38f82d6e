/*
 * Runs a character-selection screen with four slots, the last of which can be locked. When the
 * last slot is locked, its button is hidden and a separate locked button only shows a tooltip on
 * hover. Picking a slot, by mouse, arrow keys or the left and right buttons, goes through
 * SetCharSelected, which updates the button frames, the texts, the stat bars and the
 * upgrade-available effect, and spawns a 3D model at a scene spot. The constructor passes the
 * stored GameDemo.idPlayer straight in as the starting index. The screen stays hidden until the
 * scene camera animation finishes. OnLastFrame writes the choice back and moves to the map or the
 * upgrade screen, and Free removes listeners under the same conditions the constructor added them.
 */
using AudioManager = Game.AudioManager;
using GameDemo = Game.GameDemo;
using PlayerData = Game.PlayerData;
using PlayerUpgrades = Game.PlayerUpgrades;
using Stats = Game.Stats;
using GuiText = Gui.controls.GuiText;
using MovieClip = pumpkin.display.MovieClip;
using CEvent = pumpkin.events.CEvent;
using MouseEvent = pumpkin.events.MouseEvent;
using SApplication = Obnotia.Core.SApplication;
using GameObject = UnityEngine.GameObject;
using Input = UnityEngine.Input;
using KeyCode = UnityEngine.KeyCode;
using Transform = UnityEngine.Transform;
using WrapMode = UnityEngine.WrapMode;

namespace Gui {
	public class GuiSelectCharacter : GuiScreen {
		private const string MODEL_ADAM = "player/lru_player02_gui_adam";
		private const string MODEL_BREE = "player/lru_player03_gui_bree";
		private const string MODEL_CHASE = "player/lru_player01_gui_chase";
		private const string MODEL_LEO = "player/lru_player04_gui_leo";
		
		private const int INDEX_CHAR_ADAM = 0;
		private const int INDEX_CHAR_BREE = 1;
		private const int INDEX_CHAR_CHASE = 2;
		private const int INDEX_CHAR_LEO = 3;
		private const int TOTAL_CHARACTERS = 4;
		
		private bool m_isLeoEnabled = false;
		private int m_indexCharSelected = 0;
		private MovieClip m_clipCharOver = null;
		private MovieClip[] m_btnCharacters = null;
		private MovieClip m_btnLeoLocked = null;
		private MovieClip m_clipCharacter = null;
		private MovieClip m_clipStrength = null;
		private MovieClip m_clipSpeed = null;
		private MovieClip m_clipShield = null;
		private MovieClip m_clipUpgradeEffect = null;
		private GuiManager m_guiManager = null;
		private TooltipPanel m_tooltipPanel = null;
		private GameObject m_animatedSpot = null;
		private Transform[] m_spots = null;
		
		public GuiSelectCharacter(string nameClip) : base(nameClip) {
			AudioManager.instance.PlaySound("lru_mus_menu_loop", 2);

			m_tooltipPanel = new TooltipPanel(GetChild<MovieClip>("mcLocked"), 6, "STR_SELECT_LEO_LOCKED");
			
			// players of the game
			m_isLeoEnabled = GameDemo.IsLeoUnlocked();
			m_btnCharacters = new MovieClip[TOTAL_CHARACTERS];
			m_btnCharacters[INDEX_CHAR_ADAM] = GetChild<MovieClip>("btnCharAdam");
			m_btnCharacters[INDEX_CHAR_BREE] = GetChild<MovieClip>("btnCharBree");
			m_btnCharacters[INDEX_CHAR_CHASE] = GetChild<MovieClip>("btnCharChase");
			m_btnCharacters[INDEX_CHAR_LEO] = GetChild<MovieClip>("btnCharLeo");
			// Starts at -1 so the first SetCharSelected call neither takes the same-character
			// early return nor resets a previous button's frame.
			m_indexCharSelected = -1;
			MovieClip collision = null;
			// A locked last slot gets no listeners and is hidden, so it can never be hovered or
			// clicked; Free checks the same condition when it removes the listeners.
			for (int i = TOTAL_CHARACTERS - 1; i >= 0; i--) {
				if (i == INDEX_CHAR_LEO && !m_isLeoEnabled) {
					m_btnCharacters[i].gotoAndStop("disable");
					m_btnCharacters[i].visible = false;
					continue;
				}
				
				collision = m_btnCharacters[i].getChildByName<MovieClip>("mcCollision");
				collision.addEventListener(MouseEvent.MOUSE_ENTER, OnCharacterOver);
				collision.addEventListener(MouseEvent.MOUSE_LEAVE, OnCharacterLeave);
				collision.addEventListener(MouseEvent.MOUSE_DOWN, OnCharacterSelected);
				m_btnCharacters[i].gotoAndStop("on");
			}
			m_btnLeoLocked = GetChild<MovieClip>("btnCharLeoLocked");
			// The locked button gets only enter and leave listeners, so hovering it shows the
			// tooltip but a click never selects it.
			if (m_isLeoEnabled) {
				m_btnLeoLocked.stop();
				m_btnLeoLocked.visible = false;
			} else {
				collision = m_btnLeoLocked.getChildByName<MovieClip>("mcCollision");
				collision.addEventListener(MouseEvent.MOUSE_ENTER, OnCharacterOver);
				collision.addEventListener(MouseEvent.MOUSE_LEAVE, OnCharacterLeave);
			}
			
			// controls
			AddControl("button", "btnUpgrade", "", "");
			AddControl("button", "btnNext", "", "");
			AddControl("button", "btnLeft", "", "");
			AddControl("button", "btnRight", "", "");
			AddControl("text", "mcTextAvailable", "", "STR_SELECT_BODY");
			AddControl("text", "mcTextName", "", "STR_EMPTY");
			AddControl("text", "mcTextShortName", "", "STR_EMPTY");
			AddControl("text", "mcTextInfo", "", "STR_EMPTY");
			AddControl("text", "mcTextSpecial", "", "STR_EMPTY");
			
			m_clipCharacter = GetChild<MovieClip>("mcCharacter");
			m_clipStrength = GetChild<MovieClip>("mcBarStrength");
			m_clipSpeed = GetChild<MovieClip>("mcBarSpeed");
			m_clipShield = GetChild<MovieClip>("mcBarShield");
			m_clipUpgradeEffect = GetChild<MovieClip>("mcUpgradeEffect");
			m_clipUpgradeEffect.stop();
			m_clipUpgradeEffect.visible = false;
			
			// 3D preview
			m_animatedSpot = GameObject.Find("Character_reference");
			// The looping "sel_ch" animation starts at speed 0, which freezes it until OnMainFrame
			// sets the speed to 1. It is only started when not already playing, so coming back
			// from the upgrade screen, where OnLastFrame leaves it running, does not restart it.
			if (m_animatedSpot != null && !m_animatedSpot.animation.isPlaying) {
				m_animatedSpot.animation["sel_ch"].wrapMode = WrapMode.Loop;
				m_animatedSpot.animation["sel_ch"].speed = 0;
				m_animatedSpot.animation.Play("sel_ch");
			}
			// character spots
			m_spots = new Transform[TOTAL_CHARACTERS];
			// These transforms supply the position and rotation at which SetModelSelected spawns
			// each character, and they are expected to exist under the reference object.
			m_spots[INDEX_CHAR_ADAM] = GameObject.Find("Character_reference/" + "adam").transform;
			m_spots[INDEX_CHAR_BREE] = GameObject.Find("Character_reference/" + "bree").transform;
			m_spots[INDEX_CHAR_CHASE] = GameObject.Find("Character_reference/" + "chase").transform;
			m_spots[INDEX_CHAR_LEO] = GameObject.Find("Character_reference/" + "leo").transform;
			
			// start state
			SetCharSelected(GameDemo.idPlayer);
		}
		
		/// <summary>
		/// The screen reveals itself only after the "upgrade_lab_cam01" camera animation. With no
		/// scene camera yet, it binds MainCamera and plays the animation. If that animation is
		/// already the current one, it initializes at once. Otherwise it replays the animation and
		/// stays hidden until Update's ST_INIT case sees the camera stop.
		/// </summary>
		protected override void OnInit() {
			m_guiManager = GuiManager.instance;
			if (m_guiManager.sceneCamera == null) {
				m_guiManager.SetCurrentSceneCamera("MainCamera");
				m_guiManager.PlaySceneCamera("upgrade_lab_cam01", 1, 1);
				SetVisible(false);
			} else {
				if (m_guiManager.sceneCameraAnimation == "upgrade_lab_cam01") {
					base.OnInit();
				} else {
					m_guiManager.PlaySceneCamera("upgrade_lab_cam01", 0.8f, 0);
					SetVisible(false);
				}
			}
		}
		
		/// <summary>
		/// Returns false for a negative or too-large index and true if the index is already
		/// selected. Otherwise it applies the new selection to every view element in turn.
		/// </summary>
		public bool SetCharSelected(int indexChar) {
			if (indexChar < 0 || indexChar > TOTAL_CHARACTERS)
				return false;
			
			// same character, do nothing
			if (m_indexCharSelected == indexChar)
				return true;
			
			// Puts the previous button back to its plain frame before the new one is marked as
			// selected.
			if (m_indexCharSelected >= 0) {
				m_btnCharacters[m_indexCharSelected].gotoAndStop("on");
			}
			// not enabled character, but clicked on it
			if (indexChar == INDEX_CHAR_LEO && !m_isLeoEnabled) {
				// Redirects a locked last slot, based on how it was reached. With no control
				// clicked yet, it falls to index 0. Stepping right from index 2 lands on 3 and
				// wraps to 0. Stepping left from 0 lands on 3 and goes to 2, so cycling skips the
				// locked slot in both directions.
				if (m_lastControlClicked.Length == 0)
					indexChar = INDEX_CHAR_ADAM;
				else
					indexChar = m_lastControlClicked == "btnRight" ? INDEX_CHAR_ADAM : INDEX_CHAR_CHASE;
			}
			
			m_indexCharSelected = indexChar;
			m_btnCharacters[m_indexCharSelected].gotoAndStop("select");
			
			// texts
			string name = "";
			switch (indexChar) {
				case INDEX_CHAR_ADAM:
					name = "ADAM";
					break;
				case INDEX_CHAR_BREE:
					name = "BREE";
					break;
				case INDEX_CHAR_CHASE:
					name = "CHASE";
					break;
				case INDEX_CHAR_LEO:
					name = "LEO";
					break;
			}
			// Text keys and the portrait frame label come from the slot name; for example, index 1
			// gives "STR_SELECT_BREE_INFO" and the frame "bree".
			GetControl<GuiText>("mcTextName").SetText("STR_SELECT_" + name + "_NAME", "", false);
			GetControl<GuiText>("mcTextShortName").SetText("STR_SELECT_" + name + "_SHORTNAME", "", false);
			GetControl<GuiText>("mcTextInfo").SetText("STR_SELECT_" + name + "_INFO", "", false);
			GetControl<GuiText>("mcTextSpecial").SetText("STR_SELECT_" + name + "_SPECIAL", "", false);
			m_clipCharacter.gotoAndStop(name.ToLower());
			
			PlayerUpgrades skills = PlayerData.GetSkills(m_indexCharSelected);
			// Bar frames are one-based, so skill level 0 shows frame 1 and level 2 shows frame 3.
			m_clipStrength.gotoAndStop(skills.damage + 1);
			m_clipSpeed.gotoAndStop(skills.cooldown + 1);
			m_clipShield.gotoAndStop(skills.shield + 1);
			
			SetModelSelected(m_indexCharSelected);
			
			// update upgrade effect
			PlayerData data = PlayerData.GetData(m_indexCharSelected);
			int upgradePoints = Stats.instance.GetRegister(Stats.REG_UPGRADE_POINTS, -1);
			// An upgrade counts as available when any of cooldown, damage, perk, shield or glitch
			// has level + 1 <= stats.Count and enough points for stats[level].experience. The size
			// test comes first, so with 3 entries a level of 3 gives 4 <= 3, false, and stats[3]
			// is never read. Each later check runs only while no earlier one has succeeded.
			int totalStats = data.stats.Count;
			bool flagUpgradeAvailable = false;
			// at least one skill update
			// cooldown
			flagUpgradeAvailable = skills.cooldown + 1 <= totalStats && upgradePoints >= data.stats[skills.cooldown].experience;
			// damage
			if (!flagUpgradeAvailable) {
				flagUpgradeAvailable = skills.damage + 1 <= totalStats && upgradePoints >= data.stats[skills.damage].experience;
			}
			// perk
			if (!flagUpgradeAvailable) {
				flagUpgradeAvailable = skills.perk + 1 <= totalStats && upgradePoints >= data.stats[skills.perk].experience;
			}
			// shield
			if (!flagUpgradeAvailable) {
				flagUpgradeAvailable = skills.shield + 1 <= totalStats && upgradePoints >= data.stats[skills.shield].experience;
			}
			// glitch
			if (!flagUpgradeAvailable) {
				flagUpgradeAvailable = skills.glitch + 1 <= totalStats && upgradePoints >= data.stats[skills.glitch].experience;
			}
			
			// The effect is only touched when its visibility changes, so switching between two
			// upgradable characters does not restart the animation.
			if (flagUpgradeAvailable != m_clipUpgradeEffect.visible) {
				m_clipUpgradeEffect.visible = flagUpgradeAvailable;
				if (flagUpgradeAvailable)
					m_clipUpgradeEffect.gotoAndPlay(1);
				else
					m_clipUpgradeEffect.stop();
			}
			
			return true;
		}
		
		/// <summary>
		/// The previous preview model is kept on the GUI manager and destroyed here before the new
		/// one is spawned. Free does not destroy it, so the last model outlives this screen.
		/// Parenting the model under the animated reference object makes it move with the "sel_ch"
		/// animation. The clip name comes from the slot letter, for example "gui_b_select".
		/// </summary>
		private void SetModelSelected(int indexChar) {
			if (m_guiManager.clipPlayerSelected != null) {
				GameObject.Destroy(m_guiManager.clipPlayerSelected);
				m_guiManager.clipPlayerSelected = null;
			}
			
			GameObject model = null;
			string anim = "";
			switch(indexChar) {
				case INDEX_CHAR_ADAM:
					model = SApplication.Instantiate(MODEL_ADAM, m_spots[INDEX_CHAR_ADAM].position, m_spots[INDEX_CHAR_ADAM].rotation);
					anim = "a";
					break;
				case INDEX_CHAR_BREE:
					model = SApplication.Instantiate(MODEL_BREE, m_spots[INDEX_CHAR_BREE].position, m_spots[INDEX_CHAR_BREE].rotation);
					anim = "b";
					break;
				case INDEX_CHAR_CHASE:
					model = SApplication.Instantiate(MODEL_CHASE, m_spots[INDEX_CHAR_CHASE].position, m_spots[INDEX_CHAR_CHASE].rotation);
					anim = "c";
					break;
				case INDEX_CHAR_LEO:
					anim = "l";
					model = SApplication.Instantiate(MODEL_LEO, m_spots[INDEX_CHAR_LEO].position, m_spots[INDEX_CHAR_LEO].rotation);
					break;
			}
			
			if (model != null) {
				model.transform.parent = m_animatedSpot.transform;
				m_guiManager.clipPlayerSelected = model;
				model.animation.Play("gui_" + anim + "_select");
			}
		}
		
		protected void OnCharacterOver(CEvent ev) {
			AudioManager.instance.PlaySound("snd_lru_interface_over", 2);

			// The listeners sit on each button's collision child, so the parent is the button clip
			// that is compared and recolored.
			MovieClip clip = ((MovieClip)ev.currentTarget).parent as MovieClip;
			if (clip == m_btnLeoLocked) {
				m_tooltipPanel.Show(true);
			} else {
				m_clipCharOver = clip;
				m_clipCharOver.gotoAndStop("over");
			}
		}
		
		protected void OnCharacterLeave(CEvent ev) {
			MovieClip clip = ((MovieClip)ev.currentTarget).parent as MovieClip;
			if (clip == m_btnLeoLocked) {
				m_tooltipPanel.Show(false);
			} else if (clip == m_clipCharOver) {
				// On leave, the button returns to "select" if it is the current choice and to "on"
				// otherwise.
				if (m_btnCharacters[m_indexCharSelected] == m_clipCharOver) {
					m_clipCharOver.gotoAndStop("select");
				} else {
					m_clipCharOver.gotoAndStop("on");
				}
				m_clipCharOver = null;
			}
		}
		
		/// <summary>
		/// Selection uses the clip remembered by the last hover rather than the event target, and
		/// its index is found by searching the button array.
		/// </summary>
		protected void OnCharacterSelected(CEvent ev) {
			AudioManager.instance.PlaySound("snd_lru_interface_next", 2);

			if (m_clipCharOver != null) {
				for (int i = m_btnCharacters.Length - 1; i >= 0; i--) {
					if (m_btnCharacters[i] == m_clipCharOver) {
						SetCharSelected(i);
						break;
					}
				}
			}
		}
		
		protected override void OnOverControl(controls.GuiControl control) {		
			AudioManager.instance.PlaySound("snd_lru_interface_over", 2);
		}
		
		protected override void OnClickControl(controls.GuiControl control) {
			// The base handler runs before the switch, so m_lastControlClicked can already name
			// this click when SetCharSelected applies its locked-slot redirect.
			base.OnClickControl(control);
			
			AudioManager.instance.PlaySound("snd_lru_interface_next", 2);
			switch (control.name) {
			 	case "btnRight":
			 		// Right wraps from the last index to 0 and left wraps from 0 to the last. Next
			 		// and Upgrade both end the screen, and OnLastFrame tells them apart.
			 		SetCharSelected(m_indexCharSelected == INDEX_CHAR_LEO ? INDEX_CHAR_ADAM : m_indexCharSelected + 1);
			 		break;
			 	case "btnLeft":
			 		SetCharSelected(m_indexCharSelected == INDEX_CHAR_ADAM ? INDEX_CHAR_LEO : m_indexCharSelected - 1);
			 		break;
			 	case "btnNext":
			 	case "btnUpgrade":
			 		SetState(ST_TRANSITION_END);
			 		break;
			}
		}
		
		public override void OnPressSkipScreen() {
			base.OnPressSkipScreen();
			
			// Skipping the screen behaves like pressing Next.
			OnClickControl(GetControl("btnNext"));
		}
		
		protected override void OnMainFrame() {
			base.OnMainFrame();
			
			if (m_animatedSpot) {
				m_animatedSpot.animation["sel_ch"].speed = 1;
			}
		}
		
		protected override void OnLastFrame() {
			// Maps the slot index to the Game.Player id; -1 leaves the stored id unchanged.
			int charSelected = -1;
			switch (m_indexCharSelected) {
				case INDEX_CHAR_ADAM:
					charSelected = Game.Player.ADAM;
					break;
				case INDEX_CHAR_BREE:
					charSelected = Game.Player.BREE;
					break;
				case INDEX_CHAR_CHASE:
					charSelected = Game.Player.CHASE;
					break;
				case INDEX_CHAR_LEO:
					charSelected = Game.Player.LEO;
					break;
			}
			if (charSelected >= 0) {
				GameDemo.idPlayer = charSelected;
			}
			
			// Only Next stops the reference animation; Upgrade leaves it running, so the
			// constructor does not restart it when this screen is built again.
			if (m_lastControlClicked == "btnNext") {
				if (m_animatedSpot != null) {
					m_animatedSpot.animation.Stop();
				}
				m_guiManager.GotoScreen(GuiManager.SC_METAMAP);
			} else if (m_lastControlClicked == "btnUpgrade") {
				m_guiManager.GotoScreen(GuiManager.SC_UPGRADE);
			}
		}
		
		public override bool HandleKeyboardEvents() {
			bool handled = base.HandleKeyboardEvents();
			if (handled)
				return true;
			
			// Keys are only read in the main-frame state. Up acts as the Upgrade button, and no
			// key here triggers Next.
			if (m_state == ST_MAINFRAME && Input.anyKeyDown) {
				if (Input.GetKeyDown(KeyCode.RightArrow)) {
					OnClickControl(GetControl("btnRight"));
					handled = true;
				} else if (Input.GetKeyDown(KeyCode.LeftArrow)) {
					OnClickControl(GetControl("btnLeft"));
					handled = true;
				} else if (Input.GetKeyDown(KeyCode.UpArrow)) {
					OnClickControl(GetControl("btnUpgrade"));
					handled = true;
				}
			}
			return handled;
		}
		
		public override void Update(float dt) {
			switch (m_state) {
				case ST_INIT:
					// camera is not playing
					if (!m_guiManager.sceneCamera.animation.isPlaying) {
						SetVisible(true);
						SetState(ST_TRANSITION_INIT);
					}
					break;
			}
			
			// The tooltip is updated every frame in any state, before the base update.
			m_tooltipPanel.Update(dt);
			
			base.Update(dt);
		}
		
		public override void Free() {
			MovieClip collision = null;
			for (int i = TOTAL_CHARACTERS - 1; i >= 0; i--) {
				if (i == INDEX_CHAR_LEO && !m_isLeoEnabled) {
					m_btnCharacters[i] = null;
					continue;
				}
				
				collision = m_btnCharacters[i].getChildByName<MovieClip>("mcCollision");
				collision.removeEventListener(MouseEvent.MOUSE_ENTER, OnCharacterOver);
				collision.removeEventListener(MouseEvent.MOUSE_LEAVE, OnCharacterLeave);
				collision.removeEventListener(MouseEvent.MOUSE_DOWN, OnCharacterSelected);
				m_btnCharacters[i] = null;
			}
			m_btnCharacters = null;
			m_clipCharOver = null;
			// The locked button is visible only when the constructor gave it listeners, so this
			// check mirrors the one used when they were added.
			if (m_btnLeoLocked.visible) {
				collision = m_btnLeoLocked.getChildByName<MovieClip>("mcCollision");
				collision.removeEventListener(MouseEvent.MOUSE_ENTER, OnCharacterOver);
				collision.removeEventListener(MouseEvent.MOUSE_LEAVE, OnCharacterLeave);
			}
			
			m_tooltipPanel.Free();
			m_tooltipPanel = null;
			m_guiManager = null;
			m_clipCharacter = null;
			m_clipStrength = null;
			m_clipSpeed = null;
			m_clipShield = null;
			m_clipUpgradeEffect = null;
			m_animatedSpot = null;
			m_spots = null;
			
			base.Free();
		}
	}
}
