using System;
using System.IO;
using System.Text;


namespace DataStreamParser.FixedWidth
{
	/// <summary>
	/// A data streaming enumerator over fixed width text input stream.
	/// </summary>
	public sealed class FixedWidthDataReader : Common.DataReaderBase
	{
		/// <summary>
		/// Named constant for the default padding character used by Column.
		/// </summary>
		private struct Letters
		{
			public const char Space = ' ';
		}

		/// <summary>
		/// Collection of columns for this data reader.
		/// </summary>
		public new ColumnCollection Columns
		{
			get
			{
				// Only the getter checks for disposal; the setter assigns even after Dispose.
				CheckDisposed();
				// Yields null rather than throwing if the base collection was replaced with
				// something other than a ColumnCollection.
				return base.columns as ColumnCollection;
			}
			set
			{
				base.columns = value;
			}
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FixedWidthDataReader"/> for the file specified.
		/// </summary>
		/// <param name="fileName">Name of the file.</param>
		public FixedWidthDataReader(string fileName) :
			base(new FixedWidthReader(fileName), new ColumnCollection())
		{
		} 

		/// <summary>
		/// Initializes a new instance of the <see cref="FixedWidthDataReader"/> with a TextReader input stream.
		/// </summary>
		/// <param name="inputStream">The input stream containing fixed width data. The stream is closed after parsing is completed.</param>
		public FixedWidthDataReader(TextReader inputStream) :
			base(new FixedWidthReader(inputStream), new ColumnCollection())
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FixedWidthDataReader"/> with a TextReader input stream using the encoding specified.
		/// </summary>
		/// <param name="inputStream">The input stream containing fixed width data. the stream is closed after parsing is completed.</param>
		/// <param name="encoding">The encoding of the text.</param>
		/// <exception cref="ArgumentException">Thrown when the stream is not readable.</exception>
		public FixedWidthDataReader(Stream inputStream, Encoding encoding) :
			base(new FixedWidthReader(inputStream, encoding), new ColumnCollection())
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FixedWidthDataReader"/> with a string of fixed width data. Use this constructor for parsing data provided in-memory.
		/// </summary>
		/// <param name="data">The data.</param>
		/// <returns>A new instance of <see cref="FixedWidthDataReader"/> initialized with the specified data.</returns>
		public static FixedWidthDataReader Parse(string data)
		{
			// Checked here so the caller gets an ArgumentNullException for the data argument
			// instead of a failure inside StringReader.
			if (data == null)
				throw new ArgumentNullException("data", "Data can not be null.");
			// The reader owns the StringReader, so nothing else needs to be disposed by the
			// caller.
			return new FixedWidthDataReader(new StringReader(data));
		}

		/// <summary>
		/// Initializes the specified columns.
		/// </summary>
		/// <param name="names">The names.</param>
		protected override void Initialize(string[] names)
		{
			// Copies each column's layout into the underlying FixedWidthReader in the same order,
			// so column index i means the same field in both collections.
			ColumnCollection dataColumns = Columns;
			// Every constructor passes a FixedWidthReader, so this cast does not yield null.
			FixedWidthReader fixedWidthReader = reader as FixedWidthReader;
			for (int i = 0; i < dataColumns.Count; i++)
			{
				Column dataColumn = dataColumns[i];
				// Width is passed at construction because Column exposes no setter for it after
				// creation.
				FixedWidthReader.Column fixedWidthColumn = new FixedWidthReader.Column(dataColumn.width);
				fixedWidthColumn.alignment = dataColumn.alignment;
				fixedWidthColumn.minLength = dataColumn.minLength;
				fixedWidthColumn.paddingChar = dataColumn.paddingChar;
				fixedWidthColumn.trimPadding = dataColumn.trimPadding;
				fixedWidthReader.Columns.Add(fixedWidthColumn);
			}
		}

		/// <summary>
		/// Determines whether the value of the specified column is / should be DBNull.
		/// </summary>
		/// <param name="i">Column index.</param>
		/// <param name="columnValue">The column's value.</param>
		/// <returns><c>true</c> if the column's value is empty; otherwise, <c>false</c>.</returns>
		protected override bool IsDBNull(int i, string columnValue)
		{
			// A null value and an empty value are both reported as DBNull; a value of padding
			// characters only counts as DBNull only if it comes back empty.
			return columnValue != null ? columnValue.Length == 0 : true;
		}

		/// <summary>
		/// Represents a column in the <see cref="FixedWidthDataReader"/>.
		/// </summary>
		public sealed class Column : Common.DataReaderBase.DataReaderColumn
		{
			/// <summary>
			/// Defaults to the enum's zero value until set.
			/// </summary>
			internal TextAlignment alignment;
			/// <summary>
			/// Padding defaults to a space.
			/// </summary>
			internal char paddingChar = Letters.Space;
			/// <summary>
			/// Trimming is on by default.
			/// </summary>
			internal bool trimPadding = true;
			/// <summary>
			/// Set only by the constructor and never validated, so zero or negative widths pass
			/// through to the reader.
			/// </summary>
			internal int width;
			/// <summary>
			/// Defaults to 0.
			/// </summary>
			internal int minLength;

			/// <summary>
			/// Gets the text alignment of the column's value.
			/// </summary>
			/// <value>The text alignment of the column data.</value>
			public TextAlignment Alignment
			{
				get { return alignment; }
				set { alignment = value; }
			}

			/// <summary>
			/// Gets the padding char in the column, if any.
			/// </summary>
			/// <value>The padding char or the space by default.</value>
			public char PaddingChar
			{
				get { return paddingChar; }
				set { paddingChar = value; }
			}

			/// <summary>
			/// should the padding be trimmed from resulting data
			/// </summary>
			public bool TrimPadding
			{
				get { return trimPadding; }
				set { trimPadding = value; }
			}

			/// <summary>
			/// only used in padded columns
			/// </summary>
			public int MinLength
			{
				get { return minLength; }
				set { minLength = value; }
			}

			/// <summary>
			/// Width is fixed for the life of the column.
			/// </summary>
			public Column(string dataType, int width) :
				base(dataType)
			{
				this.width = width;
			}
		}

		/// <summary>
		/// Collection of columns for the <see cref="FixedWidthDataReader"/>.
		/// </summary>
		public sealed class ColumnCollection : Common.DataReaderBase.DataReaderColumnCollection
		{
			/// <summary>
			/// Gets column at the specified index.
			/// </summary>
			/// <value></value>
			public new Column this[int columnIndex]
			{
				// Returns null if the entry at that index was added as a different
				// DataReaderColumn type.
				get { return base[columnIndex] as Column; }
				set { base[columnIndex] = value; }
			}

			/// <summary>
			/// Gets column with the specified name.
			/// </summary>
			/// <value>The name of the column.</value>
			public new Column this[string columnName]
			{
				// Returns null if the named entry is not a fixed width Column.
				get { return base[columnName] as Column; }
				set { base[columnName] = value; }
			}

			/// <summary>
			/// Adds a new fixed width column with the specified data type and width.
			/// </summary>
			/// <param name="dataType">Type of the data.</param>
			/// <param name="width">The width of the column.</param>
			public void Add(string dataType, int width) 
			{
				Add(new Column(dataType, width));
			}

			/// <summary>
			/// Adds a new fixed width column with the specified width, data type, column name, and width.
			/// </summary>
			/// <param name="dataType">Type of the data.</param>
			/// <param name="width">The width of the column.</param>
			/// <param name="columnName">Name of the column.</param>
			public void Add(string dataType, int width, string columnName) 
			{
				Add(new Column(dataType, width), columnName);
			}
		}
	}
}
