/*
 * Runs an intro of five cut-scene panels on one image clip. The screen stays hidden in ST_INIT
 * until the scene camera animation stops, then shows itself and starts panel 1. Each
 * GuiCutScenePanel plays to its main frame and calls back here to set the description text. Next
 * lets the panel play to its end frame, whose callback starts the following panel or, after the
 * last one, ends the screen. The skip button ends the screen at once, and its last frame opens the
 * character selection screen; m_currentScenePanel is 1-based, with 0 meaning no panel has started.
 */
using Obnotia;
using Game;
using Gui.controls;
using pumpkin.display;
using pumpkin.events;
using UnityEngine;

namespace Gui
{
	public class GuiCutScene : GuiScreen
	{
		protected int m_currentScenePanel;
		protected GuiCutScenePanel[] m_cutScenePanels;
		
        protected pumpkin.display.Sprite m_externalLogo;

		/// <summary>
		/// The base constructor has already run OnInit by this point, before any of these controls
		/// or panels exist.
		/// </summary>
		public GuiCutScene(string nameClip): base(nameClip)
		{
			AddControl( "text"  , "mcTextDescription", ""  , "STR_CS_INFO_1" );
			AddControl( "button", "mcBtnBack"        , ""  , "" );
			AddControl( "button", "mcBtnNext"        , ""  , "" );
			AddControl( "button", "btnSkip"          , ""  , "" );
			
			InitializePanels();


            m_externalLogo = null;
            // The logo is optional: if the loader has no texture for this key, nothing is added
            // and Free skips the removal.
            UnityEngine.Texture2D txData = GuiManager.instance.loaderManager.GetTextureData("zentero_logo");
            if (txData != null)
            {
                m_externalLogo = new pumpkin.display.Sprite();
                m_externalLogo.graphics.drawRectUV(txData, new Rect(0, 0, 1, 1), new Rect(0, 0, txData.width, txData.height));

                // Add to movie clip
                this.GetChild<MovieClip>("mcZenteroLogo").addChild(m_externalLogo);
            }
		}
		
		protected virtual void InitializePanels()
		{
			var cutSceneImage = this.GetChild<MovieClip>("mcGuiCutsceneImages");
			// All panels share one clip and get init, main and end frames; a panel whose three
			// frames match, such as (1,1,1), never plays and reports its main frame on its first
			// update.
			m_cutScenePanels = new GuiCutScenePanel[5];
			m_cutScenePanels[0] = new GuiCutScenePanel(cutSceneImage, 1, 1, 1,
				OnMainFrameScenePanel, OnEndFrameScenePanel );
			m_cutScenePanels[1] = new GuiCutScenePanel(cutSceneImage, 2, 2, 2,
				OnMainFrameScenePanel, OnEndFrameScenePanel );
			m_cutScenePanels[2] = new GuiCutScenePanel(cutSceneImage, 3, 17, 31,
				OnMainFrameScenePanel, OnEndFrameScenePanel );
			m_cutScenePanels[3] = new GuiCutScenePanel(cutSceneImage, 32, 32, 32,
				OnMainFrameScenePanel, OnEndFrameScenePanel );
			m_cutScenePanels[4] = new GuiCutScenePanel(cutSceneImage, 33, 47, 61,
				OnMainFrameScenePanel, OnEndFrameScenePanel );
			
			// initialize:
			m_currentScenePanel = 0;
			// Added here rather than in the constructor, so an override of InitializePanels
			// decides whether this text exists; SetCutScene checks for it before use.
			AddControl( "text"  , "mcTextDescriptionScreen", ""  , "STR_EMPTY" );
		}
		
		protected void SetCutScene(int id)
		{
			// Ids run from 1 to the panel count; anything else, including 0, is ignored.
			if (id <= 0  ||  id > m_cutScenePanels.Length) return;
			
			m_currentScenePanel = id;
			// Start moves the panel to its init frame; its main-frame callback later fills in the
			// description cleared below.
			m_cutScenePanels[m_currentScenePanel-1].Start();
			GetControl("mcBtnBack").visible = (id>1);
			this.GetControl<GuiText>("mcTextDescription").SetText( "STR_EMPTY", "", false );
			if (m_controls.ContainsKey("mcTextDescriptionScreen"))
				this.GetControl<GuiText>("mcTextDescriptionScreen").SetText( "STR_EMPTY", "" );
        }

        //! Super-impose for concrete classes
        protected override void OnInit()
        {
            AudioManager.instance.PlaySound("lru_mus_menu_loop", 2);
            
            GuiManager.instance.SetCurrentSceneCamera("MainCamera");
            GuiManager.instance.PlaySceneCamera("opening_lab_cam01", 0.6f, 0f);
            // initialize:
            SetVisible(false);
        }


