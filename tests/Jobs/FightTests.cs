using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
	// The fight levels, driven through the host from the start command: level map → level.
	public class FightTests
	{
		const string ToLevel1 = "frames 100;click btnPlay;frames 5;click btnNo;frames 200;click btnSkip;frames 60;click btnNext;frames 60;click btnLevel1;frames 300";
		const string HelpAway = "click btnNext;frames 30;click btnNext;frames 30";
		const string Continue = "frames 100;click btnContinue;frames 100;click btnNext;frames 60;";
		// From the level map into level 1, past the help and the dialog.
		const string EnterLevel1 = "click btnLevel1;frames 300;" + HelpAway + ";frames 200;key Escape;";
		// From a save into level 1.
		const string Level1 = Continue + EnterLevel1;
		// The same with Bree chosen as the hero.
		const string WithBree = "frames 100;click btnContinue;frames 100;click btnCharBree;frames 5;click btnNext;frames 60;" + EnterLevel1;

		// A save that Continue leads into, levels up to `levels` unlocked; every tutorial already
		// shown unless `tutorials`.
		static string Save(int levels = 1, bool tutorials = false)
		{
			string save = HostRun.Save("ws_registerenabled=0", "key_change_char=1", "Stats_globalRegisters_1=1", "Stats_globalRegisters_0=" + (levels - 1));
			if (!tutorials)
				File.AppendAllLines(save, HostRun.NoTutorials());
			return save;
		}

		static string SecretCode(string code)
		{
			return "frames 100;click btnCode;frames 10;type " + code + ";frames 2;click btnEnter;frames 10;click btnCancel;frames 20;";
		}

		// The output of each `show`, in order.
		static string[] Shows(string output)
		{
			return HostRun.Shows(output).Skip(1).ToArray();
		}

		// Help popup pages, intro cut-scene, the spot's dialog, READY/FIGHT.
		[Fact]
		public void EnteringLevelOneShowsTheHelpPagesThenTheIntroTheDialogAndReadyFight()
		{
			string[] shows = Shows(HostRun.Run(ToLevel1 + ";show;click btnNext;frames 5;show;click btnBack;frames 5;show;"
				+ HelpAway + ";show;key Space;frames 40;show;key Space;frames 30;show;key Escape;frames 8;show"));
			Assert.Contains("screen GuiGame GuiPopupHelp\n", shows[0]);
			Assert.Contains("screen GuiGame GuiPopupHelp02\n", shows[1]);
			Assert.Contains("screen GuiGame GuiPopupHelp\n", shows[2]);
			Assert.Contains("btnSkip", shows[3]);
			Assert.Contains("Welcome to the trainer", shows[4]);
			Assert.DoesNotContain("btnSkip", shows[4]);
			Assert.Contains("txtInfo \"Ready.\"", shows[5]);
			Assert.Contains("txtInfo \"Fight!\"", shows[6]);
		}

		// Blocking, the enemy's block break and a full hit in it, the hero switch.
		[Fact]
		public void BlocksCostShieldsAndBreakTheEnemyAFullHitBeatsItAndUpSwitchesTheHero()
		{
			string[] shows = Shows(HostRun.Run(Level1 + "frames 30;hold DownArrow 30;show;"
				+ "hold DownArrow 60;frames 2;show;frames 10;key X;frames 8;show;key UpArrow;frames 5;show;key RightArrow;frames 5;show", Save()));
			Assert.Contains("txtCountShields \"3\"", shows[0]);
			Assert.Contains("txtCountShields \"2\"", shows[1]);
			Assert.Contains("Block break!", shows[1]);
			Assert.Contains("txtInfo \"-30\"", shows[2]);
			Assert.Contains("Win line", shows[2]);
			Assert.Contains("screen GuiGame GuiPopupSelectCharacter", shows[3]);
			Assert.Contains("mcPlayerFace 3/4", shows[4]);
			Assert.Contains("txtCountShields \"6\"", shows[4]);
		}

		// The 4 spots, the boss dialog chain, the boss finished off (X on it at 0 health), level 3
		// won: the end cut-scene, the game beaten; with a code on, no score.
		[Fact]
		public void BeatenEnemiesLeadThroughTheSpotsToTheBossDialogsAndLevelThreeEndsTheGame()
		{
			string save = Save(3);
			string output = HostRun.Run(SecretCode("ironskin") + Continue + "click btnLevel3;frames 500;hold X 3000;show;key Space;frames 30;show;"
				+ "key Space;frames 15;show;key Space;frames 15;show;hold X 1500;show", save);
			string[] shows = Shows(output);
			Assert.Contains("The boss is here.", shows[0]);
			Assert.Contains("Careful, it flies.", shows[1]);
			Assert.Contains("Bring it on.", shows[2]);
			Assert.Contains("txtInfo \"Fight!\"", shows[3]);
			Assert.Equal("GuiEndCutScene", HostRun.LastScreen(output));
			string saved = File.ReadAllText(save);
			Assert.Contains("Stats_globalRegisters_2=1", saved);
			// Enemies beaten with a secret code on score nothing.
			Assert.Contains("Stats_globalRegisters_3=0", saved);
		}

		// Tutorials shown at their trigger, enemy frozen until the asked move, count saved.
		[Fact]
		public void TutorialsFreezeTheEnemyUntilTheirMoveAndShowNoMoreThanTheirCount()
		{
			string save = Save(1, true);
			string enter = Level1 + "frames 60;show";
			string[] shows = Shows(HostRun.Run(enter + ";frames 100;show;key RightArrow;frames 100;show;key X;frames 100;key LeftArrow;frames 30;show;"
				+ "hold X 30;frames 200;show;click btnPause;frames 3;click btnQuit;frames 3;click btnOk;frames 100", save));
			Assert.Contains("Attack from the left: dodge right.", shows[0]);
			Assert.Contains("Attack from the left: dodge right.", shows[1]);
			Assert.Contains("mcPlayerEnergyBar 100/100", shows[1]);
			Assert.Contains("The enemy stands still. Attack it.", shows[2]);
			Assert.Contains("Dodge break! Attack now.", shows[3]);
			// The asked punch beats the frozen enemy and the level goes on to the next spot.
			Assert.Contains("Punch during the alert to counter.", shows[4]);
			Assert.Contains("TUTOR_repetitions_5=1", File.ReadAllText(save));
			Assert.Contains("TUTOR_repetitions_2=1", File.ReadAllText(save));
			// Each has been shown its once: the same first attack brings none now.
			Assert.DoesNotContain("mcGuiPopupsTutorial", HostRun.Run(enter, save));
		}

		// The pause popup's buttons; the game stands still meanwhile.
		[Fact]
		public void PauseContinuesHelpsMutesRestartsWithoutTheHelpAndQuitsToTheMenu()
		{
			string[] shows = Shows(HostRun.Run(Level1 + "frames 30;click btnPause;frames 200;show;"
				+ "click btnContinue;frames 3;show;click btnPause;frames 3;click btnHelp;frames 3;show;click btnNext;frames 3;click btnNext;frames 3;"
				+ "click btnSoundOff;frames 2;show;click btnSoundOn;click btnReset;frames 3;show;click btnOk;frames 100;show;click btnSkip;frames 40;show;"
				+ "click btnPause;frames 3;click btnQuit;frames 3;click btnCancel;frames 3;show;click btnQuit;frames 3;click btnOk;frames 100;show", Save()));
			Assert.Contains("screen GuiGame GuiPopupPause\n", shows[0]);
			Assert.Contains("mcPlayerEnergyBar 100/100", shows[0]);
			Assert.Contains("screen GuiGame\n", shows[1]);
			Assert.Contains("screen GuiGame GuiPopupPause GuiPopupHelp\n", shows[2]);
			Assert.Contains("btnSoundOn", shows[3]);
			Assert.Contains("Restart the level?", shows[4]);
			Assert.Contains("screen GuiGame\n", shows[5]);
			Assert.Contains("btnSkip", shows[5]);
			Assert.Contains("Welcome to the trainer", shows[6]);
			Assert.Contains("screen GuiGame GuiPopupPause\n", shows[7]);
			Assert.StartsWith("SceneContent\nscreen GuiMainMenu", shows[8]);
		}

		// Level 1 won (4 spots).
		[Fact]
		public void WinningLevelOneSavesScoreAndProgressAndGoesToTheBonusLevel()
		{
			string save = Save();
			Assert.Contains("scene Labrats_bonus1", HostRun.Run(WithBree + "frames 30;hold X 3000;show", save));
			string saved = File.ReadAllText(save);
			Assert.Contains("Stats_globalRegisters_3=115", saved);
			Assert.Contains("Stats_globalRegisters_0=1", saved);
		}

		// From Bree: Up opens the switch with Bree selected, and is kept held while Left picks Adam.
		[Fact]
		public void UpHeldWhileAnotherArrowIsPressedSwitchesAwayFromBree()
		{
			string output = HostRun.Run(WithBree + "frames 30;down UpArrow;frames 5;key LeftArrow;frames 5;up UpArrow;frames 5;show", Save());
			Assert.Contains("mcPlayerFace 1/4", output);
			Assert.Equal("GuiGame", HostRun.LastScreen(output));
		}

		// Trophies in play (counterpunch, perk) and the cheat keys.
		[Fact]
		public void TrophiesEarnedInPlayShowTheirPopupAndAreSavedAndTheCheatKeysAwardWinAndLose()
		{
			string save = Save();
			string output = HostRun.Run(Level1 + "frames 35;key X;frames 8;show", save);
			Assert.Contains("Counter!", output);
			Assert.Contains("Fighting trophy: bronze", output);
			Assert.Contains("ACH_FIGHT_1=1", File.ReadAllText(save));

			string cheats = "--data " + HostRun.DataWith("\"cheats\": 0", "\"cheats\": 1");
			save = Save();
			output = HostRun.Run(SecretCode("fullpower") + Level1 + "frames 120;key Space;frames 5;show;key Alpha1;frames 5;show;key W;frames 25;key D;frames 25;key Alpha9;frames 100;show", save, cheats);
			string[] shows = Shows(output);
			Assert.Contains("Perk trophy: bronze", shows[0]);
			Assert.Contains("Glitch trophy: bronze", shows[1]);
			Assert.Contains("scene Labrats_bonus1", output);
			string saved = File.ReadAllText(save);
			foreach (string key in new[] { "ACH_PERK_1=1", "ACH_GLITCH_1=1", "ACH_FIGHT_2=2", "ACH_COLLECT_3=3" })
				Assert.Contains(key, saved);
			Assert.Equal("GuiTryAgain", HostRun.LastScreen(HostRun.Run(Level1 + "frames 30;key Alpha8;frames 100;show", Save(), cheats)));
		}

		// Max stats, shields never run out, unlimited perk, invincible, good glitches only.
		[Fact]
		public void SecretCodesActInTheFight()
		{
			string[] shows = Shows(HostRun.Run(SecretCode("topstats") + SecretCode("bigshield") + SecretCode("fullpower") + Level1
				+ "frames 30;show;hold DownArrow 30;hold DownArrow 60;frames 2;show", Save()));
			Assert.Contains("txtCountShields \"8\"", shows[0]);
			Assert.Contains("Block break!", shows[1]);
			Assert.Contains("txtCountShields \"8\"", shows[1]);
			Assert.Contains("mcPlayerPowerBar 100/100", shows[1]);
			string output = HostRun.Run(SecretCode("ironskin") + SecretCode("luckybug") + Level1 + "frames 630;show;"
				+ string.Concat(Enumerable.Repeat("hold X 5;show;", 60)), Save());
			Assert.Contains("mcPlayerEnergyBar 100/100", Shows(output)[0]);
			Assert.Contains("mcGuiFxGlitchGood", output);
			Assert.DoesNotContain("mcGuiFxGlitchBad", output);
		}
	}
}
