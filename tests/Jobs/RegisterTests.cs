/*
 * Starts the host at the main menu, opens the register popup and checks what it shows, what it
 * writes to the save file and which screen comes next. Each test runs a script through
 * HostRun.Run, using a new save wherever the file is read back afterwards.
 */
using System.IO;
using Xunit;

namespace Tests
{
	// The start and the register popup, driven through the host as the README does.
	public class RegisterTests
	{
		[Fact]
		public void BootsToTheMainMenuAndPlayOpensTheRegisterPopup()
		{
			string output = HostRun.Run("frames 100;show;click btnPlay;frames 5;show");
			Assert.DoesNotContain("[error]", output);
			Assert.Contains("txtInfo \"Play\"", output);
			Assert.Contains("txtInfo \"Secret code\"", output);
			Assert.Equal("GuiMainMenu GuiPopupRegister", HostRun.LastScreen(output));
		}

		[Fact]
		public void OkSavesTheRegistrationAndGoesOnToTheIntro()
		{
			string save = HostRun.NewSave();
			// Tab moves from the name to the age field; the second entry of the state list is
			// saved as AK.
			string output = HostRun.Run("frames 100;click btnPlay;frames 5;type Ann;key Tab;type 12;click btnStateCombo;click btnCombo2;frames 2;click btnOk;frames 40;show", save);
			Assert.Contains("scene GuiLabScene", output);
			Assert.Equal("GuiCutScene", HostRun.LastScreen(output));
			string saved = File.ReadAllText(save);
			Assert.Contains("ws_registerenabled=1", saved);
			Assert.Contains("ws_username=Ann", saved);
			Assert.Contains("ws_userage=12", saved);
			Assert.Contains("ws_userstate=AK", saved);
		}

		[Fact]
		public void AnEmptyFieldShowsItsMessageAndTheFieldsKeepTheirCharacters()
		{
			// No state is picked, so OK is refused and the popup stays; the age field keeps only
			// 12 of the typed 1x2345.
			string output = HostRun.Run("frames 100;click btnPlay;frames 5;type Ann;key Tab;type 1x2345;click btnOk;frames 5;show");
			Assert.Equal("GuiMainMenu GuiPopupRegister", HostRun.LastScreen(output));
			Assert.Contains("txtAge \"12\"", output);
			Assert.Contains("Please pick your state", output);
		}

		[Fact]
		public void NoThanksSavesRegistrationOff()
		{
			string save = HostRun.NewSave();
			string output = HostRun.Run("frames 100;click btnPlay;frames 5;click btnNo;frames 40;show", save);
			Assert.Equal("GuiCutScene", HostRun.LastScreen(output));
			Assert.Contains("ws_registerenabled=0", File.ReadAllText(save));
		}

		[Fact]
		public void TheLoaderScreenShowsWhileTheNextSceneStreamsIn()
		{
			// With --stream 300, the loader and its bar show between the popup and the intro.
			string output = HostRun.Run("frames 100;click btnPlay;frames 5;click btnNo;frames 40;show;frames 300;show", null, "--stream 300");
			Assert.Contains("screen GuiLoader", output);
			Assert.Contains("mcBarLoading", output);
			Assert.Equal("GuiCutScene", HostRun.LastScreen(output));
		}
	}
}
