/*
 * Runs one play session: the constructor builds the HUD, the dialog and tutorial managers and
 * either a bonus level or a regular level, and Update ticks them each frame until Free tears them
 * down. Static fields hold state that outlives a session: the loaded settings, the selected level
 * index, scores, cheat flags and the web-services registration values kept in SStorage. ReadData
 * must fill the settings before a session is built or InitWebServicesRegistration runs, because
 * both read them. Two screen slots, right-bottom and center, each hold at most one clip effect,
 * which is swapped by weight and cleared through OnEndEffect or OnTutorialCreated.
 */
using System.Collections;

using Obnotia.Core;
using Obnotia.Data;
using Obnotia.Game;
using Obnotia.Modules;
using Obnotia.Utils;

using UnityEngine;

using pumpkin.swf.clips;
using pumpkin.events;
using pumpkin.display;

using Gui;

namespace Game
{
    // ==============================================================================
    // CLASS
    // ==============================================================================
    public class GameDemo: SGame
    {
        /// <summary>
        /// Ids passed to OnCheatEnabled. Any other value is ignored there and does not set
        /// someCheatCodeEnabled.
        /// </summary>
        public const int CHEAT_LEO_UNLOCKED = 1;
        public const int CHEAT_INVINCIBILITY = 2;
        public const int CHEAT_INFINITE_SHIELD = 3;
        public const int CHEAT_GOOD_GLITCHES = 4;
        public const int CHEAT_MAXIMIZE_STATES = 5;
        public const int CHEAT_UNLIMIT_PERKS = 6;

        /// <summary>
        /// Skill indices exposed under this class's names, each equal to the matching Player skill
        /// constant.
        /// </summary>
        public const int SKILL_DAMAGE = Player.SKILL_STRENGTH, SKILL_COOLDOWN = Player.SKILL_SPEED, SKILL_SHIELD = Player.SKILL_SHIELD, SKILL_PERK = Player.SKILL_PERK, SKILL_GLITCH = Player.SKILL_GLITCH;

        // Storage keys of the web services registration
        public const string WS_USER_NAME = "ws_username";
        /// <summary>
        /// SStorage keys read by InitWebServicesRegistration and written by
        /// SaveWebServicesRegistration.
        /// </summary>
        public const string WS_USER_AGE = "ws_userage";
        public const string WS_USER_STATE = "ws_userstate";
        public const string WS_REGISTER_ENABLED = "ws_registerenabled";

        // Number of levels
        public static int TOTAL_LEVELS = 3;

        // Number of levels available
        public static int PLAYABLE_LEVELS = 3;

        // Number of tutorials
        public static int TOTAL_TUTORIALS = 8;

        /// <summary>
        /// Zero-based index of the selected level. Storage keys, registers and resource names built
        /// from it add 1, so index 0 becomes level 1.
        /// </summary>
        public static int indexLevel = 0;

        // Scores
        public static int scoreEnemies = 0;
        /// <summary>
        /// Reset to 0 when a bonus session is built, and set from the player's earned experience
        /// when a bonus level is won.
        /// </summary>
        public static int scoreBonus = 0;

        // Player's character reference (for multiplayer)
        public static int idPlayer = 0;

        // Templates Cheats
        public static float NEAR_PLAYER_DEPTH = 50.0f;

        // Cheat codes
        public static bool cheatInvincible = false;
        public static bool cheatLeoUnlocked = false;
        public static bool cheatInfiniteShield = false;

        public static bool cheatGoodGlitch = false;
        public static bool cheatMaxStats = false;
        public static bool cheatUnlimitedPerk = false;

        // Some cheat has been enabled
        public static bool someCheatCodeEnabled = false;

        // Web services
        public static bool wsRegisterEnabled = false;
        /// <summary>
        /// Defaults that InitWebServicesRegistration replaces with the stored values, or with ""
        /// when nothing is stored.
        /// </summary>
        public static string wsUserName = "Alex";
        public static string wsUserAge = "35";
        public static string wsUserState = "CA";
        /// <summary>
        /// Filled by OnWinGame with one entry per achievement category, in the order glitch,
        /// fighting, collecting, perk, upgrade.
        /// </summary>
        public static string wsAchievements = "00000";

