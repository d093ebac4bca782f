using System;
using System.Data;

namespace DataStreamParser.Common
{
	/// <summary>
	/// An <see cref="IDataReader"/> over the records of a <see cref="ReaderBase"/>, with typed
	/// columns.
	/// </summary>
	public abstract class DataReaderBase : IDataReader
	{
		internal ReaderBase reader;
		internal DataReaderColumnCollection columns;
		private string[] names = null;
		private bool disposed = false;

		/// <summary>
		/// Gets the columns of this data reader.
		/// </summary>
		public DataReaderColumnCollection Columns
		{
			get { CheckDisposed(); return columns; }
		}

		protected DataReaderBase(ReaderBase reader, DataReaderColumnCollection columns)
		{
			this.reader = reader;
			this.columns = columns;
		}

		/// <summary>
		/// Lets the subclass fill in column names, or hand the columns to its reader, before the
		/// first record.
		/// </summary>
		/// <param name="names">One slot per column: the names given in Columns, null where none.</param>
		protected abstract void Initialize(string[] names);

		/// <summary>
		/// Determines whether the value of a column is DBNull.
		/// </summary>
		protected abstract bool IsDBNull(int i, string columnValue);

		protected void CheckDisposed()
		{
			if (disposed)
				throw new ObjectDisposedException(GetType().Name, "This data reader has been disposed.");
		}

		/// <summary>
		/// Builds the column names before the first record: one slot for each column, and a String
		/// column added for each slot of the reader past the columns given.
		/// </summary>
		private void InitializeNames()
		{
			CheckDisposed();
			if (names == null)
			{
				string[] result = new string[Math.Max(columns.Count, reader.columnsCount)];
				foreach (string name in columns.Names)
					result[columns.GetIndex(name)] = name;
				Initialize(result);
				for (int i = columns.Count; i < result.Length; i++)
					columns.Add(new DataReaderColumn("String"));
				names = result;
			}
		}

		#region IDataReader
		/// <summary>
		/// Reads the next record.
		/// </summary>
		public bool Read()
		{
			InitializeNames();
			return reader.ReadRecord();
		}

		/// <summary>
		/// Closes the data reader and the reader it wraps.
		/// </summary>
		public void Close()
		{
			if (!disposed)
			{
				reader.Dispose();
				disposed = true;
			}
		}

		/// <summary>
		/// Closes the data reader and the reader it wraps.
		/// </summary>
		public void Dispose()
		{
			Close();
		}

		public int Depth
		{
			get { return 0; }
		}

		public bool IsClosed
		{
			get { return disposed; }
		}

		public int RecordsAffected
		{
			get { return -1; }
		}

		public bool NextResult()
		{
			return false;
		}

		/// <summary>
		/// Gets a table with one row per column: ColumnName, ColumnOrdinal, ColumnSize, DataType
		/// and AllowDBNull.
		/// </summary>
		public DataTable GetSchemaTable()
		{
			DataTable schema = new DataTable("SchemaTable");
			schema.Columns.Add("ColumnName", typeof(string));
			schema.Columns.Add("ColumnOrdinal", typeof(int));
			schema.Columns.Add("ColumnSize", typeof(int));
			schema.Columns.Add("DataType", typeof(Type));
			schema.Columns.Add("AllowDBNull", typeof(bool));
			for (int i = 0; i < FieldCount; i++)
				schema.Rows.Add(GetName(i), i, -1, GetFieldType(i), true);
			return schema;
		}
		#endregion

		#region IDataRecord
		public int FieldCount
		{
			get { InitializeNames(); return names.Length; }
		}

		public object this[int i]
		{
			get { return GetValue(i); }
		}

		public object this[string name]
		{
			get { return GetValue(GetOrdinal(name)); }
		}

		public string GetName(int i)
		{
			InitializeNames();
			return names[i] ?? "";
		}

		/// <summary>
		/// Gets the index of the column with the name.
		/// </summary>
		/// <exception cref="IndexOutOfRangeException">No column has the name.</exception>
		public int GetOrdinal(string name)
		{
			InitializeNames();
			int index = Array.IndexOf(names, name);
			if (index < 0)
				throw new IndexOutOfRangeException("No column is named " + name + ".");
			return index;
		}

		public Type GetFieldType(int i)
		{
			InitializeNames();
			return columns[i].type;
		}

		public string GetDataTypeName(int i)
		{
			return GetFieldType(i).Name;
		}

		/// <summary>
		/// Gets the value of a column converted to the column's type, or DBNull.
		/// </summary>
		public object GetValue(int i)
		{
			string value = reader[i];
			if (IsDBNull(i, value))
				return DBNull.Value;
			return Convert.ChangeType(value, GetFieldType(i));
		}

		public int GetValues(object[] values)
		{
			int count = Math.Min(values.Length, FieldCount);
			for (int i = 0; i < count; i++)
				values[i] = GetValue(i);
			return count;
		}

		public bool IsDBNull(int i)
		{
			return IsDBNull(i, reader[i]);
		}

		public bool GetBoolean(int i) { return (bool)GetValue(i); }
		public byte GetByte(int i) { return (byte)GetValue(i); }
		public char GetChar(int i) { return (char)GetValue(i); }
		public DateTime GetDateTime(int i) { return (DateTime)GetValue(i); }
		public decimal GetDecimal(int i) { return (decimal)GetValue(i); }
		public double GetDouble(int i) { return (double)GetValue(i); }
		public float GetFloat(int i) { return (float)GetValue(i); }
		public Guid GetGuid(int i) { return (Guid)GetValue(i); }
		public short GetInt16(int i) { return (short)GetValue(i); }
		public int GetInt32(int i) { return (int)GetValue(i); }
		public long GetInt64(int i) { return (long)GetValue(i); }
		public string GetString(int i) { return (string)GetValue(i); }

		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
		{
			throw new NotSupportedException();
		}

		public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
		{
			throw new NotSupportedException();
		}

		public IDataReader GetData(int i)
		{
			throw new NotSupportedException();
		}
		#endregion

		/// <summary>
		/// A column of a data reader, with the System type its values are converted to.
		/// </summary>
		public class DataReaderColumn
		{
			internal Type type;

			/// <summary>
			/// Creates a column of the type named, with or without "System.": "String", "Int32",
			/// "Decimal", "DateTime" and the like.
			/// </summary>
			/// <exception cref="ArgumentException">The type name is unknown.</exception>
			public DataReaderColumn(string dataType)
			{
				type = Type.GetType(dataType.StartsWith("System.") ? dataType : "System." + dataType);
				if (type == null)
					throw new ArgumentException("Unknown data type " + dataType + ".", "dataType");
			}
		}

		/// <summary>
		/// The columns of a data reader.
		/// </summary>
		public class DataReaderColumnCollection : NamedColumnCollection
		{
			public new DataReaderColumn this[int columnIndex]
			{
				get { return base[columnIndex] as DataReaderColumn; }
				set { base[columnIndex] = value; }
			}

			public new DataReaderColumn this[string columnName]
			{
				get { return base[columnName] as DataReaderColumn; }
				set { base[columnName] = value; }
			}

			public void Add(DataReaderColumn column)
			{
				base.Add(column);
			}

			public void Add(DataReaderColumn column, string columnName)
			{
				base.Add(column, columnName);
			}
		}
	}
}
