/*
 * Runs one enemy in a one-on-one fight: it loads the model, moves through animation states,
 * attacks the player and takes hits. The constructor picks a prefab from the level entry's model
 * and color, finds the bones that effects attach to, and registers every animation state with the
 * SActor base. EnemyAction decides what to do and calls the Do* methods, and each one ends by
 * calling m_action.OnActionComplete. Attacks schedule SEventGenerator events at fractions of the
 * animation length, and these come back through OnEvent to hit the player or open dodge and parry
 * windows. Player hits enter through OnPlayerHit*, where canBeHit and m_metaState decide between a
 * full hit and a scratch, and damage ends in defeat. Update must run every frame, because it
 * drives the events, the action, the parry checks and the end-of-animation callbacks.
 */
using UnityEngine;
using System.Collections.Generic;
using Obnotia.Core;
using Obnotia.Game;
using Obnotia.Utils;
using Gui;
using Gui.controls;

namespace Game
{
	public class Enemy : SActor, SIEventObserver
	{
		/// <summary>
		/// Model keys compared with enemy.model. They choose the prefab name, the HUD face, the
		/// bone set and the special handling for bosses.
		/// </summary>
		public const string LIGHT = "light";
		public const string MEDIUM = "medium";
		public const string HEAVY = "heavy";
		public const string FLYING = "flying";
		public const string BOSS = "boss";

		/// <summary>
		/// Color indices. RED uses the base prefab and the others add a suffix. A boss stores -1
		/// whatever color was passed. COLORS is the count of the four indices above.
		/// </summary>
		public const int RED = 0;
		public const int YELLOW = 1;
		public const int BLUE = 2;
		public const int GREEN = 3;
		public const int COLORS = 4;

		/// <summary>
		/// Prefab path prefix. The model key and an optional color suffix are appended, for example
		/// "enemy/lru_enemy_" + "medium" + "_2" for a green medium enemy.
		/// </summary>
		public const string MODEL_PATH =  "enemy/lru_enemy_";

		/// <summary>
		/// Child paths passed to Transform.Find on the clip's root. Find returns null when a path
		/// does not exist in the loaded rig, and that null is then handed to AttachFx as the
		/// parent.
		/// </summary>
		protected const string BONE_LEFT = "Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Spine1/Bip01 Spine2/Bip01 Neck/Bip01 L Clavicle/Bip01 L UpperArm/Bip01 L Forearm/Bip01 L Hand/power_l";
		protected const string BONE_RIGHT = "Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Spine1/Bip01 Spine2/Bip01 Neck/Bip01 R Clavicle/Bip01 R UpperArm/Bip01 R Forearm/Bip01 R Hand/power_r";
		protected const string BONE_CENTER = "Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Spine1/Bip01 Spine2/Bip01 Neck/Bip01 Head/power_c";
		protected const string BONE_THRUSTER_LEFT = "Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Spine1/Bip01 Spine2/bip01_turbine/turbo_l";
		protected const string BONE_THRUSTER_RIGHT = "Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Spine1/Bip01 Spine2/bip01_turbine/turbo_r";
		protected const string BONE_FOOT_LEFT = "Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 L Thigh/Bip01 L Calf/Bip01 L Foot/Bip01 L Toe0";
		protected const string BONE_FOOT_RIGHT = "Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 R Thigh/Bip01 R Calf/Bip01 R Foot/Bip01 R Toe0";
		/// <summary>
		/// The flying rig has its own hierarchy. The constructor also uses these three paths in
		/// place of the foot bones for flying enemies.
		/// </summary>
		protected const string BONE_FLYING_LEFT = "Bip/Bip01_puente DE/SHAPE_ NAVE IZ/Bip01_nave DE/power_r";
		protected const string BONE_FLYING_RIGHT = "Bip/Bip01_puente IZ/SHAPE_ NAVE DE/bip01_nave IZ/power_l";
		protected const string BONE_FLYING_CENTER = "Bip/Bip01_puente CE/SHAPE_ NAVE CE/Bip01_nave C/power_c";

		/// <summary>
		/// Effects for scratches, which are hits that land while the meta-state is INVULNERABLE.
		/// The _STRONG variants are used when isScratchVulnerable is set.
		/// </summary>
		protected const string FX_SCRATCH_LEFT					=	"effects/player_scratch_right";
		protected const string FX_SCRATCH_RIGHT					=	"effects/player_scratch_left";
		protected const string FX_SCRATCH_CENTER				=	"effects/player_scratch_center";
		protected const string FX_SCRATCH_LEFT_STRONG			=	"effects/player_scratch_right_str";
		protected const string FX_SCRATCH_RIGHT_STRONG			=	"effects/player_scratch_left_str";
		protected const string FX_SCRATCH_CENTER_STRONG			=	"effects/player_scratch_center_str";

		/// <summary>
		/// Effects played at the spot's enemy marker for full hits, parry hits and forced parry
		/// hits.
		/// </summary>
		protected const string FX_HIT_LEFT		=	"effects/player_hit_right_str";
		protected const string FX_HIT_RIGHT		=	"effects/player_hit_left_str";
		protected const string FX_HIT_CENTER	=	"effects/player_hit_center_str";

		protected const string FX_BREAK					=	"effects/break";

		/// <summary>
		/// Charge effects go on when an attack starts. Beam effects go on at EV_ATTACK_RANGE_START.
		/// FreeEffects destroys both at EV_ATTACK_RANGE_END or on the next state change. The
		/// thruster effect and the parry alert use the same slots and follow the same rules.
		/// </summary>
		protected const string FX_CHARGE_BEAM_LIGHT		=	"effects/enemy_beam_low_charge";
		protected const string FX_BEAM_LIGHT			=	"effects/enemy_beam_low";
		protected const string FX_CHARGE_BEAM_HEAVY		=	"effects/enemy_beam_str_charge";
		protected const string FX_BEAM_HEAVY			=	"effects/enemy_beam_str";
		protected const string FX_PARRY_INDICATOR		= 	"effects/enemy_parry_alert";
		protected const string FX_THRUSTER				=	"effects/boss_fly_effect_up";
		protected const string FX_DEFEAT				=	"effects/enemy_defeat_gp";

		/// <summary>
		/// Clip names paired with the ST_ states in the constructor's AddState calls.
		/// </summary>
		protected const string ANIM_STAND					=	"stand";
		protected const string ANIM_BREAK					=	"break";
		protected const string ANIM_DIZZY					=	"dizzy";
		protected const string ANIM_TAUNT					=	"angry";
		protected const string ANIM_DEFEAT					=	"defeat";
		protected const string ANIM_BLOCK_START				=	"block_start";
		protected const string ANIM_BLOCK_STAND				=	"block_stand";
		protected const string ANIM_BLOCK_END				=	"block_end";
		protected const string ANIM_HIT_LEFT				=	"hit_left";
		protected const string ANIM_HIT_CENTER				=	"hit_center";
		protected const string ANIM_HIT_RIGHT				=	"hit_right";
		protected const string ANIM_HIT_PARRY				=	"hit_parry";
		protected const string ANIM_ATTACK_LIGHT_LEFT_1		=	"lightattack_l01";
		protected const string ANIM_ATTACK_LIGHT_RIGHT_1	=	"lightattack_r01";
		protected const string ANIM_ATTACK_LIGHT_LEFT_2		=	"lightattack_l02";
		protected const string ANIM_ATTACK_LIGHT_RIGHT_2	=	"lightattack_r02";
		protected const string ANIM_ATTACK_LIGHT_LEFT_3		=	"lightattack_l03";
		protected const string ANIM_ATTACK_LIGHT_RIGHT_3	=	"lightattack_r03";
		protected const string ANIM_ATTACK_LIGHT_LEFT_4		=	"lightattack_l04";
		protected const string ANIM_ATTACK_LIGHT_RIGHT_4	=	"lightattack_r04";
		protected const string ANIM_ATTACK_HEAVY_LEFT_1		=	"heavyattack_l01";
		protected const string ANIM_ATTACK_HEAVY_CENTER_1	=	"heavyattack_c01";
		protected const string ANIM_ATTACK_HEAVY_RIGHT_1	=	"heavyattack_r01";
		protected const string ANIM_ATTACK_HEAVY_LEFT_2		=	"heavyattack_l02";
		protected const string ANIM_ATTACK_HEAVY_CENTER_2	=	"heavyattack_c02";
		protected const string ANIM_ATTACK_HEAVY_RIGHT_2	=	"heavyattack_r02";
		protected const string ANIM_ATTACK_HEAVY_LEFT_3		=	"heavyattack_l03";
		protected const string ANIM_ATTACK_HEAVY_CENTER_3	=	"heavyattack_c03";
		protected const string ANIM_ATTACK_HEAVY_RIGHT_3	=	"heavyattack_r03";
		protected const string ANIM_ATTACK_HEAVY_LEFT_4		=	"heavyattack_l04";
		protected const string ANIM_ATTACK_HEAVY_CENTER_4	=	"heavyattack_c04";
		protected const string ANIM_ATTACK_HEAVY_RIGHT_4	=	"heavyattack_r04";
		protected const string ANIM_ATTACK_SPECIAL			=	"special";
		protected const string ANIM_DODGE_START				=	"dodge_start";
		protected const string ANIM_DODGE_STAND				=	"dodge_stand";
		protected const string ANIM_DODGE_END				=	"dodge_end";

