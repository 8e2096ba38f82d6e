// Tests of Obnotia.Modules.SStorage: keys survive a restart (a re-read of the file), Clear.
using System.IO;
using Obnotia.Modules;
using Xunit;

namespace Tests
{
	public class SStorageTests
	{
		[Fact]
		public void KeysSurviveARestart()
		{
			string file = Path.GetTempFileName();
			string other = Path.GetTempFileName();
			SStorage.filePath = file;
			SStorage.SaveInt("a", 3);
			// The value holds '=', a newline and '%', and must come back unchanged after the
			// reload.
			SStorage.SaveString("s", "x=y\n%z");
			// Switching to an empty second temp file and back makes the later loads read what the
			// first file holds, so the default -1 shows up here.
			SStorage.filePath = other;
			Assert.Equal(-1, SStorage.LoadInt("a", -1));
			SStorage.filePath = file;
			Assert.Equal(3, SStorage.LoadInt("a", -1));
			Assert.Equal("x=y\n%z", SStorage.LoadString("s", ""));
			File.Delete(file);
			File.Delete(other);
		}

		[Fact]
		public void ClearRemovesEveryKeyFromTheFile()
		{
			string file = Path.GetTempFileName();
			SStorage.filePath = file;
			SStorage.SaveInt("a", 3);
			SStorage.Clear();
			// Reassigning the same path makes the load below read the cleared file.
			SStorage.filePath = file;
			Assert.Equal(5, SStorage.LoadInt("a", 5));
			File.Delete(file);
		}
	}
}
