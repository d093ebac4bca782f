/*
 * Unit tests for the fixed-width reader, writer and IDataReader: each test builds a small input or
 * sink, sets up columns by width and asserts the exact values, raw records, record counts or
 * output text. The reader tests cover input sources, padding trimming, line endings, long input,
 * ReadToEnd and skipping. The writer tests cover sinks, delimiters and DataTable output, and the
 * data-reader tests cover typed conversion, DBNull and DataTable.Load. ErrorPaths gathers the
 * null-argument, missing-file, no-column and disposed cases.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using DataStreamParser.FixedWidth;
using Xunit;

namespace DataStreamParser.Tests
{
	public class FixedWidthTests
	{
		/// <summary>
		/// Name has its trailing spaces trimmed; Num is right-aligned with '0' padding kept to at
		/// least two characters, so "0042" reads as "42" and "0007" as "07".
		/// </summary>
		private static FixedWidthReader WithColumns(FixedWidthReader reader)
		{
			reader.Columns.Add(4, "Name");
			reader.Columns.Add(new FixedWidthReader.Column(4) { Alignment = TextAlignment.Right, PaddingChar = '0', MinLength = 2 }, "Num");
			return reader;
		}

		[Fact]
		public void ReaderReadsFromEverySource()
		{
			string data = "ab  0042\r\ncd  0007\r\n";
			string file = Path.GetTempFileName();
			File.WriteAllText(file, data);
			// The same two 8-character, CR LF ended records are read from a string, a TextReader,
			// a stream, a file and a file with an encoding.
			var readers = new List<FixedWidthReader>
			{
				FixedWidthReader.Parse(data),
				new FixedWidthReader(new StringReader(data)),
				new FixedWidthReader(new MemoryStream(Encoding.UTF8.GetBytes(data)), Encoding.UTF8),
				new FixedWidthReader(file),
				new FixedWidthReader(file, Encoding.ASCII),
			};
			foreach (FixedWidthReader reader in readers)
			{
				using (WithColumns(reader))
				{
					Assert.True(reader.ReadRecord());
					Assert.Equal(1UL, reader.CurrentRecord);
					Assert.Equal("ab", reader["Name"]);
					Assert.Equal("42", reader[1]);
					// RawRecord holds the record's text without its line ending.
					Assert.Equal("ab  0042", reader.RawRecord);
					Assert.True(reader.ReadRecord());
					Assert.Equal(new[] { "cd", "07" }, reader.Values);
					// CurrentRecord counts records read, so after this failed read it stays at 2.
					Assert.False(reader.ReadRecord());
					Assert.Equal(2UL, reader.CurrentRecord);
					// An unknown column name or an index past the columns gives "" instead of
					// throwing.
					Assert.Equal("", reader["Missing"]);
					Assert.Equal("", reader[5]);
				}
			}
			File.Delete(file);

			// A reader left to the finalizer does not close the caller's TextReader.
			var kept = new StringReader("still open");
			// The reader is made inside a lambda so nothing keeps it reachable; the forced
			// collection and the wait let its finalizer run before the check.
			new Action(() => new FixedWidthReader(kept))();
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Assert.Equal("still open", kept.ReadToEnd());
		}

		[Fact]
		public void PaddingIsTrimmedByAlignmentAndKeptWhenAsked()
		{
			using (FixedWidthReader reader = FixedWidthReader.Parse("  x7**a  "))
			{
				// Trace of "  x7**a  " in 3-wide columns: "  x" right-aligned loses its leading
				// spaces to "x"; "7**" loses its trailing '*' to "7" and MinLength 2 pads it back
				// to "7*"; "a  " keeps its spaces because TrimPadding is off.
				reader.Columns.Add(new FixedWidthReader.Column(3) { Alignment = TextAlignment.Right });
				reader.Columns.Add(new FixedWidthReader.Column(3) { PaddingChar = '*', MinLength = 2 });
				reader.Columns.Add(new FixedWidthReader.Column(3) { TrimPadding = false });
				Assert.True(reader.ReadRecord());
				Assert.Equal(new[] { "x", "7*", "a  " }, reader.Values);
			}
			using (FixedWidthReader reader = FixedWidthReader.Parse("0000"))
			{
				// All four characters are padding, so trimming leaves "" and MinLength 1 restores
				// a single "0".
				reader.Columns.Add(new FixedWidthReader.Column(4) { Alignment = TextAlignment.Right, PaddingChar = '0', MinLength = 1 });
				Assert.True(reader.ReadRecord());
				Assert.Equal("0", reader[0]);
			}
		}

		[Fact]
		public void LineEndingsEndRecordsAndShortDataEndsReading()
		{
			// CR, LF and CR LF each end a record. After "dd" and its line ending, the next two
			// characters are the blank line's CR LF, which the test expects as a fifth record's
			// value; the trailing "e" is shorter than the width and ends reading without a record.
			using (FixedWidthReader reader = FixedWidthReader.Parse("aa\rbb\ncc\r\ndd\r\n\r\ne"))
			{
				reader.Columns.Add(2);
				var read = new List<string>();
				while (reader.ReadRecord())
					read.Add(reader[0]);
				Assert.Equal(new[] { "aa", "bb", "cc", "dd", "\r\n" }, read);
				Assert.Equal(5UL, reader.CurrentRecord);
			}
			// Two 2-wide columns need 4 characters, so "abc" gives no record and the count stays
			// at 0.
			using (FixedWidthReader reader = FixedWidthReader.Parse("abc"))
			{
				reader.Columns.Add(2);
				reader.Columns.Add(2);
				Assert.False(reader.ReadRecord());
				Assert.Equal(0UL, reader.CurrentRecord);
			}
		}

		[Fact]
		public void RecordsSplitAcrossTheReadBufferStayWhole()
		{
			var data = new StringBuilder();
			// Each line is 5 digits, 600 dashes and CR LF, 607 characters; the 300 lines total
			// 182,100 characters, and every record must come back whole.
			for (int i = 0; i < 300; i++)
				data.Append(i.ToString("D5")).Append(new string('-', 600)).Append("\r\n");
			using (FixedWidthReader reader = FixedWidthReader.Parse(data.ToString()))
			{
				reader.Columns.Add(5);
				// The dash column is all padding, so it reads as "".
				reader.Columns.Add(new FixedWidthReader.Column(600) { PaddingChar = '-' });
				for (int i = 0; i < 300; i++)
				{
					Assert.True(reader.ReadRecord());
					Assert.Equal(i.ToString("D5"), reader[0]);
					Assert.Equal("", reader[1]);
					Assert.Equal(i.ToString("D5") + new string('-', 600), reader.RawRecord);
				}
				Assert.False(reader.ReadRecord());
			}
		}

		[Fact]
		public void ReadToEndNamesColumnsAndHonoursTheLimit()
		{
			using (FixedWidthReader reader = FixedWidthReader.Parse("a1x\nb2y\nc3z\nd4w\n"))
			{
				reader.Columns.Add(1);
				reader.Columns.Add(1, "Id");
				reader.Columns.Add(1);
				Assert.True(reader.ReadRecord());
				// With a1x already read and CurrentRecord at 1, a limit of 3 gives two rows, b2y
				// and c3z; the current record is not copied into the table.
				DataTable limited = reader.ReadToEnd(3);
				// Unnamed columns are named Column plus their 1-based position, so the third is
				// Column3.
				Assert.Equal(new[] { "Column1", "Id", "Column3" }, new[] { limited.Columns[0].ColumnName, limited.Columns[1].ColumnName, limited.Columns[2].ColumnName });
				Assert.Equal(2, limited.Rows.Count);
				Assert.Equal("2", limited.Rows[0]["Id"]);
				// Without a limit ReadToEnd takes the remaining record, d4w.
				DataTable rest = reader.ReadToEnd();
				Assert.Single(rest.Rows);
				Assert.Equal(new object[] { "d", "4", "w" }, rest.Rows[0].ItemArray);
			}
		}

		[Fact]
		public void SkipRecordAndSkipLine()
		{
			using (FixedWidthReader reader = FixedWidthReader.Parse("r1\nlong line\nr3\nr4"))
			{
				reader.Columns.Add(2);
				// SkipRecord moves past r1 without counting it, yet RawRecord still shows the
				// skipped text.
				Assert.True(reader.SkipRecord());
				Assert.Equal(0UL, reader.CurrentRecord);
				Assert.Equal("r1", reader.RawRecord);
				// SkipLine passes "long line" whatever its length and leaves RawRecord empty.
				Assert.True(reader.SkipLine());
				Assert.Equal("", reader.RawRecord);
				Assert.True(reader.ReadRecord());
				Assert.Equal("r3", reader[0]);
				// Skipping r4, the last line with no line ending, succeeds; after that both kinds
				// of skip report the end.
				Assert.True(reader.SkipLine());
				Assert.False(reader.SkipLine());
				Assert.False(reader.SkipRecord());
			}
		}

		[Fact]
		public void WriterWritesToEverySink()
		{
			var text = new StringWriter();
			var stream = new MemoryStream();
			string file = Path.GetTempFileName();
			foreach (FixedWidthWriter writer in new[] { new FixedWidthWriter(text), new FixedWidthWriter(stream, Encoding.ASCII), new FixedWidthWriter(file) })
			{
				using (writer)
				{
					writer.Columns.Add(4);
					writer.Columns.Add(new FixedWidthWriter.Column(5) { Alignment = TextAlignment.Right, PaddingChar = '0' });
					writer.Write("ab");
					writer.Write("42");
					writer.EndRecord();
					// Values are padded or cut to the column width: "toolong" becomes "tool", null
					// becomes all padding "00000", and the third value, past the two columns, is
					// dropped.
					writer.WriteRecord(new[] { "toolong", null, "dropped" });
					// An empty record writes nothing, not even a delimiter, so each sink holds
					// exactly two lines.
					writer.WriteRecord(new string[0]);
				}
			}
			string expected = "ab  00042" + Environment.NewLine + "tool00000" + Environment.NewLine;
			Assert.Equal(expected, text.ToString());
			Assert.Equal(expected, Encoding.ASCII.GetString(stream.ToArray()));
			Assert.Equal(expected, File.ReadAllText(file));
			File.Delete(file);

			// A writer left to the finalizer does not close the caller's TextWriter.
			var kept = new StringWriter();
			// As with the reader, the abandoned writer's finalizer must leave the caller's
			// TextWriter writable.
			new Action(() => new FixedWidthWriter(kept))();
			GC.Collect();
			GC.WaitForPendingFinalizers();
			kept.Write("still open");
			Assert.Equal("still open", kept.ToString());
		}

		[Fact]
		public void WriterRecordDelimiterCanBeChangedOrDropped()
		{
			var custom = new StringWriter();
			var none = new StringWriter();
			using (FixedWidthWriter writer = new FixedWidthWriter(custom))
			{
				writer.Settings.RecordDelimiter = '|';
				writer.Columns.Add(2);
				writer.WriteRecord(new[] { "a" });
				// EndRecord with nothing written still writes one padded empty record, "  |",
				// unlike the empty WriteRecord in the previous test.
				writer.EndRecord();
			}
			using (FixedWidthWriter writer = new FixedWidthWriter(none))
			{
				// With no delimiter, records run together: "a " then "b ".
				writer.Settings.UseRecordDelimiter = false;
				writer.Columns.Add(2);
				writer.WriteRecord(new[] { "a" });
				writer.WriteRecord(new[] { "b" });
			}
			Assert.Equal("a |  |", custom.ToString());
			Assert.Equal("a b ", none.ToString());
		}

		[Fact]
		public void WriteAllWritesATable()
		{
			var table = new DataTable();
			table.Columns.Add("A");
			table.Columns.Add("B", typeof(int));
			table.Columns.Add("C");
			table.Rows.Add("x", 5, "dropped");
			table.Rows.Add(DBNull.Value, 12, "dropped");
			var output = new StringWriter();
			using (FixedWidthWriter writer = new FixedWidthWriter(output))
			{
				writer.Settings.RecordDelimiter = '\n';
				writer.Columns.Add(2);
				writer.Columns.Add(new FixedWidthWriter.Column(3) { Alignment = TextAlignment.Right });
				// Only the table's first two columns are written: "x" pads to "x ", 5 right-aligns
				// to "  5", and DBNull writes as padding, giving "   12"; a null table writes
				// nothing.
				writer.WriteAll(table);
				writer.WriteAll(null);
			}
			Assert.Equal("x   5\n   12\n", output.ToString());
		}

		[Fact]
		public void DataReaderGivesTypedColumnsToDataTableLoad()
		{
			// Convert.ChangeType parses with the current culture, so the invariant culture keeps
			// "1.5" reading as one and a half.
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			// The second line's Name and Decimal fields are all spaces and come back as DBNull,
			// while "0007" converts to 7.
			using (FixedWidthDataReader reader = FixedWidthDataReader.Parse("ab  0042 1.5\r\n    0007    \r\n"))
			{
				reader.Columns.Add("String", 4, "Name");
				reader.Columns.Add(new FixedWidthDataReader.Column("System.Int32", 4) { Alignment = TextAlignment.Right, PaddingChar = '0' }, "Num");
				reader.Columns.Add("Decimal", 4);
				// FieldCount is read before any Read and already counts the three columns.
				Assert.Equal(3, reader.FieldCount);
				Assert.Equal("Int32", reader.GetDataTypeName(1));
				var table = new DataTable();
				table.Load(reader);
				// The third column has no name; GetName gives "" and DataTable.Load names it
				// Column1, unlike ReadToEnd's Column3.
				Assert.Equal(new[] { "Name", "Num", "Column1" }, new[] { table.Columns[0].ColumnName, table.Columns[1].ColumnName, table.Columns[2].ColumnName });
				Assert.Equal(typeof(int), table.Columns["Num"].DataType);
				Assert.Equal(new object[] { "ab", 42, 1.5m }, table.Rows[0].ItemArray);
				Assert.Equal(new object[] { DBNull.Value, 7, DBNull.Value }, table.Rows[1].ItemArray);
				// DataTable.Load closes the reader once the data ends.
				Assert.True(reader.IsClosed);
			}
		}

		[Fact]
		public void DataReaderReadsRecordsByIndexAndName()
		{
			CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
			// The second line is nine spaces, so both of its fields come back as DBNull.
			using (FixedWidthDataReader reader = new FixedWidthDataReader(new StringReader("  12True \n         \n")))
			{
				reader.Columns.Add(new FixedWidthDataReader.Column("Int64", 4) { Alignment = TextAlignment.Right }, "N");
				reader.Columns.Add("Boolean", 5, "B");
				Assert.True(reader.Read());
				Assert.Equal(12L, reader["N"]);
				Assert.Equal(12L, reader.GetInt64(0));
				// "True " in a 5-wide column trims to "True", which converts to true.
				Assert.True(reader.GetBoolean(1));
				Assert.Equal(1, reader.GetOrdinal("B"));
				Assert.Equal(typeof(bool), reader.GetFieldType(1));
				Assert.Throws<IndexOutOfRangeException>(() => reader.GetOrdinal("X"));
				Assert.True(reader.Read());
				Assert.True(reader.IsDBNull(0));
				Assert.Equal(DBNull.Value, reader[1]);
				var values = new object[2];
				Assert.Equal(2, reader.GetValues(values));
				Assert.False(reader.Read());
			}
			// Type.GetType finds no System.NoSuchType, so the column constructor throws.
			Assert.Throws<ArgumentException>(() => new FixedWidthDataReader.Column("NoSuchType", 1));
		}

		[Fact]
		public void ErrorPaths()
		{
			// A reader with no columns throws on ReadRecord.
			using (FixedWidthReader reader = FixedWidthReader.Parse("abc"))
				Assert.Throws<InvalidOperationException>(() => reader.ReadRecord());
			Assert.Throws<ArgumentNullException>(() => FixedWidthReader.Parse(null));
			Assert.Throws<ArgumentNullException>(() => new FixedWidthReader((string)null));
			Assert.Throws<ArgumentNullException>(() => new FixedWidthReader((TextReader)null));
			Assert.Throws<ArgumentNullException>(() => new FixedWidthReader("x", null));
			Assert.Throws<ArgumentNullException>(() => new FixedWidthWriter((string)null));
			Assert.Throws<ArgumentNullException>(() => new FixedWidthWriter((TextWriter)null));
			Assert.Throws<ArgumentNullException>(() => FixedWidthDataReader.Parse(null));
			Assert.Throws<FileNotFoundException>(() => new FixedWidthReader("no-such-file.txt"));
			Assert.Throws<FileNotFoundException>(() => new FixedWidthDataReader("no-such-file.txt"));

			// After Close, both reading and indexing throw ObjectDisposedException.
			FixedWidthReader disposed = FixedWidthReader.Parse("ab");
			disposed.Columns.Add(2);
			disposed.Close();
			Assert.Throws<ObjectDisposedException>(() => disposed.ReadRecord());
			Assert.Throws<ObjectDisposedException>(() => disposed[0]);
			FixedWidthWriter writer = new FixedWidthWriter(new StringWriter());
			writer.Dispose();
			Assert.Throws<ObjectDisposedException>(() => writer.Write("a"));
			// Closing before any Read still marks the data reader disposed, so Read throws from
			// the column-name setup it runs first.
			FixedWidthDataReader dataReader = FixedWidthDataReader.Parse("ab");
			dataReader.Close();
			Assert.Throws<ObjectDisposedException>(() => dataReader.Read());
		}
	}
}
