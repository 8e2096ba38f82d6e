using UnityEngine;
using Obnotia.Core;
using Obnotia.Game;

namespace Game
{
	/// <summary>
	/// Obstacle that hits the player once when touched. It stops checking after a hit or after the
	/// player passes it.
	/// </summary>
	public class BonusBlock : BonusObject
	{	
		protected bool                  m_actionEnabled;
		
		/// <summary>
        /// Initializes a new instance of the <see cref="BonusBlock"/> class.
        /// </summary>
        /// <param name="game">
        /// Game.
        /// </param>
        /// <param name="level">
        /// Level.
        /// </param>
        /// <param name="x">
        /// X.
        /// </param>
        /// <param name="y">
        /// Y.
        /// </param>
        /// <param name="z">
        /// Z.
        /// </param>
        /// <param name="data">
        /// Data.
        /// </param>
		public BonusBlock( GameDemo game, LevelBonus level, float x, float y, float z, BonusObjectData data ) : base( game, level, x, y, z, data )
		{
			m_actionEnabled = true;
		}

        /// <summary>
        /// Method to update the block behavior
        /// </summary>
        /// <param name="dt">Delta time</param>
		public override void Update ( float dt )
		{
			switch( m_state )
			{
                case ST_FAR:
                    // Becomes active once the depth gap to the player's front edge is within
                    // NEAR_PLAYER_DEPTH.
                    if ( m_boundsBodyDepth.y - m_player.boundsBodyDepth.yMax <= GameDemo.NEAR_PLAYER_DEPTH )
                    {
                        m_state = ST_ON;
                    }
                    break;

                case ST_ON:
                    if ( m_player.HitTestBaseCollision( this ) )
                    {
                        this.m_player.OnHitBlock(this, m_data.value);
                        m_state = ST_OFF;
                    }
                    else if ( m_player.z > z )
                    {
                        m_state = ST_OFF;
                    }
                    break;
            }
            base.Update( dt );
        }
    }
}
