using System.Collections.Generic;
using UnityEngine;
using Obnotia.Core;

namespace Obnotia.Game
{
	/// <summary>
	/// Base for animated actors. It maps integer states to animations and, on each Update, checks
	/// whether an animation has finished so it can chain to the next state.
	/// </summary>
	public class SActor 
	{
		/// <summary>
		/// The state none.
		/// </summary>
		public const int ST_NONE = 0;
		
		/// <summary>
		/// The is awaiting deletion.
		/// </summary>
		public bool isAwaitingDeletion;

		#region private properties
		// estado actual del actor
		protected int m_state;	
		
		// animacion actual del actor
		protected string m_animation;
		
		// velocidad de la animación que se está reproduciendo
		protected float m_globalAnimationSpeed;
		
		// objeto que representa el clip del actor 
		protected GameObject m_clip;					
		
		// atributo "Transform" del objeto GameObject
		protected Transform m_transform;	
		
		// velocidad 	
		protected float m_speedX;	
		protected float m_speedY;
		protected float m_speedZ;
		
		// en pausa
		protected bool m_paused;
		
		/// <summary>
		/// Holds the animation speed from before a pause, so it can be restored on resume.
		/// </summary>
		protected float m_oldSpeedAnimation;
		
		//clase que contiene el nombre de la animacion y a que estado corresponde
		protected Dictionary<int, SActorAnimation> m_animations; 
		
		/// <summary>
		/// Cached position written to the transform by every setter, so a single axis can change
		/// without reading the others back.
		/// </summary>
		protected Vector3 m_position;

		#endregion
		
		#region SActor accessors & mutators
		/// <summary>
		/// Gets or sets the x.
		/// </summary>
		/// <value>
		/// The x.
		/// </value>
		public float x
		{
			get {return m_transform.position.x;}
			// Axis setters write from m_position, not from the live transform. If something else
			// moves the transform, the other axes jump back to the cached values.
			set {m_position.x = value; m_transform.position = m_position;}
		}
		
		/// <summary>
		/// Gets or sets the y.
		/// </summary>
		/// <value>
		/// The y.
		/// </value>
		public float y
		{
			get {return m_transform.position.y;}
			set {m_position.y = value; m_transform.position = m_position;}
		}
		
		/// <summary>
		/// Gets or sets the z.
		/// </summary>
		/// <value>
		/// The z.
		/// </value>
		public float z
		{
			get {return m_transform.position.z;}
			set {m_position.z = value; m_transform.position = m_position;}
		}
		
		/// <summary>
		/// Gets or sets the position.
		/// </summary>
		/// <value>
		/// The position.
		/// </value>
		public Vector3 position
		{
			get	{return m_transform.position;}
			set	{m_transform.position = m_position = value;}
		}

		/// <summary>
		/// Gets or sets the rotation.
		/// </summary>
		/// <value>
		/// The rotation.
		/// </value>
		public Quaternion rotation
		{
			get {return m_transform.rotation;}
			set	{m_transform.rotation = value;}
		}

		/// <summary>
		/// Gets or sets the speed X.
		/// </summary>
		/// <value>
		/// The speed X.
		/// </value>
		public float speedX
		{
			get { return m_speedX; }
			set { m_speedX = value; }
		}
		
		/// <summary>
		/// Gets or sets the speed Y.
		/// </summary>
		/// <value>
		/// The speed Y.
		/// </value>
		public float speedY
		{
			get{ return m_speedY; }
			set{ m_speedY = value; }
		}
		
		/// <summary>
		/// Gets or sets the speed Z.
		/// </summary>
		/// <value>
		/// The speed Z.
		/// </value>
		public float speedZ
		{
			get{ return m_speedZ; }
			set{ m_speedZ = value; }
		}

		/// <summary>
		/// Gets or sets the clip.
		/// </summary>
		/// <value>
		/// The clip.
		/// </value>
		public GameObject clip
		{
			get{ return m_clip; }
			set
			{
				m_clip = value;
				if ( m_clip != null ) 
				{
					m_transform = m_clip.transform;
					m_position = m_transform.position;
				}
			}
		}

		/// <summary>
		/// Gets the animation.
		/// </summary>
		/// <value>
		/// The animation.
		/// </value>
		public string animation
		{
			// Throws when the current state has no registered animation, for example ST_NONE.
			get{ return m_animations[ m_state ].animation; }
		}
		
		/// <summary>
		/// Gets or sets the animation speed.
		/// </summary>
		/// <value>
		/// The animation speed.
		/// </value>
		public float animationSpeed
		{
			get 
			{
				if (!m_animations.ContainsKey(m_state))
				{
					return 1.0f;
				}
				// Reads m_animation, which GotoState sets. It can differ from the state's
				// animation if m_state was assigned directly.
				return m_clip.animation[ m_animation ].speed;
			}
			set
			{
				if ( m_animations.ContainsKey(m_state) )
				{
					m_clip.animation[ m_animation ].speed = value;
				}
			}
		}
		
