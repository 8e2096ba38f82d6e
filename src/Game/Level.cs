/*
 * Runs one level as a state machine that Update advances each frame. OnInit builds four spots,
 * hides the cutscene roots and prepares the intro. Each spot then gets an enemy, an optional
 * dialog, a ready/fight message and a fighting phase. When an enemy dies, OnEnemyDefeated chooses
 * between the end cutscene, an alternating finisher cutscene, or GotoNextSpot, which may play an
 * outro before the next spot or the bonus cutscene after the last one. SetupCutscene swaps each
 * cutscene's placeholder actors for prefabs matching the current character and enemy. Dialog,
 * clip-effect and fade callbacks re-enter through OnEndDialog, OnEndClipEffect and
 * OnEndCutSceneOutro.
 */
using UnityEngine;
using System.Collections.Generic;
using Gui;
using Gui.transitions;
using Obnotia.Core;
using Obnotia.Modules;
using Obnotia.Utils;

namespace Game
{
	public class Level
	{
		public const int LEVEL_FIGHT = 1;
		public const int LEVEL_BONUS = 2;

		/// <summary>
		/// Scene paths of the cutscene root objects, looked up with GameObject.Find; a cutscene
		/// whose root is absent from the scene is skipped.
		/// </summary>
		protected const string CUTSCENE_INTRO_PATH = "cutscenes/0";
		protected const string CUTSCENE_FIGHT_A_PATH = "cutscenes/1";
		protected const string CUTSCENE_OUTRO_PATH = "cutscenes/2";
		protected const string CUTSCENE_END_PATH = "cutscenes/3";
		protected const string CUTSCENE_FIGHT_B_PATH = "cutscenes/4";
		protected const string CUTSCENE_BONUS_PATH = "cutscenes/5";

		/// <summary>
		/// Indexes into each sequencer's SortedTimelineContainers for the player and enemy
		/// timelines that SetupCutscene rebinds; the fight, outro and bonus cutscenes share one
		/// pair.
		/// </summary>
		protected const int CUTSCENE_INTRO_PLAYER = 5;
		protected const int CUTSCENE_INTRO_ENEMY = 3;
		protected const int CUTSCENE_PLAYER = 1;
		protected const int CUTSCENE_ENEMY = 2;
		protected const int CUTSCENE_END_PLAYER = 2;
		protected const int CUTSCENE_END_ENEMY = 1;

		/// <summary>
		/// States of the level machine; Update dispatches on them and SetState runs entry actions.
		/// </summary>
		protected const int ST_INIT = 0;
		protected const int ST_INTRO_DIALOG = 1;
		protected const int ST_INTRO_FIGHT = 2;
		protected const int ST_FIGHTING = 3;
		protected const int ST_CUTSCENE_INTRO = 4;
		protected const int ST_CUTSCENE_FIGHT_A = 5;
		protected const int ST_CUTSCENE_OUTRO = 6;
		protected const int ST_CUTSCENE_END = 7;
		protected const int ST_CUTSCENE_FIGHT_B = 8;
		protected const int ST_CUTSCENE_BONUS = 9;
		protected const int ST_TRANSITION_CUTSCENE = 10;
		protected const int ST_END = 11;

		private const int SPOTS = 4;

		protected GameDemo m_game;
		protected Player m_player;
		protected Enemy m_enemy;
		protected int m_state;
		protected int m_typeLevel;

		/// <summary>
		/// Index of the current spot in m_spots; reaching the last index (SPOTS - 1) routes defeats
		/// to the end or bonus cutscene.
		/// </summary>
		protected int m_indexSpot;

		protected List<Spot> m_spots;
		protected Spot m_spot;

		protected USSequencer m_cutsceneIntro;
		protected GameObject m_cutsceneIntroParent;

		protected USSequencer m_cutsceneFightA;
		protected GameObject m_cutsceneFightAParent;
		protected GameObject m_enemyCutsceneFightA;
		protected USSequencer m_cutsceneFightB;
		protected GameObject m_cutsceneFightBParent;
		protected GameObject m_enemyCutsceneFightB;
		/// <summary>
		/// Which finisher played last, 0 for A and 1 for B; flipped before each finisher so the two
		/// alternate.
		/// </summary>
		protected int m_lastCutsceneFight;

		protected USSequencer m_cutsceneOutro;
		protected GameObject m_cutsceneOutroParent;

		protected USSequencer m_cutsceneEnd;
		protected GameObject m_cutsceneEndParent;

		protected USSequencer m_cutsceneBonus;
		protected GameObject m_cutsceneBonusParent;