		/// <summary>
		/// Numeric order matters here. isBlocking tests 6..8, OnEndAnimation's hit branch tests
		/// 9..11, isAttacking tests 13..33 and isDodging tests 34..36, so a new state placed inside
		/// one of these ranges would change those checks. ST_END is the final state after the
		/// defeat animation.
		/// </summary>
		protected const int ST_STAND				=	1;
		protected const int ST_BREAK				=	2;		
		protected const int ST_DIZZY				=	3;
		protected const int ST_TAUNT				=	4;
		protected const int ST_DEFEAT				=	5;
		protected const int ST_BLOCK_START			=	6;
		protected const int ST_BLOCK_STAND			=	7;
		protected const int ST_BLOCK_END			=	8;
		protected const int ST_HIT_LEFT				=	9;
		protected const int ST_HIT_CENTER			=	10;
		protected const int ST_HIT_RIGHT			=	11;
		protected const int ST_HIT_PARRY			=	12;
		protected const int ST_ATTACK_LIGHT_LEFT_1	=	13;
		protected const int ST_ATTACK_LIGHT_RIGHT_1	=	14;
		protected const int ST_ATTACK_LIGHT_LEFT_2	=	15;
		protected const int ST_ATTACK_LIGHT_RIGHT_2	=	16;
		protected const int ST_ATTACK_LIGHT_LEFT_3	=	17;
		protected const int ST_ATTACK_LIGHT_RIGHT_3	=	18;
		protected const int ST_ATTACK_LIGHT_LEFT_4	=	19;
		protected const int ST_ATTACK_LIGHT_RIGHT_4	=	20;
		protected const int ST_ATTACK_HEAVY_LEFT_1	=	21;
		protected const int ST_ATTACK_HEAVY_CENTER_1=	22;
		protected const int ST_ATTACK_HEAVY_RIGHT_1	=	23;
		protected const int ST_ATTACK_HEAVY_LEFT_2	=	24;
		protected const int ST_ATTACK_HEAVY_CENTER_2=	25;
		protected const int ST_ATTACK_HEAVY_RIGHT_2	=	26;
		protected const int ST_ATTACK_HEAVY_LEFT_3	=	27;
		protected const int ST_ATTACK_HEAVY_CENTER_3=	28;
		protected const int ST_ATTACK_HEAVY_RIGHT_3	=	29;
		protected const int ST_ATTACK_HEAVY_LEFT_4	=	30;
		protected const int ST_ATTACK_HEAVY_CENTER_4=	31;
		protected const int ST_ATTACK_HEAVY_RIGHT_4	=	32;
		protected const int ST_ATTACK_SPECIAL		=	33;
		protected const int ST_DODGE_START			=	34;
		protected const int ST_DODGE_STAND			=	35;
		protected const int ST_DODGE_END			=	36;
		protected const int ST_END					=	37;

		/// <summary>
		/// Scheduled event ids, kept apart from the state ids 1..37. ScaleTimes and CancelEvents
		/// take EV_ATTACK_LEFT and EV_ATTACK_RANGE_END as a pair of bounds. The hit and ranged
		/// events therefore sit together from 100 to 106, and EV_CHECK_PLAYER_DODGE at 107 falls
		/// outside that pair.
		/// </summary>
		protected const int EV_ATTACK_LEFT						=	100;
		protected const int EV_ATTACK_LEFT_CENTER				=	101;
		protected const int EV_ATTACK_CENTER					=	102;
		protected const int EV_ATTACK_RIGHT_CENTER				=	103;
		protected const int EV_ATTACK_RIGHT						=	104;
		protected const int EV_ATTACK_RANGE_START				=	105;
		protected const int EV_ATTACK_RANGE_END					=	106;
		protected const int EV_CHECK_PLAYER_DODGE				=	107;
		protected const int EV_END_BLOCK_BREAK					=	108;
		protected const int EV_END_HITS_DODGE_BREAK				=	109;
		protected const int EV_END_DIZZY						=	110;
		protected const int EV_PLAYER_PARRY_START				=	111;
		protected const int EV_PLAYER_PARRY_END					=	112;
		protected const int EV_END_BLOCK						=	113;
		protected const int EV_END_STAND						=	114;
		protected const int EV_END_DODGE						=	115;
		protected const int EV_END_PARRY_HIT					=	116;

		/// <summary>
		/// Sits on top of the animation state and decides how player hits count. In INVULNERABLE a
		/// hit only scratches. In the other states it is a full hit. DODGE_BREAK is the slowed
		/// attack before any hit lands, and DODGE_BREAK_HITS follows the first hit in that break.
		/// </summary>
		protected enum State
		{
			INVULNERABLE = 0,
			DIZZY,
			BLOCK_BREAK,
			DODGE_BREAK,
			DODGE_BREAK_HITS
		};

		/// <summary>
		/// Passed to m_level.OnEnemyDefeated once the defeat particle effect has finished. It
		/// starts at 0.
		/// </summary>
		public int experience;
		/// <summary>
		/// When true, hits on an INVULNERABLE enemy deal hitDamage as strong hits instead of
		/// scratchDamage.
		/// </summary>
		public bool isScratchVulnerable;

		protected GameDemo m_game;
		protected Level m_level;
		/// <summary>
		/// Makes the enemy's decisions, and receives its completion, hit and break callbacks.
		/// </summary>
		protected EnemyAction m_action;
		/// <summary>
		/// Created with this enemy as its observer, so every scheduled event arrives at OnEvent.
		/// </summary>
		protected SEventGenerator m_events;
		protected State m_metaState;

		/// <summary>
		/// The denominator for the HUD health ratio. It is set through initialHealth and not by the
		/// constructor.
		/// </summary>
		protected float m_initHealth;
		protected float m_health;

		protected int m_color;
		protected bool m_isBoss;
		/// <summary>
		/// A one-shot flag. It is set the first time health falls below 20% of initialHealth, so
		/// the boss music change happens only once.
		/// </summary>
		protected bool m_isNearDeath=false;

		public float initialHealth
		{
			get { return m_initHealth; }
			// Setting the initial value also refills current health. Assigning it mid-fight
			// therefore heals the enemy completely.
			set { m_health = m_initHealth = value; }
		}

		public float health
		{
			get { return m_health; }

		}

		/// <summary>
		/// Covers every light, heavy and special attack, because those ids run contiguously from 13
		/// to 33.
		/// </summary>
		public bool isAttacking
		{
			get { return m_state >= ST_ATTACK_LIGHT_LEFT_1 && m_state <= ST_ATTACK_SPECIAL; }
		}

		public bool isDodging
		{
			get { return m_state >= ST_DODGE_START && m_state <= ST_DODGE_END; }
		}

		public bool isBlocking
		{
			get { return m_state >= ST_BLOCK_START && m_state <= ST_BLOCK_END; }
		}

		/// <summary>
		/// GotoState sets this to true on every transition, then clears it for block, dodge, defeat
		/// and end states. DoAttack clears it after GotoState for heavy ranged and special attacks,
		/// and that order matters: clearing it earlier would be overwritten.
		/// </summary>
		protected bool m_canBeHit;
		public bool canBeHit
		{
			get { return m_canBeHit; }
		}

		/// <summary>
		/// The side melee attack now open to a counter. DoAttack stores it with checkParry false.
		/// EV_PLAYER_PARRY_START sets checkParry true, and a parry hit, the window's end,
		/// ForceDizzy or ForceParryHit clears it.
		/// </summary>
		protected AttackAction m_attackForParry;
		public bool isReadyForParryRight
		{
			get { return m_attackForParry != null &&  m_attackForParry.checkParry &&  m_attackForParry.isRightSide; }
		}

		public bool isReadyForParryLeft
		{
			get { return m_attackForParry != null &&  m_attackForParry.checkParry &&  m_attackForParry.isLeftSide; }
		}

		/// <summary>
		/// True once health is at or below zero while dizzy, or at any point for a boss.
		/// OnReceiveDamage does not defeat those enemies, so they wait for a finalizer.
		/// </summary>
		public bool isReadyForFinalizer
		{
			get { return m_health <= 0f && (m_metaState == State.DIZZY || m_isBoss); }
		}

		/// <summary>
		/// -1 for a boss. Otherwise it is one of RED..GREEN.
		/// </summary>
		public int color
		{
			get { return m_color; }
		}

		/// <summary>
		/// Effect handles filled by AttachFx and cleared by DestroyAndNull through ref. FreeEffects
		/// destroys all of them except m_fxDefeat, which Update destroys after the defeat particles
		/// end.
		/// </summary>
		protected GameObject m_fxBeamLeft;
		protected GameObject m_fxBeamChargeLeft;
		protected GameObject m_fxBeamRight;
		protected GameObject m_fxBeamChargeRight;
		protected GameObject m_fxBeamCenter;
		protected GameObject m_fxBeamChargeCenter;
		protected GameObject m_fxParry;
		protected GameObject m_fxDefeat;

		/// <summary>
		/// Update polls IsAlive on this to learn when the defeat effect has finished.
		/// </summary>
		protected ParticleSystem m_fxDefeatParticleSystem;

		protected Transform m_boneBeamLeft;
		protected Transform m_boneBeamRight;
		protected Transform m_boneBeamCenter;
		protected Transform m_boneThrusterLeft;
		protected Transform m_boneThrusterRight;
		protected Transform m_boneFootLeft;
		protected Transform m_boneFootRight;