		/// <summary>
		/// Gets the animation total time.
		/// </summary>
		/// <value>
		/// The animation total time.
		/// </value>
		public float animationTotalTime
		{
			// Milliseconds. A 1.5 s clip gives 1500.
			get{ return 1000.0f * m_clip.animation[ m_animation ].length; }
		}
		
		/// <summary>
		/// Gets the animation played time.
		/// </summary>
		/// <value>
		/// The animation played time.
		/// </value>
		public float animationPlayedTime
		{
			get{ return 1000.0f * m_clip.animation[ m_animation ].time; }
		}
		
		/// <summary>
		/// Gets or sets the global animation speed.
		/// </summary>
		/// <value>
		/// The global animation speed.
		/// </value>
		public float globalAnimationSpeed
		{
			get {return m_globalAnimationSpeed;}
			set
			{
				// Equal values are skipped. Individual state speeds changed through animationSpeed
				// are not tracked here.
				if (m_globalAnimationSpeed == value)
				{
					return;
				}
				foreach( AnimationState anim in m_clip.animation )
				{
					anim.speed = value;
				}
				m_globalAnimationSpeed = value;
			}
		}	

		/// <summary>
		/// Gets or sets a value indicating whether the <see cref="Obnotia.Game.SActor"/> is paused.
		/// </summary>
		/// <value>
		/// <c>true</c> if paused; otherwise, <c>false</c>.
		/// </value>
		public bool paused
		{
			get { return m_paused; }
			set { Pause( value ); }
		}

		/// <summary>
		/// Gets the name of the state.
		/// </summary>
		/// <value>
		/// The name of the state.
		/// </value>
		public string stateName
		{
			get
			{
				if ( !m_animations.ContainsKey( m_state ) ) 
				{
					return "ST_" + m_state;
				}
				return animation.ToUpper();
			}
		}
		#endregion

		#region public methods
		/// <summary>
		/// Initializes a new instance of the <see cref="Obnotia.Game.SActor"/> class.
		/// </summary>
		/// <param name='actorClip'>
		/// Actor clip.
		/// </param>
		public SActor( GameObject actorClip )
		{
			isAwaitingDeletion = false;
			
			clip = actorClip;
			m_paused = false;
			m_speedX = 0.0f;
			m_speedY = 0.0f;
			m_speedZ = 0.0f;
			
			m_globalAnimationSpeed = 1.0f;
			
			m_state = SActor.ST_NONE;
			
			m_animations = new Dictionary<int, SActorAnimation>();
		}

		/// <summary>
		/// Adds the state of the auto signal.
		/// </summary>
		/// <param name='state'>
		/// State.
		/// </param>
		/// <param name='animation'>
		/// Animation.
		/// </param>
		public void AddAutoSignalState( int state, string animation )
		{
			AddState( state, animation, SActor.ST_NONE, true );
		}

		/// <summary>
		/// Adds the state.
		/// </summary>
		/// <param name='state'>
		/// State.
		/// </param>
		/// <param name='animation'>
		/// Animation.
		/// </param>
		/// <param name='nextState'>
		/// Next state.
		/// </param>
		/// <param name='signalEndAnimation'>
		/// Signal end animation.
		/// </param>
		public void AddState( int state, string animation, int nextState = SActor.ST_NONE, bool signalEndAnimation = false )
		{
			// Dictionary.Add throws if the same state is registered twice.
			m_animations.Add( state, new SActorAnimation( animation, nextState, signalEndAnimation ) );
		}
		
		/// <summary>
		/// Sets the active.
		/// </summary>
		/// <param name='active'>
		/// If set to <c>true</c> active.
		/// </param>
		public virtual void SetActive( bool active )
		{
			if ( m_clip != null )
			{	
				m_clip.SetActive( active );
			}
		}

		/// <summary>
		/// Pause the specified pause.
		/// </summary>
		/// <param name='pause'>
		/// Pause.
		/// </param>
		public void Pause( bool pause )
		{
			// Idempotent: pausing twice keeps the first saved speed, and resuming while not paused
			// does nothing.
			if( pause )
			{
				if ( !m_paused )
				{
					m_oldSpeedAnimation = animationSpeed;
					animationSpeed = 0;
					m_paused = true;
				}
			}
			else
			{
				if( m_paused )
				{
					animationSpeed = m_oldSpeedAnimation;
					m_paused = false;
				}
			}
		}
		
