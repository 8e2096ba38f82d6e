/*
 * Shows a try-again screen with Home and Retry buttons over a 3D scene. It hides every
 * "Player"-tagged object and spawns a model set, with or without the last character, where the one
 * named "tryagain" stood. The m_isInTransitionCamera flag links the camera animation to the screen
 * states. The screen is revealed once the entry camera stops, and after Retry it loads the level
 * scene once the camera replay stops. Home loads the main menu instead, and Free destroys the
 * spawned model.
 */
using AudioManager = Game.AudioManager;
using GameDemo = Game.GameDemo;
using GameObject = UnityEngine.GameObject;

namespace Gui {
	internal class GuiTryAgain : GuiScreen {
		private bool m_isInTransitionCamera = false;
		private GameObject m_character = null;
		
		public GuiTryAgain(string nameClip) : base(nameClip) {
			AudioManager.instance.PlaySound("lru_mus_tryagain", 2);
			
			AddControl("text", "mcTextTitle", "", "STR_TRYAGAIN_TITLE");
			AddControl("text", "mcTextInfo", "", "STR_TRYAGAIN_INFO");
			AddControl("button", "btnHome", "", "");
			AddControl("button", "btnRetry", "", "");
			
			GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
			// Every tagged object is deactivated, including the "tryagain" one after its position
			// and scale have been copied onto the spawned model.
			for (int i = players.Length - 1; i >= 0; i--) {
				if (players[i].name == "tryagain") {
					m_character = Obnotia.Core.SApplication.Instantiate(GameDemo.IsLeoUnlocked() ? "player/lru_players_models_ta" : "player/lru_players_models_ta_woleo", players[i].transform.position);
					m_character.transform.localScale = players[i].transform.localScale;
				}
				players[i].SetActive(false);
			}
		}
		
		protected override void OnInit() {
			// initialize in fade in mode
			SetVisible(false);
			
			// start transition from controlpad camera to character camera
			m_isInTransitionCamera = true;
			// Binds MainCamera and plays the entry camera while the screen stays hidden until
			// Update sees the animation stop.
			GuiManager.instance.SetCurrentSceneCamera("MainCamera");
			GuiManager.instance.PlaySceneCamera("enterlevel_lab_cam01", -1, 1);
		}
		
		public override void OnPressSkipScreen() {
			base.OnPressSkipScreen();
			
			OnClickControl(GetControl("btnRetry"));
		}
		
		protected override void OnOverControl(controls.GuiControl control) {		
			Game.AudioManager.instance.PlaySound("snd_lru_interface_over", 2);
		}
		
		protected override void OnClickControl(controls.GuiControl control) {
			base.OnClickControl(control);
			
			switch (control.name) {
				case "btnHome":
				 	Game.AudioManager.instance.PlaySound("snd_lru_interface_next", 2);
					SetState(Gui.GuiScreen.ST_TRANSITION_END);
					break;
			 	case "btnRetry":
			 		Game.AudioManager.instance.PlaySound("snd_lru_interface_resume", 2);
			 		SetState(Gui.GuiScreen.ST_TRANSITION_END);
					break;
			}
		}
		
		protected override void OnLastFrame() {
			// Any ending other than Home, including skip, which acts as Retry, replays the camera,
			// hides the screen and sets the flag that Update watches.
			if (m_lastControlClicked == "btnHome") {
				Gui.GuiManager.instance.LoadScene("SceneContent", GuiManager.SC_MAINMENU);
			} else {
				GuiManager.instance.PlaySceneCamera("enterlevel_lab_cam01", 0.8f, 0);
				
				SetVisible(false);
				m_isInTransitionCamera = true;
			}
		}
		
		public override void Update(float dt) {
			switch (m_state) {
				// Clearing the flag here keeps the ST_END case from loading a level off the entry
				// camera.
				case ST_INIT:
					// camera is not playing
					if (!GuiManager.instance.sceneCamera.animation.isPlaying) {
						SetVisible(true);
						// no longer in scene 3d camera
						m_isInTransitionCamera = false;
						SetState(ST_TRANSITION_INIT);
					}
					break;
				case ST_END:
					if (m_isInTransitionCamera && !GuiManager.instance.sceneCamera.animation.isPlaying) {
						m_isInTransitionCamera = false;
						// Level scene names count from 1, so indexLevel 0 loads "Labrats_Lv1".
						GuiManager.instance.LoadScene("Labrats_Lv" + (GameDemo.indexLevel + 1), GuiManager.SC_GAME);
					}
					break;
			}

			base.Update(dt);
		}
		
		public override void Free() {
			Obnotia.Core.SApplication.DestroyAndNull(ref m_character);
			
			base.Free();
		}
	}
}
