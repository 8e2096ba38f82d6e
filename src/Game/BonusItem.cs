using UnityEngine;
using Obnotia.Core;
using Obnotia.Game;

namespace Game
{
	/// <summary>
	/// Pickup whose type comes from its data name. Unknown names map to TYPE_UNKNOWN but are still
	/// offered to the player.
	/// </summary>
	internal class BonusItem : BonusObject
	{
		// tipos de items
		public const int	TYPE_UNKNOWN     		= 0;
		public const int	TYPE_HEALTH        	    = 1;
		public const int	TYPE_EXPERIENCE        	= 2;
		protected int		m_typeItem;
		
		/// <summary>
        /// Initializes a new instance of the <see cref="BonusItem"/> class.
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
		public BonusItem( GameDemo game, LevelBonus level, float x, float y, float z, BonusObjectData data ) : base( game, level, x, y, z, data )
		{
			switch( m_data.name )
			{
				case "health":
				m_typeItem = TYPE_HEALTH;
				break;
			
				case "xp":
				m_typeItem = TYPE_EXPERIENCE;
				break;
				
				default:
				m_typeItem = TYPE_UNKNOWN;
				break;
			}
		}
		
        /// <summary>
        /// Method to update item behavior
        /// </summary>
        /// <param name="dt">Delta time</param>
		public override void Update( float dt )
		{
			switch( m_state )
			{
                case ST_FAR:
                    if ( m_boundsBodyDepth.y - m_player.boundsBodyDepth.yMax <= GameDemo.NEAR_PLAYER_DEPTH )
                    {
                        m_state = ST_ON;
                    }
                    break;

                case ST_ON:
                    if ( m_player.HitTestBaseCollision( this ) )
                    {
                        // When the player refuses the pickup, it stays active and can be grabbed
                        // on a later frame.
                        if ( m_player.OnItemGrabbed(m_typeItem, m_data.value) )
                        {
							if ( m_typeItem == TYPE_HEALTH )
							{
								AudioManager.instance.PlaySound( "snd_lru_minigame_item1", 2 );
							}
							else if ( m_typeItem == TYPE_EXPERIENCE )
							{
								AudioManager.instance.PlaySound( "snd_lru_minigame_item2", 2 );
							}
							
                            m_state = ST_OFF;
							// Only a grabbed item is marked for deletion. An item that was passed
							// just turns off.
							isAwaitingDeletion = true;
							// An empty effect path means no hit effect. efxHitPath must not be
							// null.
							if (m_data.efxHitPath.Length>0)
							{
								m_game.PlayFx(m_data.efxHitPath, m_position, m_transform.rotation);
							}
                        }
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