        /// <summary>
        /// Shared settings set by ReadData and exposed as settings. The value stays null until
        /// ReadData runs.
        /// </summary>
        protected static GameData m_data = null;

        protected Gui.GuiHud                m_hud;
        protected MovieClip                 m_canvasHud;
        protected Level                     m_level;
        protected bool                      m_isLevelBonus;
        protected Gui.GuiDialogManager      m_dialogManager;
        protected TutorialManager           m_tutorialManager;
        /// <summary>
        /// Current effect in each screen slot, together with the optional callback its caller
        /// passed. SetClipEffect, OnEndEffect and OnTutorialCreated keep each pair consistent.
        /// </summary>
        protected ClipEffect                m_clipEfxLeft;
        protected ClipEffect                m_clipEfxCenter;
        protected ClipEffect.CallbackEffect m_clipEfxLeftCallback;
        protected ClipEffect.CallbackEffect m_clipEfxCenterCallback;

        /// <summary>
        /// Constructor
        /// </summary>
        public GameDemo(MovieClip canvas, MovieClip canvasHud, string nameClipHud, bool bonus)
        {
            // Sets up the scene
            m_canvasHud = canvasHud;
            // The HUD clip goes onto the HUD canvas passed in. Free removes it from that same
            // canvas.
            m_hud = new Gui.GuiHud(nameClipHud);

            m_canvasHud.addChild(m_hud.clip);

            // Creates the dialog manager
            m_dialogManager = new Gui.GuiDialogManager(this);

            // Creates the tutorial manager
            m_tutorialManager = new TutorialManager(this, m_data.tutorialsData);

            // Clips effects
            m_clipEfxLeft = null;
            m_clipEfxCenter = null;
            m_clipEfxLeftCallback = null;
            m_clipEfxCenterCallback = null;

            // A bonus session resets only scoreBonus and builds a LevelBonus. A regular session
            // resets scoreEnemies, builds a Level and records the highest level played.
            m_isLevelBonus = bonus;
            if(m_isLevelBonus)
            {
                scoreBonus = 0;
                m_level = new LevelBonus(this);
            }
            else
            {
                scoreEnemies = 0;
                m_level = new Level(this);

                // Saves selected level to resume the game next time
                if(Stats.instance.GetRegister(Stats.REG_MAX_LEVEL_PLAYED,-1) < (indexLevel + 1))
                {
                    // The register keeps the highest 1-based level ever entered. For example, a
                    // stored 2 with indexLevel 1 makes no change, while indexLevel 2 raises it to
                    // 3.
                    Stats.instance.SaveRegister(Stats.REG_MAX_LEVEL_PLAYED,indexLevel + 1,-1);
                }
            }
        }

        // ==============================================================================
        // STATIC
        // ==============================================================================
        public static void OnCheatEnabled(int cheat)
        {
            // Each known id sets its flag. The default branch returns early so that
            // someCheatCodeEnabled stays unchanged.
            switch(cheat)
            {
            case CHEAT_LEO_UNLOCKED:
                cheatLeoUnlocked = true;
                break;

            case CHEAT_INVINCIBILITY:
                cheatInvincible = true;
                break;

            case CHEAT_INFINITE_SHIELD:
                cheatInfiniteShield = true;
                break;

            case CHEAT_GOOD_GLITCHES:
                cheatGoodGlitch = true;
                break;

            case CHEAT_MAXIMIZE_STATES:
                cheatMaxStats = true;
                // The number of stat entries of character 0 is used as the maximum skill level for
                // every character.
                int skillLevelMax = PlayerData.GetData(0).stats.Count;
                
                // Iterates through each character
                for(int i = 3; i >= 0; --i)
                {
                    // And upgrades their skills to maximum level
                    for(int j = 4; j >= 0; --j)
                    {
                        // Raises characters 3 down to 0, skills 4 down to 0, to that maximum.
                        // ResetCheats later restores these from the saved upgrade levels.
                        PlayerData.UpgradeSkillToLevel(i,j,skillLevelMax);
                    }
                }
                break;
            case CHEAT_UNLIMIT_PERKS:
                cheatUnlimitedPerk = true;
                break;
            default:
                return;
            }
            someCheatCodeEnabled = true;
        }

