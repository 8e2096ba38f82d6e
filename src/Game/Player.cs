/*
 * Runs the player-controlled fighter in a Unity fight scene. Each frame it reads keyboard input
 * and turns it into animation states through the SActor state machine, and it trades hits with the
 * level's enemy. GotoState checks tutorial permissions and the disabled flags before each
 * transition. It then schedules delayed events, such as attack hits, the dodge end and the glitch
 * payoff, on an SEventGenerator, which calls back into OnEvent. Each of the four characters keeps
 * its own PlayerState, and m_currentState points at the active one, so health, shields, perk and
 * glitch progress survive a character switch. Update must be called every frame to advance timers,
 * regeneration and controls.
 */
using UnityEngine;

using Obnotia.Core;
using Obnotia.Events;
using Obnotia.Utils;

using Gui;
using Gui.controls;

using Obnotia.Game;
using Obnotia.Xml;
using Obnotia.UniSWF;


namespace Game
{
	/// <summary>
	/// Player Implementation
	/// </summary>
	public class Player : SActor, SIEventObserver 
    {
        /// <summary>
        /// Character ids run from 0 to 3. They index m_stateCharacters and PlayerData, and TYPES is
        /// their count.
        /// </summary>
        public const int ADAM = 0;
        public const int BREE = 1;
        public const int CHASE = 2;
        public const int LEO = 3;
        public const int TYPES = 4;

        /// <summary>
        /// Skill indexes 0 to 4, with SKILLS as their count.
        /// </summary>
        public const int SKILL_STRENGTH = 0;
        public const int SKILL_SPEED = 1;
        public const int SKILL_SHIELD = 2;
        public const int SKILL_PERK = 3;
        public const int SKILL_GLITCH = 4;
        public const int SKILLS = 5;

		/// <summary>
		/// Resource paths passed to SApplication.Instantiate by CreateCharacter, one per character
		/// id.
		/// </summary>
		protected const string MODEL_ADAM = "player/lru_player02_adam";
		protected const string MODEL_BREE = "player/lru_player03_bree";
		protected const string MODEL_CHASE = "player/lru_player01_chase";
		protected const string MODEL_LEO = "player/lru_player04_leo";
					
		// GUIZ --------------------------------------------
		protected const string FX_HIT_LEFT = "effects/enemy_hit_left_str";
		protected const string FX_HIT_RIGHT = "effects/enemy_hit_right_str";
        protected const string FX_HIT_CENTER = "effects/enemy_hit_center_str";
        /// <summary>
        /// FX_BLOCK plays once per blocked hit. FX_BLOCK_ACTIVE is kept alive in m_fxShield while
        /// blocking. The perk effects are kept in m_fxPerk until the perk ends.
        /// </summary>
        protected const string FX_BLOCK = "effects/block";
        protected const string FX_PERK = "effects/player_perk";
        protected const string FX_PERK_SHIELD = "effects/player_perk_shield";
        protected const string FX_GLITCH_GOOD = "effects/player_glitch_good";
        protected const string FX_GLITCH_BAD = "effects/player_glitch";
        protected const string FX_TELEPORT = "effects/player_teleport";
        protected const string FX_BLOCK_ACTIVE = "effects/player_block_active";

        /// <summary>
        /// Clip names, paired one to one with the ST_ ids in InitAnimationStates.
        /// </summary>
        protected const string ANIM_STAND			= "stand";
        protected const string ANIM_ATTACK_LEFT		= "attack_left";
        protected const string ANIM_ATTACK_CENTER	= "attack_center";
        protected const string ANIM_ATTACK_RIGHT	= "attack_right";
        protected const string ANIM_STEP_RIGHT		= "dodge_start_right";
        protected const string ANIM_STEP_LEFT		= "dodge_start_left";
        protected const string ANIM_HIT_LEFT		= "dodge_hit_left";
        protected const string ANIM_HIT_CENTER		= "hit_center";
        protected const string ANIM_HIT_RIGHT		= "dodge_hit_right";
        protected const string ANIM_HIT_CENTER_LEFT = "hit_left";
        protected const string ANIM_HIT_CENTER_RIGHT= "hit_right";
        protected const string ANIM_DIZZY			= "";
        protected const string ANIM_RETURN_LEFT		= "dodge_end_left";
        protected const string ANIM_RETURN_RIGHT	= "dodge_end_right";
        
        protected const string ANIM_BLOCK_START     = "block_start";
        protected const string ANIM_BLOCK_STAND     = "block_stand";
        protected const string ANIM_BLOCK_END       = "block_end";
        
        protected const string ANIM_LEFT			= "dodge_stand_left";
        protected const string ANIM_RIGHT			= "dodge_stand_right";        
        protected const string ANIM_PERK            = "perk";
        protected const string ANIM_GLITCH          = "glitch";
        protected const string ANIM_DEFEAT          = "defeat";
        protected const string ANIM_WIN             = "win";

        /// <summary>
        /// State ids start at 1. The base class's ST_NONE is used as the "no follow-up state"
        /// target when states are registered.
        /// </summary>
        protected const int ST_STAND = 1;
        protected const int ST_ATTACK_LEFT = 2;
        protected const int ST_ATTACK_CENTER = 3;
        protected const int ST_ATTACK_RIGHT = 4;
        protected const int ST_STEP_RIGHT = 5;
        protected const int ST_STEP_LEFT = 6;
        protected const int ST_HIT_LEFT = 7;
        protected const int ST_HIT_CENTER = 8;
        protected const int ST_HIT_RIGHT = 9;
        protected const int ST_HIT_CENTER_LEFT = 10;
        protected const int ST_HIT_CENTER_RIGHT = 11;
        protected const int ST_DIZZY = 12;      
        protected const int ST_RETURN_LEFT = 13;
        protected const int ST_RETURN_RIGHT = 14;
        
        protected const int ST_BLOCK_START = 15;
        protected const int ST_BLOCK_STAND = 16;
        protected const int ST_BLOCK_END = 17;
        
        /// <summary>
        /// ST_LEFT and ST_RIGHT are the held dodge positions. They are registered with ST_NONE as
        /// follow-up, so they last until the EV_END_DODGE timer calls OnEndDodge.
        /// </summary>
        protected const int ST_LEFT = 18; // no animation
        protected const int ST_RIGHT = 19; // no animation
        
        protected const int ST_PERK = 20;
        protected const int ST_GLITCH = 21;
        protected const int ST_DEFEAT = 22;
        protected const int ST_WIN = 23;
        

        /// <summary>
        /// Event ids for m_events, all dispatched in OnEvent. CancelAttackHits cancels the
        /// inclusive id range EV_ATTACK_LEFT..EV_ATTACK_RIGHT, so those three must stay
        /// consecutive. EV_ATTACK_GLITCH lies outside that range and is not cancelled with them.
        /// </summary>
        protected const int EV_ATTACK_LEFT = 200;
        protected const int EV_ATTACK_CENTER = 201;
        protected const int EV_ATTACK_RIGHT = 202;
        protected const int EV_ATTACK_GLITCH = 203;
        protected const int EV_ENABLE_HITS = 204;
        protected const int EV_END_PERK = 205;
        protected const int EV_END_GLITCH = 206;
        protected const int EV_END_DODGE = 207;
        protected const int EV_GLITCH_TIME = 208;

        /// <summary>
        /// Perk and glitch counters run from 0 up to these maxima, and the HUD bars show counter /
        /// max. For example, a perk counter of 40 shows as 0.4.
        /// </summary>
        protected const int PERK_MAX = 100;
        protected const int GLITCH_MAX = 100;
        
