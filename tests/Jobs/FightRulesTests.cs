/*
 * Level 1 is booted once per process by Fight() and kept in a static, and every test reaches it
 * through Fight(), either directly or through NewEnemy(). The tests then act on the running game
 * in two ways: by direct calls on Enemy, Player and TutorialManager, and by key presses and frames
 * that go through Engine. HudFrame reads a HUD meter as the current frame of its clip. Because the
 * state is shared, each test frees the enemies it creates and puts back any freeze it lifts, so
 * the next test starts from a standing player and a frozen level enemy.
 */
using System.Collections;
using System.IO;
using Game;
using Gui;
using pumpkin.display;
using StandIn;
using UnityEngine;
using Xunit;

namespace Tests
{
	/// <summary>
	/// Engine, GuiGame, SStorage and Achievements are static, so every class tagged with this
	/// collection name runs one test at a time and never alongside another collection.
	/// </summary>
	[CollectionDefinition("Game statics", DisableParallelization = true)]
	public class GameStaticsCollection { }

	// The rules the fight rests on, on the live game: level 1 is booted once in this process
	// and its own enemy frozen, so the tests act on fresh enemies and on the player by calls and keys.
	[Collection("Game statics")]
	public class FightRulesTests
	{
		/// <summary>
		/// Static because xUnit creates a new class instance for each test. It stays null until the
		/// first Fight() call boots the game.
		/// </summary>
		static Level s_level;

		/// <summary>
		/// The first call boots the game and steps frames until the level's enemy leaves state
		/// ST_0, stopping after at most 200 iterations. Each later call only waits 60 frames.
		/// </summary>
		static Level Fight()
		{
			if (s_level != null)
			{
				// The player settles back to standing between tests.
				Frames(60);
				return s_level;
			}
			// HostRun.Save writes the two version lines first; the tutorial counts appended next
			// mark every tutorial as already shown.
			string save = HostRun.Save("ws_registerenabled=0", "Stats_globalRegisters_1=1");
			File.AppendAllLines(save, HostRun.NoTutorials());
			// The save path and the seed are set before Engine.Start, as the host does with --save
			// and --seed 1.
			Obnotia.Modules.SStorage.filePath = save;
			UnityEngine.Random.seed = 1;
			GuiGame.enableFirstHelp = false;
			Engine.Start(Path.Combine(HostRun.Root, "src/Assets"), "Labrats_Lv1");
			// Through the intro and the dialog until the enemy makes its first move.
			for (int i = 0; i < 200 && (s_level == null || s_level.enemy == null || s_level.enemy.stateName == "ST_0"); ++i)
			{
				// On iterations 19, 39 and so on, Escape is pressed instead. Key(Escape, 0) also
				// runs exactly one frame, so every iteration still advances the game by one frame.
				if (i % 20 == 19)
					Key(KeyCode.Escape, 0);
				else
					Engine.Frame();
				// GuiGame.instance stays null until the game GUI exists, so the level is looked up
				// again on every frame, and its cutscene is skipped each time.
				s_level = GuiGame.instance != null ? GuiGame.instance.game.level : null;
				if (s_level != null)
					s_level.SkipCutscene();
			}
			// Any test that unfreezes this enemy must freeze it again before it ends, as the
			// tutorial test does.
			s_level.enemy.SetFreeze(true);
			s_level.enemy.initialHealth = 1000;
			return s_level;
		}

		static void Frames(int count)
		{
			for (int i = 0; i < count; ++i)
				Engine.Frame();
		}

		/// <summary>
		/// Holds the key for one frame, releases it, then runs `frames` more frames; for example,
		/// Key(X, 2) runs 3 frames in total.
		/// </summary>
		static void Key(KeyCode key, int frames = 1)
		{
			Engine.KeyDown(key);
			Engine.Frame();
			Engine.KeyUp(key);
			Frames(frames);
		}