		/// <summary>
		/// Maps an Action attack id to its state id. AddAttackState fills it, and DoAttack indexes
		/// it, so an attack id that was never registered throws KeyNotFoundException.
		/// </summary>
		protected Dictionary<int, int> m_attackStates;
		/// <summary>
		/// A reaction saved by DoStandBlock or DoStandDodge. OnPlayerStartHit uses it if the player
		/// swings during the stand, then resets it to ST_NONE.
		/// </summary>
		protected int m_standHitState;

		/// <summary>
		/// Selects the flying sound set for heavy attacks in GotoState.
		/// </summary>
		protected bool m_isFlying;

		/// <summary>
		/// The base receives no clip, and the prefab instantiated here becomes the clip. Bone
		/// lookups, HUD setup and state registration all need that clip, the EnemyAction and the
		/// event generator, so the order of steps below matters.
		/// </summary>
		public Enemy(GameDemo game, Level level, Vector3 position, Quaternion rotation, EnemyLevelEntry enemy, int color)
			: base(null)
		{

			experience = 0;
			isScratchVulnerable = false;

			// Bosses and red enemies load the model name without a suffix. For example, model
			// "heavy" with BLUE loads "enemy/lru_enemy_heavy_1".
			if(enemy.model == BOSS || color == RED)
			{
				clip = SApplication.Instantiate(MODEL_PATH + enemy.model, position, rotation);
			}
			else
			{
				switch(color)
				{
				case YELLOW:
					clip = SApplication.Instantiate(MODEL_PATH + enemy.model + "_3", position, rotation);
					break;
				case BLUE:
					clip = SApplication.Instantiate(MODEL_PATH + enemy.model + "_1" , position, rotation);
					break;
				case GREEN:
					clip = SApplication.Instantiate(MODEL_PATH + enemy.model + "_2", position, rotation);
					break;
				}
			}


			m_isBoss = enemy.model == BOSS;
			// The boss gets -1 here, and the HUD call below also passes -1 for it.
			m_color = (enemy.model == BOSS)? -1 : color;
			m_metaState = State.INVULNERABLE;
			m_canBeHit = false;
			m_isNearDeath=false;
			m_game = game;
			m_level = level;

			m_attackForParry = null;

			m_attackStates = new Dictionary<int, int>();
			// No stand reaction is pending at first.
			m_standHitState = ST_NONE;

			

			m_fxBeamLeft = m_fxBeamChargeLeft = null;
			m_fxBeamRight = m_fxBeamChargeRight = null;
			m_fxBeamCenter = m_fxBeamChargeCenter = m_fxParry = null ;

			
			m_isFlying = (enemy.model == FLYING);

			// Only the boss rig is searched for thrusters. For other models those fields stay
			// null, and only the special attack uses them.
			if(enemy.model == BOSS)
			{
				m_boneThrusterLeft = m_clip.transform.Find(BONE_THRUSTER_LEFT);
				m_boneThrusterRight = m_clip.transform.Find(BONE_THRUSTER_RIGHT);
			}

			// On a flying enemy the same three power bones also serve as foot bones, so parry
			// alerts for foot attacks attach to them.
			m_boneBeamLeft = m_clip.transform.Find(enemy.model == FLYING ? BONE_FLYING_LEFT : BONE_LEFT);
			m_boneBeamRight = m_clip.transform.Find(enemy.model == FLYING ? BONE_FLYING_RIGHT : BONE_RIGHT);
			m_boneBeamCenter = m_clip.transform.Find(enemy.model == FLYING ? BONE_FLYING_CENTER : BONE_CENTER);
			m_boneFootLeft = m_clip.transform.Find(enemy.model == FLYING ? BONE_FLYING_LEFT : BONE_FOOT_LEFT);
			m_boneFootRight = m_clip.transform.Find(enemy.model == FLYING ? BONE_FLYING_RIGHT : BONE_FOOT_RIGHT);

			// The health bar starts full. The face key mostly matches the model key, but LIGHT
			// shows "small" and FLYING shows "range".
			m_game.hud.SetEnemyHealth(1f);
			switch(enemy.model)
			{
			case LIGHT: m_game.hud.SetEnemyFace("small", m_color); break;
			case MEDIUM: m_game.hud.SetEnemyFace(MEDIUM, m_color); break;
			case HEAVY: m_game.hud.SetEnemyFace(HEAVY, m_color); break;
			case FLYING: m_game.hud.SetEnemyFace("range", m_color); break;
			case BOSS: m_game.hud.SetEnemyFace(BOSS, -1); break;
			}


			m_events = new SEventGenerator(this);
			// The action data is looked up by the entry's action name in the game settings.
			// EnemyAction receives this enemy so it can call the Do* methods.
			m_action = new EnemyAction(this, GameDemo.settings.GetEnemyActionData(enemy.action));


			// States that OnEndAnimation reacts to use AddAutoSignalState or, for attacks, the
			// true flag passed by AddAttackState. These are taunt, defeat, the block and dodge
			// ends, the side hits and the attacks. Stand, break, dizzy, the looping block and
			// dodge stands and the parry recoil are ended by scheduled events instead.
			AddState(ST_STAND, ANIM_STAND, ST_NONE, false);
			AddState(ST_BREAK, ANIM_BREAK, ST_NONE, false);
			AddState(ST_DIZZY, ANIM_DIZZY, ST_NONE, false);
			AddAutoSignalState(ST_TAUNT, ANIM_TAUNT);
			AddAutoSignalState(ST_DEFEAT, ANIM_DEFEAT);

			AddState(ST_BLOCK_START, ANIM_BLOCK_START, ST_BLOCK_STAND, false);
			AddState(ST_BLOCK_STAND, ANIM_BLOCK_STAND,ST_NONE,false);
			AddAutoSignalState(ST_BLOCK_END, ANIM_BLOCK_END);

			AddState(ST_DODGE_START, ANIM_DODGE_START , ST_DODGE_STAND, false);
			AddState(ST_DODGE_STAND,ANIM_DODGE_STAND,ST_NONE,false);
			AddAutoSignalState(ST_DODGE_END, ANIM_DODGE_END);

			AddAutoSignalState(ST_HIT_LEFT, ANIM_HIT_LEFT);
			AddAutoSignalState(ST_HIT_RIGHT, ANIM_HIT_RIGHT);
			AddAutoSignalState(ST_HIT_CENTER, ANIM_HIT_CENTER);
			AddState(ST_HIT_PARRY, ANIM_HIT_PARRY, ST_NONE, false);

			// Every attack id from Action is registered here. DoAttack throws for any id left out.
			AddAttackState(Action.ATTACK_LIGHT_LEFT_1, ST_ATTACK_LIGHT_LEFT_1, ANIM_ATTACK_LIGHT_LEFT_1);
			AddAttackState(Action.ATTACK_LIGHT_RIGHT_1, ST_ATTACK_LIGHT_RIGHT_1, ANIM_ATTACK_LIGHT_RIGHT_1);
			AddAttackState(Action.ATTACK_LIGHT_LEFT_2, ST_ATTACK_LIGHT_LEFT_2, ANIM_ATTACK_LIGHT_LEFT_2);
			AddAttackState(Action.ATTACK_LIGHT_RIGHT_2, ST_ATTACK_LIGHT_RIGHT_2, ANIM_ATTACK_LIGHT_RIGHT_2);
			AddAttackState(Action.ATTACK_LIGHT_LEFT_3, ST_ATTACK_LIGHT_LEFT_3, ANIM_ATTACK_LIGHT_LEFT_3);
			AddAttackState(Action.ATTACK_LIGHT_RIGHT_3, ST_ATTACK_LIGHT_RIGHT_3, ANIM_ATTACK_LIGHT_RIGHT_3);
			AddAttackState(Action.ATTACK_LIGHT_LEFT_4, ST_ATTACK_LIGHT_LEFT_4, ANIM_ATTACK_LIGHT_LEFT_4);
			AddAttackState(Action.ATTACK_LIGHT_RIGHT_4, ST_ATTACK_LIGHT_RIGHT_4, ANIM_ATTACK_LIGHT_RIGHT_4);

			AddAttackState(Action.ATTACK_HEAVY_LEFT_1, ST_ATTACK_HEAVY_LEFT_1, ANIM_ATTACK_HEAVY_LEFT_1);
			AddAttackState(Action.ATTACK_HEAVY_CENTER_1, ST_ATTACK_HEAVY_CENTER_1, ANIM_ATTACK_HEAVY_CENTER_1);
			AddAttackState(Action.ATTACK_HEAVY_RIGHT_1, ST_ATTACK_HEAVY_RIGHT_1, ANIM_ATTACK_HEAVY_RIGHT_1);
			AddAttackState(Action.ATTACK_HEAVY_LEFT_2, ST_ATTACK_HEAVY_LEFT_2, ANIM_ATTACK_HEAVY_LEFT_2);
			AddAttackState(Action.ATTACK_HEAVY_CENTER_2, ST_ATTACK_HEAVY_CENTER_2, ANIM_ATTACK_HEAVY_CENTER_2);
			AddAttackState(Action.ATTACK_HEAVY_RIGHT_2, ST_ATTACK_HEAVY_RIGHT_2, ANIM_ATTACK_HEAVY_RIGHT_2);
			AddAttackState(Action.ATTACK_HEAVY_LEFT_3, ST_ATTACK_HEAVY_LEFT_3, ANIM_ATTACK_HEAVY_LEFT_3);
			AddAttackState(Action.ATTACK_HEAVY_CENTER_3, ST_ATTACK_HEAVY_CENTER_3, ANIM_ATTACK_HEAVY_CENTER_3);
			AddAttackState(Action.ATTACK_HEAVY_RIGHT_3, ST_ATTACK_HEAVY_RIGHT_3, ANIM_ATTACK_HEAVY_RIGHT_3);
			AddAttackState(Action.ATTACK_HEAVY_LEFT_4, ST_ATTACK_HEAVY_LEFT_4, ANIM_ATTACK_HEAVY_LEFT_4);
			AddAttackState(Action.ATTACK_HEAVY_CENTER_4, ST_ATTACK_HEAVY_CENTER_4, ANIM_ATTACK_HEAVY_CENTER_4);
			AddAttackState(Action.ATTACK_HEAVY_RIGHT_4, ST_ATTACK_HEAVY_RIGHT_4, ANIM_ATTACK_HEAVY_RIGHT_4);

			AddAttackState(Action.ATTACK_SPECIAL, ST_ATTACK_SPECIAL, ANIM_ATTACK_SPECIAL); 

		}
		