        /// <summary>
        /// Delay before the good-glitch hit lands, passed to ScheduleEvent in the same units as the
        /// other delays.
        /// </summary>
        protected const int GLITCH_HIT_TIME = 2500;
        
        #region Control-Variables

        /// <summary>
        /// Set by Chase's perk and cleared in OnEndPerk. While it is true, every enemy hit that
        /// would land is routed to OnPerfectBlockHit, which costs no health and no shield.
        /// </summary>
        public bool isInvulnerable = false;

        #endregion

        #region Variables

        protected GameDemo m_game;
		protected Level m_level;

        /// <summary>
        /// True when the player has stepped or is holding to the right. ST_HIT_RIGHT and the return
        /// states do not count.
        /// </summary>
        public bool canDodgeLeftAttack
        {
            get{ return m_state == ST_RIGHT || m_state == ST_STEP_RIGHT;}
        }
        
        /// <summary>
        /// Mirror of canDodgeLeftAttack: true while stepping to or holding the left side.
        /// </summary>
        public bool canDodgeRightAttack
        {
            get{ return m_state == ST_LEFT || m_state == ST_STEP_LEFT;}
        }

        /// <summary>
        /// A central attack is avoided from either held or stepping side.
        /// </summary>
        public bool canDodgeCentralAttack
        {
            get{ return canDodgeLeftAttack || canDodgeRightAttack;}
        }

        public bool canBlock
        {
            // Blocking needs at least one shield left and the start or stand block state. During
            // ST_BLOCK_END, hits are no longer blocked.
            get{ return m_currentState.shield > 0 && (m_state == ST_BLOCK_STAND || m_state == ST_BLOCK_START); }
        }

        public bool canParry
        {
            // True in every non-attack state, including hits, dodges and blocks.
            get{ return m_state != ST_ATTACK_CENTER && m_state != ST_ATTACK_LEFT && m_state != ST_ATTACK_RIGHT ; }
        }

        public bool isAttackingLeft
        {
            get{ return m_state == ST_ATTACK_LEFT;}
        }

        public bool isAttackingRight
        {
            get{ return m_state == ST_ATTACK_RIGHT;}
        }


        /// <summary>
        /// Perk and glitch effects are undone by switching on m_idPlayer in OnEndPerk and
        /// OnEndBadGlitch. Switching character while either is active would undo the wrong
        /// character's effect, so it is refused here.
        /// </summary>
        public bool canChangeCharacter
        {
            get{ return !m_currentState.perkActive && !m_currentState.glitchActive; }
        }
        
        /// <summary>
        /// Exposes the active character's glitch flag to other classes.
        /// </summary>
        public bool isGlitchActivated
        {
            get{ return m_currentState.glitchActive;}
        }
        

        /// <summary>
        /// Timer queue created with this object as observer, so its scheduled events come back
        /// through OnEvent and OnEventProgress. It is freed and nulled in Free.
        /// </summary>
        protected SEventGenerator m_events;
        /// <summary>
        /// Maximum health. Every health ratio and the background regeneration limit are measured
        /// against it.
        /// </summary>
        protected float 	m_initHealth;
        /// <summary>
        /// Health gained per unit of dt. It is nonzero only while Leo's perk is active, and Update
        /// applies it through SetHealth.
        /// </summary>
        protected float     m_healthRegeneration;
        protected float     m_healthWarningFactor;
        /// <summary>
        /// Half of the warning ratio, used for the stronger warning. For example, a warning factor
        /// of 0.3 gives 0.15.
        /// </summary>
        protected float     m_halfHealthWarningFactor;
        protected float     m_tutorialHealthFactor;
        protected float     m_backgroundRegenerationRate;
        /// <summary>
        /// Benched characters regenerate only up to this absolute health. For example, a setting of
        /// 0.5 with 1000 max health caps them at 500.
        /// </summary>
        protected float     m_backgroundRegenerationLimit;

        /// <summary>
        /// Cleared by OnAttack when the character has a hit cooldown, and set again by
        /// EV_ENABLE_HITS.
        /// </summary>
        protected bool m_canHit = true;
        /// <summary>
        /// Active character id. CreateCharacter sets it, and it indexes m_stateCharacters.
        /// </summary>
        protected int m_idPlayer;

        /// <summary>
        /// Multiplies outgoing punch damage. It is 1 normally and 0.5 during Adam's bad glitch. The
        /// good-glitch hit does not use it.
        /// </summary>
        protected float m_damageFactor = 1;

        /// <summary>
        /// enemy's damage factor, influenced by the color and the player's skill
        /// </summary>
        protected float m_enemyFactor = 1;

        /// <summary>
        /// Set during a bad glitch (blocking for Chase, dodging for Bree and Leo) and checked by
        /// GotoState before block or step transitions.
        /// </summary>
        protected bool m_blockDisabled = false;
        protected bool m_dodgeDisabled = false;
        /// <summary>
        /// Effect instances owned by the player. Each is destroyed through DestroyAndNull before
        /// being replaced, when its effect ends, and in Free.
        /// </summary>
        protected GameObject    m_fxPerk = null;
        protected GameObject    m_fxShield = null;
        
        /// <summary>
        /// Guards OnEnemyStartBreak and OnEnemyEndBreak so the slowdown and zoom are applied and
        /// undone once per break. ChangeCharacter reads it to restore the slow speed.
        /// </summary>
        protected bool              m_isInEnemyBreak = false;
        
        /// <summary>
        /// -1 means no previous attack yet. The chosen index is kept so the next pick can differ
        /// from it.
        /// </summary>
        protected int               m_lastIndexAttack = -1;
        /// <summary>
        /// Pool the random attack is drawn from. OnAttack stores an index into this array, not a
        /// state id.
        /// </summary>
        protected int[]             m_attacks = new int[] {ST_ATTACK_LEFT, ST_ATTACK_CENTER, ST_ATTACK_RIGHT};

        // for the current state
        protected PlayerState[] m_stateCharacters;
        /// <summary>
        /// References one element of m_stateCharacters, so changes made through it persist for that
        /// character after a switch.
        /// </summary>
        protected PlayerState m_currentState;
		
		#endregion
        
        /// <summary>
        /// The order matters. InitCharacterStates must run before CreateCharacter, which reads
        /// m_stateCharacters[m_idPlayer], and the shield count is read only after that. Animation
        /// states must exist before GotoState(ST_STAND). The base gets a null clip, which
        /// CreateCharacter assigns.
        /// </summary>
        public Player(int idPlayer, GameDemo game, Level level, PlayerUpgrades upgrades, Vector3 position, Quaternion rotation)
			: base(null)
		{
			m_game = game;
            m_initHealth = PlayerData.health;
            m_level = level;
            m_events = new SEventGenerator(this);
            // Glitch decay: each time this event fires, OnEvent subtracts one glitchUnit from the
            // active character's glitch counter.
            m_events.ScheduleContinuousEvent(EV_GLITCH_TIME, PlayerData.glitchCoolTime);
            
			m_healthRegeneration = 0;
            m_healthWarningFactor = PlayerData.warningHealthFactor;
            m_halfHealthWarningFactor = m_healthWarningFactor * 0.5f;
            m_tutorialHealthFactor = GameDemo.settings.tutorialHealthFactor;
            // Scaled by 0.001 here and multiplied by dt in UpdateStatesBackground.
            m_backgroundRegenerationRate =  GameDemo.settings.backgroundRegeneration * 0.001f;
            m_backgroundRegenerationLimit = GameDemo.settings.backgroundMaxRegeneration * m_initHealth;
            InitCharacterStates();
            
            CreateCharacter(idPlayer, upgrades, position, rotation);

            // The HUD starts at full health and empty power, matching new PlayerStates, which are
            // built with PlayerData.health.
            m_game.hud.SetPlayerHealth(1);
            m_game.hud.SetPlayerPower(0);
            m_game.hud.SetCountShield(m_currentState.shield);
            
            InitAnimationStates();

            GotoState(ST_STAND);
		}