		/// <summary>
		/// Running-time thresholds at 94% of the bonus and outro sequences, where Update ends them
		/// early; a 10 s outro ends at 9.4 s.
		/// </summary>
		protected float m_cutSceneBonusDuration;
		protected float m_cutSceneOutroDuration;

		/// <summary>
		/// Dialogs of the current spot and the index of the one shown, -1 when none is shown.
		/// </summary>
		protected DialogData[] m_dialogsData;
		protected int m_currentIndexDialogData;

		/// <summary>
		/// Boss flags: set when a boss dialog spot starts, so Update can switch from the boss intro
		/// music to the main boss music once.
		/// </summary>
		protected bool m_isBossInScene;
		protected bool m_isPlayingBossMusic;

		public Enemy enemy
		{
			get { return m_enemy; }
		}

		public Player player
		{
			get { return m_player; }
		}

		public Spot spot
		{
			get { return m_spot; }
		}

		/// <summary>
		/// Forwards to the current spot, so it needs UpdateActiveSpot to have run first.
		/// </summary>
		public bool motionBlur
		{
			set { m_spot.motionBlur = value; }
		}

		/// <summary>
		/// True only during the intro cutscene, not during the finisher, outro, end or bonus
		/// cutscenes.
		/// </summary>
		public bool isInCutScene
		{
			get { return m_state == ST_CUTSCENE_INTRO; }
		}

		public int typeLevel
		{
			get { return m_typeLevel; }
		}

		/// <summary>
		/// OnInit is virtual and called from the constructor, so a subclass override runs before
		/// the subclass constructor body.
		/// </summary>
		public Level(GameDemo game)
		{
			m_game = game;
			m_spots = new List<Spot>();
			m_indexSpot = 0;
			m_cutsceneIntroParent = null;
			m_typeLevel = LEVEL_FIGHT;
			m_dialogsData = null;
			m_currentIndexDialogData = -1;
			m_lastCutsceneFight = Obnotia.Utils.SCommon.GetRandom(0, 2);
			m_isBossInScene = false;
			m_isPlayingBossMusic = false;

			OnInit();
		}

		/// <summary>
		/// Starts music and the start-level achievement with the 1-based level number, builds the
		/// spots and hides every cutscene except the intro.
		/// </summary>
		protected virtual void OnInit()
		{
			AudioManager.instance.PlaySound("lru_mus_level" + (GameDemo.indexLevel + 1));

			Achievements.instance.RegisterEvent(Achievements.EVENT_START_LEVEL, GameDemo.indexLevel + 1);

			//Compute Spots.
			int lastGenerated = -1;
			// Each spot gets a 1-based id and a random index drawn from 4 choices when Leo is
			// unlocked, otherwise 3; the previous pick is passed into each draw.
			for (int i = 0; i < SPOTS; i++)
			{
				if (GameDemo.IsLeoUnlocked())
				{
					lastGenerated = SCommon.GetRandomArrayIndex(4, lastGenerated);
				}
				else
				{
					lastGenerated = SCommon.GetRandomArrayIndex(3, lastGenerated);
				}

				m_spots.Add(new Spot(i + 1, lastGenerated));
			}

			m_game.hud.SetMode(GuiHud.MODE_EMPTY);
			m_state = ST_INIT;
			GameDemo.wsAchievements = "00000";

			// Each cutscene root is found by path, its sequencer cached, and the root deactivated
			// until its turn.
			m_cutsceneFightAParent = GameObject.Find(CUTSCENE_FIGHT_A_PATH);
			if (m_cutsceneFightAParent != null)
			{
				m_cutsceneFightA = (USSequencer) m_cutsceneFightAParent.GetComponent("USSequencer");
				m_cutsceneFightAParent.SetActive(false);
			}

			m_cutsceneFightBParent = GameObject.Find(CUTSCENE_FIGHT_B_PATH);
			if (m_cutsceneFightBParent != null)
			{
				m_cutsceneFightB = (USSequencer) m_cutsceneFightBParent.GetComponent("USSequencer");
				m_cutsceneFightBParent.SetActive(false);
			}

			m_cutsceneOutroParent = GameObject.Find(CUTSCENE_OUTRO_PATH);
			if (m_cutsceneOutroParent != null)
			{
				m_cutsceneOutro = (USSequencer) m_cutsceneOutroParent.GetComponent("USSequencer");
				m_cutsceneOutroParent.SetActive(false);
			}

			m_cutsceneEndParent = GameObject.Find(CUTSCENE_END_PATH);
			if (m_cutsceneEndParent != null)
			{
				m_cutsceneEnd = (USSequencer) m_cutsceneEndParent.GetComponent("USSequencer");
				m_cutsceneEndParent.SetActive(false);
			}

			m_cutsceneBonusParent = GameObject.Find(CUTSCENE_BONUS_PATH);
			if (m_cutsceneBonusParent != null)
			{
				m_cutsceneBonus = (USSequencer) m_cutsceneBonusParent.GetComponent("USSequencer");
				m_cutsceneBonusParent.SetActive(false);
			}

			// The intro root stays active but its sequencer is stopped, so it only runs once
			// OnCutsceneIntroStart plays it; its enemy uses spot 0's model and color.
			m_cutsceneIntroParent = GameObject.Find(CUTSCENE_INTRO_PATH);
			if (m_cutsceneIntroParent != null)
			{
				m_cutsceneIntro = (USSequencer) m_cutsceneIntroParent.GetComponent("USSequencer");
				SetupCutscene(m_cutsceneIntro, CUTSCENE_INTRO_PATH, GameDemo.idPlayer,
				              CUTSCENE_INTRO_PLAYER, CUTSCENE_INTRO_ENEMY,
				              GameDemo.settings.GetEnemy(GameDemo.indexLevel, m_indexSpot).model,
				              m_spots[0].enemyColor, "/player_animation", -1,"/enemy_animation");
				m_cutsceneIntro.Stop();
			}
		}

