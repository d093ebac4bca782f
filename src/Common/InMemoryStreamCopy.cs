using System.IO;

namespace DataStreamParser.Common
{
	/// <summary>
	/// A seekable in-memory copy of a stream's data, positioned at its start.
	/// </summary>
	internal class InMemoryStreamCopy : MemoryStream
	{
		public InMemoryStreamCopy(Stream data)
		{
			data.CopyTo(this);
			Position = 0;
		}
	}
}
