/*
 * Runs the game host against a separate receiver process and checks both the Submit popups on the
 * End level and End game screens and the exact line the receiver records. RunWithReceiver picks a
 * free local port and writes it and the cheats flag into a copy of the game data. It then starts
 * the receiver with that port and an output file, waits for it to report listening, runs the host,
 * reads the file and kills the receiver. Each test compares the received line and checks that
 * Submit is gone afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Tests
{
	// Submit trophies: the End level and End game screens post the trophies to the receiver stand-in.
	public class SubmitTests
	{
		// Runs the script with cheats on and the receiver stand-in listening on a free port; returns the host's output
		// and, in received, what the receiver recorded.
		static string RunWithReceiver(string script, string save, out string received)
		{
			// Binding port 0 lets the system pick a free port; stopping the probe releases it for
			// the receiver to bind.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string port = ((IPEndPoint)probe.LocalEndpoint).Port.ToString();
			probe.Stop();
			// The data copy gets the chosen port in place of 8731, so the host posts to this
			// receiver.
			string data = HostRun.DataWith("8731", port);
			string settings = Path.Combine(data, "games/labr_spl_act_virtualbattletrainer/settings.json");
			// Cheats are switched on only in this copy of the settings.
			File.WriteAllText(settings, File.ReadAllText(settings).Replace("\"cheats\": 0", "\"cheats\": 1"));
			string file = Path.GetTempFileName();
			ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "T4AReceiver.dll") + "\" --port " + port + " --out \"" + file + "\"");
			start.RedirectStandardOutput = true;
			using (Process receiver = Process.Start(start))
			{
				try
				{
					// Waiting for the first output line keeps the host from posting before the
					// receiver listens.
					Assert.StartsWith("listening on", receiver.StandardOutput.ReadLine());
					string output = HostRun.Run(script, save, "--data " + data);
					// The file is read before the finally block kills the receiver.
					received = File.ReadAllText(file);
					return output;
				}
				finally
				{
					// The receiver is killed even when the host run or an assertion throws.
					receiver.Kill();
				}
			}
		}

		[Fact]
		public void EndLevelSubmitPostsTheRegisteredUserAndTheNewTiers()
		{
			string save = HostRun.NewSave();
			string register = "frames 100;click btnPlay;frames 5;type Ann;key Tab;type 12;click btnStateCombo;click btnCombo2;frames 2;click btnOk";
			// EndTests.Level1 is reused with its No on the register popup swapped for a filled-in
			// form, so the post carries a registered user.
			string script = EndTests.Level1.Replace("frames 100;click btnPlay;frames 5;click btnNo", register) + ";key Alpha9;frames 200;key Space;frames 30;" + EndTests.EveryItem;
			string received;
			string output = RunWithReceiver(script + ";show;click btnSubmit;frames 90;show;click btnNext;frames 30;show", save, out received);
			string[] shows = HostRun.Shows(output);
			Assert.StartsWith("GuiLabScene\nscreen GuiEndLevel\n", shows[1]);
			Assert.Contains("btnSubmit", shows[1]);
			Assert.StartsWith("GuiLabScene\nscreen GuiEndLevel GuiPopupSubmitted", shows[2]);
			Assert.Equal("Name: Ann  Age: 12  State: AK", EndTests.Text(shows[2], "mcTextUserInfo"));
			// collecting silver: two lamps of the third trophy on (frame 1), none of the others
			Assert.Contains("mcAchieve3_2 1/2", shows[2]);
			Assert.Contains("mcAchieve3_3 2/2", shows[2]);
			Assert.Contains("mcAchieve1_1 2/2", shows[2]);
			// The whole tab-separated line must match, trailing newline included.
			Assert.Equal("battletrainer_results\tvirtualbattletrainer\tAnn\t12\tAK\t0\t00200\t0\t0\t0\n", received);
			// submitted tiers are kept, so Submit is gone until they change
			Assert.Equal("GuiEndLevel", HostRun.LastScreen(output));
			Assert.DoesNotContain("btnSubmit", shows[3]);
			// The submitted tier is written to the save under an ENDLVL_TROPHY key.
			Assert.Contains("ENDLVL_TROPHY_2=2", File.ReadAllText(save));
		}

		[Fact]
		public void EndGameSubmitPostsTheTiersAndKeepsTheScreen()
		{
			// The save already holds a registration and a glitch trophy, so End game submits Bo's
			// details without any form.
			string save = HostRun.Save("Stats_globalRegisters_0=2", "Stats_globalRegisters_1=2", "ws_registerenabled=1", "ws_username=Bo", "ws_userage=9", "ws_userstate=CA", "ACH_GLITCH_1=1");
			string received;
			string output = RunWithReceiver(EndTests.Level3 + ";key Alpha9;frames 200;click btnSkip;frames 100;show;click btnSubmit;frames 90;show;click btnNext;frames 30;show", save, out received);
			string[] shows = HostRun.Shows(output);
			Assert.StartsWith("GuiLabScene\nscreen GuiEndGame\n", shows[1]);
			Assert.Contains("btnSubmit", shows[1]);
			Assert.Equal("All levels beaten.", EndTests.Text(shows[1], "mcTextInfo2"));
			Assert.Equal("Name: Bo  Age: 9  State: CA", EndTests.Text(shows[2], "mcTextUserInfo"));
			Assert.Contains("mcAchieve1_1 1/2", shows[2]);
			Assert.Equal("battletrainer_results\tvirtualbattletrainer\tBo\t9\tCA\t0\t10000\t0\t0\t0\n", received);
			Assert.Equal("GuiEndGame", HostRun.LastScreen(output));
			Assert.DoesNotContain("btnSubmit", shows[3]);
			// After Submit the screen stays on End game.
			Assert.Equal("All levels beaten.", EndTests.Text(shows[3], "mcTextInfo1"));
		}
	}
}
