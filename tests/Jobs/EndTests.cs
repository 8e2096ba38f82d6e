using System.Collections;
using System.IO;
using Game;
using Obnotia.Data;
using Obnotia.Modules;
using Xunit;

namespace Tests
{
	// The bonus levels, end of level, try again, end cut-scene and end game, driven through the host.
	public class EndTests
	{
		// From the main menu of a fresh save into the first fight of level 1.
		public const string Level1 = "frames 100;click btnPlay;frames 5;click btnNo;frames 140;click btnSkip;frames 60;click btnNext;frames 60;click btnLevel1;frames 200;click btnBack;frames 30;key Space;frames 100;key Space;frames 30;key Space;frames 30;key Space;frames 30;key Space;frames 30";
		// From the main menu of a save that has reached level 3 into its first fight.
		public const string Level3 = "frames 100;click btnContinue;frames 100;click btnNext;frames 60;click btnLevel3;frames 200;key Space;frames 100;key Space;frames 30;key Space;frames 30;key Space;frames 30";
		// The bonus run after the lane tutorial: middle, left, middle, right, right takes each item of B_1 and no block.
		public const string EveryItem = "key LeftArrow;frames 1;key RightArrow;frames 40;key LeftArrow;frames 30;key RightArrow;frames 27;key RightArrow;frames 300";

		public static string Cheats()
		{
			return " --data " + HostRun.DataWith("\"cheats\": 0", "\"cheats\": 1");
		}

		// The text of the first text field under the last shown clip of that name.
		public static string Text(string output, string clip)
		{
			int at = output.IndexOf("txtInfo \"", output.LastIndexOf(" " + clip + " ")) + 9;
			return output.Substring(at, output.IndexOf('"', at) - at);
		}

		[Fact]
		public void BonusLevelAfterLevel1RunsItsWavesAndEndsOnTheEndLevelScreen()
		{
			string save = HostRun.NewSave();
			string output = HostRun.Run(Level1 + ";key Alpha9;frames 200;show;key Space;frames 30;show;frames 100;show;key LeftArrow;frames 130;show;frames 170;show", save, Cheats());
			string[] shows = HostRun.Shows(output);
			Assert.StartsWith("Labrats_bonus1", shows[1]);
			Assert.Contains("\"Collect points and avoid blocks.\"", shows[1]);
			Assert.Contains("\"Change lanes to collect items.\"", shows[2]);
			// the tutorial holds the runner until a lane change
			Assert.Equal("0", Text(shows[3], "mcTextBonusPoints"));
			// lane 1: the xp of wave 2 taken, the block of wave 4 hit
			Assert.Equal("20", Text(shows[4], "mcTextBonusPoints"));
			Assert.Contains("mcPlayerEnergyBar 65/100", shows[4]);
			Assert.Equal("GuiEndLevel", HostRun.LastScreen(output));
			Assert.Equal("0", Text(output, "mcTxtEnemies_value"));
			Assert.Equal("20", Text(output, "mcTextBonus_value"));
			Assert.Equal("20", Text(output, "mcTextScore_value"));
			Assert.DoesNotContain("btnSubmit", shows[5]);
			string saved = File.ReadAllText(save);
			Assert.Contains("Stats_globalRegisters_3=20", saved);
			Assert.Contains("key_bonus_1=1", saved);
			// one of the five items of B_1 taken
			Assert.Contains("Achieve_bonus0=20", saved);
		}

		[Fact]
		public void LanesAndItemsFollowTheWavesOfTheData()
		{
			// the middle lane of B_1: xp, block, health, block (ox=5), block; the dialog is not shown again
			string save = HostRun.Save("key_bonus_1=1");
			string output = HostRun.Run(Level1 + ";key Alpha9;frames 200;show;key LeftArrow;frames 1;key RightArrow;frames 45;show;frames 30;show;frames 25;show;frames 30;show;frames 25;show", save, Cheats());
			string[] shows = HostRun.Shows(output);
			Assert.DoesNotContain("Collect points and avoid blocks.", shows[1]);
			Assert.Contains("mcPlayerEnergyBar 100/100", shows[2]);
			Assert.Equal("20", Text(shows[2], "mcTextBonusPoints"));
			Assert.Contains("mcPlayerEnergyBar 65/100", shows[3]);
			Assert.Contains("mcPlayerEnergyBar 85/100", shows[4]);
			Assert.Contains("mcPlayerEnergyBar 50/100", shows[5]);
			Assert.Contains("mcPlayerEnergyBar 15/100", shows[6]);
			Assert.Equal("20", Text(shows[6], "mcTextBonusPoints"));

			// every item of B_1 by lane changes: all points, no hit, the collecting trophy up to silver
			save = HostRun.NewSave();
			output = HostRun.Run(Level1 + ";key Alpha9;frames 200;key Space;frames 30;" + EveryItem.Replace("frames 300", "frames 50;show;frames 250;show"), save, Cheats());
			Assert.Contains("Collecting trophy: silver", output);
			Assert.Contains("mcPlayerEnergyBar 100/100", output);
			Assert.Equal("80", Text(output, "mcTextBonus_value"));
			string saved = File.ReadAllText(save);
			Assert.Contains("Achieve_bonus0=100", saved);
			Assert.Contains("ACH_COLLECT_2=2", saved);
			Assert.Contains("Stats_globalRegisters_3=80", saved);
		}