		// A light enemy of level 1: 30 health, 2 blocks or 2 dodges break it, 3 hits in a break make it dizzy.
		static Enemy NewEnemy()
		{
			Level level = Fight();
			// A second enemy on the shared game and level, placed at the origin, built from the
			// first enemy entry of the settings. The test that creates it must Free it.
			return new Enemy(GuiGame.instance.game, level, Vector3.zero, Quaternion.identity, GameDemo.settings.GetEnemy(0, 0), Enemy.RED);
		}

		/// <summary>
		/// Only direct children of the HUD clip are searched, matched by instance name or by symbol
		/// linkage; the first match wins, and -1 means no such clip was found.
		/// </summary>
		static int HudFrame(string name)
		{
			MovieClip hud = GuiGame.instance.game.hud.clip;
			for (int i = 0; i < hud.numChildren; ++i)
			{
				MovieClip child = hud.getChildAt(i) as MovieClip;
				if (child != null && (child.name == name || child.getSymbolName() == name))
					return child.currentFrame;
			}
			return -1;
		}

		[Fact]
		public void HitsScratchOrHitInFullByTheEnemyStateAndBlocksThenHitsCountTowardBreakAndDizzy()
		{
			Enemy enemy = NewEnemy();
			enemy.DoTaunt();
			// While taunting, the hit takes its second value: 30 - 7 = 23. With the flag set, the
			// next hit takes its first value: 23 - 5 = 18. While blocking, a hit takes nothing.
			enemy.OnPlayerHitCenter(20, 7);
			Assert.Equal(23, enemy.health);
			enemy.isScratchVulnerable = true;
			enemy.OnPlayerHitCenter(5, 1);
			Assert.Equal(18, enemy.health);
			enemy.isScratchVulnerable = false;
			enemy.DoBlock(1000);
			enemy.OnPlayerHitCenter(5, 1);
			Assert.Equal(18, enemy.health);

			enemy.OnPlayerBlockHit();
			Assert.Equal("block_start", enemy.animation);
			enemy.OnPlayerBlockHit();
			Assert.Equal("break", enemy.animation);
			// Hits in the break: the first two play hit_center and the third makes the enemy
			// dizzy, which leaves 18 - 15 = 3 health.
			enemy.OnPlayerHitCenter(5, 1);
			enemy.OnPlayerHitCenter(5, 1);
			Assert.Equal("hit_center", enemy.animation);
			enemy.OnPlayerHitCenter(5, 1);
			Assert.Equal("dizzy", enemy.animation);
			Assert.Equal(3, enemy.health);
			// A fourth hit that empties a dizzy enemy leaves it ready for the finalizer instead of
			// playing defeat. By contrast, the `other` enemy below, hit for its full 30 while
			// taunting, goes straight to defeat.
			enemy.OnPlayerHitCenter(5, 1);
			Assert.True(enemy.isReadyForFinalizer);
			Assert.NotEqual("defeat", enemy.animation);
			enemy.Update(5000);

			Enemy other = NewEnemy();
			other.DoTaunt();
			other.OnPlayerHitCenter(30, 30);
			Assert.Equal("defeat", other.animation);
			Assert.False(other.isReadyForFinalizer);
			enemy.Free();
			other.Free();
		}

		[Fact]
		public void TwoHitsInQuickSuccessionShakeTheCameraBackToItsRest()
		{
			Enemy enemy = NewEnemy();
			Transform camera = GameObject.Find("mainCamera(Clone)").transform;
			Vector3 rest = camera.localPosition;
			enemy.DoTaunt();
			enemy.OnPlayerHitCenter(5, 1);
			// After two frames the camera is already off its rest position; the second hit comes
			// during this shake, and 30 frames later the camera is back at exactly its rest
			// position.
			Frames(2);
			Assert.NotEqual(rest, camera.localPosition);
			enemy.OnPlayerHitCenter(5, 1);
			Frames(30);
			Assert.Equal(rest, camera.localPosition);
			enemy.Free();
		}

