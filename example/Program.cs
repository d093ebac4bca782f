using System;
using DataStreamParser.Common;
using DataStreamParser.FixedWidth;
using DataStreamParser.Xls;
using DataStreamParser.Xlsx;

namespace DataStreamParser.Example
{
	/// <summary>
	/// Prints a file: as fixed-width text when column widths are given, else as an .xlsx workbook
	/// when its name ends in .xlsx, else as an .xls workbook.
	/// Usage: example FILE [WIDTH...]
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length == 0)
			{
				Console.Error.WriteLine("Usage: example FILE [WIDTH...]");
				return 1;
			}
			if (args.Length > 1)
			{
				using (FixedWidthReader reader = new FixedWidthReader(args[0]))
				{
					for (int i = 1; i < args.Length; i++)
						reader.Columns.Add(int.Parse(args[i]));
					while (reader.ReadRecord())
						Console.WriteLine(string.Join(" | ", reader.Values));
				}
				return 0;
			}
			bool xlsx = args[0].EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase);
			using (SpreadsheetReader reader = xlsx ? new XlsxReader(args[0]) : new XlsReader(args[0]))
			{
				for (int sheet = 0; sheet < reader.SheetCount; sheet++)
				{
					reader.CurrentSheet = sheet;
					Console.WriteLine(reader.GetSheetName(sheet));
					while (reader.ReadRecord())
						Console.WriteLine(string.Join("\t", reader.Values));
				}
			}
			return 0;
		}
	}
}