        public static void ResetCheats()
        {
            // Clears every cheat flag, then rewrites each character's skill levels from Stats so
            // that the values the maximize cheat raised are undone.
            cheatInvincible = false;
            cheatLeoUnlocked = false;
            cheatInfiniteShield = false;
            cheatGoodGlitch = false;
            cheatMaxStats = false;
            cheatUnlimitedPerk = false;

            someCheatCodeEnabled = false;

            // Iterates through each character
            for(int i = 3; i >= 0; --i)
            {
                // And resets their skills level
                for(int j = 4; j >= 0; --j)
                {
                    PlayerData.UpgradeSkillToLevel(i,j,Stats.instance.GetUpgradeLevel(i,j));
                }
            }
        }

        public static void InitWebServicesRegistration()
        {
            // Loads the stored values
            wsRegisterEnabled = m_data.wsEnabled && SStorage.LoadInt(WS_REGISTER_ENABLED,0) != 0;
            // Registration is on only when the settings allow web services and the stored flag is
            // nonzero. The name, age and state are loaded with "" as the fallback.
            wsUserName = SStorage.LoadString(WS_USER_NAME,"");
            wsUserAge = SStorage.LoadString(WS_USER_AGE,"");
            wsUserState = SStorage.LoadString(WS_USER_STATE,"");
        }

        public static void SaveWebServicesRegistration(bool registerOn)
        {
            // When registration is on, the flag and all three user fields are stored. When it is
            // off, only the flag is stored as 0, and earlier user fields stay in storage.
            wsRegisterEnabled = registerOn;

            if(wsRegisterEnabled)
            {
                SStorage.SaveInt(WS_REGISTER_ENABLED,1);
                SStorage.SaveString(WS_USER_NAME,wsUserName);
                SStorage.SaveString(WS_USER_AGE,wsUserAge);
                SStorage.SaveString(WS_USER_STATE,wsUserState);
            }
            else
            {
                SStorage.SaveInt(WS_REGISTER_ENABLED,0);
            }
        }

        public static bool IsLeoUnlocked()
        {
            // Leo is unlocked once the end-game register reaches 1 or the unlock cheat is on.
            return Stats.instance.GetRegister(Stats.REG_END_GAME,-1) >= 1 || cheatLeoUnlocked;
        }
        
        // ==============================================================================
        // STATIC - PUBLIC - ACCESS
        // ==============================================================================
        public static GameData settings { get { return m_data; } }
        
        // ==============================================================================
        // PUBLIC - ACCESS
        // ==============================================================================
        public Gui.GuiHud hud { get { return m_hud; } }
        public Level level { get { return m_level; } }
        public bool isLevelBonus { get { return m_isLevelBonus; } }
        
        // ==============================================================================
        // PUBLIC - INTERFACE
        // ==============================================================================
        /// <summary>
        /// Cancels the schedule of any tutorial
        /// </summary>
        public void CancelScheduledTutorial()
        {
            m_tutorialManager.CancelScheduledTutorial();
        }

        /// <summary>
        /// Returns if the action must be performed or cancelled, at certain moment of the game flow
        /// </summary>
        public bool PermitsAction(int action)
        {
            // Delegates to the tutorial manager, which decides whether the action may proceed at
            // the current point in the flow.
            return m_tutorialManager.CheckPlayerState(action);
        }
        
        // ==============================================================================
        // TUTORIAL INTERFACE
        // ==============================================================================
        /// <summary>
        /// Registers the player (and enemy) actions, that need to be checked to trigger a tutorial event.
        /// Similar event types and a relation between them, are handled by this registration.
        /// A 'tutorial target' file must be defined
        /// </summary>
        public void OnPlayerAction(int action)
        {
            m_tutorialManager.OnPlayerAction(action);
        }

        public void OnEnemyAction(int action, float hotTime = 0.0f)
        {
            m_tutorialManager.OnEnemyAction(action, hotTime);
        }

        public void RegisterEventTutorial(int idEvent, float duration = 0.0f)
        {
            m_tutorialManager.RegisterEvent(idEvent, duration);
        }
        