		/// <summary>
		/// For each actor, finds the placeholder under cutscenePath plus the extra path, keeps its
		/// pose, destroys it, instantiates the matching prefab in that pose, parents it and binds
		/// the timeline container to it.
		/// </summary>
		protected void SetupCutscene(USSequencer cutscene, string cutscenePath, int idPlayer,
		                             int indexPlayer, int indexEnemy, string enemyModel,
		                             int enemyColor, string extraPathPlayer = "", int saveEnemy = -1, string extraPathEnemy = "")
		{
			USTimelineContainer t;
			GameObject o;
			Vector3 enemyPosition;
			Quaternion enemyRotation;
			GameObject parentEnemyGameObject;

			//Enemy.
			t = cutscene.SortedTimelineContainers[indexEnemy];
			o = GameObject.Find(cutscenePath + extraPathEnemy + "/lru_enemy");
			if (o != null)
			{
				enemyPosition = o.transform.position;
				enemyRotation = o.transform.rotation;
				GameObject.Destroy(o);
				string prefab = "";
				// The prefab name is the model name plus a color suffix; for example "medium" with
				// Enemy.BLUE gives "enemy/lru_enemy_medium_cutscene_1", RED adds no suffix, and
				// the boss ignores color.
				switch (enemyModel)
				{
					case "light":
						prefab = "enemy/lru_enemy_light_cutscene";
						break;
					case "medium":
						prefab = "enemy/lru_enemy_medium_cutscene";
						break;
					case "heavy":
						prefab = "enemy/lru_enemy_heavy_cutscene";
						break;
					case "flying":
						prefab = "enemy/lru_enemy_flying_cutscene";
						break;
					case "boss":
						prefab = "enemy/lru_enemy_boss_cutscene";
						break;
				}
				
				if (enemyModel != "boss")
				{
					switch (enemyColor)
					{
						case Enemy.RED:
							break;
						case Enemy.YELLOW:
							prefab += "_3";
							break;
						case Enemy.BLUE:
							prefab += "_1";
							break;
						case Enemy.GREEN:
							prefab += "_2";
							break;
					}
				}


				o = SApplication.Instantiate(prefab, enemyPosition, enemyRotation);
				// Reusing the placeholder's name lets the next SetupCutscene on the same cutscene
				// find and replace this instance. Finisher and outro cutscenes are set up again on
				// every use.
				o.name = "lru_enemy";

				// The new actor goes under the extra-path child when one is given, otherwise
				// directly under the sequencer's object.
				if (extraPathEnemy != "")
				{
					parentEnemyGameObject = GameObject.Find(cutscenePath + extraPathEnemy);
					o.transform.parent = parentEnemyGameObject.transform;
				}
				else
				{
					o.transform.parent = cutscene.transform;
				}

				t.AffectedObject = o.transform;

				// A saveEnemy of 0 or 1 stores the instance for finisher A or B so OnEnemyDefeated
				// can reactivate it; -1 stores nothing.
				if (saveEnemy == 0)
				{
					m_enemyCutsceneFightA = o;
				}
				else if (saveEnemy == 1)
				{
					m_enemyCutsceneFightB = o;
				}
			}
			else
			{
				SApplication.Warn("CS Missing enemy " + enemyModel + " on " + cutscenePath);
			}

			//Player.
			t = cutscene.SortedTimelineContainers[indexPlayer];
			o = GameObject.Find(cutscenePath + extraPathPlayer + "/lru_player");
			if (o != null)
			{
				enemyPosition = o.transform.position;
				enemyRotation = o.transform.rotation;
				GameObject.Destroy(o);
				// Any character id other than BREE, CHASE or LEO gets the adam prefab.
				switch (idPlayer)
				{
					case Player.BREE:
						o = SApplication.Instantiate("player/lru_player03_cutscene_bree", enemyPosition, enemyRotation);
						break;
					case Player.CHASE:
						o = SApplication.Instantiate("player/lru_player01_cutscene_chase", enemyPosition, enemyRotation);
						break;
					case Player.LEO:
						o = SApplication.Instantiate("player/lru_player04_cutscene_leo", enemyPosition, enemyRotation);
						break;
					default:
						o = SApplication.Instantiate("player/lru_player02_cutscene_adam", enemyPosition, enemyRotation);
						break;

				}
				o.name = "lru_player";

				if (extraPathPlayer != "")
				{
					parentEnemyGameObject = GameObject.Find(cutscenePath + extraPathPlayer);
					o.transform.parent = parentEnemyGameObject.transform;
				}
				else
				{
					o.transform.parent = cutscene.transform;
				}

				t.AffectedObject = o.transform;
			}
			else
			{
				SApplication.Warn("CS Missing player " + Player.GetName(idPlayer) + " on " + cutscenePath);
			}
		}

