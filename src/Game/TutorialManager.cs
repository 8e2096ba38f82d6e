/*
 * Decides when tutorial prompts appear during a level and which player moves they allow while
 * open. Enemy actions (OnEnemyAction) and game events (RegisterEvent) pass through
 * ProcessCreationTutorial, which spends one of the prompt's allowed uses and either opens the
 * popup at once or arms a delay that Update counts down before opening it and freezing the enemy
 * or halting the bonus player. While a prompt is set, m_statesEnabled is the bitmask of moves
 * CheckPlayerState lets through, and OnPlayerAction closes the prompt and lifts the freeze when
 * one of them is made. Use counts are read from storage in the constructor and written back only
 * by Free.
 */
using pumpkin.display;

namespace Game {
	public class TutorialManager 
	{
		/// <summary>
		/// Player move flags are single bits so several can be combined into one mask, e.g.
		/// STEP_LEFT|STEP_RIGHT = 16|32 = 48.
		/// </summary>
		public const int PLAYER_BLOCK = 1 << 0;
		public const int PLAYER_ATTACK_RIGHT = 1 << 1;
		public const int PLAYER_ATTACK_LEFT = 1 << 2;
		public const int PLAYER_ATTACK_CENTER = 1 << 3;
		public const int PLAYER_STEP_LEFT = 1 << 4;
		public const int PLAYER_STEP_RIGHT = 1 << 5;
		public const int PLAYER_PERK = 1 << 6;
		public const int PLAYER_SELECT_CHARACTER = 1 << 7;
		public const int PLAYER_COUNTERPUNCH = 1 << 8;
		
		public const int ENEMY_STAND = 1; 
		public const int ENEMY_DIZZY = 2; 
		public const int ENEMY_DODGEBREAK = 3; 
		public const int ENEMY_BLOCKBREAK = 4; 
		public const int ENEMY_ATTACK_RIGHT = 5; 
		public const int ENEMY_ATTACK_LEFT = 6; 
		public const int ENEMY_ATTACK_CENTER = 7; 
		public const int ENEMY_COUNTERPUNCH = 8; 
		
		// Event constants:
		public const int EVENT_PERK_ENABLED = 1;
		public const int EVENT_WARNING_HEALTH = 2;
		public const int EVENT_DODGE_LOCKED = 3;
		public const int EVENT_SHIELD_LOCKED = 4;
		public const int EVENT_ATTACK_WEAK = 5;
		public const int EVENT_BONUS_STARTMOVE = 6;
		public const int EVENT_BONUS_HEALTH = 7;
		public const int EVENT_BONUS_EXPERIENCE = 8;
		
		// Helper board constants:
		protected const int TUTORIAL_ATTACK_STAND = 0;
		protected const int TUTORIAL_ATTACK_DIZZY = 1;
		protected const int TUTORIAL_ATTACK_DODGEBREAK = 2;
		protected const int TUTORIAL_ATTACK_BLOCKBREAK = 3;
		protected const int TUTORIAL_DODGE_LEFT = 4;
		protected const int TUTORIAL_DODGE_RIGHT = 5;
		protected const int TUTORIAL_BLOCK = 6;
		protected const int TUTORIAL_HEALTH = 7;
		protected const int TUTORIAL_PERK = 8;
		protected const int TUTORIAL_COUNTERPUNCH = 9;
		protected const int TUTORIAL_DODGE_LOCKED = 10;
		protected const int TUTORIAL_SHIELD_LOCKED = 11;
		protected const int TUTORIAL_ATTACK_WEAK = 12;
		protected const int TUTORIAL_BONUS_MOVE = 13;
		protected const int TUTORIAL_BONUS_HEALTH = 14;
		protected const int TUTORIAL_BONUS_EXPERIENCE = 15;

		protected const int TOTAL_TUTORIALS = 16;

		/// <summary>
		/// Each prompt's use count is stored under this prefix plus its index, e.g.
		/// "TUTOR_repetitions_4" for the left dodge prompt.
		/// </summary>
		protected const string STRKEY_REPETITIONS = "TUTOR_repetitions_";
	
		
		private GameDemo m_game;
		private Gui.GuiPopupTutorial m_currentTutorial;
		private int m_idTutorial;
		private float m_timeTutorial;
		private int m_statesEnabled;
		/// <summary>
		/// Negative means no prompt is waiting; zero or more is the time left before a scheduled
		/// prompt opens.
		/// </summary>
		private float m_timerToFreeze;
		private int[] m_currentRepetitions;

