/*
 * Owns a list of ClipEffect animations drawn on a default canvas. Add creates and registers one,
 * each Update advances the live ones and frees those that flagged themselves finished, and Free
 * releases them all.
 */
using System.Collections.Generic;
using pumpkin.display;

namespace Game
{
	public class ClipEffectManager
	{
		protected List<ClipEffect>	m_effects;
		protected MovieClip		    m_canvas;
		
		#region ClipEffectManager methods
		/// <summary>
        /// Initializes a new instance of the <see cref="ClipEffectManager"/> class.
        /// </summary>
        /// <param name="canvas">
        /// Canvas.
        /// </param>
		public ClipEffectManager( MovieClip canvas )
		{
			m_canvas = canvas;
			m_effects = new List<ClipEffect>();
		}
		
		public ClipEffect Add( string nameClip, float x = 0f, float y = 0f, MovieClip canvas = null, int loop = 1, ClipEffect.CallbackEffect onEndAnimation = null )
		{
			// A null canvas selects the one given to the constructor.
			if (canvas == null)
			{
				canvas = m_canvas;
			}
			
			ClipEffect efx = new ClipEffect( nameClip, x, y, canvas, loop );
			efx.onEndAnimation = onEndAnimation;
			m_effects.Add( efx );
            return efx;
		}
		
        /// <summary>
        /// Update all clips playing
        /// </summary>
        /// <param name="dt">Delta time</param>
		public void Update( float dt )
		{
			// Walking backwards keeps indexes valid when an entry is removed; a finished effect is
			// freed on the Update after it flagged itself.
			for (int i = m_effects.Count - 1; i >= 0; i--)
			{
				if ( m_effects[i].isAwaitingDelete )
				{
					m_effects[i].Free();
					m_effects.Remove( m_effects[i] );
				}
				else
				{
					m_effects[i].Update( dt );
				}
			}
		}
		
		public void Free()
		{
			for (int i = m_effects.Count - 1; i >= 0; i--)
			{
				m_effects[i].Free();
				m_effects[i] = null;
			}
			m_effects = null;
			m_canvas = null;
		}
		#endregion
	}
}