		protected void AddAttackState(int attackId, int state, string animation)
		{
			// Dictionary.Add throws if the same attack id is registered twice.
			m_attackStates.Add(attackId, state);
			AddState(state, animation, ST_NONE, true);
		}

		/// <summary>
		/// The base calls this when the current animation ends. Hit reactions return to dizzy or
		/// stand. An attack that ends during a dodge break closes the break instead of completing
		/// the action. Block end, dodge end and taunt hand control back to the action. Defeat moves
		/// to ST_END.
		/// </summary>
		protected override void OnEndAnimation()
		{
			if(m_state >= ST_HIT_LEFT && m_state <= ST_HIT_RIGHT)
			{
				// Stays dizzy if the hit came during the dizzy window. Otherwise the enemy stands
				// while the action decides what comes next.
				GotoState(m_metaState == State.DIZZY? ST_DIZZY : ST_STAND);
				return;
			}
			else if(isAttacking)
			{
				// During a dodge break the attack animation was slowed to span breakDodgeTime, so
				// its end marks the end of the break.
				if(m_metaState == State.DODGE_BREAK)
				{
					OnEndDodgeBreak();
				}
				else
				{
					m_action.OnActionComplete();
				}
			}
			else if(m_state == ST_BLOCK_END || m_state == ST_DODGE_END || m_state == ST_TAUNT)
			{
				m_action.OnActionComplete();
			}
			else if(m_state == ST_DEFEAT)
			{
				AudioManager.instance.PlaySound("snd_lru_cutscenes_boss_death", 2);

				m_level.player.PlayWinAnimation();
				// Show special FX
				m_fxDefeat = m_game.PlayFx(FX_DEFEAT, position, rotation);
				m_fxDefeatParticleSystem = m_fxDefeat.GetComponent<ParticleSystem>();

				// This sets ST_END directly instead of calling GotoState, so no sound or
				// FreeEffects runs. From now on Update only waits for the defeat particles to
				// finish.
				m_state = ST_END;
				m_clip.SetActive(false);
			}
		}

		#region public action methods

		/// <summary>
		/// The popup id is ignored, and the action completes at once.
		/// </summary>
		public void DoPopup(int idPopup)
		{
			m_action.OnActionComplete();
		}

		/// <summary>
		/// The block lasts until EV_END_BLOCK. That event moves to ST_BLOCK_END, and its animation
		/// end completes the action. Block states are not hittable, so hits during them go to
		/// OnHitAvoided.
		/// </summary>
		public void DoBlock(int time)
		{
			GotoState(ST_BLOCK_START);
			m_events.ScheduleEvent(EV_END_BLOCK, time);
			AudioManager.instance.PlaySound("snd_lru_enemies_block", 2);
		}

		/// <summary>
		/// Same sequence as DoBlock, using the dodge states and EV_END_DODGE.
		/// </summary>
		public void DoDodge(int time)
		{
			GotoState(ST_DODGE_START);
			m_events.ScheduleEvent(EV_END_DODGE, time);
			AudioManager.instance.PlaySound("snd_lru_enemies_dodge_break", 2);
		}

		public void DoTaunt()
		{
			GotoState(ST_TAUNT);
		}

		/// <summary>
		/// Stands for time units but primes a block. If the player starts a hit first,
		/// OnPlayerStartHit cancels EV_END_STAND and blocks. Otherwise EV_END_STAND completes the
		/// action.
		/// </summary>
		public void DoStandBlock(int time)
		{
			m_standHitState = ST_BLOCK_START;
			GotoState(ST_STAND);
			m_events.ScheduleEvent(EV_END_STAND, time);
			m_game.OnEnemyAction(TutorialManager.ENEMY_STAND);
		}

		/// <summary>
		/// Same as DoStandBlock, but the primed reaction is a dodge.
		/// </summary>
		public void DoStandDodge(int time)
		{
			m_standHitState = ST_DODGE_START;
			GotoState(ST_STAND);
			m_events.ScheduleEvent(EV_END_STAND, time);
			m_game.OnEnemyAction(TutorialManager.ENEMY_STAND);
		}

		/// <summary>
		/// GotoState runs first because it frees all effects and sets canBeHit. It also makes
		/// animationTotalTime the length of the attack clip. Each event time is a factor times that
		/// length: with a length of 2.0 and hitCenterFactor 0.4, the centre hit fires at 0.8.
		/// </summary>
		public void DoAttack(AttackAction attack)
		{
			GotoState(m_attackStates[attack.id]);

			// The special attack: thruster effects and a centre hit followed by both side hits.
			if(attack.id == Action.ATTACK_SPECIAL)
			{
				// The special attack cannot be hit. It returns early, so no tutorial indicator is
				// sent for it.
				m_canBeHit = false;

				// The thruster effects reuse the charge slots, so FreeEffects removes them on the
				// next state change.
				m_game.AttachFx( ref m_fxBeamChargeLeft, FX_THRUSTER , m_boneThrusterLeft);
				m_game.AttachFx( ref m_fxBeamChargeRight, FX_THRUSTER , m_boneThrusterRight);
				m_events.ScheduleEvent(EV_ATTACK_CENTER, attack.hitCenterFactor * animationTotalTime,  attack);
				m_events.ScheduleEvent(EV_ATTACK_LEFT, attack.hitSideFactor * animationTotalTime,  attack);
				m_events.ScheduleEvent(EV_ATTACK_RIGHT, attack.hitSideFactor * animationTotalTime,  attack);
				return;
			}
			else
			{
				// Every non-special attack gets a dodge check. It fires before the hits only if
				// dodgeFactor is smaller than the hit factors.
				m_events.ScheduleEvent(EV_CHECK_PLAYER_DODGE, attack.dodgeFactor * animationTotalTime, attack);

				// Beam attacks get start and end events for the beam effect. A heavy beam charges
				// both hands, and also the centre when it is central, and it cannot be hit. A
				// light beam charges only its own side.
				if(attack.isRange)
				{
					m_events.ScheduleEvent(EV_ATTACK_RANGE_START, attack.startAttackFactor * animationTotalTime, attack);
					m_events.ScheduleEvent(EV_ATTACK_RANGE_END, attack.endAttackFactor * animationTotalTime, attack);

					if(attack.isHeavy)
					{
						m_canBeHit = false;

						m_game.AttachFx(ref m_fxBeamChargeLeft, FX_CHARGE_BEAM_HEAVY, m_boneBeamLeft);
						m_game.AttachFx(ref m_fxBeamChargeRight, FX_CHARGE_BEAM_HEAVY, m_boneBeamRight);

						if(attack.isCentral)
						{
							m_game.AttachFx(ref m_fxBeamChargeCenter, FX_CHARGE_BEAM_HEAVY, m_boneBeamCenter);
						}
					}
					else
					{
						if(attack.isLeftSide)
						{
							m_game.AttachFx(ref m_fxBeamChargeLeft, FX_CHARGE_BEAM_LIGHT, m_boneBeamLeft);
						}
						else if(attack.isRightSide)
						{
							m_game.AttachFx(ref m_fxBeamChargeRight, FX_CHARGE_BEAM_LIGHT, m_boneBeamRight);
						}
					}

					// A side beam hits the centre-and-side position and then the side itself. A
					// central beam hits the centre, then both sides at hitSideFactor.
					if(attack.isLeftSide)
					{
						m_events.ScheduleEvent(EV_ATTACK_LEFT_CENTER, attack.hitCenterFactor * animationTotalTime, attack);
						m_events.ScheduleEvent(EV_ATTACK_LEFT, attack.hitSideFactor * animationTotalTime, attack);
					}
					else if(attack.isRightSide)
					{
						m_events.ScheduleEvent(EV_ATTACK_RIGHT_CENTER, attack.hitCenterFactor * animationTotalTime, attack);
						m_events.ScheduleEvent(EV_ATTACK_RIGHT, attack.hitSideFactor * animationTotalTime, attack);
					}
					else if(attack.isCentral)
					{
						m_events.ScheduleEvent(EV_ATTACK_CENTER, attack.hitCenterFactor * animationTotalTime, attack);
						m_events.ScheduleEvent(EV_ATTACK_LEFT, attack.hitSideFactor * animationTotalTime, attack);
						m_events.ScheduleEvent(EV_ATTACK_RIGHT, attack.hitSideFactor * animationTotalTime, attack);
					}

				}
				else if(attack.isLeftSide || attack.isRightSide)
				{
					if(attack.isLeftSide)
					{
						m_events.ScheduleEvent(EV_ATTACK_LEFT_CENTER, attack.hitCenterFactor * animationTotalTime, attack);
						m_events.ScheduleEvent(EV_ATTACK_LEFT, attack.hitSideFactor * animationTotalTime, attack);
					}
					else
					{
						m_events.ScheduleEvent(EV_ATTACK_RIGHT_CENTER, attack.hitCenterFactor * animationTotalTime, attack);
						m_events.ScheduleEvent(EV_ATTACK_RIGHT, attack.hitSideFactor * animationTotalTime, attack);
					}

					if(m_level.player.canParry)
					{
						m_attackForParry = attack;
						// Holding checkParry false keeps Update from treating player attacks as
						// counters until EV_PLAYER_PARRY_START.
						m_attackForParry.checkParry = false;
						m_events.ScheduleEvent(EV_PLAYER_PARRY_START, attack.parryStartFactor * animationTotalTime, attack);
						m_events.ScheduleEvent(EV_PLAYER_PARRY_END, attack.parryEndFactor * animationTotalTime, attack);
					}
				}
				else if(attack.isCentral)
				{
					m_events.ScheduleEvent(EV_ATTACK_CENTER, attack.hitCenterFactor * animationTotalTime,  attack);
				}
			}

			// Any attack that is neither left nor central is reported as right. The warning comes
			// 0.15 of the animation length before the centre hit: factor 0.4 and length 2.0 give
			// 0.5.
			int indicator = attack.isLeftSide? TutorialManager.ENEMY_ATTACK_LEFT : attack.isCentral? TutorialManager.ENEMY_ATTACK_CENTER : TutorialManager.ENEMY_ATTACK_RIGHT;
			m_game.OnEnemyAction(indicator, (attack.hitCenterFactor - 0.15f)*animationTotalTime); 
		}


