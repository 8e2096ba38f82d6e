using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
	// Runs the host program as the README starts it: a script of commands on standard input, its own save
	// file and a fixed seed, so each run starts clean and repeats.
	internal static class HostRun
	{
		public static readonly string Root = FindRoot();

		static string FindRoot()
		{
			string dir = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "Game.slnx")))
				dir = Path.GetDirectoryName(dir);
			return dir;
		}

		public static string NewSave()
		{
			return Path.Combine(Path.GetTempPath(), "save-" + Guid.NewGuid().ToString("N") + ".txt");
		}

		// A save written beforehand with keys the game stores itself; without the two versions the game wipes it.
		public static string Save(params string[] keys)
		{
			string save = NewSave();
			File.WriteAllLines(save, new[] { "Stats_data=4", "Achieve_data=201" });
			File.AppendAllLines(save, keys);
			return save;
		}

		// Save keys: every tutorial shown as often as the data allows.
		public static string[] NoTutorials()
		{
			string[] keys = new string[16];
			for (int i = 0; i < 16; ++i)
				keys[i] = "TUTOR_repetitions_" + i + "=1";
			return keys;
		}

		// What each `show` printed, from [1] on, each starting with its scene name.
		public static string[] Shows(string output)
		{
			return ("\n" + output).Split("\nscene ");
		}

		// A copy of the shipped data folder with one text of the settings replaced, for runs that need
		// another setting, e.g. DataWith("\"cheats\": 0", "\"cheats\": 1"); pass it as "--data " + path.
		public static string DataWith(string from, string to)
		{
			string source = Path.Combine(Root, "src/Assets");
			string copy = Path.Combine(Path.GetTempPath(), "data-" + Guid.NewGuid().ToString("N"));
			foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
			{
				string target = Path.Combine(copy, Path.GetRelativePath(source, file));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target);
			}
			string settings = Path.Combine(copy, "games/labr_spl_act_virtualbattletrainer/settings.json");
			File.WriteAllText(settings, File.ReadAllText(settings).Replace(from, to));
			return copy;
		}

		public static string Run(string script, string save = null, string options = "")
		{
			ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Host.dll") + "\" --data \"" + Path.Combine(Root, "src/Assets") + "\" --save \"" + (save ?? NewSave()) + "\" --seed 1 " + options);
			start.RedirectStandardInput = true;
			start.RedirectStandardOutput = true;
			using (Process host = Process.Start(start))
			{
				host.StandardInput.Write(script.Replace(";", "\n") + "\nquit\n");
				host.StandardInput.Close();
				string output = host.StandardOutput.ReadToEnd();
				host.WaitForExit();
				return output;
			}
		}

		// The screen and popups the last `show` printed, e.g. "GuiMainMenu GuiPopupRegister".
		public static string LastScreen(string output)
		{
			int at = output.LastIndexOf("\nscreen ");
			return output.Substring(at + 8, output.IndexOf('\n', at + 1) - at - 8);
		}
	}
}
