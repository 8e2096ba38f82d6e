/*
 * Runs the bonus level, a forward-scrolling stage in which the camera's z follows the player's
 * forward speed while a wave manager spawns actors that this level updates and discards. The
 * constructor swaps the spawn marker for a PlayerBonus, starts the waves from the "B_" data of the
 * current level and caches the main camera. Update first culls and ticks actors, then advances a
 * small state machine from init to intro fight to fighting, and always ticks the wave manager.
 * Finishing the waves ends the level as a win, which converts the player's experience into upgrade
 * points before the scene is removed.
 */
using System.Collections.Generic;

using UnityEngine;

using Obnotia.Core;
using Obnotia.Utils;
using Obnotia.Game;
using Obnotia.Modules;

using Gui;

namespace Game
{
    // =======================================================================
	// CLASS
    // =======================================================================
    public class LevelBonus: Level
	{
        /// <summary>
        /// The camera view is 236 world units wide and split into three columns of 236/3, about
        /// 78.67 units each.
        /// </summary>
        public const float CAMERA_WORLD_WIDTH = 236.0f;
        public const float COLUMN_WORLD_WIDTH = 236.0f/3.0f;

        protected WaveManager          m_waveManager;
        protected List<SActor>         m_actors;
        protected float                m_speed;
        protected Camera               m_camera;
        protected Vector3              m_cameraPosition;
        
        // =======================================================================
        // PUBLIC - ACCCESS
        // =======================================================================
        public float visibilityLimit { get { return GameDemo.settings.bonusPlayerVisibility; } }

        /// <summary>
        /// Constructor
        /// </summary>
        public LevelBonus(GameDemo game): base(game)
        {
            m_actors = new List<SActor>();
            
            GuiGame.enableFirstHelp = false;

            m_typeLevel = LEVEL_BONUS;
        
            // Player's model
            GameObject playerSpawn = GameObject.FindGameObjectWithTag("Player");
            // The "Player"-tagged object only marks the spawn point. Its position seeds the player
            // and it is then destroyed.
            m_player          = new PlayerBonus(GameDemo.idPlayer, m_game, this, PlayerData.GetSkills(GameDemo.idPlayer), playerSpawn.transform.position, new Quaternion());
            Object.Destroy(playerSpawn);
            Stats.instance.ResetCollectible("0", GameDemo.indexLevel + 1);
            
            // Wave data is looked up by "B_" plus the 1-based level, so indexLevel 0 uses "B_1".
            // Waves start at index 0.
            m_waveManager = new WaveManager(m_game, this, GameDemo.settings.GetLevelBonusData("B_" + (GameDemo.indexLevel + 1)));
            m_waveManager.StartWaves(0);
            
            m_speed = GameDemo.settings.bonusPlayerSpeed;
            
            m_player.SetSpeed(GameDemo.settings.bonusPlayerSlideSpeed, 0, m_speed);
            
            m_camera         = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
            // The camera position is cached here, and Update writes back only its advancing z.
            m_cameraPosition = m_camera.transform.position;
        }

        
        // =======================================================================
        // PROTECTED
        // =======================================================================

		#pragma warning disable 0162

        /// <summary>
        /// Called when the level is started, menu stage
        /// </summary>
        protected override void OnInit()
        {
            // The music name carries the 1-based level number, for example "lru_mus_level1" for
            // indexLevel 0.
            AudioManager.instance.PlaySound("lru_mus_level" + (GameDemo.indexLevel + 1),
                                            2);
            
            // Sets initial state of game
            m_state = ST_INIT;

            // Adds an event mission completed
            Achievements.instance.RegisterEvent(Achievements.EVENT_START_LEVEL, GameDemo.indexLevel + 1);
        }

        /// <summary>
        /// Adds an actor to the bonus wave
        /// </summary>
        public void AddActor(SActor actor)
        {
            m_actors.Add(actor);
        }

