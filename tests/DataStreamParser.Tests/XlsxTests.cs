/*
 * Checks the .xlsx readers on three cases: a workbook package built in memory, a DataTable load
 * from lo.xlsx through XlsxDataReader, and the refusal of a file that is not a zip archive. The
 * in-memory package covers time formats, inline strings, and rows and cells without reference
 * attributes.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using DataStreamParser.Xlsx;
using Xunit;

namespace DataStreamParser.Tests
{
	public class XlsxTests
	{
		[Fact]
		public void ReadsTimesInlineStringsAndCellsWithoutReferences()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			// Part names alternate with their XML content. Style index 1 uses built-in number
			// format 21, a time format: 0.5729166666666666 days times 24 is 13.75 hours, shown as
			// 13:45:00. The first row and its cells have no r attribute, so they fill in order,
			// while the second row jumps to row 3 and its B3 cell to column 2.
			var parts = new[]
			{
				"[Content_Types].xml", "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"/>",
				"xl/workbook.xml", "<workbook xmlns:r=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships\"><sheets><sheet name=\"T\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>",
				"xl/_rels/workbook.xml.rels", "<Relationships><Relationship Id=\"rId1\" Type=\"worksheet\" Target=\"sheet1.xml\"/></Relationships>",
				"xl/styles.xml", "<styleSheet><cellXfs><xf numFmtId=\"0\"/><xf numFmtId=\"21\"/></cellXfs></styleSheet>",
				"xl/sheet1.xml", "<worksheet><sheetData><row><c t=\"n\" s=\"1\"><v>0.5729166666666666</v></c><c t=\"inlineStr\"><is><t>inline</t></is></c></row><row r=\"3\"><c r=\"B3\" s=\"0\"><v>0.1</v></c></row></sheetData></worksheet>",
			};
			// leaveOpen is true so the MemoryStream survives disposal of the archive, which writes
			// the zip directory when disposed.
			var data = new MemoryStream();
			using (var zip = new ZipArchive(data, ZipArchiveMode.Create, true))
				for (int i = 0; i < parts.Length; i += 2)
					using (Stream part = zip.CreateEntry(parts[i]).Open())
						part.Write(Encoding.UTF8.GetBytes(parts[i + 1]));
			// Rewind so the reader starts at the zip header.
			data.Position = 0;
			// The skipped row 2 comes back as two empty cells, matching the sheet's width.
			using (XlsxReader reader = new XlsxReader(data))
				Assert.Equal(new[] { new[] { "13:45:00", "inline" }, new[] { "", "" }, new[] { "", "0.1" } }, Fixtures.ReadAll(reader));
		}

		[Fact]
		public void DataReaderLoadsASheetWithNamesFromTheHeaders()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			// Column names come from the header row. The untyped When column stays text, and its
			// empty cell in row 2 becomes DBNull.
			using (XlsxDataReader reader = new XlsxDataReader(Fixtures.Path("lo.xlsx")))
			{
				reader.Settings.HasHeaders = true;
				reader.Columns.Add("String");
				reader.Columns.Add("Int32");
				reader.Columns.Add("Decimal");
				var table = new DataTable();
				table.Load(reader);
				Assert.Equal(new[] { "Name", "Qty", "Price", "When" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName, table.Columns[2].ColumnName, table.Columns[3].ColumnName });
				Assert.Equal(12, table.Rows.Count);
				Assert.Equal(new object[] { "Café 中文", -7, 1.25m, "02/29/2024" }, table.Rows[0].ItemArray);
				Assert.Equal(DBNull.Value, table.Rows[2][3]);
			}
		}

		[Fact]
		public void AFileThatIsNotAZipWorkbookIsRefused()
		{
			// A BIFF .xls file is not a zip archive, so opening it throws InvalidDataException.
			Assert.Throws<InvalidDataException>(() => new XlsxReader(Fixtures.Path("biff8.xls")));
		}
	}
}