		[Fact]
		public void DodgesOnTheRightSideFillThePerkAndTwoInARowBreakTheEnemysDodge()
		{
			Level level = Fight();
			Enemy enemy = NewEnemy();
			GuiGame.instance.game.ChangePlayerCharacter(Player.BREE);
			AttackAction left = new AttackAction(Action.ATTACK_LIGHT_LEFT_1);
			AttackAction right = new AttackAction(Action.ATTACK_LIGHT_RIGHT_1);
			// Moving right is what lets the player dodge an attack from the left.
			Key(KeyCode.RightArrow);
			Assert.True(level.player.canDodgeLeftAttack);
			// 107: the enemy's check of the player's dodge, due partway through its attack.
			enemy.DoAttack(right);
			// A right attack is not dodged, so the power bar stays at frame 1; a dodged left
			// attack fills it to 25. A hit right after one dodge takes only 1 health (30 to 29),
			// while after the second dodge in a row it takes the full 5 (29 to 24).
			enemy.OnEvent(107, right);
			Assert.Equal(1, HudFrame("mcPlayerPowerBar"));
			enemy.DoAttack(left);
			enemy.OnEvent(107, left);
			Assert.Equal(25, HudFrame("mcPlayerPowerBar"));
			enemy.OnPlayerHitLeft(5, 1);
			Assert.Equal(29, enemy.health);
			enemy.DoAttack(left);
			enemy.OnEvent(107, left);
			enemy.OnPlayerHitLeft(5, 1);
			Assert.Equal(24, enemy.health);
			Assert.Equal(70, HudFrame("mcPlayerPowerBar"));
			enemy.Update(5000);
			enemy.Free();
		}

		[Fact]
		public void GlitchAndPerkMetersFillDecayAndLastTheirTime()
		{
			Player player = Fight().player;
			GuiGame.instance.game.ChangePlayerCharacter(Player.CHASE);
			Assert.Equal(1, HudFrame("mcGuiFxGlitch03"));
			// Key(X, 2) runs 3 frames; the glitch meter reaches frame 7 and has decayed back to
			// frame 1 after 200 more frames.
			Key(KeyCode.X, 2);
			Assert.Equal(7, HudFrame("mcGuiFxGlitch03"));
			Frames(200);
			Assert.Equal(1, HudFrame("mcGuiFxGlitch03"));
			player.OnGlitchActivated(false);
			Assert.False(player.canChangeCharacter);
			// The glitch is still active after 110 frames and over by 130; until it ends, the
			// character cannot be changed.
			Frames(110);
			Assert.True(player.isGlitchActivated);
			Frames(20);
			Assert.False(player.isGlitchActivated);

			// Four successful hits bring the power bar to 80, which Space does not yet spend;
			// after a fifth hit, Space makes the player invulnerable, still so after 85 frames and
			// no longer after 95.
			for (int i = 0; i < 4; ++i)
				player.OnSuccessfulHit();
			Assert.Equal(80, HudFrame("mcPlayerPowerBar"));
			Key(KeyCode.Space);
			Assert.False(player.isInvulnerable);
			player.OnSuccessfulHit();
			Assert.Equal(1, HudFrame("mcPlayerPerkIcon"));
			Key(KeyCode.Space);
			Assert.True(player.isInvulnerable);
			float health = player.GetHealth();
			player.OnEnemyHitCenter(new AttackAction(Action.ATTACK_HEAVY_CENTER_1));
			Assert.Equal(health, player.GetHealth());
			Frames(85);
			Assert.True(player.isInvulnerable);
			Frames(10);
			Assert.False(player.isInvulnerable);
			Assert.True(player.canChangeCharacter);
		}