		[Fact]
		public void LosingAllHealthInTheBonusLevelAfterLevel2EndsItWithoutPoints()
		{
			// the middle lane of B_2: xp, block, xp, block, block
			string save = HostRun.Save("Stats_globalRegisters_0=1", "Stats_globalRegisters_1=1", "Stats_globalRegisters_3=7");
			string output = HostRun.Run("frames 100;click btnContinue;frames 100;click btnNext;frames 60;click btnLevel2;frames 200;key Space;frames 100;key Space;frames 30;key Space;frames 30;key Space;frames 30;key Alpha9;frames 60;show;frames 60;key LeftArrow;frames 1;key RightArrow;frames 140;show;frames 100;show", save, Cheats());
			string[] shows = HostRun.Shows(output);
			Assert.StartsWith("Labrats_bonus2", shows[1]);
			Assert.Contains("\"Bonus run again.\"", shows[1]);
			Assert.Equal("40", Text(shows[2], "mcTextBonusPoints"));
			Assert.Contains("mcPlayerEnergyBar 1/100", shows[2]);
			Assert.Equal("GuiEndLevel", HostRun.LastScreen(output));
			Assert.Equal("0", Text(output, "mcTextBonus_value"));
			Assert.Contains("Stats_globalRegisters_3=7", File.ReadAllText(save));
		}

		[Fact]
		public void EndLevelShowsBothScoresAndTheirTotalAndHomeOpensTheUpgradeScreen()
		{
			// the first enemy beaten for real (25), the rest of level 1 by the cheat, then the middle lane of B_1 (20)
			string fight = "";
			for (int i = 0; i < 15; ++i)
				fight += ";key X;frames 5;key X;frames 5;key X;frames 5";
			string save = HostRun.Save(HostRun.NoTutorials());
			string output = HostRun.Run(Level1 + fight + ";frames 200;key Space;frames 30;key Space;frames 30;key Space;frames 30;key Alpha9;frames 200;key Space;frames 300;show;click btnHome;frames 300;show", save, Cheats());
			string[] shows = HostRun.Shows(output);
			Assert.StartsWith("GuiLabScene\nscreen GuiEndLevel", shows[1]);
			Assert.Equal("25", Text(shows[1], "mcTxtEnemies_value"));
			Assert.Equal("20", Text(shows[1], "mcTextBonus_value"));
			Assert.Equal("45", Text(shows[1], "mcTextScore_value"));
			Assert.Equal("GuiUpgrade", HostRun.LastScreen(output));
			Assert.Equal("45", Text(shows[2], "mcTextAvailable_value"));
			Assert.Contains("Stats_globalRegisters_3=45", File.ReadAllText(save));
		}

		[Fact]
		public void EndLevelNextGoesToHeroSelection()
		{
			string output = HostRun.Run(Level1 + ";key Alpha9;frames 200;key Space;frames 30;key LeftArrow;frames 300;click btnNext;frames 60;show", null, Cheats());
			Assert.Equal("GuiSelectCharacter", HostRun.LastScreen(output));
		}

		[Fact]
		public void TryAgainAfterALostFightRetriesTheLevelOrGoesHome()
		{
			// with the tutorials done the enemy is not held, and a hero who does nothing is beaten
			string output = HostRun.Run(Level1 + ";frames 800;show;click btnRetry;frames 200;show", HostRun.Save(HostRun.NoTutorials()));
			string[] shows = HostRun.Shows(output);
			Assert.StartsWith("GuiLabScene\nscreen GuiTryAgain", shows[1]);
			Assert.Contains("\"Your hero was beaten.\"", shows[1]);
			Assert.StartsWith("Labrats_Lv1\nscreen GuiGame", shows[2]);

			output = HostRun.Run(Level1 + ";key Alpha8;frames 100;click btnHome;frames 200;show", null, Cheats());
			Assert.Contains("scene SceneContent", output);
			Assert.Equal("GuiMainMenu", HostRun.LastScreen(output));
		}

