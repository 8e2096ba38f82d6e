/*
 * Scripts the game host through the menus and checks both the printed screen dumps and the save
 * file each run leaves behind. Each test writes a save with HostRun.Save and passes a
 * semicolon-separated script of frames, clicks, keys, typed text and show commands to HostRun.Run.
 * It then reads the dumps with HostRun.Shows, Last or HostRun.LastScreen, or reads the save back
 * from disk. The tests read the first show at index 1 of Shows. Runs that share one save path see
 * what earlier runs wrote, and the restart test depends on that.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
	// The menus: main menu, secret codes, intro cut-scene, hero selection, upgrades, level map,
	// trophies and the progress kept across runs, driven through the host. Progress comes from a save
	// file written beforehand with the keys the game stores itself.
	public class MenuTests
	{
		// From the main menu of a save with progress to the hero selection, and from a fresh one to the
		// intro's first panel.
		const string Continue = "click btnContinue;frames 150";
		/// <summary>
		/// The 100 frames let the main menu come up before Continue is clicked. Continue needs a
		/// save with progress: the first test shows that Stats_globalRegisters_1=1 makes the menu
		/// offer New game and Continue instead of Play.
		/// </summary>
		const string ToSelect = "frames 100;" + Continue;
		/// <summary>
		/// On a fresh save, Play opens the register popup, No declines it, and 150 frames bring up
		/// the first intro panel. Other tests edit this string with Replace, so its single "frames
		/// 150" and "click btnNo" are the pieces they swap out.
		/// </summary>
		const string ToIntro = "frames 100;click btnPlay;frames 5;click btnNo;frames 150";

		// What the last `show` printed.
		static string Last(string output)
		{
			// Enumerable.Last throws when the output holds no show at all.
			return HostRun.Shows(output).Last();
		}

		[Fact]
		public void ContinueLeadsToHeroSelectionAndCancellingANewGameKeepsTheProgress()
		{
			// Progress in register 1 plus one earned trophy, so the menu offers New game and a
			// wipe would have something to remove.
			string save = HostRun.Save("Stats_globalRegisters_1=1", "ACH_FIGHT_1=1");
			// The script shows the main menu, opens the New game confirmation and shows it,
			// cancels, then continues to hero selection and shows that.
			string output = HostRun.Run("frames 100;show;click btnNew;frames 5;show;click btnCancel;frames 5;" + Continue + ";show", save);
			Assert.DoesNotContain("[error]", output);
			Assert.Contains("txtInfo \"New game\"", output);
			Assert.Contains("txtInfo \"Continue\"", output);
			Assert.DoesNotContain("btnPlay", output);
			Assert.Contains("Start a new game and erase progress?", output);
			// The last show opens with the scene name, GuiLabScene, ahead of its screen lines.
			Assert.StartsWith("GuiLabScene", Last(output));
			Assert.Equal("GuiSelectCharacter", HostRun.LastScreen(output));
			// The trophy key is still in the file, so Cancel wiped nothing.
			Assert.Contains("ACH_FIGHT_1=1", File.ReadAllText(save));
		}

		[Fact]
		public void ANewGameWipesProgressTrophiesAndTutorialCountsThenPlaysTheIntro()
		{
			// Every kind of stored progress is seeded (registers, an upgrade level, a trophy and a
			// tutorial count) so that each can be checked as wiped.
			string save = HostRun.Save("Stats_globalRegisters_1=1", "Stats_globalRegisters_3=100", "Stats_upgrade_0_1=3", "ACH_FIGHT_1=1", "TUTOR_repetitions_5=1");
			// After OK the register popup comes up as on a fresh start; the script shows it,
			// declines with No and waits for the intro.
			string output = HostRun.Run("frames 100;click btnNew;frames 5;click btnOk;frames 5;show;click btnNo;frames 150;show", save);
			Assert.Contains("screen GuiMainMenu GuiPopupRegister", output);
			Assert.Equal("GuiCutScene", HostRun.LastScreen(output));
			string saved = File.ReadAllText(save);
			// Register 1 is checked only against the value 1, so it may stay in the file with
			// another value; the other three keys must be gone entirely.
			Assert.DoesNotContain("Stats_globalRegisters_1=1", saved);
			Assert.DoesNotContain("Stats_upgrade_0_1", saved);
			Assert.DoesNotContain("ACH_FIGHT_1", saved);
			Assert.DoesNotContain("TUTOR_repetitions_5", saved);
		}

		[Fact]
		public void SpaceActsAsPlayAndTheSecretCodeButtonShowsOnlyWhenTheSettingEnablesIt()
		{
			// DataWith returns a data folder with the first text replaced by the second, here
			// turning the secret-code setting off.
			string data = HostRun.DataWith("\"enterCodeEnabled\": 1", "\"enterCodeEnabled\": 0");
			// No save is given, and Space is pressed on the main menu in place of clicking Play.
			string output = HostRun.Run("frames 100;show;key Space;frames 5;show", null, "--data \"" + data + "\"");
			Assert.Contains("txtInfo \"Play\"", output);
			Assert.DoesNotContain("btnCode", output);
			Assert.DoesNotContain("Secret code", output);
			// Space led to the same register popup that Play opens.
			Assert.Equal("GuiMainMenu GuiPopupRegister", HostRun.LastScreen(output));
		}

		[Fact]
		public void EachSecretCodeInAnyCaseEnablesItsCheatAndLeoBecomesSelectable()
		{
			// The first part opens the code popup, shows it empty, types a wrong code, confirms
			// with Return, shows the result and leaves with Escape. Each of the six codes below is
			// then entered in a different letter case and confirmed with the Enter button.
			string script = "frames 100;click btnCode;frames 3;show;type nope;frames 1;key Return;frames 1;show;key Escape;frames 3";
			foreach (string code in new[] { "NewHero", "IRONSKIN", "bigshield", "LuckyBug", "topSTATS", "fullpower" })
				script += ";click btnCode;frames 3;type " + code + ";frames 1;click btnEnter;frames 1;show;click btnCancel;frames 3";
			string output = HostRun.Run(script + ";show;" + Continue + ";key LeftArrow;frames 2;show", HostRun.Save("Stats_globalRegisters_1=1"));
			// Position of the typed wrong code within the second show.
			int typed = output.IndexOf("txtCode \"nope\"");
			// No Enter button is printed before the empty code field of the first show, so the
			// button is absent while the field is empty.
			Assert.DoesNotContain("btnEnter", output.Substring(0, output.IndexOf("txtCode \"\"")));
			// The Enter button appears within the 200 characters before the typed text; typed must
			// be at least 200 or Substring throws.
			Assert.Contains("btnEnter", output.Substring(typed - 200, 200));
			Assert.Contains("Wrong code", output);
			foreach (string info in new[] { "Leo unlocked", "Invincible", "Shields never run out", "Good glitches only", "Maximum stats", "Unlimited perk" })
				Assert.Contains("txtInfo \"" + info + "\"", output);
			// Splitting on the phrase gives one more piece than it has occurrences, so this counts
			// exactly six acceptances and none for the wrong code.
			Assert.Equal(6, output.Split("Code accepted").Length - 1);
			// The newline rules out a popup name after GuiMainMenu, so the menu was seen again
			// with every popup closed.
			Assert.Contains("screen GuiMainMenu\n", output);
			// Left from Adam lands on Leo once a code has unlocked him; the hero selection test
			// shows the same key going to Chase while Leo is locked.
			string select = Last(output);
			Assert.Contains("txtInfo \"Leo\"", select);
			Assert.DoesNotContain("btnCharLeoLocked", select);
			Assert.Contains("mcBarStrength 4/7", select);
		}

		[Fact]
		public void TheIntroShowsFivePanelsWithNextBackAndSpaceThenHeroSelection()
		{
			// The caption types out from about frame 126 to 145 after the register popup closes.
			string output = HostRun.Run(ToIntro.Replace("frames 150", "frames 134") + ";show;frames 60;show;click mcBtnNext;frames 2;show;click mcBtnBack;frames 2;show;"
				+ "key Space;frames 2;key Space;frames 2;key Space;frames 20;show;key Space;frames 20;key Space;frames 20;show;key Space;frames 20;show");
			string[] shows = HostRun.Shows(output);
			Assert.Contains("txtInfo \"Intro panel 1\"", shows[1]);
			Assert.Contains("mcGuiCutsceneImages 1/61", shows[1]);
			Assert.DoesNotContain("mcBtnBack", shows[1]);
			Assert.Contains("txtInfo \"Press", shows[1]);
			Assert.DoesNotContain("Press Space to continue", shows[1]);
			Assert.Contains("Press Space to continue", shows[2]);
			Assert.Contains("txtInfo \"Intro panel 2\"", shows[3]);
			Assert.Contains("mcBtnBack", shows[3]);
			Assert.Contains("txtInfo \"Intro panel 1\"", shows[4]);
			Assert.Contains("txtInfo \"Intro panel 3\"", shows[5]);
			Assert.Contains("mcGuiCutsceneImages 17/61", shows[5]);
			Assert.Contains("txtInfo \"Intro panel 5\"", shows[6]);
			Assert.Equal("GuiSelectCharacter", HostRun.LastScreen(output));

			output = HostRun.Run(ToIntro + ";click btnSkip;frames 5;show");
			Assert.Equal("GuiSelectCharacter", HostRun.LastScreen(output));
		}

		[Fact]
		public void HeroSelectionFollowsTheHeroAndLeavesForTheMapOrTheUpgrades()
		{
			// Register 3 holds the upgrade points, as the upgrade test shows; 40 is enough for
			// Adam's cheapest next level.
			string save = HostRun.Save("Stats_globalRegisters_1=1", "Stats_globalRegisters_3=40");
			// Shows 1 to 6 are the start on Adam, a click on Bree, Right, the Right button, Left,
			// and a click on the locked Leo. After them, Next goes to the map, and Back followed
			// by Up goes to the upgrades.
			string output = HostRun.Run(ToSelect + ";show;click btnCharBree;show;key RightArrow;frames 1;show;click btnRight;show;key LeftArrow;frames 1;show;"
				+ "click btnCharLeoLocked;show;click btnNext;frames 100;show;click btnBack;frames 100;key UpArrow;frames 100;show", save);
			string[] shows = HostRun.Shows(output);
			Assert.Contains("txtInfo \"Adam\"", shows[1]);
			Assert.Contains("mcBarStrength 3/7", shows[1]);
			Assert.Contains("mcUpgradeEffect", shows[1]);
			Assert.Contains("txtInfo \"Bree\"", shows[2]);
			Assert.Contains("mcBarSpeed 3/7", shows[2]);
			Assert.Contains("btnCharBree 3/4", shows[2]);
			Assert.Contains("txtInfo \"Perk: no damage taken\"", shows[3]);
			// Adam appears after the Right button, then Chase after Left: with Leo locked, Left
			// from Adam skips him.
			Assert.Contains("txtInfo \"Adam\"", shows[4]);
			Assert.Contains("txtInfo \"Chase\"", shows[5]);
			Assert.Contains("txtInfo \"Beat the game to unlock\"", shows[6]);
			// The trailing space keeps this from matching btnCharLeoLocked, which shares the
			// prefix.
			Assert.DoesNotContain("btnCharLeo ", shows[6]);
			Assert.Contains("screen GuiMetamap", shows[7]);
			Assert.Contains("screen GuiUpgrade", shows[8]);
		}

		[Fact]
		public void UpgradeAvailableAndLeoFollowThePointsAndTheGameBeaten()
		{
			// Adam's next levels cost 40 (speed, shield, perk, glitch) and 60 (strength).
			string output = HostRun.Run(ToSelect + ";show", HostRun.Save("Stats_globalRegisters_1=1", "Stats_globalRegisters_3=39"));
			Assert.DoesNotContain("mcUpgradeEffect", output);
			Assert.Contains("btnCharLeoLocked", output);
			// Register 2 set to 1 unlocks Leo with no code, and Left from Adam reaches him.
			output = HostRun.Run(ToSelect + ";key LeftArrow;frames 1;show", HostRun.Save("Stats_globalRegisters_1=1", "Stats_globalRegisters_2=1"));
			Assert.Contains("txtInfo \"Leo\"", output);
			Assert.DoesNotContain("btnCharLeoLocked", output);
		}

		[Fact]
		public void UpgradesSpendPointsWithinTheLevelsAndNextSavesThemAfterTheConfirmation()
		{
			// With 160 points the buys trace as follows. Speed for 40 leaves 120. The speed icon
			// buys the next speed level for 60, leaving 60. Another speed click spends nothing
			// once speed shows no cost. Strength for 60 leaves 0.
			string save = HostRun.Save("Stats_globalRegisters_1=1", "Stats_globalRegisters_3=160");
			string output = HostRun.Run(ToSelect + ";key UpArrow;frames 100;show;click btnMoreSpeed;show;click btnIconSpeed;show;click btnMoreSpeed;"
				+ "click btnMoreStrenght;show;click btnNext;frames 3;show;frames 30;show", save);
			string[] shows = HostRun.Shows(output);
			// The newline and indentation tie each value to the clip printed on the line above, so
			// 160 is the available points and not some other txtInfo.
			Assert.Contains("mcTextAvailable_value 1/1\n      txtInfo \"160\"", shows[1]);
			Assert.Contains("mcTextCost_1 1/1\n      txtInfo \"60\"", shows[1]);
			Assert.Contains("mcTextCost_2 1/1\n      txtInfo \"40\"", shows[1]);
			Assert.Contains("mcSpeed 2/7", shows[1]);
			Assert.Contains("txtInfo \"120\"", shows[2]);
			// After one speed level, the next one costs 60.
			Assert.Contains("mcTextCost_2 1/1\n      txtInfo \"60\"", shows[2]);
			Assert.Contains("txtInfo \"60\"", shows[3]);
			Assert.Contains("mcSpeed 4/7", shows[3]);
			// Speed no longer shows a cost once it reaches 4/7.
			Assert.DoesNotContain("mcTextCost_2", shows[3]);
			Assert.Contains("btnMoreSpeed 4/5", shows[3]);
			Assert.Contains("btnMoreStrenght 1/5", shows[3]);
			Assert.Contains("txtInfo \"0\"", shows[4]);
			Assert.Contains("mcStrenght 4/7", shows[4]);
			Assert.Contains("btnMoreGlitch 4/5", shows[4]);
			// Next first brings a confirmation saying Upgrade done, and 30 frames later hero
			// selection is back with the bought speed.
			Assert.Contains("txtInfo \"Upgrade done\"", shows[5]);
			Assert.Equal("GuiSelectCharacter", HostRun.LastScreen(output));
			Assert.Contains("mcBarSpeed 4/7", shows[6]);
			string saved = File.ReadAllText(save);
			// The spent points and both upgraded stats reach the save file.
			Assert.Contains("Stats_globalRegisters_3=0", saved);
			Assert.Contains("Stats_upgrade_0_1=3", saved);
			Assert.Contains("Stats_upgrade_0_0=3", saved);
		}

		[Fact]
		public void BackDiscardsUpgradesAndACheatKeepsThemFromTheSave()
		{
			// 100 points; both runs below use this save, and the final check on the file covers
			// both.
			string save = HostRun.Save("Stats_globalRegisters_1=1", "Stats_globalRegisters_3=100");
			// Buying speed and then pressing Back leaves the bar at its old 2/7.
			string output = HostRun.Run(ToSelect + ";key UpArrow;frames 100;click btnMoreSpeed;click btnBack;frames 100;show", save);
			Assert.Equal("GuiSelectCharacter", HostRun.LastScreen(output));
			Assert.Contains("mcBarSpeed 2/7", output);
			// The code is typed in lower case and confirmed with Return. Afterwards the bought
			// speed level shows in this session (3/7), yet no upgrade key reaches the file.
			output = HostRun.Run("frames 100;click btnCode;frames 3;type newhero;frames 1;key Return;frames 1;key Escape;frames 3;"
				+ Continue + ";key UpArrow;frames 100;click btnMoreSpeed;click btnNext;frames 30;show", save);
			Assert.Equal("GuiSelectCharacter", HostRun.LastScreen(output));
			Assert.Contains("mcBarSpeed 3/7", output);
			string saved = File.ReadAllText(save);
			Assert.DoesNotContain("Stats_upgrade", saved);
		}

		[Fact]
		public void TheLevelMapLeadsToLevelsTrophiesHeroSelectionAndHome()
		{
			string save = HostRun.Save("Stats_globalRegisters_1=1", "Stats_globalRegisters_0=1");
			// Shows 1 to 5 are the map, then the trophy screen, reached after a click on level 3
			// that leaves Trophies still reachable. Next come hero selection via Back twice and
			// the Home confirmation. Last is the main menu after Cancel, Home again and OK.
			string output = HostRun.Run(ToSelect + ";click btnNext;frames 100;show;click btnLevel3;frames 30;click btnTrophies;frames 30;show;click btnBack;frames 30;"
				+ "click btnBack;frames 100;show;click btnNext;frames 100;click btnHome;frames 5;show;click btnCancel;frames 5;click btnHome;frames 5;click btnOk;frames 100;show", save);
			string[] shows = HostRun.Shows(output);
			Assert.Contains("btnLevel1 1/5", shows[1]);
			Assert.Contains("btnLevel2 1/5", shows[1]);
			Assert.Contains("btnLevel3 4/5", shows[1]);
			Assert.Contains("screen GuiTrophies", shows[2]);
			Assert.Contains("screen GuiSelectCharacter", shows[3]);
			Assert.Contains("screen GuiMetamap GuiPopupConfirm", shows[4]);
			Assert.Contains("Quit to the menu?", shows[4]);
			Assert.StartsWith("SceneContent\nscreen GuiMainMenu", shows[5]);

			// A second run on the same save enters level 2 from the map; 200 frames give the level
			// scene time to load.
			output = HostRun.Run(ToSelect + ";click btnNext;frames 100;click btnLevel2;frames 200;show", save);
			Assert.Contains("scene Labrats_Lv2", output);
			Assert.StartsWith("GuiGame", HostRun.LastScreen(output));
		}

		[Fact]
		public void TheTrophyScreenLightsTheEarnedTiersAndBrowses()
		{
			// Two fighting tiers and one perk tier are earned, and no other trophy key is set.
			string save = HostRun.Save("Stats_globalRegisters_1=1", "ACH_FIGHT_1=1", "ACH_FIGHT_2=2", "ACH_PERK_1=1");
			// The trophy screen opens on Fighting silver, and Right moves to Collecting. Clicking
			// trophy 4 picks Perk, then two Rights and one Left land on Glitch and then Upgrade.
			// Back returns to the map.
			string output = HostRun.Run(ToSelect + ";click btnNext;frames 100;click btnTrophies;frames 30;show;key RightArrow;frames 1;show;"
				+ "click btnTrophy4;show;click btnRight;click btnRight;show;click btnLeft;show;click btnBack;frames 30;show", save);
			string[] shows = HostRun.Shows(output);
			Assert.Contains("txtInfo \"Fighting silver\"", shows[1]);
			Assert.Contains("txtInfo \"3 counter-punches by one hero\"", shows[1]);
			Assert.Contains("btnTrophy2 5/5", shows[1]);
			Assert.Contains("btnTrophy1_off 1/5", shows[1]);
			Assert.Contains("btnTrophy4 1/5", shows[1]);
			// The earned trophy's button is printed without its _off twin.
			Assert.DoesNotContain("btnTrophy2_off", shows[1]);
			Assert.Contains("mcTrophy2_level 2/4", shows[1]);
			Assert.Contains("mcTrophy2Level2 1/2", shows[1]);
			Assert.Contains("mcTrophy2Level3 2/2", shows[1]);
			Assert.Contains("txtInfo \"Collecting (not earned)\"", shows[2]);
			Assert.Contains("mcTrophy3_level 4/4", shows[2]);
			Assert.Contains("txtInfo \"Perk bronze\"", shows[3]);
			Assert.Contains("txtInfo \"Glitch (not earned)\"", shows[4]);
			Assert.Contains("txtInfo \"Upgrade (not earned)\"", shows[5]);
			Assert.Equal("GuiMetamap", HostRun.LastScreen(output));
		}

		[Fact]
		public void ProgressSurvivesARestartOfTheProgram()
		{
			// Only 100 upgrade points and no other progress, so everything checked later comes
			// from the first run.
			string save = HostRun.Save("Stats_globalRegisters_3=100");
			// The register form is filled in instead of declined, and the intro is skipped. Two
			// speed levels are bought for 40 and 60, so 100 − 40 − 60 = 0 points remain. Level 1
			// is then played until Pause, Quit and OK leave it.
			HostRun.Run(ToIntro.Replace("click btnNo", "type Ann;key Tab;type 12;click btnStateCombo;click btnCombo2;frames 2;click btnOk") + ";click btnSkip;frames 100;"
				+ "key UpArrow;frames 100;click btnMoreSpeed;click btnMoreSpeed;click btnNext;frames 30;click btnNext;frames 100;click btnLevel1;frames 200;"
				+ "click btnNext;frames 5;click btnNext;frames 300;key Space;frames 100;key Space;frames 100;click btnPause;frames 10;click btnQuit;frames 5;click btnOk;frames 100", save);
			// A new process on the same save must still show the bought speed and the trophy
			// earned by upgrading.
			string output = HostRun.Run(ToSelect + ";show;click btnNext;frames 100;click btnTrophies;frames 30;show", save);
			string[] shows = HostRun.Shows(output);
			Assert.Contains("screen GuiSelectCharacter", shows[1]);
			Assert.Contains("mcBarSpeed 4/7", shows[1]);
			Assert.Contains("txtInfo \"Upgrade bronze\"", shows[2]);
			string saved = File.ReadAllText(save);
			Assert.Contains("ws_username=Ann", saved);
			Assert.Contains("Stats_globalRegisters_3=0", saved);
			// At least one tutorial count became non-zero during the played level.
			Assert.Matches(@"TUTOR_repetitions_\d+=[1-9]", saved);

			// trophies saved under another data version are gone from the next start on, not only from the first
			save = HostRun.Save("Stats_globalRegisters_1=1", "Achieve_data=200", "ACH_FIGHT_1=1");
			// One short run loads the save and writes it back before the checking run starts.
			HostRun.Run("frames 100", save);
			output = HostRun.Run(ToSelect + ";click btnNext;frames 100;click btnTrophies;frames 30;show", save);
			Assert.Contains("txtInfo \"Glitch (not earned)\"", output);
		}
	}
}
