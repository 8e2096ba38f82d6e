/*
 * Shows the final screen after the game is completed. The constructor registers its text and
 * button controls and checks whether any trophy state differs from what was last stored under
 * GuiEndLevel.KEY_TROPHY_STATE. That result picks one of two info-text and support-clip layouts,
 * and the submit controls appear only when there is a difference. The constructor also deactivates
 * every Player-tagged object and spawns a new model in place of the one named "win".
 * m_currentTrophiesState is filled once in the constructor and written to storage when Submit is
 * clicked. Once the camera stops, Update reveals the screen; Home or skip ends the transition and
 * OnLastFrame loads the main menu scene.
 */
using pumpkin.display;

using Obnotia.Core;

using UnityEngine;


namespace Gui
{
internal class GuiEndGame : GuiScreen
{
	private GameObject	m_character = null;
	protected int[]		m_currentTrophiesState;


	public GuiEndGame( string nameClip ) : base( nameClip )
	{
		Game.AudioManager.instance.PlaySound( "lru_mus_endlevel_game" );
        AddControl("text", "mcTextTitle", "", "STR_ENDGAME_TITLE");
		AddControl("text", "mcTextInfo1", "", "STR_EMPTY");
        AddControl("text", "mcTextInfo2", "", "STR_EMPTY");
		AddControl("text", "mcLblSubmit", "", "STR_ENDLVL_SUBMIT");
        AddControl("button", "btnHome", "", "");
		AddControl("button", "btnSubmit", "", "");
		
		// Sized to TOTAL_ACHIEVEMENTS but filled only when wsRegisterEnabled is set; otherwise it
		// stays all zeros and Submit stays hidden.
		m_currentTrophiesState = new int[Game.Achievements.TOTAL_ACHIEVEMENTS];
		int trophyState = 0;

		bool enableSubmit = Game.GameDemo.wsRegisterEnabled;
		if( enableSubmit )
		{
			enableSubmit = false;

			Game.Achievements.instance.GetCurrentState( ref m_currentTrophiesState );

			// Only indices 4 down to 0 are compared, so the array needs at least five entries. Any
			// single mismatch enables Submit; for example, stored 2 against current 3 turns it on.
			for( int i = 4; i >= 0; --i )
			{
				// A key that was never saved reads as 0, so any nonzero current state counts as
				// changed.
				trophyState = Obnotia.Modules.SStorage.LoadInt( GuiEndLevel.KEY_TROPHY_STATE + i, 0 );

				if( m_currentTrophiesState[i] != trophyState )
				{
					enableSubmit = true;
				}
			}
		}

		controls.GuiText mcTextInfo = null;
		// With Submit offered, the text goes in mcTextInfo2 and mcSupport1 is hidden. Otherwise
		// the text goes in mcTextInfo1, mcSupport2 is hidden and both submit controls are removed
		// from view.
		if( enableSubmit )
		{
			mcTextInfo = GetControl<controls.GuiText>( "mcTextInfo2" );
			GetChild<MovieClip>("mcSupport1").visible = false;
		}
		else
		{
			mcTextInfo = GetControl<controls.GuiText>( "mcTextInfo1" );
			GetChild<MovieClip>("mcSupport2").visible = false;
			GetControl("btnSubmit").visible = false;
			GetControl("mcLblSubmit").visible = false;
		}

		// A REG_END_GAME register of exactly 1 gets INFO_1; a missing register reads as -1 and
		// falls to the trophy check.
		if( Game.Stats.instance.GetRegister( Game.Stats.REG_END_GAME, -1 ) == 1 )
		{
			mcTextInfo.SetText( "STR_ENDGAME_INFO_1", "", false );
		}
		else
		{
			bool	allTrophies = true;
			// The loop stops at the first level with fewer than 3 earned achievements, so INFO_3
			// needs all five levels at 3 or more.
			for( int i = 4; i >= 0 && allTrophies; --i )
				allTrophies = ( Game.Achievements.instance.GetLevelAchievementEarned( i ) >= 3 );

			mcTextInfo.SetText( (allTrophies) ? "STR_ENDGAME_INFO_3" : "STR_ENDGAME_INFO_2", "", false );
		}

		// Every Player-tagged object is deactivated. Those named "win" are first replaced by a
		// freshly instantiated model at the same position and scale, and the model is chosen by
		// IsLeoUnlocked.
		GameObject[]	players = GameObject.FindGameObjectsWithTag( "Player" );
		for( int i = players.Length - 1; i >= 0; --i )
		{
			if( players[i].name == "win" )
			{
				m_character = SApplication.Instantiate( (Game.GameDemo.IsLeoUnlocked() ? "player/lru_players_models_w" : "player/lru_players_models_w_woleo"), players[i].transform.position );
				m_character.transform.localScale = players[i].transform.localScale;
			}


			players[i].SetActive( false );
		}
	}


