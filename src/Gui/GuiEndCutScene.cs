/*
 * Plays the end-of-game cutscene as a sequence of eight image panels taken from the
 * "mcGuiCutsceneImages" clip. Each panel reports its main frame to OnMainFrameScenePanel, which
 * shows a description string keyed by panel number. On init it plays the end music, selects the
 * main camera and starts the "enterlevel_lab_cam01" animation while the screen is hidden. Update
 * chains to "youwin_lab_cam01" once that animation stops while still in ST_INIT. Skipping acts
 * like a click on "mcBtnNext", and the last frame moves on to the end-game screen.
 */
namespace Gui
{
internal class GuiEndCutScene : GuiCutScene
{
	public GuiEndCutScene( string nameClip ) : base( nameClip )
	{
	}


	protected override void InitializePanels()
	{
		// Refererncias a los cuadros
		pumpkin.display.MovieClip mcImages = GetChild<pumpkin.display.MovieClip>("mcGuiCutsceneImages");

		// Each panel gets its 1-based position in all three numeric arguments, and all eight share
		// the same two frame callbacks.
		m_cutScenePanels = new GuiCutScenePanel[8];

		m_cutScenePanels[ 0 ] = new GuiCutScenePanel( mcImages, 1, 1, 1, OnMainFrameScenePanel, OnEndFrameScenePanel );
		m_cutScenePanels[ 1 ] = new GuiCutScenePanel( mcImages, 2, 2, 2, OnMainFrameScenePanel, OnEndFrameScenePanel );
		m_cutScenePanels[ 2 ] = new GuiCutScenePanel( mcImages, 3, 3, 3, OnMainFrameScenePanel, OnEndFrameScenePanel );
		m_cutScenePanels[ 3 ] = new GuiCutScenePanel( mcImages, 4, 4, 4, OnMainFrameScenePanel, OnEndFrameScenePanel );
		m_cutScenePanels[ 4 ] = new GuiCutScenePanel( mcImages, 5, 5, 5, OnMainFrameScenePanel, OnEndFrameScenePanel );
		m_cutScenePanels[ 5 ] = new GuiCutScenePanel( mcImages, 6, 6, 6, OnMainFrameScenePanel, OnEndFrameScenePanel );
		m_cutScenePanels[ 6 ] = new GuiCutScenePanel( mcImages, 7, 7, 7, OnMainFrameScenePanel, OnEndFrameScenePanel );
		m_cutScenePanels[ 7 ] = new GuiCutScenePanel( mcImages, 8, 8, 8, OnMainFrameScenePanel, OnEndFrameScenePanel );

		// Index 0 is the first panel; the base cutscene logic reads this index.
		m_currentScenePanel = 0;
	}


	public override void OnPressSkipScreen()
	{
		// Skipping goes through the same click handling as the "mcBtnNext" button, so both take
		// one path.
		OnClickControl( GetControl( "mcBtnNext" ) );
	}


	protected override void OnInit()
	{
		Game.AudioManager.instance.PlaySound( "lru_mus_endlevel_game" );
		GuiManager.instance.SetCurrentSceneCamera( "MainCamera" );
		GuiManager.instance.PlaySceneCamera( "enterlevel_lab_cam01" );

		// The screen stays hidden here; only the camera animation is seen at first.
		SetVisible( false );
	}


	protected override void	OnMainFrameScenePanel( GuiCutScenePanel scenePanel )
	{
		// Only the panel at index m_currentScenePanel - 1 updates the text. For example, with
		// m_currentScenePanel at 3, only the panel at index 2 matches, and the key becomes
		// "STR_ENDCS_INFO_3".
		if( m_cutScenePanels[ m_currentScenePanel - 1 ] == scenePanel )
		{
			GetControl<controls.GuiText>( "mcTextDescription" ).SetText( "STR_ENDCS_INFO_" + m_currentScenePanel, "", false );
		}
	}


	protected override void OnLastFrame()
	{
		GuiManager.instance.GotoScreen( GuiManager.SC_ENDGAME );
	}


	public override void Update( float dt )
	{
		// Only acts while in ST_INIT and after the current camera animation has finished.
		if( m_state == ST_INIT && !GuiManager.instance.sceneCamera.animation.isPlaying )
		{
			// Only the entrance animation is followed by "youwin_lab_cam01"; when that second
			// animation ends, nothing more is started here.
			if( GuiManager.instance.sceneCameraAnimation == "enterlevel_lab_cam01" )
			{
				GuiManager.instance.PlaySceneCamera( "youwin_lab_cam01" );
			}
		}

		base.Update( dt );
	}

}
}