		/// <summary>
		/// Called by Update while in ST_INIT. Without an intro, InitFights runs at once and
		/// UpdateActiveSpot moves the state out of ST_INIT.
		/// </summary>
		public void OnCutsceneIntroStart()
		{
			if (m_cutsceneIntroParent != null)
			{
				SetState(ST_CUTSCENE_INTRO);
				m_cutsceneIntro.Play();
				m_game.hud.SetMode(GuiHud.MODE_CUTSCENE);
			}
			else
			{
				InitFights();
			}
		}

		/// <summary>
		/// Destroys the intro and clears its references, so a later SkipCutscene does nothing, then
		/// starts the fights.
		/// </summary>
		protected void OnCutsceneIntroEnd()
		{
			SApplication.DestroyAndNull(ref m_cutsceneIntroParent);
			m_cutsceneIntro = null;
			m_game.hud.SetMode(GuiHud.MODE_GAME);
			InitFights();
		}

		/// <summary>
		/// Acts only while the intro root still exists, ending it immediately.
		/// </summary>
		public void SkipCutscene()
		{
			if (m_cutsceneIntroParent != null)
			{
				OnCutsceneIntroEnd();
			}
		}

		/// <summary>
		/// Creates the player with its character's skills, then activates the current spot, which
		/// is spot 0 at this point.
		/// </summary>
		protected virtual void InitFights()
		{
			m_game.hud.SetMode(GuiHud.MODE_GAME);

			m_player = new Player(GameDemo.idPlayer, m_game, this, PlayerData.GetSkills(GameDemo.idPlayer),
			                      new Vector3(), new Quaternion());
			UpdateActiveSpot();
		}

		/// <summary>
		/// Entry actions run only on a real change of state. Entering ST_INTRO_FIGHT shows the
		/// ready/fight clip, whose end callback moves to ST_FIGHTING.
		/// </summary>
		protected virtual void SetState(int state)
		{
			if (m_state == state) return;
			m_state = state;
			ClipEffect clip;
			switch (m_state)
			{
				case ST_INTRO_DIALOG:
					break;
				case ST_INTRO_FIGHT:
					clip = m_game.SetClipEffect("Swf/lru_combatsim_gui.swf:mcGuiMessages02", GameDemo.CLIP_EFX_CENTER, ST_TRANSITION_CUTSCENE, OnEndClipEffect);

					if (clip != null)
					{
						clip.AddGuiControl("text_2", "mcGuiMessage01", "gui_txt_screen_message02", "STR_MSG_READY");
						clip.AddGuiControl("text_2", "mcGuiMessage01_2", "gui_txt_screen_message02", "STR_MSG_FIGHT");
					}
					else
					{
						// If no clip was created, the callback is called directly so the fight
						// still starts.
						OnEndClipEffect(null);
					}

					break;
				case ST_FIGHTING:
					break;
			}
		}

		/// <summary>
		/// Shared clip-effect callback. In ST_INTRO_FIGHT it starts fighting; in ST_INTRO_DIALOG,
		/// after the glitch from ProcessActionsBetweenDialogues, it advances past "boss_part1" and
		/// shows the next dialog.
		/// </summary>
		protected void OnEndClipEffect(ClipEffect efx)
		{
			if (m_state == ST_INTRO_FIGHT)
			{
				SetState(ST_FIGHTING);
			}
			else if (m_state == ST_INTRO_DIALOG)
			{
				if (m_dialogsData[m_currentIndexDialogData].name == "boss_part1")
				{
					m_currentIndexDialogData++;
					m_game.ShowDialog(m_dialogsData[m_currentIndexDialogData]);
				}
			}
		}

