using System.Globalization;
using DataStreamParser.Common;
using Xunit;

namespace DataStreamParser.Tests
{
	/// <summary>
	/// What the .xls (BIFF8 and BIFF5) and .xlsx readers both give for the same workbook.
	/// </summary>
	public class WorkbookTests
	{
		[Theory]
		[InlineData("biff8.xls", "\r\n")]
		[InlineData("lo.xlsx", "\n")]
		// lo.xlsx with "Café 中文" held as two rich text runs and a phonetic reading run
		[InlineData("lo-phonetic.xlsx", "\n")]
		public void ReadsEveryCellFromAFileAndAStream(string file, string newLine)
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			using (SpreadsheetReader reader = Fixtures.Open(file))
				Fixtures.AssertMainWorkbook(reader, newLine);
			using (SpreadsheetReader reader = Fixtures.Open(file, true))
				Fixtures.AssertMainWorkbook(reader, newLine);
		}

		[Theory]
		[InlineData("sj-biff8.xls")]
		[InlineData("sj-biff5.xls")]
		// sj-biff5.xls with Second's "b" held as a formula (="b") and its STRING record
		[InlineData("sj-biff5-formula.xls")]
		[InlineData("sj.xlsx")]
		public void ReadsBooleansErrorsDatesAndNumbers(string file)
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			using (SpreadsheetReader reader = Fixtures.Open(file))
				Fixtures.AssertSheetJsWorkbook(reader);
		}

		[Theory]
		[InlineData("d1904.xls")]
		[InlineData("d1904.xlsx")]
		public void ReadsThe1904DateSystem(string file)
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			using (SpreadsheetReader reader = Fixtures.Open(file))
				Assert.Equal(new[] { new[] { "02/29/2024", "2.5" } }, Fixtures.ReadAll(reader));
		}
	}
}
