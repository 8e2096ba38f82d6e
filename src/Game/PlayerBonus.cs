namespace Game
{
	/// <summary>
	/// Represents the player for bonus minigame.
	/// </summary>
	public class PlayerBonus : Player
	{
		protected const string MODEL_ADAM_SKATE = "player/lru_player02_adam_skate";
		protected const string MODEL_BREE_SKATE = "player/lru_player03_bree_skate";
		protected const string MODEL_CHASE_SKATE = "player/lru_player01_chase_skate";
		protected const string MODEL_LEO_SKATE = "player/lru_player04_leo_skate";

		protected const string ANIM_STAND_SKATE		= "skate_stand";
		protected const string ANIM_HIT_SKATE			= "skate_hit";

		protected const float BODY_WIDTH = 70;
		protected const float BODY_DEPTH = 200;

		/// <summary>
		/// actor's body region.
		/// </summary>
		protected UnityEngine.Rect m_boundsBodyDepth;

		/// <summary>
		/// track the player position in the walk side.
		/// </summary>
		protected float m_sideOffset;

		/// <summary>
		/// counter of experience earned during the combat.
		/// </summary>
		protected int m_countExperience;

		protected float[] m_rails;
		protected int m_currentRail;
		protected int m_targetRail;
		protected float m_forceSpeedX;
		protected bool m_pauseAdvance;

		public UnityEngine.Rect boundsBodyDepth { get { return m_boundsBodyDepth; } }

		public int experienceEarned { get { return m_countExperience; } }

		public float forwardSpeed { get { return m_pauseAdvance ? 0 : m_speedZ; } }

		/// <summary>
		/// Initializes the actor with the given parameters.
		/// </summary>
		/// <param name="idPlayer">Index that represents the player character.</param>
		/// <param name="game">Reference to the game controller.</param>
		/// <param name="level">Current level to get information.</param>
		/// <param name="position">Initial position.</param>
		/// <param name="rotation">Initial rotation.</param>
		public PlayerBonus(int idPlayer, GameDemo game, Level level, PlayerUpgrades upgrades, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation)
			: base (idPlayer, game, level, upgrades, position, rotation)
		{
			// configure player vulnerability.
			m_canHit = false;

			m_blockDisabled = true;

			m_boundsBodyDepth = new UnityEngine.Rect(0f, 0f, BODY_WIDTH, BODY_DEPTH);

			m_sideOffset = 0f;

			m_countExperience = 0;
			m_game.hud.SetBonusPoints(0);

			m_rails = new float[3];
			for (int i = m_rails.Length-1; i >= 0; i--) {
				// Rail centres are spaced 78.666666 apart and shifted by -118, so i=0 gives about
				// -78.67, i=1 gives 0 and i=2 gives about 78.67; rail 1 is the middle one.
				m_rails[i] = LevelBonus.COLUMN_WORLD_WIDTH * (i+0.5f) - 118f;
			}
			// Both indices start at 0 and GotoRail(1) sets only the target, so the player slides
			// from rail 0 toward the middle rail on the first updates.
			m_currentRail = 0;
			m_targetRail = 0;
			m_pauseAdvance = false;

			GotoRail(1);
			// Looping sound that Free stops by the same name; both places must use the same
			// string.
			AudioManager.instance.PlaySound("snd_lru_minigame_hover");
		}

		/// <summary>
		/// check intersection between my bodyDepth bounds and the distance from a specified item to the current player position.
		/// </summary>
		/// <param name="actor">actor to evaluate.</param>
		public bool HitTestBaseCollision(BonusObject actor)
		{
			// Overlap is inclusive at every edge, so rects that only touch still count as a hit.
			return m_boundsBodyDepth.xMax >= actor.boundsBodyDepth.x && m_boundsBodyDepth.x <= actor.boundsBodyDepth.xMax
						&& m_boundsBodyDepth.yMax >= actor.boundsBodyDepth.y
						&& m_boundsBodyDepth.y <= actor.boundsBodyDepth.yMax;
		}

		/// <summary>
		/// Only the forward z motion pauses; lane steering in Update keeps running, and
		/// forwardSpeed reports 0 while paused.
		/// </summary>
		public void StopAdvance(bool stop)
		{
			m_pauseAdvance = stop;
		}

		/// <summary>
		/// Initializes animation states.
		/// index: state index given by client.
		/// name: animation name.
		/// data: data to use.
		/// </summary>
		protected override void InitAnimationStates()
		{
			// Only stand and hit states exist here, so any other state id passed to GotoState has
			// no skate animation.
			AddState(ST_STAND, ANIM_STAND_SKATE, ST_NONE, false);
			AddState(ST_HIT_CENTER, 		ANIM_HIT_SKATE, ST_STAND, false);
		}

		/// <summary>
		/// Initialize clip and services.
		/// </summary>
		/// <param name="idPlayer">identifier of the character.</param>
		protected override void CreateCharacter(int idPlayer, PlayerUpgrades upgrades, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation)
		{
			m_idPlayer = idPlayer;

			// An id outside the four cases leaves clip unset and the HUD face unchanged, while the
			// lookup below still uses the id.
			switch (m_idPlayer) {
				case ADAM:
					clip = Obnotia.Core.SApplication.Instantiate(MODEL_ADAM_SKATE, position, rotation);
					m_game.hud.SetPlayerFace("adam");
				break;

				case BREE:
					clip = Obnotia.Core.SApplication.Instantiate(MODEL_BREE_SKATE, position, rotation);
					m_game.hud.SetPlayerFace("bree");
				break;

				case CHASE:
					clip = Obnotia.Core.SApplication.Instantiate(MODEL_CHASE_SKATE, position, rotation);
					m_game.hud.SetPlayerFace("chase");
				break;

				case LEO:
					clip = Obnotia.Core.SApplication.Instantiate(MODEL_LEO_SKATE, position, rotation);
					m_game.hud.SetPlayerFace("leo");
				break;
			}

			m_globalAnimationSpeed = 1f;

			// Replaces the state object built by the base class with the per-character shared one,
			// so health changes here go to that instance.
			m_currentState = m_stateCharacters[m_idPlayer];
		}

		protected void GotoRail(int index)
		{
			m_targetRail = index;
		}

		/// <summary>
		/// Process keyboard input and other kind of input event to alter player status.
		/// </summary>
		protected override void CheckControls()
		{
			switch (m_state) {
				case ST_STAND:
					// GetKey is checked as well as GetKeyDown, so holding the key requests a move
					// every frame while standing.
					if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.LeftArrow)
							|| UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftArrow)) {
						if (m_currentRail-1 >= 0) {
							// If a move to the right is still in progress, pressing left aims back
							// at the rail being left instead of skipping a rail.
							if (m_targetRail > m_currentRail) {
								GotoRail(m_currentRail);
							} else {
								GotoRail(m_currentRail-1);
							}
							m_game.OnPlayerAction(TutorialManager.PLAYER_STEP_LEFT);
						}
					} else if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.RightArrow)
									|| UnityEngine.Input.GetKey(UnityEngine.KeyCode.RightArrow)) {
						// m_currentRail changes only once the player has nearly reached the
						// target, so a held key cannot queue more than one rail ahead.
						if (m_currentRail+1 < m_rails.Length) {
							// Mirror of the left case: reverses a move to the left that has not
							// finished yet.
							if (m_targetRail < m_currentRail) {
								GotoRail(m_currentRail);
							} else {
								GotoRail(m_currentRail+1);
							}
							m_game.OnPlayerAction(TutorialManager.PLAYER_STEP_RIGHT);
						}
					}
				break;
			}
		}

		/// <summary>
		/// Read specific key for player's cheats.
		/// </summary>
		protected override void CheckCheats()
		{
			// Debug keys: 8 ends the level as a loss and 9 as a win.
			if (GameDemo.settings.enableCheats) {
				if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Alpha8)) {
					m_level.OnEndLevel(false);
				} else if (UnityEngine.Input.GetKeyDown(UnityEngine.KeyCode.Alpha9)) {
					m_level.OnEndLevel(true);
				}
			}
		}

		/// <summary>
		/// Set the hit state to player and update player's health.
		/// </summary>
		public void OnHitBlock(BonusBlock block, float damage)
		{
			// The hit animation plays even when no damage is applied below.
			GotoState(ST_HIT_CENTER);

			// Invulnerable or invincible players keep full health and skip the damage popup.
			if (isInvulnerable || GameDemo.cheatInvincible)	return;

			// get safe value.
			SetHealth(m_currentState.health - damage);

			// Health at or below zero ends the level as a loss; the popup shows only for hits that
			// are survived.
			if (m_currentState.health <= 0) {
				m_level.OnEndLevel(false);
			} else {
				// create damage animation effect.
				var view = Gui.GuiManager.instance.effectManager.Add("Swf/lru_combatsim_gui.swf:mcGuiPopupsDamagePoint01", 0f, 0f);
				view.AddGuiControl("text", "mcInfoDamage", "", "STR_EMPTY");
				var text = view.gui.GetControl<Gui.controls.GuiText>("mcInfoDamage");
				text.SetText("STR_EMPTY", "-" + damage, false);
			}
		}

		/// <summary>
		/// Left empty so that finishing the hit animation triggers none of the base class's
		/// end-of-animation logic.
		/// </summary>
		protected override void OnEndAnimation() {}

		/// <summary>
		/// Special action using special item.
		/// </summary>
		/// <param name="type">item type.</param>
		/// <param name="value">item value.</param>
		public bool OnItemGrabbed(int type, float value)
		{
			// Only supported item types count toward collectible stats and achievements.
			bool functional = true;

			switch (type) {
				case BonusItem.TYPE_HEALTH:
					// update player health by item effect.
					SetHealth(m_currentState.health + value);

					// trigger event for tutorial.
					m_game.RegisterEventTutorial(TutorialManager.EVENT_BONUS_HEALTH, 3000);
				break;

				case BonusItem.TYPE_EXPERIENCE:
					// Fractional experience values are truncated, so 2.9 adds 2.
					m_countExperience += (int)value;
					m_game.hud.SetBonusPoints(m_countExperience);

					// trigger event for tutorial.
					m_game.RegisterEventTutorial(TutorialManager.EVENT_BONUS_EXPERIENCE, 3000);
				break;

				default:
					Obnotia.Core.SApplication.Warn("PlayerBonus::onItemGrabbed() - Item isn't supported: \'" + type + "\'");
					functional = false;
				break;
			}

			if (functional) {
				// Levels are counted from 1 here, so indexLevel 0 is stored as level 1.
				Stats.instance.AddCollectibleCount("0", GameDemo.indexLevel+1, 1);

				int percent = Stats.instance.GetCollectiblePercent("0", GameDemo.indexLevel+1);
				Achievements.instance.RegisterEvent(Achievements.EVENT_COLLECT_BONUS, percent);
			}
			return functional;
		}

		/// <summary>
		/// Player's logic function called from level structure.
		/// </summary>
		public override void Update(float dt)
		{
			m_events.Update(dt);

			CheckControls();

			// Steering force is proportional to the remaining distance: 40 units away gives a
			// force of 80, so the player eases into the rail.
			m_forceSpeedX = 2f * (m_rails[m_targetRail] - this.x);
			// Lateral step = speedX * dt * force / 100, and it shrinks as the rail gets closer.
			this.x += m_speedX * dt * m_forceSpeedX * 0.01f;
			if (!m_pauseAdvance) {
				this.z += m_speedZ * dt;
			}

			// Offsets of 35 and 100 are half of BODY_WIDTH and BODY_DEPTH, which centres the
			// 70x200 rect on the position.
			m_boundsBodyDepth.x = m_position.x - 35f + m_sideOffset;
			m_boundsBodyDepth.y = m_position.z - 100f;

			// A force within ±60 means the player is within 30 units of the target rail, which
			// counts as arrival and re-enables normal reversal rules.
			if (m_currentRail != m_targetRail && m_forceSpeedX >= -60f && m_forceSpeedX <= 60f) {
				m_currentRail = m_targetRail;
			}

			CheckCheats();
			CheckEndAnimation();
		}

		/// <summary>
		/// Deallocate resources.
		/// </summary>
		public override void Free()
		{
			// stop sound.
			AudioManager.instance.StopSound("snd_lru_minigame_hover");

			// The sound is stopped before base cleanup runs.
			base.Free();
		}
	}
}