        // When this gets invoked the player can't be on dodge
        public void UpdateEnemyDamage(int idColor)
        {
            // The factor comes from the active character's data for the enemy's color and
            // multiplies every outgoing hit in OnEvent. ChangeCharacter refreshes it because it
            // depends on the character.
            m_enemyFactor = PlayerData.GetData(m_idPlayer).GetEnemyDamage(idColor);
        }
        

        /// <summary>
        /// Returns a display name for a character id. Unknown ids fall through to "NONE " plus the
        /// number, so 7 gives "NONE 7".
        /// </summary>
        public static string GetName(int index)
        {
            switch(index)
            {
            case ADAM: return "ADAM";
            case BREE: return "BREE";
            case CHASE: return "CHASE";
            case LEO: return "LEO";
            default: return "NONE " + index.ToString();
            }
        }
        
		#region Actions

        public void SetHealth(float health)
        {
            // Clamps to 0..m_initHealth. With 1000 max, a request of 1200 stores 1000 and -50
            // stores 0.
            m_currentState.health = Mathf.Min(Mathf.Max(0, health), m_initHealth);
            
            // update power bar
            float healthRatio = m_currentState.health / m_initHealth;
            // The second argument tells the HUD whether regeneration is running.
            m_game.hud.SetPlayerHealth(healthRatio, m_healthRegeneration > 0);
            // For example, with factor 0.3, a ratio of 0.25 shows the warning but not the half
            // warning, which needs 0.15 or less.
            m_game.hud.ShowWarningHealth(healthRatio <= m_healthWarningFactor, healthRatio <= m_halfHealthWarningFactor);
            
            // The low-health tutorial hint is raised only in fight levels and only when a
            // character switch is allowed, since the hint concerns switching.
            if(m_level.typeLevel == Level.LEVEL_FIGHT && healthRatio <= m_tutorialHealthFactor && canChangeCharacter)
            {
                m_game.RegisterEventTutorial(TutorialManager.EVENT_WARNING_HEALTH);
            }
         
        }
        
        /// <summary>
        /// Stores the glitch counter, limited to 0..GLITCH_MAX by SCommon.Clamp, and mirrors it on
        /// the HUD bar as a 0..1 fraction.
        /// </summary>
        public void SetGlitch(float glitch)
        {
            m_currentState.glitchCounter = SCommon.Clamp(glitch, 0, GLITCH_MAX);
            
            // update glitch bar
            m_game.hud.SetGlitchBar( m_currentState.glitchCounter / GLITCH_MAX);
        }
        
        /// <summary>
        /// -1 reads the active character. Any other id outside 0..TYPES-1 returns 0 instead of
        /// throwing.
        /// </summary>
        public float GetHealth(int idCharacter = -1)
        {
            if(idCharacter == -1){
                return m_currentState.health;
            }else if(idCharacter >= 0 && idCharacter < m_stateCharacters.Length){
                return m_stateCharacters[idCharacter].health;
            }
            return 0;
        }
        
		/// <summary>
		/// Swaps to another character in place. The old model is destroyed and the new one is
		/// spawned at the same transform, then every HUD bar is refreshed from the new character's
		/// stored state. Choosing the current character does nothing. m_state is not changed here.
		/// </summary>
		public void ChangeCharacter(int idPlayer)
		{
			if(m_idPlayer == idPlayer)
				return;
				
			// The transform is read before Destroy, while the clip still exists.
			Vector3 position = m_clip.transform.position;
			Quaternion rotation = m_clip.transform.rotation;
			
			Object.Destroy(m_clip);
			
			// CreateCharacter switches m_currentState and resets the animation speed to 1, so the
			// refresh and break handling below must come after it.
			CreateCharacter(idPlayer, PlayerData.GetSkills(idPlayer), position, rotation);
            
            GameDemo.idPlayer = m_idPlayer;

            // update the color, the health and the glitch counter
            if(m_level.enemy != null)
                UpdateEnemyDamage(m_level.enemy.color);
            // Calling SetHealth with its own value only refreshes the health bar, warnings and
            // tutorial check for the new character.
            SetHealth(m_currentState.health);
            SetGlitch(m_currentState.glitchCounter);
            m_game.hud.SetCountShield(m_currentState.shield);
            
            // set power counter
            m_game.hud.SetPlayerPower(m_currentState.perkCounter / PERK_MAX);
            
            // set animation state
            if(m_isInEnemyBreak)
                globalAnimationSpeed = PlayerData.breakSpeedFactor;
                    
			// create special effect
            m_game.PlayFx(FX_TELEPORT, position, m_level.spot.rotation);
		}

        #endregion

        #region States

        /// <summary>
        /// Builds one PlayerState per character. Each starts at PlayerData.health with that
        /// character's own skills.
        /// </summary>
        protected virtual void InitCharacterStates()
        {
            m_stateCharacters = new PlayerState[TYPES];
            PlayerUpgrades skills = null;
            for(int i = 0; i < TYPES; ++i)
            {
                skills = PlayerData.GetSkills(i);
                m_stateCharacters[i] = new PlayerState(PlayerData.health, skills);
            }
        }

        /// <summary>
        /// Each AddState maps a state id to a clip and to the state entered when that clip ends.
        /// ST_NONE means the state is held. Steps lead into the held side states, and side hits
        /// fall back to them, so the dodge timer still ends the dodge. Attacks, center hits and
        /// returns go back to ST_STAND. Defeat and win are held.
        /// </summary>
        protected virtual void InitAnimationStates()
        {
			AddState( ST_STAND, ANIM_STAND, ST_NONE, false );

            AddState( ST_ATTACK_LEFT, ANIM_ATTACK_LEFT, ST_STAND, false );
            AddState( ST_ATTACK_CENTER, ANIM_ATTACK_CENTER, ST_STAND, false );
            AddState( ST_ATTACK_RIGHT, ANIM_ATTACK_RIGHT, ST_STAND, false );						            

            AddState( ST_STEP_RIGHT, ANIM_STEP_RIGHT, ST_RIGHT, false );						            
            AddState( ST_STEP_LEFT, ANIM_STEP_LEFT, ST_LEFT, false );
            AddState( ST_HIT_LEFT, ANIM_HIT_LEFT, ST_LEFT, false);
            
            AddState( ST_HIT_CENTER, ANIM_HIT_CENTER, ST_STAND, false);
            AddState( ST_HIT_RIGHT, ANIM_HIT_RIGHT, ST_RIGHT, false);            
            AddState( ST_HIT_CENTER_LEFT, ANIM_HIT_CENTER_LEFT, ST_STAND, false);
            AddState( ST_HIT_CENTER_RIGHT, ANIM_HIT_CENTER_RIGHT, ST_STAND, false);         


            AddState( ST_RETURN_LEFT, ANIM_RETURN_LEFT, ST_STAND, false );
            AddState( ST_RETURN_RIGHT, ANIM_RETURN_RIGHT, ST_STAND, false );
            
            // Registered as an auto-signal state instead of with a fixed follow-up. OnEndAnimation
            // handles its end and picks ST_BLOCK_STAND or ST_BLOCK_END from the key.
            AddAutoSignalState( ST_BLOCK_START, ANIM_BLOCK_START);
            AddState( ST_BLOCK_STAND, ANIM_BLOCK_STAND, ST_NONE, false );
            AddState( ST_BLOCK_END, ANIM_BLOCK_END, ST_STAND, false );
            
        	AddState( ST_LEFT, ANIM_LEFT, ST_NONE, false );			
            AddState( ST_RIGHT, ANIM_RIGHT, ST_NONE, false );			                        
            AddState( ST_PERK, ANIM_PERK, ST_STAND, false );
            AddState( ST_GLITCH, ANIM_GLITCH, ST_STAND, false );            
            AddState( ST_DEFEAT, ANIM_DEFEAT, ST_NONE, false );
            AddState( ST_WIN, ANIM_WIN, ST_NONE, false );            
        }

