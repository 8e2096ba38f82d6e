/*
 * Shows the level map screen and sends clicks to the game, character select, trophies or a quit
 * confirmation. Entering and leaving the screen is tied to scene camera animations. OnInit starts
 * or reverses a camera move and keeps the screen hidden until Update sees the opening animation
 * finish. Choosing a level plays two camera animations in turn before Update loads the level
 * scene. m_nextScreen carries the choice from OnClickControl to OnLastFrame, and
 * m_isInTransitionCamera marks that a camera move is in charge of the screen.
 */
using pumpkin.display;
using pumpkin.events;
using pumpkin.swf;
using pumpkin.text;
using Game;

namespace Gui
{
	class GuiMetamap : GuiScreen
	{
		/// <summary>
		/// Destination screen picked by a click; -1 until one is chosen.
		/// </summary>
		protected int m_nextScreen;
		protected bool m_isInTransitionCamera;
		protected Sprite m_externalLogo;

		// Constructor:
		public GuiMetamap(string nameClip) : base(nameClip)
		{			
			AddControl("text", "mcTextTitle", "", "STR_MAP_TITLE");
			AddControl("button", "btnBack", "", "");
			AddControl("button", "btnTrophies", "", "");
			AddControl("button", "btnHome", "", "");
			for (int i = 1; i <= GameDemo.TOTAL_LEVELS; i++)
			{
				AddControl("text", "mcTextArea" + i, "", "STR_MAP_NUM_" + i);
				AddControl("button", "btnLevel" + i, "", "");
				// Button i is enabled when i-1 is not above the stored max level reached, so with
				// the register at 1, levels 1 and 2 are enabled and level 3 is not.
				GetControl("btnLevel" + i).enabled = ((i - 1) <= Game.Stats.instance.GetRegister(Game.Stats.REG_MAX_LEVEL_REACHED));
			}

			// Load external logo davenport:
			m_externalLogo = null;
			UnityEngine.Texture2D logoDavenport = GuiManager.instance.loaderManager.GetTextureData("davenport_logo");
			// The logo sprite is built only when the texture loaded, so m_externalLogo stays null
			// otherwise and Free skips removing it.
			if (logoDavenport != null)
			{
				m_externalLogo = new Sprite();
				m_externalLogo.graphics.drawRectUV(logoDavenport, new UnityEngine.Rect(0.0f, 0.0f, 1.0f, 1.0f), new UnityEngine.Rect(0.0f, 0.0f, logoDavenport.width, logoDavenport.height));
				GetChild<MovieClip>("mcDavenportLogo").addChild(m_externalLogo);
			}

			m_nextScreen = -1;
		}

		protected override void OnInit()
		{
			// Configure camera:
			if (GuiManager.instance.sceneCamera == null)
			{
				GuiManager.instance.SetCurrentSceneCamera("MainCamera");
				GuiManager.instance.PlaySceneCamera("opening_lab_cam01", 0.8f);
			}
			else 
			{
				if (GuiManager.instance.sceneCameraAnimation == "upgrade_lab_cam01")
				{
					GuiManager.instance.PlaySceneCamera("upgrade_lab_cam01", -0.8f, 1);
				}
			}

			// This is checked again after the branch above, so the plain base init runs only when
			// there is still no scene camera after SetCurrentSceneCamera; otherwise the screen
			// stays hidden and Update moves it on once the camera stops.
			if (GuiManager.instance.sceneCamera == null)
			{
				m_isInTransitionCamera = false;
				base.OnInit();
			}
			else 
			{
				SetVisible(false);
				m_isInTransitionCamera = true;
			}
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
				case "btnLevel1":
				case "btnLevel2":
				case "btnLevel3":
					AudioManager.instance.PlaySound("snd_lru_interface_next");
                    m_nextScreen = GuiManager.SC_GAME;
					SetState(ST_TRANSITION_END);
					break;
				case "btnBack":
					AudioManager.instance.PlaySound("snd_lru_interface_next");
					m_nextScreen = GuiManager.SC_SELECTCHARACTER;
					SetState(ST_TRANSITION_END);
					break;
				case "btnTrophies":
					AudioManager.instance.PlaySound("snd_lru_interface_next");
					m_nextScreen = GuiManager.SC_TROPHIES;
					SetState(ST_TRANSITION_END);
					break;
				case "btnHome":
					AudioManager.instance.PlaySound("snd_lru_interface_next");
					AddPopup(typeof(GuiPopupConfirm), "Swf/lru_combatsim_content.swf:mcGuiPopupConfirm");
					(m_popup as GuiPopupConfirm).SetTitle("STR_QUIT_TITLE");
					(m_popup as GuiPopupConfirm).callbackConfirm = OnQuit;
					break;
			}
		}