		/// <summary>
		/// Every transition resets canBeHit to true and destroys all attack effects. Any effect a
		/// caller wants must therefore be attached after this call. The method always returns true.
		/// </summary>
		protected override bool GotoState(int state)
		{
			base.GotoState(state);
			m_canBeHit = true;

			FreeEffects();

			switch(m_state)
			{
			case ST_ATTACK_LIGHT_LEFT_1:
			case ST_ATTACK_LIGHT_RIGHT_1:
				AudioManager.instance.PlaySound("snd_lru_enemies_light1", 2);
				break;
			case ST_ATTACK_LIGHT_LEFT_2:
			case ST_ATTACK_LIGHT_RIGHT_2:
				AudioManager.instance.PlaySound("snd_lru_enemies_light2", 2);
				break;
			case ST_ATTACK_LIGHT_LEFT_3:
			case ST_ATTACK_LIGHT_RIGHT_3:
				AudioManager.instance.PlaySound("snd_lru_enemies_light3", 2);
				break;
			case ST_ATTACK_LIGHT_LEFT_4:
			case ST_ATTACK_LIGHT_RIGHT_4:
				AudioManager.instance.PlaySound("snd_lru_enemies_light4", 2);
				break;
			case ST_ATTACK_HEAVY_LEFT_1:
			case ST_ATTACK_HEAVY_CENTER_1:
			case ST_ATTACK_HEAVY_RIGHT_1:
				AudioManager.instance.PlaySound(m_isFlying?"snd_lru_enemies_flying1":"snd_lru_enemies_heavy1", 2);
				break;
			case ST_ATTACK_HEAVY_LEFT_2:
			case ST_ATTACK_HEAVY_CENTER_2:
			case ST_ATTACK_HEAVY_RIGHT_2:
				AudioManager.instance.PlaySound(m_isFlying?"snd_lru_enemies_flying2":"snd_lru_enemies_heavy2", 2);
				break;
			case ST_ATTACK_HEAVY_LEFT_3:
			case ST_ATTACK_HEAVY_CENTER_3:
			case ST_ATTACK_HEAVY_RIGHT_3:
				AudioManager.instance.PlaySound(m_isFlying?"snd_lru_enemies_flying3":"snd_lru_enemies_heavy3", 2);
				break;
			case ST_ATTACK_HEAVY_LEFT_4:
			case ST_ATTACK_HEAVY_CENTER_4:
			case ST_ATTACK_HEAVY_RIGHT_4:
				AudioManager.instance.PlaySound(m_isFlying?"snd_lru_enemies_flying4":"snd_lru_enemies_heavy4", 2);
				break;
			case ST_TAUNT:
			case ST_HIT_PARRY:
				// Plays a numbered recoil variant chosen by SCommon.GetRandom(1,8).
				AudioManager.instance.PlaySound("snd_lru_enemies_recoil" + SCommon.GetRandom(1,8), 2);
				break;
			case ST_ATTACK_SPECIAL:
				AudioManager.instance.PlaySound("snd_lru_enemies_boss_fly", 2);
				break;
			// These states make the enemy unhittable. Player hits then go to OnHitAvoided, or are
			// silently ignored in defeat and end.
			case ST_DEFEAT:
			case ST_BLOCK_START:
			case ST_BLOCK_STAND:
			case ST_BLOCK_END:
			case ST_DODGE_START:
			case ST_DODGE_STAND:
			case ST_DODGE_END:
			case ST_END:
				m_canBeHit = false;
				break;

			}

			return true;
		}

		/// <summary>
		/// Acts only when the value changes. It pauses the actor and greys the spot with it. Update
		/// returns early while paused, so events and the action stop too.
		/// </summary>
		public void SetFreeze(bool freeze)
		{
			if(paused != freeze)
			{
				paused = freeze;
				m_level.spot.grayScale = freeze;
			}
		}

		/// <summary>
		/// Ignored once health is below zero. Any running break is closed with FinishBreak(false),
		/// and block and dodge breaks also lose their stretched speed. All events are then
		/// cancelled, including pending hits, the dodge check and the parry window, so nothing from
		/// the interrupted action lands during the dizzy state.
		/// </summary>
		public void ForceDizzy(float time)
		{
			if(m_health < 0f)
			{
				return;
			}

			switch(m_metaState)
			{
			case State.BLOCK_BREAK:
			case State.DODGE_BREAK:
				animationSpeed = 1f;
				m_action.FinishBreak(false);
				break;
			case State.DODGE_BREAK_HITS:
				m_action.FinishBreak(false);
				break;
			}
			// The parry recoil's speed is restored by its end event, which is cancelled below.
			if(m_state == ST_HIT_PARRY) { animationSpeed = 1f; }

			m_events.CancelAllEvents();
			m_attackForParry = null;

			m_metaState = State.DIZZY;

			GotoState(ST_DIZZY);
			m_events.ScheduleEvent(EV_END_DIZZY, time);
		}

		
		/// <summary>
		/// Enters the dizzy state that follows a block or dodge break. EV_END_DIZZY then fires
		/// OnEndDizzyState after time units.
		/// </summary>
		public void OnStartDizzyState(int time, BreakAction action)
		{
			m_metaState = State.DIZZY;
			GotoState(ST_DIZZY);

			// Cancels the pending end of the break that led into dizzy so it cannot end the dizzy
			// state early.
			if(action.id == Action.BREAK_DODGE) { m_events.CancelEvent(EV_END_HITS_DODGE_BREAK, true); }
			else if(action.id == Action.BREAK_BLOCK) { m_events.CancelEvent(EV_END_BLOCK_BREAK, true); }

			m_events.ScheduleEvent(EV_END_DIZZY, time);	
			m_game.OnEnemyAction(TutorialManager.ENEMY_DIZZY);  
		}

		/// <summary>
		/// Releases the player from the break and returns to scratch-only hits. It does not change
		/// the animation, and the action chooses the next state.
		/// </summary>
		protected void OnEndDizzyState()
		{
			m_level.player.OnEnemyEndBreak();
			m_metaState = State.INVULNERABLE;

			m_action.OnEndDizzyState();
		}


		/// <summary>
		/// Ignored if a block break is already running. The break clip is stretched to fill
		/// breakBlockTime: a length of 1.5 and a break time of 3.0 give speed 0.5.
		/// </summary>
		public void OnStartBlockBreak()
		{
			if(m_metaState == State.BLOCK_BREAK) { return; }

			m_level.player.OnEnemyStartBreak(false);
			m_game.OnEnemyAction(TutorialManager.ENEMY_BLOCKBREAK);

			ClipEffect textBreak = m_game.SetClipEffect( "Swf/lru_combatsim_gui.swf:mcGuiMessages", GameDemo.CLIP_EFX_RIGHT_BOTTOM, 0);
			if(textBreak != null)
			{
				textBreak.AddGuiControl("text_2", "mcGuiMessage", "gui_txt_screen_message01", "STR_LVL_BLOCKBREAK");
			}

			m_metaState = State.BLOCK_BREAK;
			GotoState(ST_BREAK);
			m_events.ScheduleEvent(EV_END_BLOCK_BREAK, m_action.breakBlockTime);
			animationSpeed = animationTotalTime / m_action.breakBlockTime;

			m_game.PlayFx( FX_BREAK, m_level.spot.GetMarker(Spot.PLAYER), m_level.spot.rotation);
		}

