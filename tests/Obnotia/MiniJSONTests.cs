// Tests of Obnotia.Data.MiniJSON: value types, culture-invariant numbers, error position.
using System.Collections;
using System.Globalization;
using Obnotia.Data;
using Xunit;

namespace Tests
{
	public class MiniJSONTests
	{
		[Fact]
		public void DecodesEachKindToItsType()
		{
			Hashtable t = (Hashtable)MiniJSON.JsonDecode("{ \"o\": {}, \"a\": [7, true, false, null], \"s\": \"\\u00e9\\\"\\n\" }");
			Assert.IsType<Hashtable>(t["o"]);
			ArrayList a = (ArrayList)t["a"];
			Assert.Equal(new object[] { 7f, true, false, null }, a.ToArray());
			Assert.IsType<float>(a[0]);
			Assert.Equal("\u00e9\"\n", t["s"]);
		}

		[Fact]
		public void NumbersIgnoreTheCulture()
		{
			CultureInfo culture = CultureInfo.CurrentCulture;
			CultureInfo.CurrentCulture = new CultureInfo("es-ES");
			try
			{
				// Under es-ES the decimal separator is a comma, yet 0.5 keeps its point and -1.5e3
				// reads as -1500.
				Assert.Equal(new object[] { 0.5f, -1500f }, ((ArrayList)MiniJSON.JsonDecode("[0.5,-1.5e3]")).ToArray());
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}

		[Fact]
		public void BadOrEmptyInputGivesNullAndWhere()
		{
			// Error index 7 is the closing brace right after the trailing comma.
			Assert.Null(MiniJSON.JsonDecode("{\"a\":1,}"));
			Assert.Equal(7, MiniJSON.GetLastErrorIndex());
			Assert.Contains("1,}", MiniJSON.GetLastErrorSnippet());
			Assert.Null(MiniJSON.JsonDecode(""));
			Assert.Equal(0, MiniJSON.GetLastErrorIndex());
			// A successful decode resets the index to -1 and the snippet to empty.
			Assert.NotNull(MiniJSON.JsonDecode("[]"));
			Assert.Equal(-1, MiniJSON.GetLastErrorIndex());
			Assert.Equal("", MiniJSON.GetLastErrorSnippet());
		}
	}
}