        protected override void InitFights()
        {
            m_game.hud.SetMode(GuiHud.MODE_BONUS);

            // Gets the dialogs
            m_dialogsData = GameDemo.settings.GetSpotDialog(GameDemo.indexLevel + 1,/*not active*/-1);
            
            bool showBonusLevelDialog = false;
            if(m_dialogsData != null)
            {
                showBonusLevelDialog = true;
                // A dialog set that starts with "bonus_1" is shown only on the first run, because
                // the key is saved as 1 right after it is checked. Other dialog sets are shown
                // every time, and with no dialogs the level goes straight to the intro fight.
                if(m_dialogsData[0].name == "bonus_1")
                {
                    showBonusLevelDialog = SStorage.LoadInt("key_bonus_1", 0) == 0;
                    SStorage.SaveInt("key_bonus_1", 1);
                }
            }
            if(showBonusLevelDialog)
            {
                SetState(ST_INTRO_DIALOG);
                m_currentIndexDialogData = 0;
                m_game.ShowDialog(m_dialogsData[m_currentIndexDialogData]);
            }
            else
            {
                m_currentIndexDialogData = -1;

                SetState(ST_INTRO_FIGHT);
            }
        }

        protected override void SetState(int state)
        {
            // Repeating the current state returns early, so the start-move tutorial event is
            // registered once for each entry into the intro fight.
            if(m_state == state)
                return;

            m_state = state;

            // Notice to tutorial manager that stage's level is done
            if(m_state == ST_INTRO_FIGHT)
            {
                m_game.RegisterEventTutorial(TutorialManager.EVENT_BONUS_STARTMOVE, 0);
            }
        }

        // -----------------------------------------
        /// <summary>
        /// Notification callback when the wave of enemies has been completed
        /// </summary>
        public void OnWaveCompleted()
        {
            OnEndLevel(true);
        }

        // -----------------------------------------
        /// <summary>
        /// Called when the level has finished
        /// </summary>
        public override void OnEndLevel(bool win)
        {
            if(win)
            {
                m_game.OnWinGame();

                // Adds the experience earned
                GameDemo.scoreBonus = ((PlayerBonus) m_player).experienceEarned;
                // Adds the earned experience to the stored upgrade points. For example, 10 stored
                // points plus 5 earned gives 15.
                Stats.instance.SaveRegister(Stats.REG_UPGRADE_POINTS, Stats.instance.GetRegister(Stats.REG_UPGRADE_POINTS,-1) + GameDemo.scoreBonus,-1);
            }

            // Removes the game's scene
            Gui.GuiGame.instance.RemoveGame("GuiLabScene", GuiManager.SC_ENDLEVEL);
        }
        
        // ======================================================================
        // LOOP
        // ======================================================================
        /// <summary>
        /// Main update
        /// </summary>
        public override void Update(float dt)
		{
            // Actors
            SActor actor = null;
            float diff = 0.0f;
            
            // Walks backwards so that RemoveAt does not skip the next actor. An actor more than
            // 400 units behind the player on z is only flagged here and is freed on the following
            // frame.
            for(int i = m_actors.Count - 1; i >= 0; --i)
            {
                actor = m_actors[i];
                if(actor.isAwaitingDeletion)
                {
                    actor.Free();
                    m_actors[i] = null;
                    m_actors.RemoveAt(i);
                }
                else
                {
                    diff = m_player.z - actor.z;
                    if(diff > 400.0f)
                        actor.isAwaitingDeletion = true;
                    else
                        actor.Update(dt);
                }
            }
            
            switch(m_state)
            {
            case ST_INIT:
                // While in init, the intro cutscene is started each frame until something changes
                // the state.
                OnCutsceneIntroStart();
                break;
            case ST_INTRO_FIGHT:
                // The intro-fight state lasts one frame, so the start-move tutorial event fires
                // before fighting begins.
                SetState(ST_FIGHTING);
                break;
            case ST_FIGHTING:
                m_player.Update(dt);
                
                // The camera moves only while fighting. For example, a forward speed of 30 and dt
                // of 0.02 advance it by 0.6.
                m_cameraPosition.z += ((PlayerBonus) m_player).forwardSpeed * dt;
                m_camera.transform.position = m_cameraPosition;
                
                if(GameDemo.settings.enableCheats)
                    m_game.CheckText4AirCheats();
                break;
            }

            // The wave manager is ticked in every state, including before fighting starts.
            m_waveManager.Update(dt);
		}

		/// <summary>
		/// Free all resources
		/// </summary>
        public override void Free()
        {
            // Frees every remaining actor, flagged or not, before the wave manager and the base
            // level.
            for(int i = m_actors.Count - 1; i >= 0; --i)
            {
                m_actors[i].Free();
                m_actors[i] = null;
            }
            m_actors = null;
            
            m_waveManager.Free();
            m_waveManager = null;

            base.Free();
        }
	}
}