		/// <summary>
		/// Spawns the model for the id, sets the HUD face and points m_currentState at that
		/// character's stored state. idPlayer must be 0..TYPES-1, because it indexes
		/// m_stateCharacters. The upgrades passed in only feed the HUD bars.
		/// </summary>
		protected virtual void CreateCharacter(int idPlayer, PlayerUpgrades upgrades, Vector3 position, Quaternion rotation)
		{
            m_idPlayer = idPlayer;
			
			switch(m_idPlayer)
			{
				case Player.ADAM:	clip = SApplication.Instantiate(MODEL_ADAM, position, rotation );
                                    m_game.hud.SetPlayerFace("adam");
                                    break;
                                    
				case Player.BREE:	clip = SApplication.Instantiate(MODEL_BREE, position, rotation );
                                    m_game.hud.SetPlayerFace("bree");
                                    break;
                                    
				case Player.CHASE:	clip = SApplication.Instantiate(MODEL_CHASE, position, rotation );
                                    m_game.hud.SetPlayerFace("chase");
                                    break;
                                    
				case Player.LEO:	clip = SApplication.Instantiate(MODEL_LEO, position, rotation ); 
                                    m_game.hud.SetPlayerFace("leo");
                                    break;
			}
            
			// update attributes
			m_globalAnimationSpeed = 1;

            m_currentState = m_stateCharacters[m_idPlayer];
            
            // set upgrade bar
            m_game.hud.SetPlayerUpgrade(GuiHud.UPGRADE_STRENGTH, upgrades.damage);
            m_game.hud.SetPlayerUpgrade(GuiHud.UPGRADE_SHIELD, upgrades.shield);
            m_game.hud.SetPlayerUpgrade(GuiHud.UPGRADE_GLITCH, upgrades.glitch);
            m_game.hud.SetPlayerUpgrade(GuiHud.UPGRADE_PERK, upgrades.perk);
            m_game.hud.SetPlayerUpgrade(GuiHud.UPGRADE_SPEED, upgrades.cooldown);
		}

        /// <summary>
        /// Blocks and steps can be refused, and then false is returned with no state change. After
        /// the base transition, side effects are chosen by m_state. Attack hits land after hitTime
        /// divided by the animation speed, so 300 at speed 0.5 lands after 600. The second switch
        /// reports actions to the tutorial.
        /// </summary>
        protected override bool GotoState(int state)
        {
            switch(state)
            {
            case ST_BLOCK_START:
                if(m_blockDisabled || !m_game.PermitsAction(TutorialManager.PLAYER_BLOCK))
                    return false;
                break;
            case ST_STEP_LEFT:
                if(m_dodgeDisabled || !m_game.PermitsAction(TutorialManager.PLAYER_STEP_LEFT))
                    return false;
                break;
            case ST_STEP_RIGHT:
                if(m_dodgeDisabled || !m_game.PermitsAction(TutorialManager.PLAYER_STEP_RIGHT))
                    return false;                                  
                break;                
                
			}

            base.GotoState(state);

            switch(m_state)
            {
            case ST_STEP_LEFT:
            case ST_STEP_RIGHT:
                    // Each step starts the dodge timer. When it fires, OnEndDodge sends the held
                    // side state to its return animation.
                    m_events.ScheduleEvent(EV_END_DODGE, PlayerData.dodgeDuration);    
                    AudioManager.instance.PlaySound("snd_lru_player_dodge"); 
                                        
                    break;	
            case ST_ATTACK_LEFT:		
                    // The center punch has no sound here. Its sound plays when the hit lands in
                    // OnEvent.
                    m_events.ScheduleEvent(EV_ATTACK_LEFT, PlayerData.hitTime / globalAnimationSpeed);						
                    AudioManager.instance.PlaySound("snd_lru_player_punch_l");
                                        
                    break;
            case ST_ATTACK_CENTER:
                    m_events.ScheduleEvent(EV_ATTACK_CENTER, PlayerData.hitTime / globalAnimationSpeed);					

                    break;
            
            case ST_ATTACK_RIGHT:
                    m_events.ScheduleEvent(EV_ATTACK_RIGHT, PlayerData.hitTime / globalAnimationSpeed);				
                    AudioManager.instance.PlaySound("snd_lru_player_punch_r");
                    break;
                    
            case ST_GLITCH:
                    // The enemy stays paused until EV_ATTACK_GLITCH unpauses it in OnEvent.
                    m_events.ScheduleEvent(EV_ATTACK_GLITCH, GLITCH_HIT_TIME );
                    m_level.enemy.Pause(true);
                    
                    break;
            
            case ST_BLOCK_START:
                    // The shield effect appears only with shields left. Any previous one is
                    // destroyed first, so at most one exists.
                    if(m_currentState.shield > 0){
                        SApplication.DestroyAndNull(ref m_fxShield);
                        m_fxShield = m_game.PlayFx(FX_BLOCK_ACTIVE, m_level.spot.GetMarker(Spot.PLAYER), m_level.spot.rotation); 
                    }
                    break;
            
            case ST_BLOCK_END:
                
                    // remove shield effect
                    SApplication.DestroyAndNull(ref m_fxShield);
                    break;
                    
            case ST_BLOCK_STAND:
                    break;
            }
            
            // Left and right attacks report a counterpunch here, and report their own attack
            // action when the hit lands. The center attack reports only when it lands.
            switch(m_state)
            {
            case ST_BLOCK_START:
                    m_game.OnPlayerAction(TutorialManager.PLAYER_BLOCK);
                    break;
            case ST_PERK:
                    m_game.OnPlayerAction(TutorialManager.PLAYER_PERK);
                    break;            
            case ST_STEP_RIGHT: 
                    m_game.OnPlayerAction(TutorialManager.PLAYER_STEP_RIGHT);
                    break;
            case ST_STEP_LEFT:
                    m_game.OnPlayerAction(TutorialManager.PLAYER_STEP_LEFT);
                    break; 		     
            case ST_ATTACK_LEFT:
                    m_game.OnPlayerAction(TutorialManager.PLAYER_COUNTERPUNCH);
                    break;
            case ST_ATTACK_RIGHT:
                    m_game.OnPlayerAction(TutorialManager.PLAYER_COUNTERPUNCH);
                    break; 
            case ST_ATTACK_CENTER:
                    break;  
            }

            return true;
        }
        
        /// <summary>
        /// Called when a state's clip ends. Only the block start is handled: holding the down key
        /// keeps the shield up, and releasing it lowers the shield.
        /// </summary>
        protected override void OnEndAnimation()
        {
            switch(m_state)
            {
            case ST_BLOCK_START:
                    // keep the shield while the down key remains pressed
                    if(Input.GetKey(KeyCode.DownArrow))
                        GotoState(ST_BLOCK_STAND);
                    else
                        GotoState(ST_BLOCK_END);
                    break;
            }
        }

        #endregion
        

        #region Control
        