		/// <summary>
		/// Runs only if the break is still a block break. ForceDizzy or ForceParryHit may already
		/// have closed it with FinishBreak(false).
		/// </summary>
		protected void OnEndBlockBreak()
		{
			if( m_metaState == State.BLOCK_BREAK)
			{
				m_level.player.OnEnemyEndBreak();
				m_metaState = State.INVULNERABLE;
				animationSpeed = 1f;
				m_action.FinishBreak(true);
			}
		}

		/// <summary>
		/// Starts during an attack. The remaining part of the attack clip is slowed to fill
		/// breakDodgeTime. With a length of 2.0, 0.5 already played and breakDodgeTime 3.0, the
		/// speed is 1.5/3.0 = 0.5. Pending hit and beam events are stretched by 1/0.5 = 2 so they
		/// stay aligned with the slowed clip.
		/// </summary>
		public void OnStartDodgeBreak(AttackAction attack)
		{
			if(m_metaState == State.DODGE_BREAK) { return; }
			
			m_level.player.OnEnemyStartBreak(m_action.isMiniBreak);
			m_game.OnEnemyAction(TutorialManager.ENEMY_DODGEBREAK);

			ClipEffect textBreak = m_game.SetClipEffect( "Swf/lru_combatsim_gui.swf:mcGuiMessages", GameDemo.CLIP_EFX_RIGHT_BOTTOM, 0);
			if(textBreak != null)
			{
				textBreak.AddGuiControl("text_2", "mcGuiMessage", "gui_txt_screen_message01", "STR_LVL_DODGEBREAK");
			}

			m_metaState = State.DODGE_BREAK;
			animationSpeed = (animationTotalTime - animationPlayedTime) / m_action.breakDodgeTime;

			m_events.ScaleTimes(1f/animationSpeed, EV_ATTACK_LEFT, EV_ATTACK_RANGE_END);
		}

		/// <summary>
		/// Called on the first full hit during a dodge break. The attack's effects and pending hits
		/// are dropped so the interrupted attack cannot land. A full break ends after
		/// breakDodgeVulnerableTime. A mini break is ended by each hit handler after its hit
		/// animation instead.
		/// </summary>
		protected void OnStartHitsOnDodgeBreak()
		{
			FreeEffects();
			m_metaState = State.DODGE_BREAK_HITS;
			animationSpeed = 1f;

			m_events.CancelEvents(EV_ATTACK_LEFT, EV_ATTACK_RANGE_END);

			if(!m_action.isMiniBreak)
			{
				m_events.ScheduleEvent(EV_END_HITS_DODGE_BREAK, m_action.breakDodgeVulnerableTime);
			}
		}

		/// <summary>
		/// The meta-state check stops a late event from closing a break that has already turned
		/// into dizzy or a parry recoil.
		/// </summary>
		protected void OnEndHitsOnDodgeBreak()
		{
			if( m_metaState == State.DODGE_BREAK_HITS)
			{
				m_level.player.OnEnemyEndBreak();
				m_metaState = State.INVULNERABLE;
				m_action.FinishBreak(true);
			}
		}

		/// <summary>
		/// Reached from OnEndAnimation when the slowed attack finishes without any hit landing.
		/// </summary>
		protected void OnEndDodgeBreak()
		{
			if( m_metaState == State.DODGE_BREAK)
			{
				m_level.player.OnEnemyEndBreak();
				m_metaState = State.INVULNERABLE;
				animationSpeed = 1f;
				m_action.FinishBreak(true);
			}
		}

		/// <summary>
		/// A forced counter. It ignores enemies with negative health, ends any dizzy state or break
		/// and tells the player, and cancels every event. Then it plays the recoil and applies
		/// damage as a strong hit. OnReceiveDamage may defeat the enemy and change the state.
		/// </summary>
		public void ForceParryHit(float damage)
		{
			if(m_health < 0f)
			{
				return;
			}

			switch(m_metaState)
			{
			case State.DIZZY:
				m_level.player.OnEnemyEndBreak();
				break;
			case State.BLOCK_BREAK:
			case State.DODGE_BREAK:
				animationSpeed = 1f;
				m_level.player.OnEnemyEndBreak();
				m_action.FinishBreak(false);
				break;
			case State.DODGE_BREAK_HITS:
				m_level.player.OnEnemyEndBreak();
				m_action.FinishBreak(false);
				break;
			}

			m_events.CancelAllEvents();
			m_attackForParry = null;
			m_metaState = State.INVULNERABLE;
			GotoState(ST_HIT_PARRY);

			OnReceiveDamage(damage, true);

			m_level.player.OnSuccessfulHit();
			
			m_events.ScheduleEvent(EV_END_PARRY_HIT, m_action.breakParryTime);
			// Same stretch as the block break: the parry recoil animation spans breakParryTime,
			// and OnEndPlayerParryHit restores speed 1. A hit that defeats the enemy has already
			// left the recoil, and its defeat keeps its own speed.
			if(m_state == ST_HIT_PARRY) { animationSpeed = animationTotalTime / m_action.breakParryTime; }

			m_game.PlayFx(FX_HIT_CENTER, m_level.spot.GetMarker(Spot.ENEMY), m_level.spot.rotation);
		}

		/// <summary>
		/// Fired at EV_PLAYER_PARRY_START. It does nothing if the candidate was already dropped.
		/// Setting checkParry lets Update match player attacks on the same side. The alert attaches
		/// to a foot for foot attacks and to a hand otherwise.
		/// </summary>
		protected void OnStartPlayerParry(AttackAction attack)
		{
			if(m_attackForParry != null)
			{
				m_attackForParry.checkParry = true;

				if(attack.isLeftSide)
				{
					Transform parentFx = (attack.isFootAttack)? m_boneFootLeft : m_boneBeamLeft;
					m_game.AttachFx( ref m_fxParry, FX_PARRY_INDICATOR, parentFx);
				}
				else if(attack.isRightSide)
				{
					Transform parentFx = (attack.isFootAttack)? m_boneFootRight : m_boneBeamRight;
					m_game.AttachFx( ref m_fxParry, FX_PARRY_INDICATOR, parentFx);
				}

				m_game.OnEnemyAction(TutorialManager.ENEMY_COUNTERPUNCH);
			}
		}

		/// <summary>
		/// Closes the counter window, either at EV_PLAYER_PARRY_END or when Update sees the player
		/// can no longer parry.
		/// </summary>
		protected void OnEndPlayerParry()
		{
			if(m_attackForParry != null)
			{
				m_attackForParry = null;

				SApplication.DestroyAndNull(ref m_fxParry);
			}
		}

		/// <summary>
		/// Called only from Update, and only while m_attackForParry is set. The ST_HIT_PARRY guard
		/// stops a second counter from running during the recoil. The parried side's pending hits
		/// are cancelled so the attack never reaches the player.
		/// </summary>
		protected void OnStartPlayerParryHit()
		{
			if(m_state == ST_HIT_PARRY)
			{
				return;
			}

			if(m_attackForParry.isLeftSide)
			{
				m_events.CancelEvent(EV_ATTACK_LEFT_CENTER, true);
				m_events.CancelEvent(EV_ATTACK_LEFT, true);

				m_game.PlayFx(FX_HIT_LEFT, m_level.spot.GetMarker(Spot.ENEMY), m_level.spot.rotation);
			}

			if(m_attackForParry.isRightSide)
			{
				m_events.CancelEvent(EV_ATTACK_RIGHT_CENTER, true);
				m_events.CancelEvent(EV_ATTACK_RIGHT, true);

				m_game.PlayFx(FX_HIT_RIGHT, m_level.spot.GetMarker(Spot.ENEMY), m_level.spot.rotation);
			}

			m_events.CancelEvent(EV_CHECK_PLAYER_DODGE, false);

			m_attackForParry = null;
			// The candidate is cleared before the state changes so Update stops polling for this
			// attack.
			GotoState(ST_HIT_PARRY);

			OnReceiveDamage(m_action.breakParryDamage, true);

			m_level.player.OnParry();
			
			m_events.ScheduleEvent(EV_END_PARRY_HIT, m_action.breakParryTime);
			// The recoil is stretched to breakParryTime, as in ForceParryHit. OnEndPlayerParryHit
			// restores normal speed.
			if(m_state == ST_HIT_PARRY) { animationSpeed = animationTotalTime / m_action.breakParryTime; }

			SApplication.DestroyAndNull(ref m_fxParry);

			m_game.ShowHitResultMessage("STR_FASTMSG_COUNTERPUNCH", true);
			Achievements.instance.RegisterEvent(Achievements.EVENT_COUNTERPUNCH, GameDemo.idPlayer);

		}

		/// <summary>
		/// Fired by EV_END_PARRY_HIT. It undoes the recoil stretch and returns control to the
		/// action.
		/// </summary>
		protected void OnEndPlayerParryHit()
		{
			animationSpeed = 1f;
			m_action.OnActionComplete();
		}