		protected void OnQuit()
		{
			m_nextScreen = GuiManager.SC_MAINMENU;
			SetState(ST_TRANSITION_END);
		}

		protected override void OnLastFrame()
		{
			if (m_nextScreen == GuiManager.SC_GAME)
            {
				// The level index comes from the last character of the clicked button name, so
				// "btnLevel3" gives 3 and indexLevel 2; only single-digit level numbers parse this
				// way.
				GameDemo.indexLevel = int.Parse(m_lastControlClicked.Substring(m_lastControlClicked.Length-1)) - 1;
				SetVisible(false);
				m_isInTransitionCamera = true;
				GuiManager.instance.PlaySceneCamera("youwin_lab_cam01", 0.8f);	
				AudioManager.instance.PlaySound("snd_lru_scenario_tube");
            }
			else if (m_nextScreen == GuiManager.SC_MAINMENU)
			{
				GuiManager.instance.LoadScene("SceneContent", m_nextScreen);
			}
			else
			{
				GuiManager.instance.GotoScreen(m_nextScreen);
			}
		}

		public override void Update (float dt)
		{
			switch (m_state)
			{
				case ST_INIT:
					// When the camera stops, a finished opening animation reveals the screen; any
					// other finished animation, such as the reversed upgrade move, is followed by
					// the opening animation, and this branch runs again when that one ends.
					if (!GuiManager.instance.sceneCamera.animation.isPlaying)
					{
						if (GuiManager.instance.sceneCameraAnimation == "opening_lab_cam01")
						{
							SetVisible(true);
							m_isInTransitionCamera = false;
							SetState(ST_TRANSITION_INIT);
						}
						else 
						{
							GuiManager.instance.PlaySceneCamera("opening_lab_cam01", 1.0f, 1.0f);
						}
					}
					break;

				case ST_END:
					if (m_isInTransitionCamera)
					{
						// While the win animation plays, wait; when it stops, the enter-level
						// animation starts, and the branch below loads the level scene once that
						// one stops too, e.g. indexLevel 2 loads "Labrats_Lv3".
						if (GuiManager.instance.sceneCameraAnimation == "youwin_lab_cam01")
						{
							if (!GuiManager.instance.sceneCamera.animation.isPlaying)
							{
								GuiManager.instance.PlaySceneCamera("enterlevel_lab_cam01", 0.8f);
							}
						}
						else if (!GuiManager.instance.sceneCamera.animation.isPlaying)
						{
							m_isInTransitionCamera = false;
							GuiManager.instance.LoadScene("Labrats_Lv" + (GameDemo.indexLevel+1), m_nextScreen);	
						}
					}
					break;
			}
			base.Update(dt);
		}

		public override void Free()
		{
			if (m_externalLogo != null)
			{
				// The sprite is detached from its holder clip before base.Free releases the
				// screen.
				GetChild<MovieClip>("mcDavenportLogo").removeChild(m_externalLogo);
				m_externalLogo = null;
			}
			base.Free();
		}
	}
}