		public void OnPlayerPerkActivated()
		{
			// The achievement value is 1 when on a boss spot, otherwise 0.
			Achievements.instance.RegisterEvent(Achievements.EVENT_PERK, m_isBossInScene ? 1 : 0);

			if (GameDemo.idPlayer == Player.BREE)
			{
				AudioManager.instance.PlaySound("snd_lru_player_perk_bree", 2);
			}
			else
			{
				AudioManager.instance.PlaySound("snd_lru_player_perk", 2);
			}

			ClipEffect ce = m_game.SetClipEffect("Swf/lru_combatsim_gui.swf:mcGuiMessages03",
			                                     GameDemo.CLIP_EFX_RIGHT_BOTTOM,
			                                     1);

			if (ce != null)
			{
				ce.AddGuiControl("text_2", "mcGuiMessage01", "gui_txt_screen_message02", "STR_LVL_PERKACTIVATED");
			}
		}

		/// <summary>
		/// Adds experience unless a cheat is on, then takes one of three paths: end cutscene,
		/// finisher cutscene or next spot.
		/// </summary>
		public void OnEnemyDefeated(int experience, bool forceFinalizer = false)
		{
			m_player.OnEnemyDefeated();
			if (!GameDemo.someCheatCodeEnabled)
				GameDemo.scoreEnemies += experience;

			// Only on the last spot and only when an end cutscene exists; Update ends the level
			// once it stops playing. The state check stops repeat calls from restarting it.
			if (m_cutsceneEnd != null && m_indexSpot == m_spots.Count - 1)
			{
				if (m_state == ST_CUTSCENE_END) return;
				m_enemy.clip.SetActive(false);
				m_player.SetActive(false);
				m_game.hud.SetVisible(false);

				m_cutsceneEndParent.SetActive(true);
				SetupCutscene(m_cutsceneEnd, CUTSCENE_END_PATH, GameDemo.idPlayer,
				              CUTSCENE_END_PLAYER, CUTSCENE_END_ENEMY,
				              GameDemo.settings.GetEnemy(GameDemo.indexLevel, m_indexSpot).model,
				              m_spots[m_indexSpot].enemyColor);

				SetState(ST_CUTSCENE_END);
				m_cutsceneEnd.Play();
			}
			else if (m_cutsceneFightA != null && m_cutsceneFightB != null &&
			        (forceFinalizer || m_enemy.isReadyForFinalizer))
			{
				if (m_state == ST_CUTSCENE_FIGHT_A || m_state == ST_CUTSCENE_FIGHT_B) return;
				m_enemy.clip.SetActive(false);
				m_player.SetActive(false);
				m_game.hud.SetVisible(false);

				// With m_lastCutsceneFight at 0, this becomes 1 and B plays; the next finisher
				// plays A.
				m_lastCutsceneFight = (m_lastCutsceneFight == 0 ? 1 : 0);
				GameObject curCutsceneFightParent = (m_lastCutsceneFight == 0 ? m_cutsceneFightAParent : m_cutsceneFightBParent);
				USSequencer curCutsceneFight = (m_lastCutsceneFight == 0 ? m_cutsceneFightA : m_cutsceneFightB);
				string curCutsceneFightPath = (m_lastCutsceneFight == 0 ? CUTSCENE_FIGHT_A_PATH : CUTSCENE_FIGHT_B_PATH);
				int curState = (m_lastCutsceneFight == 0 ? ST_CUTSCENE_FIGHT_A : ST_CUTSCENE_FIGHT_B);
				GameObject curEnemy = (m_lastCutsceneFight == 0 ? m_enemyCutsceneFightA : m_enemyCutsceneFightB);

				curCutsceneFightParent.SetActive(true);
				// The root is moved to the current spot's root pose so the finisher plays where
				// the fight took place.
				curCutsceneFightParent.transform.position = m_spot.rootPosition;
				curCutsceneFightParent.transform.rotation = m_spot.rootRotation;
				// Reactivates the enemy instance saved by an earlier setup of this cutscene; on
				// first use it is null.
				if (curEnemy != null)
				{
					curEnemy.SetActive(true);
				}

				// Passing m_lastCutsceneFight as saveEnemy stores the new enemy instance in the
				// matching A or B field.
				SetupCutscene(curCutsceneFight, curCutsceneFightPath, GameDemo.idPlayer,
				              CUTSCENE_PLAYER, CUTSCENE_ENEMY,
				              GameDemo.settings.GetEnemy(GameDemo.indexLevel, m_indexSpot).model,
				              m_spots[m_indexSpot].enemyColor, "", m_lastCutsceneFight, "/enemy_animation");

				SetState(curState);
				// Stop before Play restarts the reused sequencer from its beginning.
				curCutsceneFight.Stop();
				curCutsceneFight.Play();

				// Music is raised here and lowered again in Update when the finisher ends.
				AudioManager.instance.IncreaseMusicVolume(true);
			}
			else
			{
				GotoNextSpot();
			}
		}