		/// <summary>
		/// The beam effects use separate slots from the charge effects, so the two show together
		/// until EV_ATTACK_RANGE_END or a state change calls FreeEffects.
		/// </summary>
		protected void OnStartRangedAttack(AttackAction attack)
		{
			if(attack.isHeavy)
			{
				m_game.AttachFx(ref m_fxBeamLeft, FX_BEAM_HEAVY, m_boneBeamLeft);
				m_game.AttachFx(ref m_fxBeamRight, FX_BEAM_HEAVY, m_boneBeamRight);

				if(attack.isCentral)
				{
					m_game.AttachFx(ref m_fxBeamCenter, FX_BEAM_HEAVY, m_boneBeamCenter);
				}
			}
			else
			{
				if(attack.isLeftSide)
				{
					m_game.AttachFx(ref m_fxBeamLeft, FX_BEAM_LIGHT, m_boneBeamLeft);
				}
				else if(attack.isRightSide)
				{
					m_game.AttachFx(ref m_fxBeamRight, FX_BEAM_LIGHT, m_boneBeamRight);
				}
			}

			AudioManager.instance.PlaySound("snd_lru_scenario_lasers", 2);
		}

		#endregion

		/// <summary>
		/// Every event the generator fires arrives here. Attack events were scheduled with the
		/// AttackAction as their first parameter and cast it back. Timer events such as block,
		/// dodge, stand, dizzy and break ends carry no parameter, and none is read for them.
		/// </summary>
		public void OnEvent(int idEvent, params object[] eventParameters)
		{
			switch(idEvent)
			{
			case EV_ATTACK_LEFT_CENTER:
				m_level.player.OnEnemyHitCenterLeft((AttackAction)eventParameters[0]);
				break;
			case EV_ATTACK_RIGHT_CENTER:
				m_level.player.OnEnemyHitCenterRight((AttackAction)eventParameters[0]);
				break;
			case EV_ATTACK_CENTER:
				m_level.player.OnEnemyHitCenter((AttackAction)eventParameters[0]);
				break;
			case EV_ATTACK_LEFT:
				m_level.player.OnEnemyHitLeft((AttackAction)eventParameters[0]);
				break;
			case EV_ATTACK_RIGHT:
				m_level.player.OnEnemyHitRight((AttackAction)eventParameters[0]);
				break;
			case EV_END_BLOCK_BREAK:
				OnEndBlockBreak();
				break;
			case EV_END_DIZZY:
				OnEndDizzyState();
				break;
			case EV_CHECK_PLAYER_DODGE:
				OnCheckPlayerDodge((AttackAction)eventParameters[0]);
				break;
			case EV_END_HITS_DODGE_BREAK:
				OnEndHitsOnDodgeBreak();
				break;
			case EV_PLAYER_PARRY_START:
				OnStartPlayerParry((AttackAction)eventParameters[0]);
				break;
			case EV_PLAYER_PARRY_END:
				OnEndPlayerParry();
				break;
			case EV_END_PARRY_HIT:
				OnEndPlayerParryHit();
				break;
			case EV_END_BLOCK:
				GotoState(ST_BLOCK_END);
				break;
			case EV_END_DODGE:
				GotoState(ST_DODGE_END);
				break;
			case EV_END_STAND:
				m_action.OnActionComplete();
				break;
			case EV_ATTACK_RANGE_START:
				OnStartRangedAttack((AttackAction)eventParameters[0]);
				break;
			case EV_ATTACK_RANGE_END:
				FreeEffects();
				break;
			}
		}

		/// <summary>
		/// Part of the observer interface. Event progress is not handled.
		/// </summary>
		public void OnEventProgress(int idEvent, float time, float totalTime)
		{
		}
		

		/// <summary>
		/// Fired at dodgeFactor of the attack. An invulnerable attack always counts as dodged, and
		/// the action is not told. Otherwise the first side the player can dodge is reported to
		/// both the action and the player. If no side matches, nothing happens and the scheduled
		/// hits go ahead.
		/// </summary>
		protected void OnCheckPlayerDodge(AttackAction attack)
		{
			if(attack.isInvulnerable)
			{
				m_level.player.OnDodge(); return;
			}

			if(attack.isLeftSide && m_level.player.canDodgeLeftAttack) 
			{ 
				m_action.OnPlayerDodgeHit(attack);
				m_level.player.OnDodge(); 
				return;
			}

			if(attack.isRightSide && m_level.player.canDodgeRightAttack) 
			{ 
				m_action.OnPlayerDodgeHit(attack);
				m_level.player.OnDodge(); 
				return;
			}

			if(attack.isCentral && m_level.player.canDodgeCentralAttack) 
			{ 
				m_action.OnPlayerDodgeHit(attack);
				m_level.player.OnDodge(); 
			}
		}

		public void OnPlayerBlockHit()
		{
			m_action.OnPlayerBlockHit();
		}

		public void OnPlayerReceiveHit()
		{
			m_action.OnPlayerReceiveHit();
		}

		/// <summary>
		/// Runs once. Entering ST_DEFEAT makes the enemy unhittable and starts the defeat clip,
		/// whose end OnEndAnimation handles. A random dialog "win_generic_" +
		/// SCommon.GetRandom(1,11) is shown only if settings return one.
		/// </summary>
		protected void OnDefeated()
		{
			if(m_state == ST_DEFEAT)
			{
				return;
			}

			GotoState(ST_DEFEAT);
			m_level.player.OnEnemyEndBreak();
			
			m_game.hud.SetEnemyHealth(0f);

			DialogData dialog = GameDemo.settings.GetDialogByName("win_generic_" + SCommon.GetRandom(1,11));
			if(dialog != null)
			{
				m_game.ShowDialog(dialog);
			}
		}

		/// <summary>
		/// Ignored after ST_END. The combo messages are checked before damage applies, and only on
		/// exact equality with the hit counts, so each one shows only when the count is exactly at
		/// its threshold. Health is not clamped and can go below zero.
		/// </summary>
		public void OnReceiveDamage(float damage, bool isStrongHit)
		{
			if(m_state == ST_END)
			{
				return;
			}

			if(m_metaState == State.DIZZY)
			{
				string messageKey = "";

				if(m_action.hits == GameDemo.settings.countHitsEnemyGreat)
				{
					messageKey = "STR_LVL_GREAT";
				}
				else if(m_action.hits == GameDemo.settings.countHitsEnemyAmazing)
				{
					messageKey = "STR_LVL_AMAZING";
				}
				
				if(messageKey.Length > 0)
				{
					ClipEffect textEffect = m_game.SetClipEffect( "Swf/lru_combatsim_gui.swf:mcGuiMessages", GameDemo.CLIP_EFX_RIGHT_BOTTOM, 0);
					if(textEffect != null)
					{
						textEffect.AddGuiControl("text_2", "mcGuiMessage", "gui_txt_screen_message01", messageKey);
					}
				}
			}


			ClipEffect damageEffect = GuiManager.instance.effectManager.Add( "Swf/lru_combatsim_gui.swf:mcGuiPopupsDamagePoint", 0f, 0f, null, 1);
			damageEffect.AddGuiControl( "text", "mcInfoDamage", "", "STR_EMPTY");
			damageEffect.gui.GetControl<GuiText>("mcInfoDamage").SetText("STR_EMPTY", "-" + damage, false);

			// Example: initialHealth 200, health 40 and damage 10 give 30, a ratio of 0.15, which
			// sets the near-death flag because it is below 0.2.
			m_health -= damage;

			if(m_health > 0f)
			{
				m_action.OnHealthChange();
				float ratioHealth = m_health / m_initHealth;
				m_game.hud.SetEnemyHealth(ratioHealth);

				if(!m_isNearDeath
				   && ratioHealth < 0.2f)
				{
					m_isNearDeath = true;

					if(m_isBoss)
					{
						AudioManager.instance.IncreaseMusicVolume(true);
					}
				}

				if (isStrongHit)
				{
					AudioManager.instance.PlaySoundRandomly("snd_lru_enemies_gethit1", "snd_lru_enemies_gethit2");
				}
				else
				{
					AudioManager.instance.PlaySound("snd_lru_enemies_block_gethit", 2);
				}
			}
			else
			{
				// Ordinary enemies are defeated at once. Dizzy enemies and bosses stay with a
				// sliver of health on the bar until a finalizer ends them.
				m_game.CancelScheduledTutorial();

				if(m_metaState != State.DIZZY && !m_isBoss)
				{
					OnDefeated();
				}
				else
				{
					m_game.hud.SetEnemyHealth(0.01f);
				}
			}
		}

		/// <summary>
		/// Only block and dodge states give the player feedback. Heavy beams, the special attack
		/// and defeat reject hits without any message.
		/// </summary>
		protected void OnHitAvoided()
		{
			if(isBlocking)
			{
				m_game.ShowHitResultMessage("STR_FASTMSG_ENEMYBLOCK", false);
				AudioManager.instance.PlaySound("snd_lru_enemies_block_gethit", 2);
			}
			else if(isDodging)
			{
				m_game.ShowHitResultMessage("STR_FASTMSG_ENEMYDODGE", false);
			}
		}