		/// <summary>
		/// With cheats enabled, key 8 ends the level as a loss and key 9 ends it as a win.
		/// </summary>
		protected virtual void CheckCheats()
        {
            if(GameDemo.settings.enableCheats)
            {
                if(Input.GetKeyDown(KeyCode.Alpha8)){
                    m_level.OnEndLevel(false);
                }else if(Input.GetKeyDown(KeyCode.Alpha9)){
                    m_level.OnEndLevel(true);
                }
            }

            
		}

		/// <summary>
		/// Polls input every frame. From ST_STAND the priority is block, then attack, then left
		/// step, then right step. GetKey means a held key fires again as soon as the player is back
		/// in ST_STAND. Block stand ends on release. Space and Up are checked in every state.
		/// </summary>
		protected virtual void CheckControls()
		{
            switch(m_state)
            {
            case ST_STAND:
                        if(Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKey(KeyCode.DownArrow))
                            GotoState(ST_BLOCK_START);
                        
                        else if(Input.GetKeyDown(KeyCode.X) || Input.GetKey(KeyCode.X)) 
                            OnAttack();

                        
                        else if(Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKey(KeyCode.LeftArrow)) 
                            GotoState(ST_STEP_LEFT);
                        
                        else if(Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKey(KeyCode.RightArrow))   
                            GotoState(ST_STEP_RIGHT);         
					break;
            case ST_BLOCK_STAND:
                        if(!Input.GetKey(KeyCode.DownArrow)){
                            GotoState(ST_BLOCK_END);
                        }
                        break;
            }
            
            if(Input.GetKeyDown(KeyCode.Space))
            {
                OnPerkActivated();
            }
            
            if(Input.GetKeyDown(KeyCode.UpArrow))
            {
                OnChangeCharacter();
            }            
		}
        
        /// <summary>
        /// Order of checks: the hit cooldown, then a finalizer on a ready enemy, then a pending
        /// good glitch, which is used instead of punching. Only after these is a random attack
        /// picked. A parry window overrides the pick, and right wins if both are open. Left and
        /// right punches pass the tutorial if either their own action or counterpunch is allowed.
        /// </summary>
        protected void OnAttack()
        {
            if(!m_canHit  )
                return;
            
            // sucess parry
            if(m_level.enemy.isReadyForFinalizer)
            {   
                // Pending punch hits are cancelled so a delayed hit cannot reach the enemy after
                // it is defeated.
                CancelAttackHits();
                m_level.OnEnemyDefeated(m_level.enemy.experience, false);
                return;                                
            }
                        
            // fi the player has a good glitch, then activate it
            if(m_currentState.readyForGoodGlitch){
                OnGlitchActivated(true);
                return;
            }
                           
            // avoids repeting the same hit two times consective
            m_lastIndexAttack = SCommon.GetRandomArrayIndex(m_attacks.Length, m_lastIndexAttack);

            // select a random attack
            int attack = m_attacks[m_lastIndexAttack];

            // if attacking with the left parry left                        
            if(m_level.enemy.isReadyForParryLeft){
                attack = ST_ATTACK_LEFT;
            }
            if(m_level.enemy.isReadyForParryRight){
                attack = ST_ATTACK_RIGHT;
            }

            switch(attack)
            {
                case ST_ATTACK_CENTER: if(!m_game.PermitsAction(TutorialManager.PLAYER_ATTACK_CENTER))
                                            return;
                                        break;
                
                case ST_ATTACK_LEFT: if(!m_game.PermitsAction(TutorialManager.PLAYER_ATTACK_LEFT) && !m_game.PermitsAction(TutorialManager.PLAYER_COUNTERPUNCH))
                                        return;
                                    break;
                
                case ST_ATTACK_RIGHT: if(!m_game.PermitsAction(TutorialManager.PLAYER_ATTACK_RIGHT) && !m_game.PermitsAction(TutorialManager.PLAYER_COUNTERPUNCH))
                                        return;
                                    break;
                
            }

            GotoState(attack);

            m_level.enemy.OnPlayerStartHit();
                        
            // Every started attack adds one glitchUnit, subject to the rules in
            // IncreaseGlitchCounter.
            IncreaseGlitchCounter(PlayerData.glitchUnit);

            if(m_currentState.hitCooldown > 0)
            {
                m_canHit = false;
                // The lockout covers the clip plus the cooldown, scaled by speed. For example, 800
                // plus 400 at speed 0.5 gives 2400.
                m_events.ScheduleEvent(EV_ENABLE_HITS, (animationTotalTime + m_currentState.hitCooldown) / globalAnimationSpeed);
            }
        }
        
        /// <summary>
        /// Only opens the character selection GUI, and only when no perk or glitch is active and
        /// the tutorial allows it. The swap itself is done by ChangeCharacter.
        /// </summary>
        protected void OnChangeCharacter()
        {
            if(canChangeCharacter && m_game.PermitsAction(TutorialManager.PLAYER_SELECT_CHARACTER))
            {
                m_game.OnPlayerAction(TutorialManager.PLAYER_SELECT_CHARACTER);

                GuiGame.instance.OnSelectCharacter(); 

            }
        }
        
        /// <summary>
        /// Fired by EV_END_DODGE. Only held or side-hit states return to center. Any other state,
        /// such as an ongoing step or an attack, is left as it is.
        /// </summary>
        protected void OnEndDodge()
        {
            switch(m_state)
            {
                case ST_LEFT:
                case ST_HIT_LEFT:
                    GotoState(ST_RETURN_LEFT);
                    break;
                    
                case ST_RIGHT:
                case ST_HIT_RIGHT:
                    GotoState(ST_RETURN_RIGHT);
                    break;
            }
        }
        
        /// <summary>
        /// Full hits also shake the camera and cost perk progress. Blocked hits pass false and only
        /// apply chip damage. At zero health the level ends as a loss, and the popup and the enemy
        /// notification are skipped.
        /// </summary>
        protected void OnReceiveDamage(float damage, bool isFullHit = true)
        {
            AudioManager.instance.PlaySoundRandomly(new string[]{"snd_lru_player_gethit1", "snd_lru_player_gethit2"}); 
                
            if(isFullHit){
                // camera shake
                m_level.DoCameraShake(2);
                
                IncreasePerkCounter(-PlayerData.perkLossPerHit);
            }

            SetHealth(m_currentState.health - damage);
			
			// check game over status
            if(m_currentState.health <= 0)
			{
				m_level.OnEndLevel(false);
                return;
			}
            
            // Floating damage popup showing the amount, for example "-12".
            ClipEffect damageEffect = GuiManager.instance.effectManager.Add("Swf/lru_combatsim_gui.swf:mcGuiPopupsDamagePoint01");
            damageEffect.AddGuiControl("text", "mcInfoDamage", "", "STR_EMPTY");
            damageEffect.gui.GetControl<GuiText>("mcInfoDamage").SetText("STR_EMPTY", "-"+damage);
            
            m_level.enemy.OnPlayerReceiveHit();		
        }

        
        protected void CancelAttackHits()
        {
            // The id range is inclusive, so the left, center and right hit events are all cancelled.
            m_events.CancelEvents(EV_ATTACK_LEFT, EV_ATTACK_RIGHT);
        }
        
        /// <summary>
        /// Removes the player's own pending punch hits and credits a successful hit to the perk
        /// counter.
        /// </summary>
        public void OnParry()
        {
            CancelAttackHits();

            OnSuccessfulHit();
        }        
        
