/*
 * Waits for a streamed scene to become loadable, drawing progress on the "mcBarLoading" clip, and
 * then hands the scene off to GuiManager. The scene and screen come from the static fields, which
 * must be set before this screen is built. Progress is measured from the amount already streamed
 * when the screen was built.
 */
using UnityEngine;


namespace Gui
{
internal class GuiLoader : GuiScreen 
{
	static public string	sceneToLoad = "";
	static public int		screenToLoad = 0;
	

	protected bool			m_streamingInProgress;
	protected pumpkin.display.MovieClip	m_progressBar;
	protected int			m_percentLoaded;
	private float			m_initStreamLoaded;
	
	public GuiLoader( string nameClip ) : base( nameClip )
	{
		m_percentLoaded = 0;
		m_progressBar = GetChild<pumpkin.display.MovieClip>("mcBarLoading");
		m_progressBar.gotoAndStop( 1 );
		
		// This baseline makes the bar start at 0 even when part of the scene was already streamed.
		m_initStreamLoaded = Application.GetStreamProgressForLevel( sceneToLoad );
		
		m_streamingInProgress = true;		
	}
	
	
	public override void Update( float dt )
	{
		base.Update( dt );

		// After the hand-off, Update stops checking.
		if( !m_streamingInProgress )
			return;
		

		if( Application.CanStreamedLevelBeLoaded( sceneToLoad ) )
		{
			m_progressBar.gotoAndStop( 100 );

			m_streamingInProgress = false;
			string		nextScene = sceneToLoad;
			int			nextScreen = screenToLoad;
			
			// The statics are cleared before LoadScene, and the values go in from local copies.
			sceneToLoad = "";
			screenToLoad = 0;
			
			GuiManager.instance.LoadScene( nextScene, nextScreen );
		}
		else
		{
			// The streamed share is rescaled to the part left at start. For example, with 0.2 at
			// start and 0.6 now, 100 * 0.4 / 0.8 = 50, so the bar shows frame 50.
			m_percentLoaded = (int)(100.0f * (Application.GetStreamProgressForLevel( sceneToLoad ) - m_initStreamLoaded) / (1.0f - m_initStreamLoaded));
			m_progressBar.gotoAndStop( m_percentLoaded );
		}
	}
}
}
