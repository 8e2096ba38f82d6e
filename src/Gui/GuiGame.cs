/*
 * Runs a game level as a screen. The constructor stacks three child canvases for game, effects and
 * HUD, builds the effect manager on the effects canvas and a GameDemo on the game and HUD
 * canvases. It then either shows the help popup on the first level or starts the level intro. The
 * static instance is set while the screen is alive. RemoveGame only sets flags; the next Update
 * asks GuiManager to load the scene once, and every later Update returns at once. Keyboard input
 * goes to the base screen first, then to cutscene skipping, then to the HUD. The game itself is
 * not updated while a popup is open.
 */
using pumpkin.display;

using UnityEngine;


namespace Gui
{
public class GuiGame : GuiScreen 
{
	/// <summary>
	/// Set in the constructor and cleared at the end of Free.
	/// </summary>
	static public GuiGame	instance = null;
	/// <summary>
	/// Reset to true after every construction, so clearing it before creating the screen suppresses
	/// the first-level help only once.
	/// </summary>
	static public bool		enableFirstHelp = true;


	protected Game.GameDemo			m_game = null;
	public Game.GameDemo game
	{
		get { return m_game; }
	}


	protected MovieClip				m_canvasGame = null;
	public MovieClip canvasGame
	{
		get { return m_canvasGame; }
	}


	protected MovieClip				m_canvasEffects = null;

	
	protected MovieClip				m_canvasHud = null;


	protected bool					m_deleteGame = false;
	protected bool					m_endTransition = false;
	protected int					m_nextScreen = -1;
	protected string				m_nextScene = "";
	

	protected Game.ClipEffectManager	m_effectManager = null;
	public Game.ClipEffectManager effectManager
	{
		get { return m_effectManager; }
	}


	public GuiGame( string nameClip, string nameClipHud, bool bonus = false ) : base( nameClip )
	{
		instance = this;

		m_endTransition = false;
		m_deleteGame = false;
		m_nextScreen = -1;
		m_nextScene = "";

		// The base skip key is cleared; Escape and Space are handled in HandleKeyboardEvents for
		// cutscene skipping instead.
		skipKeyCode = KeyCode.None;

		m_canvasGame = new MovieClip( nameClip );
		m_canvasEffects = new MovieClip( nameClip );
		m_canvasHud = new MovieClip( nameClip );

		clip.addChild( m_canvasGame );
		clip.addChild( m_canvasEffects );
		clip.addChild( m_canvasHud );

		m_effectManager = new Game.ClipEffectManager( m_canvasEffects );

		m_game = new Game.GameDemo( m_canvasGame, m_canvasHud, nameClipHud, bonus );

		// Help appears only on level index 0 with enableFirstHelp set; in that case the intro
		// cutscene is not started here.
		if( Game.GameDemo.indexLevel == 0 && enableFirstHelp )
		{
			AddPopup( typeof(GuiPopupHelp), "Swf/lru_combatsim_gui.swf:mcGuiScreensHelp" );
		}
		else
		{
			m_game.level.OnCutsceneIntroStart();
		}
		
		enableFirstHelp = true;
	}


	/// <summary>
	/// The load is deferred; Update carries it out on its next call.
	/// </summary>
	public void RemoveGame( string sceneName, int idScreen )
	{
		m_deleteGame = true;
		m_nextScreen = idScreen;
		m_nextScene = sceneName;
	}


	public void OnSelectCharacter()
	{
		// Does nothing while another popup is open. Input.ResetInputAxes clears the input axes so
		// keys held down do not carry into the popup.
		if( m_popup == null )
		{
			AddPopup( typeof(GuiPopupSelectCharacter), "Swf/lru_combatsim_gui.swf:mcGuiPopupsSelectCharacter" );
			Input.ResetInputAxes();
		}
	}


	public void OnPause( bool pause )
	{
		m_game.OnPause( pause );
	}


	
	public override bool HandleKeyboardEvents()
	{
		bool result = base.HandleKeyboardEvents();

		if( result )
			return( true );

		// Escape or Space skips only while a cutscene is running; otherwise the key falls through
		// to the HUD.
		if( Input.GetKeyDown( KeyCode.Escape ) || Input.GetKeyDown( KeyCode.Space ) )
		{
			if( m_game.level.isInCutScene )
			{
				m_game.level.SkipCutscene();
				result = true;
			}
		}
		
		if( !result && m_game != null )
			return( m_game.hud.HandleKeyboardEvents() );

		return( result );
	}


	public override void Update( float dt )
	{
		// After the load request, Update returns here and base.Update is no longer reached.
		if( m_endTransition )
		{
			return;
		}

		if( m_deleteGame )
		{
			m_deleteGame = false;
			m_endTransition = true;

			GuiManager.instance.LoadScene( m_nextScene, m_nextScreen );
		}
		else
		{
			// While a popup is open, the game is frozen but effects keep updating.
			if( m_popup == null )
			{
				m_game.Update( dt );
			}
			m_effectManager.Update( dt );
		}

		base.Update( dt );
	}

	
	public override void OnPreRender()
	{
		if( m_game != null)
			m_game.hud.OnPreRender();
	}


	public override void OnGUI()
	{
		if( m_game != null)
			m_game.hud.OnGUI();
	}


	public override void Free()
	{
		if( m_game != null )
		{
			m_game.Free();
			m_game = null;
		}
		// The effect manager is freed without a null check, unlike the game.
		m_effectManager.Free();
		m_effectManager = null;

		clip.removeChild( m_canvasGame );
		clip.removeChild( m_canvasEffects );
		clip.removeChild( m_canvasHud );
		m_canvasGame = null;
		m_canvasEffects = null;
		m_canvasHud = null;

		base.Free();

		// Cleared only after base.Free has run.
		instance = null;
	}
}
}