	protected override void OnInit()
	{
		// With no scene camera yet, it starts from the entrance animation; otherwise it plays
		// "youwin_lab_cam01" directly with the extra arguments.
		if( GuiManager.instance.sceneCamera == null )
		{
			GuiManager.instance.SetCurrentSceneCamera( "MainCamera" );
			GuiManager.instance.PlaySceneCamera( "enterlevel_lab_cam01" );
		}
		else
		{
			GuiManager.instance.PlaySceneCamera( "youwin_lab_cam01", 0.8f, 0.0f );
		}

		SetVisible( false );
	}


	public override void OnPressSkipScreen()
	{
		base.OnPressSkipScreen();

		// Skipping behaves like clicking Home.
		OnClickControl( GetControl( "btnHome" ) );
	}


	protected override void OnOverControl( controls.GuiControl control )
	{
		Game.AudioManager.instance.PlaySound( "snd_lru_interface_over" );
	}


	protected override void OnClickControl( controls.GuiControl control )
	{
		Game.AudioManager.instance.PlaySound( "snd_lru_interface_next" );

		if( control.name == "btnSubmit" )
		{
			// Every entry is saved, so the next comparison here or in GuiEndLevel sees no change
			// until achievements differ again.
			for( int i = m_currentTrophiesState.Length - 1; i >= 0; --i )
			{
				Obnotia.Modules.SStorage.SaveInt( GuiEndLevel.KEY_TROPHY_STATE + i, m_currentTrophiesState[i] );
			}

            AddPopup(typeof(GuiPopupSubmitted), "Swf/lru_combatsim_gui.swf:mcGuiPopupsSubmitTrophies" );

			GetControl("btnSubmit").visible = false;
			GetControl("mcLblSubmit").visible = false;
			
			// Moves the info text from mcTextInfo2 to mcTextInfo1 and swaps the supports, so the
			// screen ends up in the no-submit layout.
			GetControl<controls.GuiText>( "mcTextInfo1" ).SetText( GetControl<controls.GuiText>( "mcTextInfo2" ).GetTextId(), "", false );
			GetChild<MovieClip>("mcSupport1").visible = true;
			GetControl<controls.GuiText>( "mcTextInfo2" ).SetText( "STR_EMPTY", "", false );
			GetChild<MovieClip>("mcSupport2").visible = false;
		}
		else
		{
			// Any other control, such as Home, ends the screen; OnLastFrame then loads the main
			// menu scene.
			SetState( ST_TRANSITION_END );
		}
	}


	protected override void OnLastFrame()
	{
		GuiManager.instance.LoadScene( "SceneContent", GuiManager.SC_MAINMENU );
	}

	
	public override void Update( float dt )
	{
		// Unlike GuiEndLevel, this reveals the screen as soon as any camera animation has stopped.
		if( m_state == ST_INIT && !GuiManager.instance.sceneCamera.animation.isPlaying )
		{
			SetVisible( true );
			SetState( ST_TRANSITION_INIT );
		}

		base.Update( dt );
	}


	public override void Free()
	{
		// Destroys the spawned model so it does not outlive the screen.
		SApplication.DestroyAndNull( ref m_character );

		m_currentTrophiesState = null;
		base.Free();
	}
}
}