        // ------------------------------------------------------------------------------
        /// <summary>
        /// Reads json settings (game's data)
        /// </summary>
        public static void ReadData(string stringData, Hashtable settings)
        {
            // Parses the game data from the JSON string and the settings table. This must run
            // before any GameDemo is constructed.
            m_data = new GameData(stringData,settings);
        }

        /// <summary>
        /// Changes the player's character model
        /// </summary>
        public void ChangePlayerCharacter(int idPlayer)
        {
            // Does nothing while the level has no player.
            if(m_level.player != null)
            {
                m_level.player.ChangeCharacter(idPlayer);
            }
        }
        
        /// <summary>
        /// Gets a value between 0.0f (dead) and 1.0f (max health)
        /// </summary>
        public float GetPlayerHealthFactor(int idPlayer)
        {
            if(m_level.player != null)
            {
                // Divides the current health for this id by the PlayerData.health maximum. With no
                // player the result is 0.
                return m_level.player.GetHealth(idPlayer)/PlayerData.health;
            }
            else
            {
                return 0.0f;
            }
        }
        
        // ------------------------------------------------------------------------------
        /// <summary>
        /// Shows a text message
        /// </summary>
        public void ShowHitResultMessage(string idMsg, bool positiveResult = true)
        {
            // Uses weight 0, so the message appears only when the right-bottom slot is empty or
            // holds a weight-0 effect. Otherwise SetClipEffect returns null and nothing is added.
            ClipEffect effect = SetClipEffect("Swf/lru_combatsim_gui.swf:mcGuiMessages",CLIP_EFX_RIGHT_BOTTOM,0);
            if(effect != null)
            {
                effect.AddGuiControl("text_2", "mcGuiMessage", 
                                     positiveResult ? "gui_txt_screen_message01" : "gui_txt_screen_message03", 
                                     idMsg);
            }
        }

        // ------------------------------------------------------------------------------
        /// <summary>
        /// Shows a clip effect (Scene buffer zone):
        /// - left bottom corner
        /// - center
        /// </summary>
        public const int CLIP_EFX_RIGHT_BOTTOM = 1;
        public const int CLIP_EFX_CENTER = 2;
        /// <summary>
        /// Places an effect in one slot and returns it, or returns null when the slot refuses it. A
        /// new effect replaces the current one only when its weight is at least as high. For
        /// example, weight 1 replaces weight 1 but weight 0 does not replace weight 1. The replaced
        /// effect is flagged for deletion and its stored callback is overwritten without being
        /// called.
        /// </summary>
        public ClipEffect SetClipEffect(string nameClip, int type, int weight = 1, ClipEffect.CallbackEffect onEndAnimation = null)
        {
            ClipEffect clipEfx = null;

            switch(type)
            {
            case CLIP_EFX_RIGHT_BOTTOM:
                // While the HUD shows a popup, right-bottom effects are refused and null is
                // returned.
                if(m_hud.popup == null)
                {
                    if(m_clipEfxLeft != null && weight >= m_clipEfxLeft.weight)
                    {
                        m_clipEfxLeft.isAwaitingDelete = true;
                        m_clipEfxLeft = null;
                    }
                    if(m_clipEfxLeft == null)
                    {
                        // Right-bottom effects are added with a null parent, while center effects
                        // are parented to the HUD canvas. Both end in OnEndEffect.
                        m_clipEfxLeft = GuiGame.instance.effectManager.Add(nameClip, 0, 0, null, 1, OnEndEffect);
                        m_clipEfxLeft.weight = weight;
                        m_clipEfxLeftCallback = onEndAnimation;
                        clipEfx = m_clipEfxLeft;
                    }
                }
                break;
            case CLIP_EFX_CENTER:
                if(m_clipEfxCenter != null && weight >= m_clipEfxCenter.weight)
                {
                    m_clipEfxCenter.isAwaitingDelete = true;
                    m_clipEfxCenter = null;
                }
                if(m_clipEfxCenter == null)
                {
                    m_clipEfxCenter = Gui.GuiGame.instance.effectManager.Add(nameClip, 0, 0, m_canvasHud, 1, OnEndEffect);
                    m_clipEfxCenter.weight = weight;
                    m_clipEfxCenterCallback = onEndAnimation;
                    clipEfx = m_clipEfxCenter;
                }
                break;
            default:
                // An unknown type logs an error and returns null.
                SApplication.Error("GameDemo::SetClipEffect() - type unknown: '" + type + "'");
                break;
            }

            return clipEfx;
        }