        //! Super-impose. Call when a key is pressed
        public override void OnPressSkipScreen()
		{
			// An empty name means nothing has been clicked yet, so the first skip press restarts
			// panel 1 and records a name, after which the info text appears in full rather than
			// progressively; later presses act like Next.
			if (m_lastControlClicked.Length == 0)
			{
				m_lastControlClicked = "keyskip";
				SetCutScene(1);
			}
			else
			{
				OnClickControl( GetControl("mcBtnNext") );
			}
		}

		protected override void OnOverControl (GuiControl control)
		{
            AudioManager.instance.PlaySound("snd_lru_interface_over", 2);
		}

        protected override void OnClickControl(GuiControl control)
		{
			base.OnClickControl (control);

			switch( control.name )
			{
			case "mcBtnNext":
				// Next and Back act only while the current panel rests on its main frame, so
				// clicks during a panel transition are dropped.
				if (m_cutScenePanels[m_currentScenePanel-1].state == GuiCutScenePanel.ST_MAINFRAME)
				{
                    AudioManager.instance.PlaySound("snd_lru_interface_next", 2);
					// Continue plays the panel to its end frame, and OnEndFrameScenePanel then
					// moves on.
					m_cutScenePanels[m_currentScenePanel-1].Continue();
				}
				break;
			case "mcBtnBack":
				if (m_cutScenePanels[m_currentScenePanel-1].state == GuiCutScenePanel.ST_MAINFRAME)
				{
                    AudioManager.instance.PlaySound("snd_lru_interface_prev", 2);
					if (m_currentScenePanel > 1) SetCutScene(m_currentScenePanel-1);
				}
				break;
			case "btnSkip":
                AudioManager.instance.PlaySound("snd_lru_interface_next", 2);
                // Ends the whole screen from any panel; OnLastFrame runs once the screen clip
                // reaches its last frame.
                SetState( ST_TRANSITION_END );
				break;
			}
		}
		
		// Super-impose. Call when last frame
		protected override void OnLastFrame()
		{
			GuiManager.instance.GotoScreen(GuiManager.SC_SELECTCHARACTER);
		}
		
		protected virtual void OnMainFrameScenePanel(GuiCutScenePanel scenePanel)
		{
			// Set text description screen
			if (m_cutScenePanels[m_currentScenePanel-1] == scenePanel)
			{
				// Use std out for screen
				if (m_currentScenePanel == 1)
				{
					if (m_lastControlClicked.Length == 0)
						this.GetControl<GuiText>("mcTextDescriptionScreen").SetTextProgressively( "STR_CS_INFOSCREEN", "", 30.0f, 30.0f );
					else
						this.GetControl<GuiText>("mcTextDescriptionScreen").SetText( "STR_CS_INFOSCREEN", "", true );
				}
				else
				{
					this.GetControl<GuiText>("mcTextDescriptionScreen").SetText( "STR_EMPTY", "" );
				}
				
				// Panel description
				this.GetControl<GuiText>("mcTextDescription").SetText( "STR_CS_INFO_"+m_currentScenePanel, "" );
			}
		}
		
		protected virtual void OnEndFrameScenePanel(GuiCutScenePanel scenePanel)
		{
			if (m_cutScenePanels[m_currentScenePanel-1] == scenePanel)
			{
				// After the fifth panel the screen plays its closing transition instead of
				// starting another panel.
				if (m_currentScenePanel == m_cutScenePanels.Length)
					SetState( ST_TRANSITION_END );
				else
					SetCutScene(m_currentScenePanel+1);
			}
		}
		
		public override void Update(float dt)
		{
			switch( m_state )
			{
			case ST_INIT:
                // Because this OnInit does not move the state on, the screen waits here until the
                // opening camera animation stops.
                if (!GuiManager.instance.sceneCamera.animation.isPlaying)
                {
                    SetVisible(true);
                    SetState(ST_TRANSITION_INIT);
                    SetCutScene(1);
                }
				break;
			case ST_MAINFRAME:
				// Panel update
				if (m_currentScenePanel > 0)
					m_cutScenePanels[m_currentScenePanel-1].Update(dt);
				break;
			}

			base.Update (dt);
		}
		
		public override void Free()
		{
			// Panels are freed before base.Free drops the clip and controls.
			for( int i=m_cutScenePanels.Length-1 ; i>=0 ; i-- )
			{
				m_cutScenePanels[i].Free();
				m_cutScenePanels[i] = null;
			}
			m_cutScenePanels = null;


            if (m_externalLogo != null)
            {
                this.GetChild<MovieClip>("mcZenteroLogo").removeChild(m_externalLogo);
                m_externalLogo = null;
            }
			
			base.Free();
		}
	}
}
