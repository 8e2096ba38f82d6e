/*
 * Shows the results at the end of a level. The constructor fills in enemy, bonus and total scores,
 * picks the character clip by player id, and offers trophy submission only when current
 * achievement state differs from the values stored under KEY_TROPHY_STATE. It also attaches an
 * external logo sprite when the loader holds its texture. OnInit hides the screen and plays the
 * entrance camera; Update chains to "youwin_lab_cam01" and reveals the screen once that animation
 * ends. Next and Home both end the transition, and OnLastFrame uses the last clicked control to
 * choose the next screen. Free detaches the logo.
 */
using pumpkin.display;

using UnityEngine;


namespace Gui
{
internal class GuiEndLevel : GuiScreen
{
	/// <summary>
	/// The prefix gets a trophy index appended; for example, index 2 gives "ENDLVL_TROPHY_2".
	/// GuiEndGame reads and writes the same keys.
	/// </summary>
	public const string	KEY_TROPHY_STATE = "ENDLVL_TROPHY_";

	protected pumpkin.display.Sprite	m_externalLogo;
	protected int[]		m_currentTrophiesState;


	public GuiEndLevel( string nameClip ) : base( nameClip )
	{
		Game.AudioManager.instance.PlaySound( "lru_mus_endlevel_game" );
		SetMainFrame( 15 );
		AddControl("text", "mcTextTitle", "", "STR_ENDLVL_TITLE");
		AddControl("text", "mcTxtEnemies_label", "", "STR_ENDLVL_ENEMIES");
		AddControl("text", "mcTxtEnemies_value", "", "STR_EMPTY");
		AddControl("text", "mcTextBonus_label", "", "STR_ENDLVL_BONUS");
		AddControl("text", "mcTextBonus_value", "", "STR_EMPTY");
		AddControl("text", "mcTextScore_label", "", "STR_ENDLVL_TOTALSCORE");
		AddControl("text", "mcTextScore_value", "", "STR_EMPTY");
		AddControl("text", "mcLblSubmit", "", "STR_ENDLVL_SUBMIT");
		// The clip name uses idPlayer + 1; for example, idPlayer 0 gives
		// "gui_screens_endlevel_character01".
		AddControl("clip", "mcCharacter", "gui_screens_endlevel_character0" + (Game.GameDemo.idPlayer + 1), "" );
		AddControl("button", "btnNext", "", "");
		AddControl("button", "btnSubmit", "", "");
		AddControl("button", "btnHome", "", "");
		
		string	enemiesPoints = Game.GameDemo.scoreEnemies.ToString();
		string	bonusPoints = Game.GameDemo.scoreBonus.ToString();
		// The total is the sum of both scores; for example, 1200 enemies plus 300 bonus shows
		// "1500".
		string	totalPoints = ( Game.GameDemo.scoreEnemies + Game.GameDemo.scoreBonus).ToString();
		
		// Each number goes in as the second argument next to the "STR_EMPTY" id.
		GetControl<controls.GuiText>( "mcTxtEnemies_value" ).SetText( "STR_EMPTY", enemiesPoints );
		GetControl<controls.GuiText>( "mcTextScore_value" ).SetText( "STR_EMPTY", totalPoints );
		GetControl<controls.GuiText>( "mcTextBonus_value" ).SetText( "STR_EMPTY", bonusPoints );
		
		m_currentTrophiesState = new int[Game.Achievements.TOTAL_ACHIEVEMENTS];

		int trophyState = 0;
		// Same rule as GuiEndGame: indices 4 to 0 are compared with stored values that default to
		// 0, and any difference shows Submit.
		bool enableSubmit = Game.GameDemo.wsRegisterEnabled;
		if( enableSubmit )
		{
			enableSubmit = false;

			Game.Achievements.instance.GetCurrentState( ref m_currentTrophiesState );

			for( int i = 4; i >= 0; --i )
			{
				trophyState = Obnotia.Modules.SStorage.LoadInt( KEY_TROPHY_STATE + i, 0 );

				if( m_currentTrophiesState[i] != trophyState )
				{
					enableSubmit = true;
				}
			}
		}

		if( !enableSubmit )
		{
			GetControl("btnSubmit").visible = false;
			GetControl("mcLblSubmit").visible = false;
		}

		m_externalLogo = null;
		
		// The logo is added only if the texture is loaded. It draws the full UV range at the
		// texture's own pixel size inside "mcDavenportLogo".
		Texture2D	texLogo = GuiManager.instance.loaderManager.GetTextureData( "davenport_logo" );
		if( texLogo != null )
		{
			m_externalLogo = new pumpkin.display.Sprite();
			m_externalLogo.graphics.drawRectUV( texLogo, new Rect( 0.0f, 0.0f, 1.0f, 1.0f ), new Rect( 0.0f, 0.0f, texLogo.width, texLogo.height ) );
			GetChild<MovieClip>("mcDavenportLogo").addChild( m_externalLogo );
		}
	}

	
	protected override void OnInit()
	{
		SetVisible( false );

		GuiManager.instance.SetCurrentSceneCamera( "MainCamera" );
		// Hidden first, so the results appear only after both camera animations have played.
		GuiManager.instance.PlaySceneCamera( "enterlevel_lab_cam01", -0.8f );
	}