        /// <summary>
        /// Handles a hit taken while blocking. Under invulnerability it is a perfect block.
        /// Otherwise one shield is spent, unless the infinite-shield cheat is on, and the attack's
        /// damageCover is applied as a non-full hit, which costs no perk and gives no big shake.
        /// </summary>
        private void OnBlockHit(AttackAction attack)
        {
            if(isInvulnerable || GameDemo.cheatInvincible)
            {
                OnPerfectBlockHit();
                return;
            }
            
            AudioManager.instance.PlaySound("snd_lru_player_block_gethit"); 
            
            // create special effect
            m_game.PlayFx(FX_BLOCK, m_level.spot.GetMarker(Spot.PLAYER), m_level.spot.rotation);    
            
            // notify
            m_level.enemy.OnPlayerBlockHit();
            
            // update shield bar
            if(!GameDemo.cheatInfiniteShield)
                m_currentState.shield--;
            m_game.hud.SetCountShield(m_currentState.shield, true);    
            
            m_level.DoCameraShake(1);
            
            // end shield
            if(m_currentState.shield == 0 && m_fxShield != null)
                SApplication.DestroyAndNull(ref m_fxShield);  
            
            OnReceiveDamage(attack.damageCover, false);
        }
        
        /// <summary>
        /// Same feedback as a block: sound, effect, enemy notification and a small shake. No health
        /// or shield is lost.
        /// </summary>
        private void OnPerfectBlockHit()
        {
            AudioManager.instance.PlaySound("snd_lru_player_block_gethit"); 
            
            // create special effect
            m_game.PlayFx(FX_BLOCK, m_level.spot.GetMarker(Spot.PLAYER), m_level.spot.rotation);    
            
            // notify
            m_level.enemy.OnPlayerBlockHit();
            
            m_level.DoCameraShake(1);
            
        }
        
        /// <summary>
        /// A left attack lands only while the player is on the left side, stepping or holding. In
        /// every other state it is ignored, which counts as a dodge.
        /// </summary>
        public void OnEnemyHitLeft(AttackAction attack)
        {
        	if(m_state == ST_LEFT || m_state == ST_STEP_LEFT)
        	{
                if(isInvulnerable || GameDemo.cheatInvincible)
                {
                    OnPerfectBlockHit();
                    return;
                }
                   
                m_game.PlayFx(FX_HIT_LEFT, m_level.spot.GetMarker(Spot.PLAYER_LEFT), m_level.spot.rotation);
                
            	GotoState(ST_HIT_LEFT);
                OnReceiveDamage(attack.damage, true);
        	}        	
        }
        
        /// <summary>
        /// A right attack lands only while the player is on the right side, stepping or holding. In
        /// every other state it is ignored.
        /// </summary>
        public void OnEnemyHitRight(AttackAction attack)
        {
        	if(m_state == ST_RIGHT || m_state == ST_STEP_RIGHT)
        	{
                if(isInvulnerable || GameDemo.cheatInvincible)
                {
                    OnPerfectBlockHit();
                    return;
                }
                    
                m_game.PlayFx(FX_HIT_RIGHT, m_level.spot.GetMarker(Spot.PLAYER_RIGHT), m_level.spot.rotation);
                
            	GotoState(ST_HIT_RIGHT);
                OnReceiveDamage(attack.damage, true);
        	}        	
        }
        
        /// <summary>
        /// An active block takes priority. Otherwise the hit lands unless the player is on, or
        /// stepping to, either side, or is in the perk animation. Side-hit and return states are
        /// still hit.
        /// </summary>
        public void OnEnemyHitCenter(AttackAction attack)
        {
            if(canBlock)
            {
                OnBlockHit(attack);
                return;
            }
            
        	if( m_state != ST_STEP_LEFT && m_state != ST_LEFT 
             && m_state != ST_PERK 
             && m_state != ST_STEP_RIGHT && m_state != ST_RIGHT)
        	{
                if(isInvulnerable || GameDemo.cheatInvincible)
                {
                    OnPerfectBlockHit();
                    return;
                }
                
                m_game.PlayFx(FX_HIT_CENTER, m_level.spot.GetMarker(Spot.PLAYER), m_level.spot.rotation);

            	GotoState(ST_HIT_CENTER);
                OnReceiveDamage(attack.damage, true);
        	}
        }

        /// <summary>
        /// Not hit when holding either side, stepping left or returning left. Stepping right does
        /// not avoid it.
        /// </summary>
        public void OnEnemyHitCenterRight(AttackAction attack)
        {
            if(canBlock)
            {
                OnBlockHit(attack);
                return;
            }
            
        	if( m_state != ST_LEFT && m_state != ST_RIGHT 
             && m_state != ST_STEP_LEFT && m_state != ST_RETURN_LEFT) // enemy should hit orientation
        	{
                if(isInvulnerable || GameDemo.cheatInvincible)
                {
                    OnPerfectBlockHit();
                    return;
                }
                   
                m_game.PlayFx(FX_HIT_RIGHT, m_level.spot.GetMarker(Spot.PLAYER), m_level.spot.rotation);
                
            	GotoState(ST_HIT_CENTER_RIGHT);
                OnReceiveDamage(attack.damage, true);
        	}
        }

        /// <summary>
        /// Mirror of OnEnemyHitCenterRight: stepping right or returning right avoids it, stepping
        /// left does not.
        /// </summary>
        public void OnEnemyHitCenterLeft(AttackAction attack)
        {
            if(canBlock)
            {
                OnBlockHit(attack);
                return;
            }
            
        	if( m_state != ST_LEFT && m_state != ST_RIGHT 
             && m_state != ST_STEP_RIGHT && m_state != ST_RETURN_RIGHT) // enemy should hit orientation
        	{
                if(isInvulnerable || GameDemo.cheatInvincible)
                {
                    OnPerfectBlockHit();
                    return;
                }
                   
                m_game.PlayFx(FX_HIT_LEFT, m_level.spot.GetMarker(Spot.PLAYER), m_level.spot.rotation);
                
            	GotoState(ST_HIT_CENTER_LEFT);
                OnReceiveDamage(attack.damage, true);
        	}
        }

        /// <summary>
        /// Starts the perk if the tutorial allows it and the counter has filled. The pending dodge
        /// end is cancelled, so a perk started mid-dodge does not get pulled back to center. The
        /// duration is read before ActivatePerk. A reporting event then drives the draining power
        /// bar through OnEventProgress and finally ends the perk.
        /// </summary>
        protected void OnPerkActivated()
        {
            if(!m_game.PermitsAction(TutorialManager.PLAYER_PERK))
                return;
                
            // check if perk can be initiated
            if(!m_currentState.perkEnabled)
                return;
            
            // cancel end dodge
            m_events.CancelEvent(EV_END_DODGE);
            
            // first activate it
            float duration = m_currentState.perkTime;
            m_currentState.ActivatePerk(true);
            m_currentState.perkCounter = 0;
                        
            //  set new state
            GotoState(ST_PERK);
            
            // schedule
            m_events.ScheduleReportingEvent(EV_END_PERK, duration);
            
            // play fx for perk no matter wich char
            SApplication.DestroyAndNull(ref m_fxPerk);
            // Chase gets the shield-styled effect. It is placed at the actor's position property.
            m_fxPerk = m_game.PlayFx((m_idPlayer == CHASE)? FX_PERK_SHIELD : FX_PERK, position, m_level.spot.rotation);
            
            // set attribute for each character
            switch(m_idPlayer)
            {
                case Player.ADAM:
                    m_level.enemy.isScratchVulnerable = true;
                    break;
                    
                case Player.CHASE:
                    isInvulnerable = true;
                    break;

                case Player.BREE:
                    m_level.enemy.ForceDizzy(duration);
                    m_level.motionBlur = true;
                    break;
                    
                case Player.LEO:
                    // Leo regenerates chaseRegeneration / 1000 health per unit of dt while the
                    // perk runs. For example, a setting of 50 gives 0.05.
                    m_healthRegeneration =  GameDemo.settings.chaseRegeneration / 1000.0f;
                    break;
            }
            
            m_level.OnPlayerPerkActivated();
        }
        