		/// <summary>
		/// Advances to the next spot, through the outro cutscene when one exists. After the last
		/// spot it plays the bonus cutscene, or ends the level as a win.
		/// </summary>
		public void GotoNextSpot()
		{
			if (m_indexSpot < m_spots.Count - 1)
			{
				// The index moves before the outro setup, so the outro shows the next spot's enemy
				// model and color and is placed at that spot.
				m_indexSpot++;

				if (m_cutsceneOutro != null)
				{
					m_enemy.clip.SetActive(false);
					m_player.SetActive(false);
					m_game.hud.SetVisible(false);

					m_cutsceneOutroParent.SetActive(true);
					Spot curSpot = m_spots[m_indexSpot];
					m_cutsceneOutroParent.transform.position = curSpot.rootPosition;
					m_cutsceneOutroParent.transform.rotation = curSpot.rootRotation;

					SetupCutscene(m_cutsceneOutro, CUTSCENE_OUTRO_PATH, GameDemo.idPlayer,
					              CUTSCENE_PLAYER, CUTSCENE_ENEMY,
					              GameDemo.settings.GetEnemy(GameDemo.indexLevel, m_indexSpot).model,
					              m_spots[m_indexSpot].enemyColor);

					SetState(ST_CUTSCENE_OUTRO);
					m_cutsceneOutro.Stop();
					m_cutsceneOutro.Play();

					// Update fades out at this threshold instead of waiting for the full duration.
					m_cutSceneOutroDuration = m_cutsceneOutro.Duration*0.94f;
				}
				else
				{
					UpdateActiveSpot();
				}
			}
			else if (m_cutsceneBonus != null)
			{
				m_enemy.clip.SetActive(false);
				m_player.SetActive(false);
				m_game.hud.SetVisible(false);

				m_cutsceneBonusParent.SetActive(true);
				// For the bonus, the player placeholder is looked up under "/player_movement" and
				// the enemy directly under the root.
				SetupCutscene(m_cutsceneBonus, CUTSCENE_BONUS_PATH, GameDemo.idPlayer,
				              CUTSCENE_PLAYER, CUTSCENE_ENEMY,
				              GameDemo.settings.GetEnemy(GameDemo.indexLevel, m_indexSpot).model,
				              m_spots[m_indexSpot].enemyColor,
				              "/player_movement");

				SetState(ST_CUTSCENE_BONUS);
				m_cutsceneBonus.Stop();
				m_cutsceneBonus.Play();

				m_cutSceneBonusDuration = m_cutsceneBonus.Duration * 0.94f;
			}
			else
			{
				OnEndLevel(true);
			}
		}

		/// <summary>
		/// Marks the level ended. A win adds the enemy score to upgrade points and then goes to the
		/// end scenes after the final level, or to the level's bonus scene otherwise; a loss goes
		/// to try-again.
		/// </summary>
		public virtual void OnEndLevel(bool win)
		{
			m_state = ST_END;
			if (win)
			{
				m_game.OnWinGame();

				// Save score related to enemies.
				Stats.instance.SaveRegister(Stats.REG_UPGRADE_POINTS, Stats.instance.GetRegister(Stats.REG_UPGRADE_POINTS) + GameDemo.scoreEnemies);

				// indexLevel is 0-based, so the final level is reached when indexLevel + 1 equals
				// TOTAL_LEVELS.
				if (GameDemo.indexLevel + 1 >= GameDemo.TOTAL_LEVELS)
				{
					Stats.instance.SaveRegister(Stats.REG_END_GAME, Stats.instance.GetRegister(Stats.REG_END_GAME) + 1);

					// The first completion of the game shows the end cutscene and later
					// completions go to the end-game screen.
					if (Stats.instance.GetRegister(Stats.REG_END_GAME) == 1)
					{
						GuiGame.instance.RemoveGame("GuiLabScene", GuiManager.SC_ENDCUTSCENE);
					}
					else
					{
						GuiGame.instance.RemoveGame("GuiLabScene", GuiManager.SC_ENDGAME);
					}
				}
				else
				{
					// Keeps the highest 1-based level reached, never lowering it.
					if (GameDemo.indexLevel + 1 > Stats.instance.GetRegister(Stats.REG_MAX_LEVEL_REACHED))
					{
						Stats.instance.SaveRegister(Stats.REG_MAX_LEVEL_REACHED, GameDemo.indexLevel + 1);
					}

					GuiGame.instance.RemoveGame("Labrats_bonus" + (GameDemo.indexLevel + 1),
					                            GuiManager.SC_GAME_BONUS);
				}
			}
			else
			{
				GuiGame.instance.RemoveGame("GuiLabScene", GuiManager.SC_TRYAGAIN);
			}
		}

