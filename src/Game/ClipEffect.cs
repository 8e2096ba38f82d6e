using UnityEngine;
using pumpkin.display;
using pumpkin.swf;
using pumpkin.events;
using Gui;

namespace Game
{
	/// <summary>
	/// Flash-clip effect added to a canvas. It stops after m_loop passes, then fires onEndAnimation
	/// and marks itself for deletion.
	/// </summary>
	public class ClipEffect
	{
	    protected MovieClip 	m_clip;		// Animacion que controla el efecto
		protected MovieClip 	m_canvas;
		protected int 		m_loop;
		protected int 		m_repeat;
		
		public delegate void	CallbackEffect( ClipEffect efx );
		
		public bool 			isAwaitingDelete;
		public CallbackEffect 	onEndAnimation;

		public GuiScreen			gui;
		public int					weight;
		
		#region ClipEffect getters & setters
		public MovieClip clip
		{
			get { return m_clip; }
		}
		#endregion
		
		#region ClipEffect methods
		/// <summary>
        /// Initializes a new instance of the <see cref="ClipEffect"/> class.
        /// </summary>
        /// <param name="nameClip">
        /// Name clip.
        /// </param>
        /// <param name="x">
        /// X.
        /// </param>
        /// <param name="y">
        /// Y.
        /// </param>
        /// <param name="canvas">
        /// Canvas.
        /// </param>
        /// <param name="loop">
        /// Loop.
        /// </param>
		public ClipEffect( string nameClip, float x, float y, MovieClip canvas, int loop = 1 )
		{
			m_clip = new MovieClip (nameClip); 						// Creo el clip con el nombre del linkage
			m_clip.x = x;											// Apuntamos al punto X
			m_clip.y = y;											// Apuntamos al punto Y
			m_canvas = canvas;										// Donde se añadira el efecto
			m_canvas.addChild( m_clip );							// Añadimos a pantalla el efecto
			
			m_loop = loop;											// Cuantas veces se reproducira
			m_repeat = 0;											// Cuantas veces se ha repetido
			
			weight = 0;
		}
		
		/// <summary>
		/// Swaps the plain clip for one built by GuiScreen from the same swf and linkage. It runs
		/// at most once.
		/// </summary>
		public void InitGui()
		{
			if (gui != null)
			{
				return;
			}
			m_canvas.removeChild( m_clip );
			gui = new GuiScreen( m_clip.swfUri.swf + ":" + m_clip.swfUri.linkage );
			m_clip = gui.clip;
			m_canvas.addChild( m_clip );
		}
		
		public bool AddGuiControl( string typeControl, string idClip, string link, string textId = "" )
		{
			if (gui == null)
			{
				InitGui();
			}
			return gui.AddControl(typeControl, idClip, link, textId);
		}
		
		/// <summary>
        /// Method to update the clip animation
        /// </summary>
        /// <param name="dt">
        /// Delta time.
        /// </param>
		public void Update ( float dt )
		{
			if (m_clip == null)
			{
				return;
			}
			// Counts one pass each frame the clip sits on its last frame. A clip that holds that
			// frame for several updates counts several times.
			if ( m_clip.currentFrame == m_clip.totalFrames )
			{
				m_repeat++;
				
				// With the default loop of 1, the effect ends the first time the last frame is
				// reached.
				if ( m_repeat >= m_loop )
				{
					m_clip.stop();
					if (onEndAnimation != null)
					{
						onEndAnimation( this );
					}
					isAwaitingDelete = true;
				}
			}
		}
		
		/// <summary>
		/// Removes the clip from the canvas it was added to. Do not call it twice, because the
		/// canvas is null afterwards.
		/// </summary>
		public void Free()
		{
			if (gui != null)
			{
				gui.Free();
				gui = null;
			}
			onEndAnimation = null;
			m_canvas.removeChild( m_clip );
			m_canvas = null;
			m_clip = null;
		}
		#endregion
	}
}
