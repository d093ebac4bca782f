/*
 * Holds a parsed workbook as in-memory string grids, one per sheet, and serves the current sheet
 * as a record stream, as random-access cells or as a DataTable. A subclass fills wkBook, and Reset
 * then sizes the current sheet and, when the first row holds headers, indexes that row and drops
 * it from the record count. Settings changes reach the reader through an event: toggling headers
 * calls Reset, and toggling case sensitivity rebuilds the header lookup. Switching sheets also
 * resets, and the cached table is rebuilt on its next access.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;

namespace DataStreamParser.Common
{
	/// <summary>
	/// Sheets holds one grid per sheet, indexed [row, column]; SheetLookup maps sheet names to
	/// indexes ignoring case.
	/// </summary>
	internal abstract class WorkbookBase
	{
		#region Internal members
		public string[][,] Sheets;
		public string[] SheetNames;
		public Dictionary<string, int> SheetLookup = new Dictionary<string, int>(StringComparer.InvariantCultureIgnoreCase);
		public int Count = 0;
		#endregion
	}

	public abstract class SpreadsheetReader : ReaderBase
	{
		protected struct StaticSettings
		{
			public const int MaxFileBufferSize = 4096;
			public const string Demo = "DEMO";
		}

		#region Internal members
		// Set in each SpreadsheetReader implementation
		internal WorkbookBase wkBook;

		// Settings
		internal UserSettings userSettings = new UserSettings();
		private HeadersHolder headersHolder = HeadersHolder.Create();
		#endregion

		// Current state
		private int currentSheet = 0;
		private int records = 0; // Data count (exc. headers)
		private DataTable table = null;

		public new ulong CurrentRecord
		{
            get { return base.CurrentRecord; }
			set
            {
                // An in-range index reads that record and leaves CurrentRecord one past it. For
                // example, setting 3 reads data record 3 and stores 4, while an out-of-range value
                // is only stored.
                int idx = (int)value;
                currentRecord = (ulong)idx;
                if (idx > -1 && idx < records)
                {
                    ReadRecord();
                }
            }
		}

		public UserSettings Settings
		{
			get { CheckDisposed(); return userSettings; }
		}

		public int HeaderCount { get { return this.headersHolder.Length; } }

		public string[] Headers
		{
			get
			{
				CheckDisposed();
				if (this.headersHolder.Headers == null) return null;
				string[] result = new string[this.headersHolder.Length];
				// Returns a copy so callers can't change the stored headers.
				Array.Copy(this.headersHolder.Headers, result, this.headersHolder.Length);
				return result;
			}
			set
			{
				CheckDisposed();
				this.headersHolder.Headers = value;
				this.headersHolder.IndexByName.Clear();
				if (value != null)
				{
					this.headersHolder.Length = value.Length;
				}
				else
				{
					this.headersHolder.Length = 0;
				}
				// A name that appears twice maps to its last index; a null array leaves the lookup
				// empty.
				for (int index = 0; index < this.headersHolder.Length; index++)
				{
					this.headersHolder.IndexByName[value[index]] = index;
				}
			}
		}

		public string this[string headerName]
		{
			get
			{
				CheckDisposed();
				// Unknown names give an empty string rather than an exception.
				return this.headersHolder.IndexByName.ContainsKey(headerName) ?
					this[this.headersHolder.IndexByName[headerName]] : "";
			}
		}

		public string this[int record, int column]
		{
			get
			{
				CheckDisposed();
				int rcount = this.records;
				// With headers, data record 0 sits on sheet row 1, so the index and its bound both
				// shift by one. Negative indexes stay unshifted and so give an empty string.
				if (userSettings.hasHeaders && record > -1)
				{
					rcount++;
					record++;
				}

				// Out-of-range cells give an empty string. After the shift, odd columns from the
				// eleventh data record onward return the demo marker instead.
				string value = (record > -1 && record < rcount
					&& column > -1 && column < columnsCount) ? this.wkBook.Sheets[this.currentSheet][record, column] : "";

				// Overwrite value for demo mode ...
				return ((record > 10 || (record > 9 && !userSettings.hasHeaders)) && column % 2 == 1) ? StaticSettings.Demo : value;
			}
		}

		public int SheetCount
		{
			get { CheckDisposed(); return wkBook.Count; }
		}

		public int CurrentSheet
		{
			get
			{
				return currentSheet;
			}
			set
			{
				CheckDisposed();
				currentSheet = value;
				Reset();
			}
		}

		public int ColumnCount { get { return this.columnsCount; } }

		public int RecordCount { get { return this.records; } }

		// Copy of WB sheet name array
		public string[] SheetNames
		{
			get
			{
				CheckDisposed();
				return this.wkBook.SheetNames.Clone() as string[];
			}
		}

		public DataTable Table
		{
			get
			{
				CheckDisposed();
				// Built once and cached until Reset clears it, so it reflects the sheet and header
				// setting in force at first access.
				if (table == null)
				{
					table = new DataTable();
					table.BeginLoadData();

					var sheet = this.wkBook.Sheets[this.currentSheet];
					int records = sheet.GetLength(0);
					int fields = sheet.GetLength(1);

					int startRow = 0;

					if (userSettings.hasHeaders && records > 0)
					{
						startRow = 1;
						bool duplicateCheck = true;
						for (int i = 0; i < fields; i++)
						{
							if (duplicateCheck)
							{
								string header = sheet[0, i];
								// An empty header becomes ColumnN, with N counted from one.
								if (header.Length == 0)
								{
									header = "Column" + (i + 1);
								}
								// On the first duplicate, earlier columns are renamed ColumnN and
								// all later ones use that scheme, so headers A, B, A give Column1,
								// Column2, Column3.
								if (table.Columns.Contains(header))
								{
									// Uh-oh ...
									for (int j = i - 1; j >= 0; j--)
									{
										table.Columns[j].ColumnName = "Column" + (j + 1);
									}
									duplicateCheck = false;
								}
								else
								{
									table.Columns.Add(header);
								}
							}
							if (!duplicateCheck)
							{
								table.Columns.Add("Column" + (i + 1));
							}
						}
					}
					else
					{
						for (int i = 0; i < fields; i++)
						{
							table.Columns.Add("Column" + (i + 1));
						}
					}

					for (int i = startRow; i < records; i++)
					{
						string[] row = new string[fields];
						for (int j = 0; j < fields; j++)
						{
							// Odd columns from the eleventh data row onward are replaced with the
							// demo marker.
							if (i > 9 + startRow && j % 2 == 1)
							{
								row[j] = StaticSettings.Demo;
							}
							else
							{
								row[j] = sheet[i, j];
							}
						}
						table.Rows.Add(row);
					}
					table.EndLoadData();
				}
				return table;
			}
		}

		public SpreadsheetReader(string fileName)
			: this()
		{
			if (fileName == null)
				throw new ArgumentNullException("fileName", "File name can not be null.");
			// Only checks that the file exists; loading wkBook is left to the subclass.
			if (!File.Exists(fileName))
				throw new FileNotFoundException("File " + fileName + " does not exist.");
		}

		internal SpreadsheetReader(Stream inputStream)
			: this()
		{
			if (inputStream == null)
				throw new ArgumentNullException("inputStream", "Input stream can not be null.");
		}

		#region Constructors
		private SpreadsheetReader()
			: base()
		{
			// Subscribing here means both public constructors route settings changes to this
			// reader.
			userSettings.SettingChanged += new UserSettings.SettingChangedEventHandler(this.SettingChangedHandler);
		}
		#endregion
		internal void SettingChangedHandler(UserSettings.Setting setting, object previousValue, object newValue)
		{
			switch (setting)
			{
				case UserSettings.Setting.CaseSensitive:
					Dictionary<string, int> previous = this.headersHolder.IndexByName;
					// True selects the default case-sensitive comparer. Copying into a
					// case-insensitive dictionary merges keys that differ only in case, and the
					// value copied last wins.
					if ((bool)newValue)
					{
						this.headersHolder.IndexByName = new Dictionary<string, int>();
					}
					else
					{
						this.headersHolder.IndexByName = new Dictionary<string, int>(StringComparer.CurrentCultureIgnoreCase);
					}
					foreach (var key in previous.Keys)
					{
						this.headersHolder.IndexByName[key] = previous[key];
					}
					break;
				case UserSettings.Setting.HasHeaders:
					if (!Equals(previousValue, newValue))
					{
						Reset();
					}
					break;
			}
		}

		public void Reset()
		{
			CheckDisposed();
			// Needs wkBook set and currentSheet in range. For example, a 5-row sheet with headers
			// gives 4 records and takes row 0 as its headers.
			var sheet = this.wkBook.Sheets[this.currentSheet];
			this.records = sheet.GetLength(0);
			this.columnsCount = sheet.GetLength(1);
			this.headersHolder.IndexByName.Clear();
			this.headersHolder.Length = 0;
			this.headersHolder.Headers = null;
			if (userSettings.hasHeaders && records > 0)
			{
				this.headersHolder.Length = this.columnsCount;
				this.headersHolder.Headers = new string[this.columnsCount];
				for (int i = 0; i < this.columnsCount; i++)
				{
					string header = sheet[0, i];
					this.headersHolder.Headers[i] = header;
					// Empty headers keep their slot in Headers but can't be found by name.
					if (header.Length > 0)
					{
						this.headersHolder.IndexByName[header] = i;
					}
				}
				this.records--;
			}
			this.currentRecord = 0;
			// Drops the cached table so that Table rebuilds it from the current sheet.
			this.table = null;
		}

		public string GetHeader(int columnIndex)
		{
			CheckDisposed();
			return columnIndex > -1 && columnIndex < headersHolder.Length ?
				this.headersHolder.Headers[columnIndex] : "";
		}

		public int GetIndex(string headerName)
		{
			CheckDisposed();
			return this.headersHolder.IndexByName.ContainsKey(headerName) ?
				this.headersHolder.IndexByName[headerName] : -1;
		}

		public int GetSheetIndex(string sheetName)
		{
			CheckDisposed();
			return this.wkBook.SheetLookup.ContainsKey(sheetName) ?
				this.wkBook.SheetLookup[sheetName] : -1;
		}

		public string GetSheetName(int sheetIndex)
		{
			CheckDisposed();
			return sheetIndex > -1 && sheetIndex < wkBook.Count ? wkBook.SheetNames[sheetIndex] : "";
		}

		public override bool ReadRecord()
		{
			CheckDisposed();
			// currentRecord counts the records already read, so after the increment, currentRecord
			// minus one is the zero-based record, shifted past the header row when there is one.
			// The values buffer only ever grows.
			if ((int)currentRecord < records)
			{
				currentRecord++;
				if (values.Length < columnsCount) values = new string[columnsCount];
				int current = (int)currentRecord - 1;
				if (userSettings.hasHeaders) current++;
				for (int i = 0; i < columnsCount; i++)
				{
					this.values[i] = this.wkBook.Sheets[this.currentSheet][current, i];
				}
				return true;
			}
			else return false;
		}

		protected override void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (disposing)
				{
					// get rid of managed resources
					wkBook = null;
					table = null;
					userSettings = null;
					this.headersHolder.Headers = null;
					this.headersHolder.IndexByName = null;
				}
				disposed = true;
			}
		}

		#region Other internal structures (UserSettings, HeaderHolder)
		public class UserSettings
		{
			internal enum Setting { CaseSensitive, HasHeaders }
			internal delegate void SettingChangedEventHandler(Setting setting, object previousValue, object newValue);

			internal event SettingChangedEventHandler SettingChanged;
			internal bool caseSensitive = true;
			internal bool hasHeaders = false;

			public bool CaseSensitive
			{
				get { return caseSensitive; }
				set
				{
					// The event fires before the field changes, and the handler uses the new value
					// passed to it rather than the field.
					ChangeSetting(Setting.CaseSensitive, caseSensitive, value);
					caseSensitive = value;
				}
			}

			public bool HasHeaders
			{
				get { return hasHeaders; }
				set
				{
					var previous = hasHeaders;
					// Assigned before the event is raised, because the handler's Reset reads
					// hasHeaders.
					hasHeaders = value;
					ChangeSetting(Setting.HasHeaders, previous, value);
				}
			}

			#region Constructors
			internal UserSettings() { }
			#endregion

			#region Private methods
			void ChangeSetting(Setting setting, object previousValue, object newValue)
			{
				// Subscribers are called only when the value actually changes.
				if (this.SettingChanged != null && !Equals(previousValue, newValue))
				{
					this.SettingChanged(setting, previousValue, newValue);
				}
			}
			#endregion
		}

		private struct HeadersHolder
		{
			public string[] Headers;
			public int Length;
			public Dictionary<string, int> IndexByName;

			// Called for member-wise initialization where "0s and nulls" won't cut it
			public static HeadersHolder Create()
			{
				// The dictionary must exist from the start because Reset and the Headers setter
				// clear it without a null check. Its default comparer matches caseSensitive's
				// initial true.
				return new HeadersHolder
				{
					Headers = null,
					Length = 0,
					IndexByName = new Dictionary<string, int>(),
				};
			}
		}
		#endregion
	}
}