		/// <summary>
		/// Has three outcomes. An unhittable enemy avoids the hit. During dizzy or a break the hit
		/// is full: the hit animation, then the action's hit count before damage, then damage.
		/// Otherwise it is a scratch. The mini-break end is scheduled after GotoState, so
		/// animationTotalTime is the length of the hit clip.
		/// </summary>
		public void OnPlayerHitLeft(float hitDamage, float scratchDamage)
		{
			if(!canBeHit)
			{
				OnHitAvoided();
				return;
			}

			if(m_metaState != State.INVULNERABLE)
			{
				if(m_metaState == State.DODGE_BREAK)
				{
					OnStartHitsOnDodgeBreak();
				}

				GotoState(ST_HIT_LEFT);
				m_game.PlayFx(FX_HIT_LEFT, m_level.spot.GetMarker(Spot.ENEMY), m_level.spot.rotation);
				m_action.OnReceiveHit();
				OnReceiveDamage(hitDamage, true);
				m_level.DoCameraShake(2);
				m_level.player.OnSuccessfulHit();

				if(m_action.isMiniBreak)
				{
					m_events.ScheduleEvent(EV_END_HITS_DODGE_BREAK, animationTotalTime);	
				}
				m_game.ShowHitResultMessage("STR_FASTMSG_HIT", true);

			}
			else
			{
				// A scratch. With isScratchVulnerable it deals full hitDamage with a strong effect
				// and a stronger camera shake. Otherwise it deals scratchDamage as a weak hit.
				if(isScratchVulnerable)
				{
					m_game.PlayFx( FX_SCRATCH_LEFT_STRONG, m_level.spot.GetMarker(Spot.ENEMY), m_level.spot.rotation);
					OnReceiveDamage(hitDamage, true);
					m_level.DoCameraShake(3);
					m_game.ShowHitResultMessage("STR_FASTMSG_HIT", true);
				}
				else
				{
					m_game.PlayFx( FX_SCRATCH_LEFT, m_level.spot.GetMarker(Spot.ENEMY), m_level.spot.rotation);
					OnReceiveDamage(scratchDamage, false);
					m_level.DoCameraShake(1);
					m_game.ShowHitResultMessage("STR_FASTMSG_SCRATCH", false);
				}
			}
		}

		/// <summary>
		/// Mirrors OnPlayerHitLeft with the right hit state and right-side effects.
		/// </summary>
		public void OnPlayerHitRight(float hitDamage, float scratchDamage)
		{
			if(!canBeHit)
			{
				OnHitAvoided();
				return;
			}

			if(m_metaState != State.INVULNERABLE)
			{
				if(m_metaState == State.DODGE_BREAK)
				{
					OnStartHitsOnDodgeBreak();
				}

				GotoState(ST_HIT_RIGHT);
				m_game.PlayFx(FX_HIT_RIGHT, m_level.spot.GetMarker(Spot.ENEMY), m_level.spot.rotation);				
				m_action.OnReceiveHit();
				OnReceiveDamage(hitDamage, true);
				m_level.DoCameraShake(2);
				m_level.player.OnSuccessfulHit();
				
				if(m_action.isMiniBreak)
				{
					m_events.ScheduleEvent(EV_END_HITS_DODGE_BREAK, animationTotalTime);	
				}
				m_game.ShowHitResultMessage("STR_FASTMSG_HIT", true);

			}
			else
			{
				if(isScratchVulnerable)
				{
					m_game.PlayFx( FX_SCRATCH_RIGHT_STRONG, m_level.spot.GetMarker(Spot.ENEMY), m_level.spot.rotation);
					OnReceiveDamage(hitDamage, true);
					m_level.DoCameraShake(3);
					m_game.ShowHitResultMessage("STR_FASTMSG_HIT", true);
				}
				else
				{
					m_game.PlayFx( FX_SCRATCH_RIGHT, m_level.spot.GetMarker(Spot.ENEMY), m_level.spot.rotation);
					OnReceiveDamage(scratchDamage, false);
					m_level.DoCameraShake(1);
					m_game.ShowHitResultMessage("STR_FASTMSG_SCRATCH", false);
				}
			}
		}

		/// <summary>
		/// Mirrors OnPlayerHitLeft with the centre hit state and centre effects.
		/// </summary>
		public void OnPlayerHitCenter(float hitDamage, float scratchDamage)
		{
			if(!canBeHit)
			{
				OnHitAvoided();
				return;
			}

			if(m_metaState != State.INVULNERABLE)
			{
				if(m_metaState == State.DODGE_BREAK)
				{
					OnStartHitsOnDodgeBreak();
				}

				GotoState(ST_HIT_CENTER);
				m_game.PlayFx(FX_HIT_CENTER, m_level.spot.GetMarker(Spot.ENEMY), m_level.spot.rotation);				
				m_action.OnReceiveHit();
				OnReceiveDamage(hitDamage, true);
				m_level.DoCameraShake(2);
				m_level.player.OnSuccessfulHit();
				
				if(m_action.isMiniBreak)
				{
					m_events.ScheduleEvent(EV_END_HITS_DODGE_BREAK, animationTotalTime);	
				}
				m_game.ShowHitResultMessage("STR_FASTMSG_HIT", true);
			}
			else
			{
				if(isScratchVulnerable)
				{
					m_game.PlayFx( FX_SCRATCH_CENTER_STRONG, m_level.spot.GetMarker(Spot.ENEMY), m_level.spot.rotation);
					OnReceiveDamage(hitDamage, true);
					m_level.DoCameraShake(3);
					m_game.ShowHitResultMessage("STR_FASTMSG_HIT", true);
				}
				else
				{
					m_game.PlayFx( FX_SCRATCH_CENTER, m_level.spot.GetMarker(Spot.ENEMY), m_level.spot.rotation);
					OnReceiveDamage(scratchDamage, false);
					m_level.DoCameraShake(1);
					m_game.ShowHitResultMessage("STR_FASTMSG_SCRATCH", false);
				}
			}
		}

		/// <summary>
		/// Uses the reaction primed by DoStandBlock or DoStandDodge only while still standing. The
		/// reaction is cleared first, so a second swing cannot trigger it again. Durations come
		/// from the game settings, not the action.
		/// </summary>
		public void OnPlayerStartHit()
		{
			if(m_state == ST_STAND)
			{
				if(m_standHitState == ST_BLOCK_START)
				{
					m_standHitState = ST_NONE;
					m_events.CancelEvent(EV_END_STAND, true);
					DoBlock(GameDemo.settings.enemyStandBlockTime);
				}
				else if(m_standHitState == ST_DODGE_START)
				{
					m_standHitState = ST_NONE;
					m_events.CancelEvent(EV_END_STAND, true);
					DoDodge(GameDemo.settings.enemyDodgeTime);
				}
			}
		}

		public void OnChangeHealthGroup()
		{
			m_level.spot.OnChangeView();
		}

		/// <summary>
		/// The defeat path skips events and the action: ST_DEFEAT only waits for its clip to end,
		/// and ST_END waits for the particles before destroying them and reporting the defeat.
		/// Nulling the particle reference makes the report happen only once.
		/// </summary>
		public override void Update(float dt)
		{
			if(m_paused)
			{
				return;
			}

			if(m_state == ST_DEFEAT)
			{
				CheckEndAnimation();
				return;
			}

			if(m_state == ST_END)
			{
				if(m_fxDefeatParticleSystem != null 
				   && ! m_fxDefeatParticleSystem.IsAlive())
				{
					m_fxDefeatParticleSystem = null;
					SApplication.DestroyAndNull(ref m_fxDefeat);

					m_level.OnEnemyDefeated(experience, false);
				}

				return;
			}


			m_events.Update(dt);
			m_action.Update(dt);

			// Parry polling runs only in INVULNERABLE. An open window plus a player attack on the
			// matching side triggers the counter. Before the window opens, losing canParry drops
			// the candidate early.
			if(m_attackForParry != null && m_metaState == State.INVULNERABLE)
			{
				if(m_attackForParry.checkParry)
				{
					if((m_attackForParry.isLeftSide && m_level.player.isAttackingLeft)
						|| (m_attackForParry.isRightSide && m_level.player.isAttackingRight))
					{
						OnStartPlayerParryHit();	
					}
				}
				else if(!m_level.player.canParry)
				{
					OnEndPlayerParry();
				}
			}

			CheckEndAnimation();
		}

		/// <summary>
		/// Removes every attack, beam, thruster and parry effect. The defeat effect has its own
		/// lifetime in Update.
		/// </summary>
		protected void FreeEffects()
		{
			SApplication.DestroyAndNull(ref m_fxParry);
			SApplication.DestroyAndNull(ref m_fxBeamLeft);
			SApplication.DestroyAndNull(ref m_fxBeamChargeLeft);
			SApplication.DestroyAndNull(ref m_fxBeamRight);
			SApplication.DestroyAndNull(ref m_fxBeamChargeRight);
			SApplication.DestroyAndNull(ref m_fxBeamCenter);
			SApplication.DestroyAndNull(ref m_fxBeamChargeCenter);
		}

		/// <summary>
		/// Stops the event generator and drops the references to the action and bones. It frees the
		/// attack effects before the base releases the actor.
		/// </summary>
		public override void Free()
		{
			m_events.Free();
			m_events = null;

			m_action = null;

			m_boneBeamLeft = null;
			m_boneBeamRight = null;
			m_boneBeamCenter = null;
			m_boneThrusterLeft = null;
			m_boneThrusterRight = null;
			m_boneFootLeft = null;
			m_boneFootRight = null;

			FreeEffects();

			base.Free();
		}
	}
}