		/// <summary>
		/// Frees the previous spot and enemy, then places the player, spawns the enemy for
		/// m_indexSpot and updates player damage against the enemy's color. It ends by starting
		/// either the spot's dialog or the fight intro.
		/// </summary>
		public void UpdateActiveSpot()
		{
			if (m_spot != null)
				m_spot.Free();

			if (m_enemy != null)
				m_enemy.Free();

			m_spot = m_spots[m_indexSpot];

			m_player.position = m_spot.playerPosition;
			m_player.rotation = m_spot.playerRotation;

			EnemyLevelEntry enemyData = GameDemo.settings.GetEnemy(GameDemo.indexLevel, m_indexSpot);
			m_enemy = new Enemy(m_game, this, new Vector3(), new Quaternion(),
			                    enemyData, m_spot.enemyColor);

			m_enemy.position = m_spot.enemyPosition;
			m_enemy.rotation = m_spot.enemyRotation;

			m_player.UpdateEnemyDamage(m_enemy.color);
			m_player.PlayStandAnimation();
			m_spot.SetActive(true);

			// Dialog lookup takes the 1-based level and spot numbers; null means the spot has no
			// dialog.
			m_dialogsData = GameDemo.settings.GetSpotDialog(GameDemo.indexLevel + 1, m_indexSpot + 1);

			bool setupDialog = false;
			if (m_dialogsData != null)
			{
				setupDialog = true;
				// A boss spot starts the boss intro music and shows its dialog only while the game
				// has never been completed.
				if (m_dialogsData[0].name == "boss_part1")
				{
					m_isBossInScene = true;
					AudioManager.instance.PlaySound("lru_mus_bossIntro");
					m_isPlayingBossMusic = false;
					setupDialog = Stats.instance.GetRegister(Stats.REG_END_GAME) == 0;
				}
			}

			// The "change_char" dialog is shown once ever: the stored key is set to 1 after the
			// first check.
			if (setupDialog && m_dialogsData[0].name == "change_char")
			{
				setupDialog = SStorage.LoadInt("key_change_char", 0) == 0;
				SStorage.SaveInt("key_change_char", 1);
			}

			if (setupDialog)
			{
				m_currentIndexDialogData = 0;
				// After the game has been completed once, a "first_fight" dialog with at least two
				// entries starts at its second entry.
				if (m_dialogsData[0].name == "first_fight" && m_dialogsData.Length >= 2
				    && Stats.instance.GetRegister(Stats.REG_END_GAME) > 0)
				{
					m_currentIndexDialogData = 1;
				}
				m_game.ShowDialog(m_dialogsData[m_currentIndexDialogData]);

				SetState(ST_INTRO_DIALOG);
			}
			else
			{
				m_currentIndexDialogData = -1;
				SetState(ST_INTRO_FIGHT);
			}
		}

		public void DoCameraShake(int level)
		{
			m_spot.DoCameraShake(level);
		}

