/*
 * Adapts a SpreadsheetReader to the DataReaderBase model. Sheet queries are forwarded to the
 * wrapped reader, column names can be filled from spreadsheet headers, and empty cells count as
 * database nulls. The header switch lives on the reader's own settings, so changing it here resets
 * that reader.
 */
namespace DataStreamParser.Common
{
	public abstract class SpreadsheetDataReader : DataReaderBase
	{
		private UserSettings userSettings;

		public UserSettings Settings
		{
			get { return userSettings; }
		}

		public new ColumnCollection Columns
		{
			get { CheckDisposed(); return columns as ColumnCollection; }
			set { columns = value; }
		}

		public int SheetCount
		{
			// Each sheet member casts the base reader field back to the SpreadsheetReader given to
			// the constructor and forwards the call.
			get { CheckDisposed(); return ((SpreadsheetReader)reader).SheetCount; }
		}

		public int CurrentSheet
		{
			get { CheckDisposed(); return ((SpreadsheetReader)reader).CurrentSheet; }
			set { CheckDisposed(); ((SpreadsheetReader)reader).CurrentSheet = value; }
		}

		public string[] SheetNames
		{
			get { CheckDisposed(); return ((SpreadsheetReader)reader).SheetNames; }
		}

		public SpreadsheetDataReader(SpreadsheetReader reader)
			: base(reader, new ColumnCollection())
		{
			// Wraps the same reader, so HasHeaders set here changes the reader's own setting.
			this.userSettings = new UserSettings(reader);
		}

		public int GetSheetIndex(string sheetName)
		{
			CheckDisposed();
			return ((SpreadsheetReader)reader).GetSheetIndex(sheetName);
		}

		public string GetSheetName(int sheetIndex)
		{
			CheckDisposed();
			return ((SpreadsheetReader)reader).GetSheetName(sheetIndex);
		}

		protected override void Initialize(string[] names)
		{
			if (!this.userSettings.HasHeaders)
				return;
			// Only names that are still null get filled, and only with non-empty headers. The loop
			// stops at the shorter of names and the header count, so any extra names stay null.
			for (int i = 0; i < names.Length && i < ((SpreadsheetReader)reader).HeaderCount; i++)
				if (names[i] == null)
				{
					string header = ((SpreadsheetReader)reader).GetHeader(i);
					if (header.Length > 0)
						names[i] = header;
				}
		}

		protected override bool IsDBNull(int i, string columnValue)
		{
			// Null and empty both count as null, so an empty cell and a missing one look the same.
			return columnValue == null || columnValue.Length == 0;
		}

		public sealed class Column : DataReaderBase.DataReaderColumn
		{
			public Column(string dataType)
				: base(dataType)
			{

			}
		}

		public sealed class ColumnCollection : DataReaderBase.DataReaderColumnCollection
		{
			public new Column this[int columnIndex]
			{
				get { return base[columnIndex] as Column; }
				set { base[columnIndex] = value; }
			}

			public new Column this[string columnName]
			{
				get { return base[columnName] as Column; }
				set { base[columnName] = value; }
			}

			public void Add(string dataType)
			{
				Add(new Column(dataType));
			}

			public void Add(string dataType, string columnName)
			{
				Add(new Column(dataType), columnName);
			}
		}

		public class UserSettings
		{
			private SpreadsheetReader reader;

			public bool HasHeaders
			{
				get { return reader.Settings.HasHeaders; }
				// Writing here raises the reader's setting-changed event, which resets the reader
				// when the value differs.
				set { reader.Settings.HasHeaders = value; }
			}

			#region Constructors
			internal UserSettings(SpreadsheetReader reader)
			{
				this.reader = reader;
			}
			#endregion
		}
	}
}