        /// <summary>
        /// Undoes the per-character perk effect for the current m_idPlayer. The guard makes
        /// repeated calls, such as from OnEnemyDefeated, do nothing when no perk is active.
        /// </summary>
        protected void OnEndPerk()
        {
            if(!m_currentState.perkActive)
                return;
            
            // activate it
            m_currentState.ActivatePerk(false);
            
            // set attribute for each character
            switch(m_idPlayer)
            {
                case Player.ADAM:
                    m_game.level.enemy.isScratchVulnerable = false;
                    break;
                case Player.CHASE:
                    isInvulnerable = false;
                    break;
                    
                case Player.BREE:
                    m_level.motionBlur = false;
                    break;

                case Player.LEO:
                    m_healthRegeneration = 0;
                    // Calling SetHealth again redraws the bar with the regeneration flag now off.
                    SetHealth(m_currentState.health);
                    break;
                    
            }
			
			// remove fx
			SApplication.DestroyAndNull(ref m_fxPerk);
        }
        
        /// <summary>
        /// Ignored unless the perk is still incomplete. The counter is floored at 0 and capped at
        /// PERK_MAX, where the perk is enabled. For example, 90 + 15 gives 100 and enables the
        /// perk, and 5 - 10 gives 0.
        /// </summary>
        protected void IncreasePerkCounter(float increment)
        {
			if( !m_currentState.perkIncomplete )
                return;
                
			m_currentState.perkCounter += increment;

			if(m_currentState.perkCounter < 0) m_currentState.perkCounter = 0;
			
            if(m_currentState.perkCounter >= PERK_MAX)
            {
                m_currentState.perkCounter = PERK_MAX;
                m_currentState.EnablePerk();
                
                m_game.RegisterEventTutorial(TutorialManager.EVENT_PERK_ENABLED);
            }
            
            m_game.hud.SetPlayerPower(m_currentState.perkCounter / PERK_MAX);

            
		}
		
        /// <summary>
        /// Frozen while a glitch is active or a good glitch is waiting. During a perk, only gains
        /// are ignored, so the timed decay still applies. On reaching GLITCH_MAX a roll decides:
        /// with probability 0.3, a Random.value of 0.25 makes it good, and 0.6 makes it bad at
        /// once.
        /// </summary>
        protected void IncreaseGlitchCounter(float increment)
        {
            // check if glitch respaunment is ready
			if(m_currentState.glitchActive || m_currentState.readyForGoodGlitch)
				return;
            
            // if perk is activated it does not glicth with hits
            if(m_currentState.perkActive && increment > 0)
                return;
			
            SetGlitch(m_currentState.glitchCounter + increment);
			
            if(m_currentState.glitchCounter >= GLITCH_MAX)
			{
                float rnd = Random.value;
                bool isGoodGlitch = GameDemo.cheatGoodGlitch || rnd < m_currentState.goodGlitchProbability;
                                                
                SApplication.Warn("GLITCH REACHED: " + m_currentState.goodGlitchProbability + " r:" + rnd + " Cheat: " + GameDemo.cheatGoodGlitch);
                if(isGoodGlitch)                
                {
                    // A good glitch is only armed here. The player's next attack in OnAttack
                    // triggers it.
                    m_currentState.SetReadyForGoodGlitch();
                }
                else
                {
                    OnGlitchActivated(false);
                }
            }
            
            
        }
        
        /// <summary>
        /// A good glitch enters ST_GLITCH, which pauses the enemy and schedules the glitch hit. A
        /// bad glitch applies a timed penalty that depends on the current character and ends
        /// through EV_END_GLITCH. Only the bad glitch message gets an end callback.
        /// </summary>
        public void OnGlitchActivated(bool goodGlitch)
        {
            if(goodGlitch)
            {
                m_currentState.ActivateGoodGlitch();
                GotoState(ST_GLITCH);
                
                m_game.PlayFx(FX_GLITCH_GOOD, m_level.spot.GetMarker(Spot.PLAYER), m_level.spot.rotation);
                AudioManager.instance.PlaySound("snd_lru_player_good_glitch"); 
            }
            else
            {
                m_currentState.ActivateBadGlitch();
                AudioManager.instance.PlaySound("snd_lru_player_bad_glitch"); 
                m_events.ScheduleEvent(EV_END_GLITCH, PlayerData.badGlitchTime);
                
                switch(m_idPlayer)
                {
                    case Player.ADAM:
                        m_damageFactor = 0.5f;
                        break;
                        
                    case Player.CHASE:
                        m_blockDisabled = true;
                        break;
                        
                    case Player.BREE:
                    case Player.LEO:
                        m_dodgeDisabled = true;
                        break;
                }
            }
            
            // schedule achievement
            Achievements.instance.RegisterEvent(goodGlitch? Achievements.EVENT_GOOD_GLITCH: Achievements.EVENT_BAD_GLITCH);

            /// Displays message
            ClipEffect efx = m_game.SetClipEffect("Swf/lru_combatsim_gui.swf:mcGuiMessages", GameDemo.CLIP_EFX_RIGHT_BOTTOM, 1, (goodGlitch? null : new ClipEffect.CallbackEffect(OnEndMessageBadGlitch)) );
            // The message effect may be null, and then the text control is skipped.
            if(efx != null)
                efx.AddGuiControl("text_2", "mcGuiMessage", "gui_txt_screen_message01", "STR_LVL_GLITCH");
            
			if(goodGlitch)
                GuiManager.instance.effectManager.Add("Swf/lru_combatsim_gui.swf:mcGuiFxGlitchGood");
			else
                GuiManager.instance.effectManager.Add("Swf/lru_combatsim_gui.swf:mcGuiFxGlitchBad");
            
            // glitch in menu
            GuiManager.instance.effectManager.Add("Swf/lru_combatsim_gui.swf:mcGuiFxGlitch04");
            
            // Only the bar is cleared here. The counter is reset by ResetGlitches, either when the
            // glitch hit lands or when the bad glitch ends.
            m_game.hud.SetGlitchBar(0);
        }
        
        /// <summary>
        /// Lifts the bad-glitch penalty for the current character and clears the glitch state and
        /// bar. The guard makes repeated calls harmless.
        /// </summary>
        public void OnEndBadGlitch()
        {
            if(!m_currentState.glitchActive)
                return;
            
            // restore
            m_currentState.ResetGlitches();
            SetGlitch(0);
            
            switch(m_idPlayer)
            {
                case Player.ADAM:
                    m_damageFactor = 1;
                    break;
                    
                case Player.CHASE:
                    m_blockDisabled = false;
                    break;
                    
                case Player.BREE:
                case Player.LEO:
                    m_dodgeDisabled = false;
                    break;
            }
        }
        
        /// <summary>
        /// Runs after the bad-glitch message closes. If the penalty is still active, it queues the
        /// tutorial hint for that character's penalty, passing the remaining time. If the penalty
        /// has already expired, nothing is shown.
        /// </summary>
        protected void OnEndMessageBadGlitch(ClipEffect efx)
        {
            float time = m_events.GetRemainingTime(EV_END_GLITCH);   
             
            if(time > 0)
            {
                switch(m_idPlayer)
                {
                    case Player.ADAM:
                        m_game.RegisterEventTutorial(TutorialManager.EVENT_ATTACK_WEAK, time);
                        break;
                        
                    case Player.CHASE:
                        m_game.RegisterEventTutorial(TutorialManager.EVENT_SHIELD_LOCKED, time);
                        break;
                        
                    case Player.BREE:
                    case Player.LEO:
                        m_game.RegisterEventTutorial(TutorialManager.EVENT_DODGE_LOCKED, time);
                        break;
                        
                }
            }
                
             
            
        }

