/*
 * Checks the .xls readers against the biff8.xls fixture. The row-based XlsReader is tested for its
 * header, cursor, random-access and DataTable views, then the XlsDataReader for typed columns,
 * then argument, format and disposal errors. Each test first sets the invariant culture so that
 * numbers and dates compared as text do not vary with the machine's culture.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using DataStreamParser.Xls;
using Xunit;

namespace DataStreamParser.Tests
{
	public class XlsTests
	{
		[Fact]
		public void HeadersNameTheColumns()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			using (XlsReader reader = new XlsReader(Fixtures.Path("biff8.xls")))
			{
				// Headers stays null until HasHeaders is switched on. Turning it on takes the
				// first sheet row as names and drops it from the records, leaving 12 of the 13
				// rows.
				Assert.Null(reader.Headers);
				reader.Settings.HasHeaders = true;
				Assert.Equal(new[] { "Name", "Qty", "Price", "When" }, reader.Headers);
				Assert.Equal(4, reader.HeaderCount);
				Assert.Equal(12, reader.RecordCount);
				Assert.Equal("Price", reader.GetHeader(2));
				// A column number past the header count gives an empty string rather than an
				// exception.
				Assert.Equal("", reader.GetHeader(4));
				Assert.True(reader.ReadRecord());
				Assert.Equal("-7", reader["Qty"]);
				// Name lookup is case sensitive by default, so "qty" is not found and the indexer
				// falls back to an empty string.
				Assert.Equal(-1, reader.GetIndex("qty"));
				Assert.Equal("", reader["qty"]);
				reader.Settings.CaseSensitive = false;
				Assert.Equal(1, reader.GetIndex("qty"));
				Assert.Equal("-7", reader["QTY"]);
				reader.Settings.CaseSensitive = true;
				Assert.Equal(-1, reader.GetIndex("qty"));
				// Assigned headers replace the read ones for lookup: "b" now names column 1, which
				// still holds the current record's -7.
				reader.Headers = new[] { "a", "b" };
				Assert.Equal(1, reader.GetIndex("b"));
				Assert.Equal("-7", reader["b"]);

				// Moving to another sheet rereads the headers from that sheet's first row. Its
				// blank header cell yields an empty name that GetIndex does not match.
				reader.CurrentSheet = reader.GetSheetIndex("Blank");
				Assert.Equal(new[] { "A", "", "B" }, reader.Headers);
				Assert.Equal(-1, reader.GetIndex(""));
				Assert.Equal(2, reader.GetIndex("B"));
				reader.Settings.HasHeaders = false;
				Assert.Null(reader.Headers);
				Assert.Equal(0, reader.HeaderCount);
				Assert.True(reader.ReadRecord());
				Assert.Equal("A", reader[0]);
			}
		}

		[Fact]
		public void PositionSheetsAndTheTrialRule()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			using (XlsReader reader = new XlsReader(Fixtures.Path("biff8.xls")))
			{
				reader.Settings.HasHeaders = true;
				// Assigning a zero-based position loads that record at once, and CurrentRecord
				// then reports a one-based count: 3 gives 4 and "Item 4". Assigning 12, the record
				// count, leaves no record to read.
				reader.CurrentRecord = 3;
				Assert.Equal(4UL, reader.CurrentRecord);
				Assert.Equal("Item 4", reader[0]);
				reader.CurrentRecord = 12;
				Assert.Equal(12UL, reader.CurrentRecord);
				Assert.False(reader.ReadRecord());

				// The two-index form reads any row and column without moving the cursor. When
				// headers are on, it counts rows after the header row.
				Assert.Equal("Café 中文", reader[0, 0]);
				Assert.Equal("30", reader[9, 1]);
				Assert.Equal("Item 11", reader[10, 0]);
				// From row 10 on, columns 1 and 3 read "DEMO" instead of their values, while
				// columns 0 and 2 keep their real values.
				Assert.Equal("DEMO", reader[10, 1]);
				Assert.Equal("13.75", reader[10, 2]);
				Assert.Equal("DEMO", reader[11, 3]);
				// Out-of-range rows and columns give an empty string.
				Assert.Equal("", reader[-1, 0]);
				Assert.Equal("", reader[0, 4]);
				// Table builds a DataTable named by the headers, with one row per record, and
				// carries the same DEMO values.
				DataTable table = reader.Table;
				Assert.Equal("Name", table.Columns[0].ColumnName);
				Assert.Equal(12, table.Rows.Count);
				Assert.Equal(new object[] { "Item 10", "30", "12.5", "01/10/2024" }, table.Rows[9].ItemArray);
				Assert.Equal(new object[] { "Item 11", "DEMO", "13.75", "DEMO" }, table.Rows[10].ItemArray);

				reader.Settings.HasHeaders = false;
				// With headers off, the header row becomes row 0 and every row index shifts by
				// one. The DEMO values follow the row index, not the data: row 10 is now the Item
				// 10 row that read 30 at row 9 above, yet its column 1 reads DEMO.
				Assert.Equal("Name", reader[0, 0]);
				Assert.Equal("27", reader[9, 1]);
				Assert.Equal("DEMO", reader[10, 1]);
				table = reader.Table;
				// Without headers the table names its columns Column1, Column2 and so on, and the
				// header row counts as data, giving 13 rows.
				Assert.Equal("Column1", table.Columns[0].ColumnName);
				Assert.Equal(13, table.Rows.Count);
				Assert.Equal("DEMO", table.Rows[10][1]);

				// Changing sheet resets the cursor to 0.
				reader.CurrentSheet = 3;
				Assert.Equal(0UL, reader.CurrentRecord);
				Assert.True(reader.ReadRecord());
				Assert.Equal(new[] { "A", "B", "A" }, reader.Values);
				reader.Settings.HasHeaders = true;
				table = reader.Table;
				// Sheet 3's first row repeats "A", so every column is named ColumnN. On sheet 2
				// only the blank header is replaced, giving A, Column2, B.
				Assert.Equal(new[] { "Column1", "Column2", "Column3" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName, table.Columns[2].ColumnName });
				reader.CurrentSheet = 2;
				table = reader.Table;
				Assert.Equal(new[] { "A", "Column2", "B" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName, table.Columns[2].ColumnName });
				Assert.Equal(new object[] { "1", "2", "3" }, table.Rows[0].ItemArray);
			}
		}

		[Fact]
		public void DataReaderLoadsASheetWithTypedColumns()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			using (XlsDataReader reader = new XlsDataReader(Fixtures.Path("biff8.xls")))
			{
				// Sheet count and sheet name and index lookups work before any row is read.
				Assert.Equal(4, reader.SheetCount);
				Assert.Equal("Other", reader.GetSheetName(1));
				Assert.Equal(2, reader.GetSheetIndex("Blank"));
				reader.Settings.HasHeaders = true;
				// Columns are typed in order from column 0. Add with a second argument also
				// renames the column, as Price becomes Cost, and the untyped When column is
				// returned as a string.
				reader.Columns.Add("String");
				reader.Columns.Add("Int32");
				reader.Columns.Add("Decimal", "Cost");
				Assert.True(reader.Read());
				Assert.Equal(4, reader.FieldCount);
				Assert.Equal(new[] { "Name", "Qty", "Cost", "When" }, new[] { reader.GetName(0), reader.GetName(1), reader.GetName(2), reader.GetName(3) });
				// The indexer returns the converted value, an int -7 here, not text.
				Assert.Equal(-7, reader["Qty"]);
				Assert.Equal(1.25m, reader.GetDecimal(2));
				Assert.Equal("02/29/2024", reader.GetString(3));
			}
			// The same file is read through the stream constructor and loaded into a DataTable.
			using (XlsDataReader reader = new XlsDataReader(File.OpenRead(Fixtures.Path("biff8.xls"))))
			{
				reader.Settings.HasHeaders = true;
				reader.Columns.Add("String");
				reader.Columns.Add("Int32");
				reader.Columns.Add("Decimal");
				var table = new DataTable();
				table.Load(reader);
				Assert.Equal(12, table.Rows.Count);
				Assert.Equal(typeof(decimal), table.Columns["Price"].DataType);
				// The empty When cell of row 2 loads as DBNull rather than an empty string.
				Assert.Equal(new object[] { "Item 3", 9, 3.75m, DBNull.Value }, table.Rows[2].ItemArray);
			}
		}

		[Fact]
		public void ErrorPaths()
		{
			// Null paths and streams are rejected before any reading. A .xlsx file fails the
			// format check with an IOException whose message is asserted exactly.
			Assert.Throws<ArgumentNullException>(() => new XlsReader((string)null));
			Assert.Throws<ArgumentNullException>(() => new XlsReader((Stream)null));
			Assert.Throws<FileNotFoundException>(() => new XlsReader("no-such-file.xls"));
			IOException wrongFormat = Assert.Throws<IOException>(() => new XlsReader(Fixtures.Path("lo.xlsx")));
			Assert.Equal("This is not a valid Excel 95 - Excel 2003 document.", wrongFormat.Message);

			XlsReader reader = new XlsReader(Fixtures.Path("sj-biff8.xls"));
			// After Dispose, reading, SheetCount and Table all throw ObjectDisposedException, as
			// does Read on the data reader.
			reader.Dispose();
			Assert.Throws<ObjectDisposedException>(() => reader.ReadRecord());
			Assert.Throws<ObjectDisposedException>(() => reader.SheetCount);
			Assert.Throws<ObjectDisposedException>(() => reader.Table);
			XlsDataReader dataReader = new XlsDataReader(Fixtures.Path("sj-biff8.xls"));
			dataReader.Dispose();
			Assert.Throws<ObjectDisposedException>(() => dataReader.Read());
		}
	}
}
