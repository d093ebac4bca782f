using System;

namespace DataStreamParser.Common
{
	/// <summary>
	/// Base of the record readers: holds the values of the current record and the count of the
	/// records read so far.
	/// </summary>
	public abstract class ReaderBase : IDisposable
	{
		internal string[] values = new string[10];
		internal ulong currentRecord = 0;
		internal int columnsCount = 0;
		internal bool disposed = false;

		/// <summary>
		/// Gets the count of the records read so far.
		/// </summary>
		public ulong CurrentRecord
		{
			get { return currentRecord; }
		}

		/// <summary>
		/// Gets the value of a column of the current record, or "" for an index out of range.
		/// </summary>
		public string this[int columnIndex]
		{
			get
			{
				CheckDisposed();
				return columnIndex > -1 && columnIndex < columnsCount ? values[columnIndex] : "";
			}
		}

		/// <summary>
		/// Gets a copy of the values of the current record.
		/// </summary>
		public string[] Values
		{
			get
			{
				CheckDisposed();
				string[] result = new string[columnsCount];
				Array.Copy(values, result, columnsCount);
				return result;
			}
		}

		/// <summary>
		/// Reads the next record.
		/// </summary>
		/// <returns><c>true</c> if a record was read; <c>false</c> at the end of the data.</returns>
		public abstract bool ReadRecord();

		/// <summary>
		/// Closes the reader and releases its resources.
		/// </summary>
		public void Close()
		{
			Dispose();
		}

		/// <summary>
		/// Releases the resources of the reader.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected abstract void Dispose(bool disposing);

		protected void CheckDisposed()
		{
			if (disposed)
				throw new ObjectDisposedException(GetType().Name, "This reader has been disposed.");
		}
	}
}