		/// <summary>
		/// Sets the position.
		/// </summary>
		/// <param name='x'>
		/// x.
		/// </param>
		/// <param name='y'>
		/// y.
		/// </param>
		/// <param name='z'>
		/// z.
		/// </param>
		public void SetPosition( float x, float y, float z )
		{
			m_position.x = x;
			m_position.y = y;
			m_position.z = z;
			m_transform.position = m_position;
		}
		
		/// <summary>
		/// Sets the speed.
		/// </summary>
		/// <param name='vx'>
		/// vx.
		/// </param>
		/// <param name='vy'>
		/// vy.
		/// </param>
		/// <param name='vz'>
		/// vz.
		/// </param>
		public void SetSpeed( float vx, float vy, float vz )
		{
			m_speedX = vx;
			m_speedY = vy;
			m_speedZ = vz;
		}
		
		#endregion
		
		#region protected methods
		/// <summary>
		/// Hook for subclasses. It runs only for states registered with signalEnd.
		/// </summary>
		protected virtual void OnEndAnimation()
		{
		}
		
		protected virtual void CheckEndAnimation()
		{
			// ST_NONE has no animation and never ends.
			if( m_state == SActor.ST_NONE )
			{
				return;
			}
			if ( !m_animations.ContainsKey( m_state ) )
			{
				return;
			}	
			
			
			// Hay que hacer el cambio de estado
		
			
			if ( m_animations[ m_state ].hasNextState )
			{
				// isPlaying is set only by GotoState, so a state entered by assigning m_state
				// directly never chains or signals.
				if ( m_animations[ m_state ].isPlaying && !m_clip.animation.IsPlaying( m_animations[ m_state ].animation ) )
				{
					m_animations[ m_state ].isPlaying = false;
					
					// Si se debe señalar el evento.
					
					if ( m_animations[ m_state ].signalEnd )
					{
						// The end signal fires before the switch, so the handler still sees the
						// finished state.
						OnEndAnimation();
					}
					GotoState( m_animations[ m_state ].nextState );
				}
				return;
			}
			
			if ( m_animations[ m_state ].signalEnd )
			{
				if ( m_animations[ m_state ].isPlaying )
				{
					if ( !m_clip.animation.IsPlaying( m_animations[ m_state ].animation ) )
					{
						m_animations[ m_state ].isPlaying = false;
						OnEndAnimation();
					}
				}
			}
		}

		/// <summary>
		/// Changes the Animation state.
		/// </summary>
		/// <returns><c>true</c>, if state was gotoed, <c>false</c> otherwise.</returns>
		/// <param name="state">StateID</param>
		protected virtual bool GotoState( int state )
		{
			// Re-entering the current state restarts its animation and marks it playing again.
			if ( m_state == state ) 
			{
				if ( m_animation != "" )
				{
					m_animations[ state ].isPlaying = true;
					m_clip.animation.Play( m_animation );
				}
				return true;
			}
			
			// While paused, the saved speed is restored before Play, and the new animation is then
			// frozen again at 0 speed.
			if ( m_paused ) 
			{
				animationSpeed = m_oldSpeedAnimation;
			}
			
			m_state = state;
			// Throws if the target state was never added.
			m_animation = m_animations[ state ].animation;
			if ( m_animation != "" ) 
			{
				m_animations[ state ].isPlaying = true;
				m_clip.animation.Play( m_animation );
				if ( m_paused ) 
				{
					m_oldSpeedAnimation = animationSpeed;
					animationSpeed = 0;
				}
			}
			return true;
		}
		
		/// <summary>
		/// The replacement keeps the old position but resets rotation. m_position is not updated,
		/// and the old clip is destroyed at the end of the frame.
		/// </summary>
		protected void ChangeMesh( Object templateMesh ) 
		{
			Object.Destroy( m_clip );
			m_clip = ( GameObject )Object.Instantiate( templateMesh, position, Quaternion.identity );
			m_transform = m_clip.transform;
		}
		#endregion
		
		#region public abstract methods
		
		public virtual void 	Update( float dt )
		{
			CheckEndAnimation();
		}
		
		public virtual void Free()
		{
			m_transform = null;
			SApplication.DestroyAndNull( ref m_clip );
		}
		#endregion
		
		public class SActorAnimation
		{
			public int nextState;
			public bool signalEnd;
			public string animation;
			public bool isPlaying;
			
			public bool hasNextState
			{
				// Only positive ids chain. ST_NONE and negative values mean no follow-up state.
				get { return nextState > ST_NONE; }
			}

			public SActorAnimation( string actorAnimation, int actorNextState, bool signalEndAnimation )
			{
				nextState = actorNextState;
				animation = actorAnimation;
				signalEnd = signalEndAnimation;
				isPlaying = false;
			}
		}
	}
}