		private TutorialData[] m_data;
		private bool m_isEnabled;
		
		
		public TutorialManager(GameDemo game, TutorialData[] data) {
			m_game = game;
			m_currentTutorial = null;
			m_idTutorial = -1;
			m_timeTutorial = 0.0f;
			m_statesEnabled = 0;
			m_timerToFreeze = -1.0f;
			m_isEnabled = true;
			
			m_data = data;
			// Counts are keyed by array index, so both load and save walk the same range; a
			// missing key starts at 0.
			m_currentRepetitions = new int[m_data.Length];
			for(int i = m_data.Length - 1; i >= 0; i--) {
				m_currentRepetitions[i] = Obnotia.Modules.SStorage.LoadInt(STRKEY_REPETITIONS + i, 0);
			}
		}
		
		public void SetEnabled(bool enabled) {
			m_isEnabled = enabled;
		}

		/// <summary>
		/// A mask of 0 means no prompt restricts input, so every move is allowed. Example: with
		/// mask PLAYER_STEP_LEFT (16), asking for PLAYER_BLOCK (1) gives 16 &amp; 1 = 0, so the
		/// block is refused.
		/// </summary>
		public bool CheckPlayerState(int state) {
			if(m_statesEnabled == 0)
				return true;
			
			// A prompt is scheduled but its popup is not open yet, so all moves are held back
			// until it appears.
			if(m_currentTutorial == null && m_idTutorial >= 0) {
				return false;
			}
			
			// Moves stay blocked while the popup is still playing its intro rather than resting on
			// its main frame.
			if(m_currentTutorial != null && !m_currentTutorial.isInMainFrame) {
				return false;
			}
			
			if ((m_statesEnabled & state) != 0) 
				return true;

			return false;
		}

		public void RegisterEvent(int idEvent, float timeDuration = 0.0f) {
			// Events that leave the mask at 0 gate no moves, so OnPlayerAction ignores input and
			// the popup closes on its own; the health warning waits for a character switch and the
			// bonus start waits for either step.
			switch(idEvent) {
				case EVENT_PERK_ENABLED:
					// The perk prompt gets a fixed duration of 2000 instead of the caller's
					// timeDuration.
					if(ProcessCreationTutorial(TUTORIAL_PERK, 0.0f, 2000.0f)) {
						m_statesEnabled = 0;
					}
					break;
				case EVENT_WARNING_HEALTH:
					if(ProcessCreationTutorial(TUTORIAL_HEALTH, 0.0f, 0.0f)) {
						m_statesEnabled = PLAYER_SELECT_CHARACTER;
					}
					break;
				case EVENT_DODGE_LOCKED:
					if(ProcessCreationTutorial(TUTORIAL_DODGE_LOCKED, 0.0f, timeDuration)) {
						m_statesEnabled = 0;
					}
					break;
				case EVENT_SHIELD_LOCKED:
					if(ProcessCreationTutorial(TUTORIAL_SHIELD_LOCKED, 0.0f, timeDuration)) {
						m_statesEnabled = 0;
					}
					break;
				case EVENT_ATTACK_WEAK:
					if(ProcessCreationTutorial(TUTORIAL_ATTACK_WEAK, 0.0f, timeDuration)) {
						m_statesEnabled = 0;
					}
					break;
				case EVENT_BONUS_STARTMOVE:
					if(ProcessCreationTutorial(TUTORIAL_BONUS_MOVE, 0.0f, 0.0f)) {
						m_statesEnabled = PLAYER_STEP_LEFT|PLAYER_STEP_RIGHT;
					}
					break;
				case EVENT_BONUS_HEALTH:
					if(ProcessCreationTutorial(TUTORIAL_BONUS_HEALTH, 0.0f, timeDuration)) {
						m_statesEnabled = 0;
					}
					break;
				case EVENT_BONUS_EXPERIENCE:
					if(ProcessCreationTutorial(TUTORIAL_BONUS_EXPERIENCE, 0.0f, timeDuration)) {
						m_statesEnabled = 0;
					}
					break;
				// Unknown event ids are reported and change no state.
				default:
					Obnotia.Core.SApplication.Error("TutorialManager::RegisterEvent() - Invalid event: '" + idEvent + "'");
					break;
			}
		}

		public void CancelScheduledTutorial() {
			// Acts only on a prompt that is scheduled but not yet shown; the use it spent is given
			// back so it can appear again later.
			if(m_currentTutorial == null && m_timerToFreeze > 0.0f) {
				Obnotia.Core.SApplication.Warn("Cancelando tutorial programado!!");
				if(m_currentRepetitions[m_idTutorial] > 0) {
					m_currentRepetitions[m_idTutorial]--;
				}
				m_timerToFreeze = -1.0f;
				// No prompt is pending any more, so CheckPlayerState must stop refusing moves.
				m_idTutorial = -1;
				m_statesEnabled = 0;
			}
		}

