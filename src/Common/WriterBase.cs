using System;
using System.IO;
using System.Text;

namespace DataStreamParser.Common
{
	/// <summary>
	/// Base of the record writers: holds the output and its state.
	/// </summary>
	public abstract class WriterBase : IDisposable
	{
		internal string fileName = null;
		internal Encoding encoding = null;
		internal TextWriter outputStream = null;
		internal bool initialized = false;
		internal bool disposed = false;

		/// <summary>
		/// Closes the writer and releases its resources.
		/// </summary>
		public void Close()
		{
			Dispose();
		}

		/// <summary>
		/// Releases the resources of the writer.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected abstract void Dispose(bool disposing);

		/// <summary>
		/// Opens fileName for writing with the encoding, creating or overwriting the file.
		/// </summary>
		protected void Init()
		{
			outputStream = new StreamWriter(fileName, false, encoding);
			initialized = true;
		}

		protected void CheckDisposed()
		{
			if (disposed)
				throw new ObjectDisposedException(GetType().Name, "This writer has been disposed.");
		}
	}
}