		/// <summary>
		/// For "boss_part1", plays a glitch effect whose end callback shows the next dialog, and
		/// returns true so OnEndDialog keeps waiting.
		/// </summary>
		protected bool ProcessActionsBetweenDialogues()
		{
			//Here we can add some action in the middle of the dialogues.
			if (m_dialogsData[m_currentIndexDialogData].name == "boss_part1")
			{
				m_game.SetClipEffect("Swf/lru_combatsim_gui.swf:mcGuiFxGlitch02",
				                     GameDemo.CLIP_EFX_CENTER,
				                     1, OnEndClipEffect);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Acts only during the intro dialog. It waits when more entries remain and an in-between
		/// action was started; otherwise it moves on to the fight intro.
		/// </summary>
		public void OnEndDialog()
		{
			if (m_state == ST_INTRO_DIALOG)
			{
				if (m_currentIndexDialogData + 1 < m_dialogsData.Length)
				{
					if (ProcessActionsBetweenDialogues())
					{
						return;
					}
				}
				SetState(ST_INTRO_FIGHT);
			}
		}

		public void OnPause(bool pause)
		{
			// Pausing sets Unity's time scale to 0, freezing scaled time until it is set back to
			// 1.
			Time.timeScale = pause ? 0 : 1;
		}

		/// <summary>
		/// Fade-in callback: while the screen is covered, it hides the outro, restores HUD and
		/// player and sets up the new spot, then fades back out so the swap is not seen.
		/// </summary>
		private void OnEndCutSceneOutro(GuiTransition transition)
		{
			m_cutsceneOutroParent.SetActive(false);
			m_game.hud.SetVisible(true);
			m_player.SetActive(true);

			UpdateActiveSpot();

			transition.StartTransitionOut();
		}

		public virtual void Update(float dt)
		{
			switch (m_state)
			{
				case ST_INIT:
					OnCutsceneIntroStart();
					break;

					// Cutscene intro
				case ST_CUTSCENE_INTRO:
					if (m_cutsceneIntro != null && !m_cutsceneIntro.IsPlaying)
					{
						OnCutsceneIntroEnd();
					}
					break;

				case ST_CUTSCENE_FIGHT_A:
					// When a finisher ends on a spot that is not the last, HUD and player come
					// back. On the last spot they stay hidden, because GotoNextSpot then plays the
					// bonus cutscene or ends the level.
					if (!m_cutsceneFightA.IsPlaying)
					{
						m_cutsceneFightAParent.SetActive(false);

						if (m_indexSpot < m_spots.Count - 1)
						{
							m_game.hud.SetVisible(true);
							m_player.SetActive(true);
						}
						GotoNextSpot();

						AudioManager.instance.IncreaseMusicVolume(false);
					}
					break;

				case ST_CUTSCENE_FIGHT_B:
					if (!m_cutsceneFightB.IsPlaying)
					{
						m_cutsceneFightBParent.SetActive(false);

						if (m_indexSpot < m_spots.Count - 1)
						{
							m_game.hud.SetVisible(true);
							m_player.SetActive(true);
						}
						GotoNextSpot();

						AudioManager.instance.IncreaseMusicVolume(false);
					}
					break;

				case ST_CUTSCENE_OUTRO:
					// On reaching the threshold, starts the fade and switches to
					// ST_TRANSITION_CUTSCENE, which has no case, so the fade is requested only
					// once.
					if (m_cutsceneOutro.RunningTime >= m_cutSceneOutroDuration)
					{
						GuiManager.instance.transitionFade.StartTransitionIn(OnEndCutSceneOutro);

						m_state = ST_TRANSITION_CUTSCENE;
					}
				
					break;
				case ST_CUTSCENE_END:
					if (!m_cutsceneEnd.IsPlaying)
					{
						OnEndLevel(true);
					}
					break;
				case ST_CUTSCENE_BONUS:
					if (m_cutsceneBonus.RunningTime >= m_cutSceneBonusDuration)
					{
						OnEndLevel(true);
					}
					break;

					// Normal levels
				case ST_FIGHTING:
					m_player.Update(dt); //UDPATE PLAYER.
					m_enemy.Update(dt); //UPDATE ENEMY.
					m_spot.Update(dt); //UPDATE SPOT.

					if (GameDemo.settings.enableCheats)
						m_game.CheckText4AirCheats();

					break;
			}

			// Once the boss intro sound has stopped, the main boss music starts a single time.
			if (m_isBossInScene && !m_isPlayingBossMusic && !AudioManager.instance.IsPlayingSound("lru_mus_bossIntro"))
			{
				AudioManager.instance.PlaySound("lru_mus_bossmain");
				m_isPlayingBossMusic = true;
			}
		}

		/// <summary>
		/// Drops the level's references and frees the player and enemy; the cutscene objects are
		/// only unreferenced here, not destroyed.
		/// </summary>
		public virtual void Free()
		{
			m_cutsceneIntro = null;
			m_cutsceneIntroParent = null;

			m_cutsceneFightA = null;
			m_cutsceneFightAParent = null;
			m_cutsceneFightB = null;
			m_cutsceneFightBParent = null;

			m_cutsceneOutro = null;
			m_cutsceneOutroParent = null;

			m_cutsceneEnd = null;
			m_cutsceneEndParent = null;

			m_enemyCutsceneFightA = null;
			m_enemyCutsceneFightB = null;
			m_game = null;

			m_spot = null;
			m_spots = null;

			if (m_player != null)
			{
				m_player.Free();
				m_player = null;
			}
			if (m_enemy != null)
			{
				m_enemy.Free();
				m_enemy = null;
			}
		}
	}
}