		// Check if tutorial number N has usage left.
		private bool ValidateRepetitions(int tutorial) {
			// A negative limit in the data means the prompt can be shown any number of times.
			// Example: with a limit of 2 and a count of 2, 2 < 2 fails and the prompt is used up.
			if(m_data[tutorial].repetitions < 0) {
				return true;
			}

			return (m_currentRepetitions[tutorial] < m_data[tutorial].repetitions);
		}

		private void CreateTutorial(int id, float time) {
			// The popup is read back from hud.popup right after adding it, so this relies on
			// AddPopup making it the current popup.
			m_game.hud.AddPopup(typeof(Gui.GuiPopupTutorial), "Swf/lru_combatsim_gui.swf:mcGuiPopupsTutorial", 0);
			m_currentTutorial = m_game.hud.popup as Gui.GuiPopupTutorial;
			// Hooking the destroy callback lets OnTutorialDestroyed clear this manager's state
			// when the popup goes away by other means.
			m_currentTutorial.callbackDestroy = OnTutorialDestroyed;
			m_currentTutorial.SetType(m_data[id].idTutorial, m_data[id].idText, m_data[id].idKeyText, time);
			m_game.OnTutorialCreated();
		}

		// Process tutorials that slows the game:
		private bool ProcessCreationTutorial(int id, float actionTime = 0.0f, float timeTutorial = 0.0f) {
			if(!m_isEnabled) {
				return false;
			}

			// While the glitch is active only the dodge-locked, shield-locked and weak-attack
			// prompts may appear.
			if(m_game.level.player.isGlitchActivated && (id != TUTORIAL_ATTACK_WEAK && id != TUTORIAL_SHIELD_LOCKED && id != TUTORIAL_DODGE_LOCKED)) {
				return false;
			}

			if(ValidateRepetitions(id)) {
				// The count is taken when the prompt is scheduled, not when it is shown;
				// CancelScheduledTutorial undoes it.
				m_currentRepetitions[id]++;
				// An older popup still open is completed and replaced, so at most one prompt is
				// tracked at a time.
				if(m_currentTutorial != null) {
					m_currentTutorial.SetCompleted();
					m_currentTutorial = null;
				}

				m_idTutorial = id;
				m_timeTutorial = timeTutorial;
				// With freezeEnemy even an actionTime of 0 schedules the prompt, so it opens on
				// the next Update instead of now.
				m_timerToFreeze = m_data[id].freezeEnemy ? actionTime : -1.0f;
				if(m_timerToFreeze < 0.0f) {
					CreateTutorial(m_idTutorial, timeTutorial);
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// The caller sets m_statesEnabled only after this returns true, so a refused prompt leaves
		/// the previous mask in place.
		/// </summary>
		public void OnPlayerAction(int action) {
			if(m_currentTutorial == null || m_statesEnabled == 0)
				return;
			if(!m_currentTutorial.isInMainFrame)
				return;
			
			if((m_statesEnabled & action) != 0) {
				// For the perk prompt only an action carrying the PLAYER_PERK bit closes it.
				if(m_idTutorial == TUTORIAL_PERK && (action & PLAYER_PERK) == 0) {
					return;
				}
				m_currentTutorial.SetCompleted();
				m_currentTutorial = null;
				m_idTutorial = -1;
				m_statesEnabled = 0;
				m_timerToFreeze = -1.0f;
				// Fight levels undo the enemy freeze; any other level type assumes the player is a
				// PlayerBonus and lets it advance again.
				if(m_game.level.typeLevel == Level.LEVEL_FIGHT) {
					m_game.level.enemy.SetFreeze(false);
				}
				else {
					PlayerBonus p = m_game.level.player as PlayerBonus;
					p.StopAdvance(false);
				}
			}
		}
		
		public void OnEnemyAction(int action, float hotTime = 0.0f) {
			switch(action) {
				case ENEMY_STAND:	// Attack
					// A standing, dizzy or guard-broken enemy asks for any of the three attacks.
					if (ProcessCreationTutorial(TUTORIAL_ATTACK_STAND, hotTime)) 
						m_statesEnabled = PLAYER_ATTACK_CENTER|PLAYER_ATTACK_LEFT|PLAYER_ATTACK_RIGHT;
					break;
				case ENEMY_DIZZY:	// Attack
					if (ProcessCreationTutorial(TUTORIAL_ATTACK_DIZZY, hotTime)) 
						m_statesEnabled = PLAYER_ATTACK_CENTER|PLAYER_ATTACK_LEFT|PLAYER_ATTACK_RIGHT;
					break;
				case ENEMY_BLOCKBREAK:	// Attack
					if (ProcessCreationTutorial(TUTORIAL_ATTACK_BLOCKBREAK, hotTime)) 
						m_statesEnabled = PLAYER_ATTACK_CENTER|PLAYER_ATTACK_LEFT|PLAYER_ATTACK_RIGHT;
					break;
				case ENEMY_DODGEBREAK:	// Attack
					if (ProcessCreationTutorial(TUTORIAL_ATTACK_DODGEBREAK, hotTime)) 
						m_statesEnabled = PLAYER_ATTACK_CENTER|PLAYER_ATTACK_LEFT|PLAYER_ATTACK_RIGHT;
					break;
				case ENEMY_ATTACK_RIGHT:	// Attack dodge left
					// The first prompt in each chain that still has uses wins, so the block prompt
					// appears only once the dodge prompt is used up or refused.
					if (ProcessCreationTutorial(TUTORIAL_DODGE_LEFT, hotTime)) 
						m_statesEnabled = PLAYER_STEP_LEFT;
					else if (ProcessCreationTutorial(TUTORIAL_BLOCK, hotTime)) 
						m_statesEnabled = PLAYER_BLOCK;
					break;
				case ENEMY_ATTACK_LEFT:	// Attack dodge right
					if (ProcessCreationTutorial(TUTORIAL_DODGE_RIGHT, hotTime)) 
						m_statesEnabled = PLAYER_STEP_RIGHT;
					else if (ProcessCreationTutorial(TUTORIAL_BLOCK, hotTime)) 
						m_statesEnabled = PLAYER_BLOCK;
					break;
				case ENEMY_ATTACK_CENTER:	// Attack dodge left/ dodge right
					if(ProcessCreationTutorial(TUTORIAL_DODGE_LEFT, hotTime)) 
						m_statesEnabled = PLAYER_STEP_LEFT;
					else if (ProcessCreationTutorial(TUTORIAL_DODGE_RIGHT, hotTime)) 
						m_statesEnabled = PLAYER_STEP_RIGHT; 
					else if (ProcessCreationTutorial(TUTORIAL_BLOCK, hotTime)) 
						m_statesEnabled = PLAYER_BLOCK; 
					break;
				case ENEMY_COUNTERPUNCH:	// Attack counterpunch
					// The counterpunch prompt is offered only after the left dodge, right dodge
					// and block prompts have all run out of uses.
					if(!ValidateRepetitions(TUTORIAL_DODGE_RIGHT) 
					&& !ValidateRepetitions(TUTORIAL_DODGE_LEFT)
					&& !ValidateRepetitions(TUTORIAL_BLOCK)) {
						if(ProcessCreationTutorial(TUTORIAL_COUNTERPUNCH, hotTime)) 
							m_statesEnabled = PLAYER_COUNTERPUNCH;
					}
					break;
				default:
					break;
			}
		}
		
		protected void OnTutorialDestroyed(Gui.GuiPopupTutorial tutorial) {
			if(m_currentTutorial == tutorial) {
				m_currentTutorial = null;
				m_idTutorial = -1;
				// A prompt dropped before its move was made (the win dialog takes the HUD popup when
				// a hit kills the frozen enemy) lets go of the enemy and the moves, as OnPlayerAction.
				if(m_statesEnabled != 0 && m_game.level.typeLevel == Level.LEVEL_FIGHT) {
					m_game.level.enemy.SetFreeze(false);
				}
				m_statesEnabled = 0;
			}
		}
		
		/// <summary>
		/// Example: actionTime 0.5 with frames of 0.2 leaves 0.3, then 0.1, then -0.1, so the popup
		/// opens and the freeze starts on the third frame.
		/// </summary>
		public void Update(float dt) {
			if(!m_isEnabled) {
				return;
			}

			if(m_timerToFreeze >= 0.0f) {
				m_timerToFreeze -= dt;
				if(m_timerToFreeze <= 0.0f) {
					// The freeze still applies even when no prompt id is set.
					if(m_idTutorial >= 0) { 
						CreateTutorial(m_idTutorial, m_timeTutorial);
					}
					
					if(m_game.level.typeLevel == Level.LEVEL_FIGHT) {
						m_game.level.enemy.SetFreeze(true);
					}
					else {
						PlayerBonus p = m_game.level.player as PlayerBonus;
						p.StopAdvance(true);
					}
					// Resetting to -1 makes the countdown run once per scheduled prompt.
					m_timerToFreeze = -1.0f;
				}
			}
		}

		/// <summary>
		/// Saves every use count before dropping references; after this the manager cannot be used
		/// again.
		/// </summary>
		public void Free() {
			for(int i = m_currentRepetitions.Length - 1; i >= 0; i--) {
				Obnotia.Modules.SStorage.SaveInt(STRKEY_REPETITIONS + i, m_currentRepetitions[i]);
			}

			m_game = null;
			m_currentRepetitions = null;
			m_currentTutorial = null;
			m_data = null;
		}
	}
}