	public override void OnPressSkipScreen()
	{
		base.OnPressSkipScreen();

		OnClickControl( GetControl( "btnNext" ) );
	}


	protected override void OnOverControl( controls.GuiControl control )
	{
		Game.AudioManager.instance.PlaySound( "snd_lru_interface_over" );
	}


	protected override void OnClickControl( controls.GuiControl control )
	{
		// The base handling runs before the switch.
		base.OnClickControl( control );

		// Next and Home do the same thing here; OnLastFrame later reads m_lastControlClicked to
		// pick the destination.
		switch( control.name )
		{
		case "btnNext":
		case "btnHome":
			Game.AudioManager.instance.PlaySound( "snd_lru_interface_next" );
			SetState( ST_TRANSITION_END );
			break;

		case "btnSubmit":
			Game.AudioManager.instance.PlaySound( "snd_lru_interface_next" );

			// Saves every entry, so Submit stays off on later screens until the state changes
			// again.
			for( int i = m_currentTrophiesState.Length - 1; i >= 0; --i )
			{
				Obnotia.Modules.SStorage.SaveInt( KEY_TROPHY_STATE + i, m_currentTrophiesState[i] );
			}
			
            AddPopup(typeof(GuiPopupSubmitted), "Swf/lru_combatsim_gui.swf:mcGuiPopupsSubmitTrophies" );
			
			GetControl("btnSubmit").visible = false;
			GetControl("mcLblSubmit").visible = false;
			break;
		}
	}


	protected override void OnLastFrame()
	{
		// Next leads to character select and Home to the upgrade screen; any other last control
		// leaves this method with no navigation.
		if( m_lastControlClicked == "btnNext" )
		{
			GuiManager.instance.GotoScreen( GuiManager.SC_SELECTCHARACTER );
		}
		else if( m_lastControlClicked == "btnHome" )
		{
			GuiManager.instance.GotoScreen( GuiManager.SC_UPGRADE );
		}
	}

	
	public override void Update( float dt )
	{
		// This is a two-stage wait: the entrance animation is followed by "youwin_lab_cam01", and
		// only when that one stops does the screen appear and start ST_TRANSITION_INIT.
		if( m_state == ST_INIT && !GuiManager.instance.sceneCamera.animation.isPlaying)
		{
			if( GuiManager.instance.sceneCameraAnimation == "enterlevel_lab_cam01" )
			{
				GuiManager.instance.PlaySceneCamera( "youwin_lab_cam01", -0.8f );
			}
			else if( GuiManager.instance.sceneCameraAnimation == "youwin_lab_cam01" )
			{
				SetVisible( true );
				SetState( ST_TRANSITION_INIT );
			}
		}

		base.Update( dt );
	}


	public override void Free()
	{
		m_currentTrophiesState = null;
		// Removes the sprite from the same child clip it was added to, only if it was created.
		if( m_externalLogo != null )
		{
			GetChild<MovieClip>("mcDavenportLogo").removeChild( m_externalLogo );
			m_externalLogo = null;
		}

		base.Free();
	}
}
}