        /// <summary>
        /// Parse the input text looking for special meanings
        /// </summary>
        public void CheckText4AirCheats()
        {
            // Cheat curse text uses vk-virtual air input, that fires anyKeyDown!
            if(Input.anyKeyDown)
            {
                SApplication.Warn("Input.anyKeyDown: " + Input.anyKeyDown);
                int value = 0;
                // Press one of: 'q', '1' or 'a'
                if(Input.GetKeyDown(KeyCode.Q) || Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.A))
                {
                    // Within a group, the digit gives level 1, the top-row letter gives 2 and the
                    // other letter gives 3, and the digit wins when several keys go down in the
                    // same frame. For example, pressing 'a' records the glitch achievement at
                    // level 3. Only the first matching group is handled per frame.
                    value = Input.GetKeyDown(KeyCode.Alpha1) ? 1 : Input.GetKeyDown(KeyCode.Q) ? 2 : 3;
                    SApplication.Warn("Achievements.ID_GLITCH: " + value);
                    OnCheatAchievement(Achievements.ID_GLITCH,value);
                }
                // Press one of: 'w', '2' or 's'
                else 
                if(Input.GetKeyDown(KeyCode.W) || Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.S))
                {
                    value = Input.GetKeyDown(KeyCode.Alpha2) ? 1 : Input.GetKeyDown(KeyCode.W) ? 2 : 3;
                    SApplication.Warn("Achievements.ID_FIGHTING: " + value);
                    OnCheatAchievement(Achievements.ID_FIGHTING,value);
                }
                // Press one of: 'e', '3' or 'd'
                else 
                if(Input.GetKeyDown(KeyCode.E) || Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.D))
                {
                    value = Input.GetKeyDown(KeyCode.Alpha3) ? 1 : Input.GetKeyDown(KeyCode.E) ? 2 : 3;
                    SApplication.Warn("Achievements.ID_COLLECTING: " + value);
                    OnCheatAchievement(Achievements.ID_COLLECTING,value);
                }
                else
                if(Input.GetKeyDown(KeyCode.R) || Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.F))
                {
                    value = Input.GetKeyDown(KeyCode.Alpha4) ? 1 : Input.GetKeyDown(KeyCode.R) ? 2 : 3;
                    SApplication.Warn("Achievements.ID_PERK: " + value);
                    OnCheatAchievement(Achievements.ID_PERK,value);
                }
                else
                if(Input.GetKeyDown(KeyCode.T) || Input.GetKeyDown(KeyCode.Alpha5) || Input.GetKeyDown(KeyCode.G))
                {
                    value = Input.GetKeyDown(KeyCode.Alpha5) ? 1 : Input.GetKeyDown(KeyCode.T) ? 2 : 3;
                    SApplication.Warn("Achievements.ID_UPGRADE: " + value);
                    OnCheatAchievement(Achievements.ID_UPGRADE,value);
                }
            }
        }
        
        // ------------------------------------------------------------------------------
        /// <summary>
        /// On pause game handlers
        /// </summary>
        public void OnPause(bool pause)
        {
            // Pauses the level and the HUD and lowers the music. Passing false reverses all three.
            m_level.OnPause(pause);
            m_hud.OnPause(pause);
            AudioManager.instance.DecreaseMusicVolume(pause);
        }

        /// <summary>
        /// Shows a game's dialog 
        /// </summary>
        public void ShowDialog(DialogData dialog)
        {
            m_dialogManager.ShowDialog(dialog);
        }
        
        /// <summary>
        /// Notice to abort showing any tutorial
        /// </summary>
        public void OnTutorialCreated()
        {
            // A tutorial takes the right-bottom slot: an effect not yet flagged is flagged for
            // deletion and released.
            if(m_clipEfxLeft != null && !m_clipEfxLeft.isAwaitingDelete)
            {
                m_clipEfxLeft.isAwaitingDelete = true;
                if(m_clipEfxLeftCallback != null)
                {
                    // The slot fields are cleared before the callback runs, so a callback that
                    // calls SetClipEffect finds the slot empty.
                    ClipEffect.CallbackEffect callback = m_clipEfxLeftCallback;
                    ClipEffect         efx = m_clipEfxLeft;
                    m_clipEfxLeftCallback = null;
                    m_clipEfxLeft         = null;
                    callback(efx);
                }
                else
                {
                    m_clipEfxLeft = null;
                }
            }
        }
        
        /// <summary>
        /// Handler when the dialog ends
        /// </summary>
        public void OnEndDialog()
        {
            m_level.OnEndDialog();
        }

        /// <summary>
        /// Handler when the level ends and player has win
        /// </summary>
        public void OnWinGame()
        {
            // Joins the five per-level achievement results in a fixed order. If each one is a
            // single digit, for example 1, 0, 2, 0, 0, the result is "10200".
            wsAchievements = string.Concat(Achievements.instance.GetLevelAchievementEarned(Achievements.ID_GLITCH),
                                           Achievements.instance.GetLevelAchievementEarned(Achievements.ID_FIGHTING),
                                           Achievements.instance.GetLevelAchievementEarned(Achievements.ID_COLLECTING),
                                           Achievements.instance.GetLevelAchievementEarned(Achievements.ID_PERK),
                                           Achievements.instance.GetLevelAchievementEarned(Achievements.ID_UPGRADE));
        }

        // ------------------------------------------------------------------------------
        /// <summary>
        /// On end effect animation handler: generic
        /// </summary>
        protected void OnEndEffect(ClipEffect efx)
        {
            ClipEffect.CallbackEffect callback = null;
            // Matches the ended effect by reference. An effect that was already replaced matches
            // neither slot, so its end is ignored. The slot and its callback are cleared before
            // the call so that the callback can start a new effect.
            if(efx == m_clipEfxLeft)
            {
                m_clipEfxLeft = null;
                if(m_clipEfxLeftCallback != null)
                {
                    callback = m_clipEfxLeftCallback;
                    m_clipEfxLeftCallback = null;
                    callback(efx);
                }
            }
            else
            if(efx == m_clipEfxCenter)
            {
                m_clipEfxCenter = null;
                if(m_clipEfxCenterCallback != null)
                {
                    callback = m_clipEfxCenterCallback;
                    m_clipEfxCenterCallback = null;
                    callback(efx);
                }
            }
        }

        /// <summary>
        /// Handler on achievement earned
        /// </summary>
        public void OnAchievementEarned(int id, int level)
        {
        }
        
        // ==============================================================================
        // PROTECTED
        // ==============================================================================
        #pragma warning disable 0162

        private void OnCheatAchievement(int id, int level)
        {
            // Records the achievement at the given level through the cheat path of the achievement
            // store.
            Achievements.instance.SaveWithCheat(id,level);
        }
        
        /// <summary>
        /// Main update
        /// </summary>
        public override void Update(float dt)
        {
            // Ticks the HUD first, then the level, the dialogs and the tutorials, once per frame.
            m_hud.Update(dt);
            m_level.Update(dt);
            m_dialogManager.Update(dt);
            m_tutorialManager.Update(dt);
        }

        /// <summary>
        /// Free all resources
        /// </summary>
        public void Free()
        {
            // The tutorials go first, so the prompt the HUD drops below touches no torn-down enemy.
            m_tutorialManager.Free();
            m_tutorialManager = null;

            m_canvasHud.removeChild(m_hud.clip);
            m_hud.Free();
            m_hud = null;
            m_canvasHud = null;

            // After Free every manager reference is null, so this instance must not be updated or
            // freed again.
            m_level.Free();
            m_level = null;

            m_dialogManager.Free();
            m_dialogManager = null;

            m_clipEfxCenter = null;
            m_clipEfxLeft = null;
            m_clipEfxCenterCallback = null;
            m_clipEfxLeftCallback = null;
        }
    }
}