		[Fact]
		public void EndCutSceneShowsItsEightPanelsThenTheEndGameScreen()
		{
			string next = "";
			for (int i = 0; i < 7; ++i)
				next += ";click mcBtnNext;frames 30";
			string output = HostRun.Run(Level3 + ";key Alpha9;frames 200;show;click mcBtnNext;frames 30;show;click mcBtnBack;frames 30;show" + next + ";show;click mcBtnNext;frames 100;show;key Space;frames 100;show", HostRun.Save("Stats_globalRegisters_0=2", "Stats_globalRegisters_1=2"), Cheats());
			string[] shows = HostRun.Shows(output);
			Assert.StartsWith("GuiLabScene\nscreen GuiEndCutScene", shows[1]);
			Assert.Equal("Ending panel 1", Text(shows[1], "mcTextDescription"));
			Assert.Equal("Ending panel 2", Text(shows[2], "mcTextDescription"));
			Assert.Contains("mcBtnBack", shows[2]);
			Assert.Equal("Ending panel 1", Text(shows[3], "mcTextDescription"));
			Assert.DoesNotContain("mcBtnBack", shows[3]);
			Assert.Equal("Ending panel 8", Text(shows[4], "mcTextDescription"));
			Assert.Contains("mcGuiCutsceneImages 8/8", shows[4]);
			// the first time the game is beaten
			Assert.StartsWith("GuiLabScene\nscreen GuiEndGame", shows[5]);
			Assert.Equal("All levels beaten.", Text(shows[5], "mcTextInfo1"));
			Assert.StartsWith("SceneContent\nscreen GuiMainMenu", shows[6]);

			output = HostRun.Run(Level3 + ";key Alpha9;frames 200;click btnSkip;frames 100;show", HostRun.Save("Stats_globalRegisters_0=2", "Stats_globalRegisters_1=2"), Cheats());
			Assert.Equal("GuiEndGame", HostRun.LastScreen(output));
		}

		[Fact]
		public void EndGameTextFollowsTheOutcomeAndHomeGoesToTheMainMenu()
		{
			// beaten before: straight to the end game screen
			string output = HostRun.Run(Level3 + ";key Alpha9;frames 200;show;click btnHome;frames 100;show", HostRun.Save("Stats_globalRegisters_0=2", "Stats_globalRegisters_1=2", "Stats_globalRegisters_2=1"), Cheats());
			string[] shows = HostRun.Shows(output);
			Assert.StartsWith("GuiLabScene\nscreen GuiEndGame", shows[1]);
			Assert.Equal("Play again to earn more trophies.", Text(shows[1], "mcTextInfo1"));
			Assert.StartsWith("SceneContent\nscreen GuiMainMenu", shows[2]);

			// every trophy gold
			output = HostRun.Run(Level3 + ";key Alpha9;frames 200;show", HostRun.Save("Stats_globalRegisters_0=2", "Stats_globalRegisters_1=2", "Stats_globalRegisters_2=1", "ACH_GLITCH_3=3", "ACH_FIGHT_3=3", "ACH_COLLECT_3=3", "ACH_PERK_3=3", "ACH_UPGRADE_3=3"), Cheats());
			Assert.Equal("Every trophy is gold.", Text(output, "mcTextInfo1"));
		}
	}

	// The collecting trophy's rule in the game's classes (their state is static).
	[Collection("Game statics")]
	public class CollectingTrophyTests
	{
		[Fact]
		public void CollectingWithASecretCodeOnEarnsNothingAndReturns()
		{
			string folder = Path.Combine(HostRun.Root, "src/Assets/games/labr_spl_act_virtualbattletrainer/");
			Hashtable settings = (Hashtable)((Hashtable)MiniJSON.JsonDecode(File.ReadAllText(folder + "settings.json")))["settings"];
			GameDemo.ReadData(File.ReadAllText(folder + "config.json"), settings);
			SStorage.filePath = HostRun.Save();
			if (Achievements.instance != null)
				Achievements.instance.Free();
			Achievements.Create(GameDemo.settings.achievementsData);
			GameDemo.indexLevel = 0;
			GameDemo.someCheatCodeEnabled = true;
			try
			{
				// this share meets bronze and silver, but a code blocks the saving (cheats is 0)
				Achievements.instance.RegisterEvent(Achievements.EVENT_COLLECT_BONUS, 100);
				Assert.Equal(0, Achievements.instance.GetLevelAchievementEarned(Achievements.ID_COLLECTING));
			}
			finally
			{
				GameDemo.someCheatCodeEnabled = false;
				Achievements.instance.Free();
			}
		}
	}
}