		[Fact]
		public void TheEnemysParryWindowAndHitsAndThePlayersPunchLandOnTime()
		{
			Level level = Fight();
			Enemy enemy = NewEnemy();
			// Its first move: a 1 s light attack from the left, parry window 150-450 ms, centre hit at 550 ms.
			enemy.Update(0);
			Assert.Equal("lightattack_l01", enemy.animation);
			float health = level.player.GetHealth();
			enemy.Update(140);
			Assert.False(enemy.isReadyForParryLeft);
			enemy.Update(20);
			Assert.True(enemy.isReadyForParryLeft);
			enemy.Update(300);
			Assert.False(enemy.isReadyForParryLeft);
			enemy.Update(80);
			Assert.Equal(health, level.player.GetHealth());
			enemy.Update(20);
			Assert.Equal(health - 12, level.player.GetHealth());
			enemy.Free();

			// Once back on its feet, the player's punch lands playerHitTime (200 ms) after X.
			Frames(30);
			float enemyHealth = level.enemy.health;
			// Key(X, 4) runs 5 frames without the punch landing; it has landed 2 frames later.
			Key(KeyCode.X, 4);
			Assert.Equal(enemyHealth, level.enemy.health);
			Frames(2);
			Assert.True(level.enemy.health < enemyHealth);
		}

		[Fact]
		public void TheEnemyPlaysTheActionListOfItsHealthBand()
		{
			Enemy full = NewEnemy();
			Enemy half = NewEnemy();
			Enemy over = NewEnemy();
			// Out of 30 health, taking 15 leaves 15 and switches to the second action list, while
			// taking 14 leaves 16 and keeps the first list.
			half.OnReceiveDamage(15, false);
			over.OnReceiveDamage(14, false);
			full.Update(0);
			half.Update(0);
			over.Update(0);
			Assert.Equal("lightattack_l01", full.animation);
			Assert.Equal("lightattack_l02", half.animation);
			Assert.Equal("lightattack_l01", over.animation);
			full.Free();
			half.Free();
			over.Free();
		}

		[Fact]
		public void APromptCancelledOrDroppedBeforeItsMoveReleasesTheMovesAndTheEnemy()
		{
			Level level = Fight();
			GameDemo game = GuiGame.instance.game;
			TutorialData[] data = new TutorialData[16];
			for (int i = 0; i < data.Length; ++i)
				data[i] = new TutorialData(new Hashtable { { "i", 1 }, { "r", 9 }, { "f", 1 }, { "t", "" }, { "k", "" } });
			TutorialManager tutorials = new TutorialManager(game, data);
			// Unfrozen so that the prompt's own pause of the enemy can be observed.
			level.enemy.SetFreeze(false);

			// While a prompt is scheduled 400 ms ahead, the centre attack is held. Once the prompt
			// is cancelled, running past its due time neither shows it nor pauses the enemy.
			tutorials.OnEnemyAction(TutorialManager.ENEMY_ATTACK_LEFT, 400);
			Assert.False(tutorials.CheckPlayerState(TutorialManager.PLAYER_ATTACK_CENTER));
			tutorials.CancelScheduledTutorial();
			tutorials.Update(500);
			Assert.True(tutorials.CheckPlayerState(TutorialManager.PLAYER_ATTACK_CENTER));
			Assert.False(level.enemy.paused);

			// With a delay of 0, one millisecond of Update shows the prompt and pauses the enemy.
			tutorials.OnEnemyAction(TutorialManager.ENEMY_ATTACK_LEFT, 0);
			tutorials.Update(1);
			Assert.True(level.enemy.paused);
			// The win dialog takes the HUD popup, as when the prompt's hit beats the frozen enemy.
			game.hud.AddPopup(typeof(GuiPopupDialog), "Swf/lru_combatsim_gui.swf:mcGuiPopupsDialogueLeft");
			Assert.False(level.enemy.paused);
			Assert.True(tutorials.CheckPlayerState(TutorialManager.PLAYER_ATTACK_CENTER));
			game.hud.DropPopup();
			level.enemy.SetFreeze(true);
		}
	}
}