        /// <summary>
        /// Called from OnParry.
        /// </summary>
        public void OnSuccessfulHit()
        {
            IncreasePerkCounter(PlayerData.perkHit);      
        }

        public void OnDodge()
        {
            IncreasePerkCounter(PlayerData.perkDodge);
        }

        /// <summary>
        /// Dispatches m_events timers. Punch damage is enemyFactor × damageFactor × hitDamage; for
        /// example, 1.5 × 0.5 × 20 gives 15. Scratch damage is scaled the same way. The glitch hit
        /// uses enemyFactor × goodGlitchDamage, without m_damageFactor.
        /// </summary>
        public void OnEvent(int idEvent, params object[] eventParameters)
        {
            switch(idEvent)
            {
                case EV_ATTACK_LEFT:       
                    m_level.enemy.OnPlayerHitLeft(m_enemyFactor * m_damageFactor * m_currentState.hitDamage, m_enemyFactor * m_damageFactor * PlayerData.GetData(m_idPlayer).scratchDamage);
                                        
                    m_game.OnPlayerAction(TutorialManager.PLAYER_ATTACK_LEFT);
                    break;
                    
                case EV_ATTACK_RIGHT:      
                    m_level.enemy.OnPlayerHitRight(m_enemyFactor * m_damageFactor * m_currentState.hitDamage, m_enemyFactor * m_damageFactor * PlayerData.GetData(m_idPlayer).scratchDamage);
                                        
                    m_game.OnPlayerAction(TutorialManager.PLAYER_ATTACK_RIGHT);
                    break;    

                case EV_ATTACK_CENTER:       
                    m_level.enemy.OnPlayerHitCenter(m_enemyFactor * m_damageFactor * m_currentState.hitDamage, m_enemyFactor * m_damageFactor * PlayerData.GetData(m_idPlayer).scratchDamage);
                    
                    m_game.OnPlayerAction(TutorialManager.PLAYER_ATTACK_CENTER);
                    AudioManager.instance.PlaySound("snd_lru_player_punch_c");
                    break;                                
                    
                case EV_ATTACK_GLITCH:     
                    m_level.enemy.Pause(false);
                    m_level.enemy.ForceParryHit(m_enemyFactor * m_currentState.goodGlitchDamage);
                    
                    //restore glitch
                    m_currentState.ResetGlitches();
                    SetGlitch(0);
                    
                    AudioManager.instance.PlaySound("snd_lru_player_punch_c");
                    break;
                        
                case EV_ENABLE_HITS:        
                    m_canHit = true;
                    break;
                    
                case EV_END_PERK:           
                    OnEndPerk();
                    break;
                    
                case EV_GLITCH_TIME:
                    IncreaseGlitchCounter(-PlayerData.glitchUnit);
                    break;
                    
                case EV_END_GLITCH:
                    OnEndBadGlitch();
                    break;
                    
                case EV_END_DODGE:
                    OnEndDodge();
                    break;
            }
        }
        
        /// <summary>
        /// Only the perk timer reports progress. Its time / totalTime ratio is passed straight to
        /// the power bar.
        /// </summary>
        public void OnEventProgress(int idEvent, float time, float totalTime)
        {
            switch(idEvent)
            {
                case EV_END_PERK:                  
                    m_game.hud.SetPlayerPower(time / totalTime);
                    break;
            }
        }

        /// <summary>
        /// Slows the player's animations for the break. The camera zooms in only for full breaks,
        /// not mini ones.
        /// </summary>
        public void OnEnemyStartBreak(bool isMiniBreak = false)
        {
            if(!m_isInEnemyBreak)
            {
                m_isInEnemyBreak = true;
                
                globalAnimationSpeed = PlayerData.breakSpeedFactor;

                if(!isMiniBreak)
                    m_level.spot.OnZoomIn();
            }
        }
        
        /// <summary>
        /// Restores normal speed and zooms out. The zoom-out also runs after a mini break, which
        /// did not zoom in.
        /// </summary>
        public void OnEnemyEndBreak()
        {
            if(m_isInEnemyBreak)
            {
                m_isInEnemyBreak = false;
                
                globalAnimationSpeed = 1;
                
                m_level.spot.OnZoomOut();
            }
        }
        
        /// <summary>
        /// Timers are cancelled before the end handlers run, so neither can fire later on the next
        /// enemy.
        /// </summary>
        public void OnEnemyDefeated()
        {
            // cancel perk; its timer goes too, and the power bar shows the counter again
            m_events.CancelEvent(EV_END_PERK);
            OnEndPerk();
            m_game.hud.SetPlayerPower(m_currentState.perkCounter / PERK_MAX);
            
            // clear glitch
            m_events.CancelEvent(EV_END_GLITCH);
            OnEndBadGlitch();
        }
        
        public void PlayWinAnimation()
        {
            GotoState(ST_WIN);
        }
        
        public void PlayStandAnimation()
        {
            GotoState(ST_STAND);
        }
        
        #endregion
        
        #region Update
        
        /// <summary>
        /// Regenerates every benched character at the background rate until it reaches the limit.
        /// With a setting of 2, the rate is 0.002 per unit of dt, so dt 16 adds 0.032. A character
        /// already above the limit is left unchanged, not reduced.
        /// </summary>
        private void UpdateStatesBackground(float dt)
        {
            for(int i = m_stateCharacters.Length - 1; i >= 0; --i)
            {
                if(i != m_idPlayer)
                {
                    // only do when life is not max
                    if(m_stateCharacters[i].health < m_backgroundRegenerationLimit)
                        m_stateCharacters[i].health = Mathf.Min(m_stateCharacters[i].health + dt * m_backgroundRegenerationRate, m_backgroundRegenerationLimit);
                    
                }
            }
        }

		/// <summary>
		/// Timers advance first, so delayed hits and ends happen before input is read. Then come
		/// active regeneration, input, cheats, clip-end handling, benched regeneration and the
		/// unlimited-perk cheat.
		/// </summary>
		public override void Update(float dt)
		{
            m_events.Update(dt);

            if(m_healthRegeneration > 0)
            {
                SetHealth(m_currentState.health + dt * m_healthRegeneration);
            }
			
			CheckControls();
			CheckCheats();
          	CheckEndAnimation();
            
            UpdateStatesBackground(dt);
            
            if(GameDemo.cheatUnlimitedPerk)
                IncreasePerkCounter(GameDemo.settings.cheatUnlimitPerkSpeed * dt);
		}

        /// <summary>
        /// Shows or hides the model and any live perk or shield effect together.
        /// </summary>
        public override void SetActive(bool active)
        {
            if(m_fxPerk != null)
                m_fxPerk.SetActive(active);

            if(m_fxShield != null)
                m_fxShield.SetActive(active);

            m_clip.SetActive(active);
        }

        /// <summary>
        /// Frees the effects, character states and timer queue before the base. After this, Update
        /// must not run, since m_events is null.
        /// </summary>
        public override void Free()
        {
            // destroy fx
            SApplication.DestroyAndNull(ref m_fxPerk);
            SApplication.DestroyAndNull(ref m_fxShield);
            
            m_stateCharacters = null;
            m_currentState = null;

            m_events.Free();
            m_events = null;
            
			base.Free();
        }

		#endregion
	}
}
