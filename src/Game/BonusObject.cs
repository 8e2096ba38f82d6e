using UnityEngine;
using Obnotia.Core;
using Obnotia.Game;

namespace Game
{
    /// <summary>
    /// Base for bonus-level pickups and obstacles. Its state moves from far, to active near the
    /// player, to off.
    /// </summary>
    public class BonusObject : SActor
    {
		// Estados
		
		protected const int		TYPE_ITEM           = 1;
		protected const int		TYPE_SOLID          = 2;
		
		protected const int     ST_FAR              = 1;
		protected const int     ST_ON               = 2;
		protected const int     ST_OFF              = 3;

        protected Rect      m_boundsBodyDepth;
		
		protected GameDemo          m_game;
        protected LevelBonus        m_level;		
		protected BonusObjectData	m_data;
        protected PlayerBonus       m_player;
		
		#region BonusObject getters & setters
        /// <summary>
        /// Gets the bounds body depth.
        /// </summary>
        /// <value>
        /// The bounds body depth.
        /// </value>
        public Rect boundsBodyDepth
        {
            get { return m_boundsBodyDepth; }
        }
		#endregion
		
		#region BonusObject methods

        /// <summary>
        /// Initializes a new instance of the <see cref="BonusObject"/> class.
        /// </summary>
        /// <param name='game'>
        /// Game.
        /// </param>
        /// <param name='level'>
        /// Level.
        /// </param>
        /// <param name='x'>
        /// x.
        /// </param>
        /// <param name='y'>
        /// y.
        /// </param>
        /// <param name='z'>
        /// z.
        /// </param>
        /// <param name='data'>
        /// Data.
        /// </param>
		public BonusObject( GameDemo game, LevelBonus level, float x, float y, float z, BonusObjectData data ) : base( null )
		{
            m_game = game;
            m_level = level;
            // The level's player must be a PlayerBonus, or the cast throws.
            m_player = (PlayerBonus)level.player;
			m_data = data;

            clip = SApplication.Instantiate(m_data.skinPath, new Vector3(x, y, z));
			
            // Footprint on the X-Z plane, centred on the spawn point, at 10 units per data unit.
            // For width 2 at x 0, it spans -10 to 10.
            m_boundsBodyDepth = new Rect(x - (data.width * 5), z - (data.depth * 5) ,	data.width * 10, data.depth * 10);
            // Assigned directly, not through GotoState, so no animation starts and end checks are
            // skipped.
            m_state = ST_FAR;
        }

		/// <summary>
		/// Free this instance.
		/// </summary>
		public override void Free()
		{
			m_game = null;
			m_level = null;
			m_player = null;
			m_data = null;
			base.Free();
		}
		#endregion
    }
}
