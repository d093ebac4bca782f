using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using DataStreamParser.Common;
using Xunit;

namespace DataStreamParser.Tests
{
	/// <summary>
	/// The test workbooks of the data folder and what the readers give for them.
	/// </summary>
	internal static class Fixtures
	{
		public static string Path(string name)
		{
			return System.IO.Path.Combine(AppContext.BaseDirectory, "data", name);
		}

		/// <summary>
		/// Opens a test workbook, from its file or from a stream, with the reader its extension names.
		/// </summary>
		public static SpreadsheetReader Open(string name, bool fromStream = false)
		{
			if (fromStream && name.EndsWith(".xlsx"))
				return new Xlsx.XlsxReader(File.OpenRead(Path(name)));
			if (fromStream)
				return new Xls.XlsReader(File.OpenRead(Path(name)));
			if (name.EndsWith(".xlsx"))
				return new Xlsx.XlsxReader(Path(name));
			return new Xls.XlsReader(Path(name));
		}

		public static List<string[]> ReadAll(SpreadsheetReader reader)
		{
			var rows = new List<string[]>();
			while (reader.ReadRecord())
				rows.Add(reader.Values);
			return rows;
		}

		/// <summary>
		/// The Main sheet of biff8.xls and lo.xlsx, header row first.
		/// </summary>
		public static List<string[]> MainRows(string newLine)
		{
			var rows = new List<string[]>
			{
				new[] { "Name", "Qty", "Price", "When" },
				new[] { "Café 中文", "-7", "1.25", "02/29/2024" },
				new[] { "line1" + newLine + "line2", "3", "2.5", "03/01/2024 13:45:00" },
				new[] { "Item 3", "9", "3.75", "" },
			};
			for (int n = 4; n <= 12; n++)
				rows.Add(new[] { "Item " + n, (3 * n).ToString(), (1.25 * n).ToString(CultureInfo.InvariantCulture), "01/" + n.ToString("D2") + "/2024" });
			return rows;
		}

		/// <summary>
		/// Checks every sheet of biff8.xls, lo.xlsx or lo-phonetic.xlsx, hidden sheet left out.
		/// </summary>
		public static void AssertMainWorkbook(SpreadsheetReader reader, string newLine)
		{
			Assert.Equal(4, reader.SheetCount);
			Assert.Equal(new[] { "Main", "Other", "Blank", "Dup" }, reader.SheetNames);
			Assert.Equal(2, reader.GetSheetIndex("BLANK"));
			Assert.Equal(-1, reader.GetSheetIndex("Secret"));
			Assert.Equal("Other", reader.GetSheetName(1));
			Assert.Equal("", reader.GetSheetName(4));
			Assert.Equal(MainRows(newLine), ReadAll(reader));
			Assert.Equal("01/12/2024", reader[3]);
			reader.CurrentSheet = 1;
			Assert.Equal(new[] { new[] { "k", "v" }, new[] { "long", new string('x', 9000) }, new[] { "a", "1" } }, ReadAll(reader));
			reader.CurrentSheet = 2;
			Assert.Equal(new[] { new[] { "A", "", "B" }, new[] { "1", "2", "3" } }, ReadAll(reader));
		}

		/// <summary>
		/// Checks sj-biff8.xls, sj-biff5.xls, sj-biff5-formula.xls or sj.xlsx.
		/// </summary>
		public static void AssertSheetJsWorkbook(SpreadsheetReader reader)
		{
			Assert.Equal(new[] { "S", "Second" }, reader.SheetNames);
			Assert.Equal(new[]
			{
				new[] { "B", "E", "D", "N" },
				new[] { "True", "#DIV/0!", "02/29/2024 13:45:00", "-3.5" },
				new[] { "False", "#N/A", "01/15/2024", "10000000000" },
			}, ReadAll(reader));
			reader.CurrentSheet = reader.GetSheetIndex("second");
			Assert.Equal("b", reader[0, 1]);
			Assert.Equal(new[] { new[] { "Café", "b" }, new[] { "1", "2" } }, ReadAll(reader));
		}
	}
}
