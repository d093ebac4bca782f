/*
 * Writes the empty-bodied record that closes a BIFF substream.
 */
using System.IO;

namespace DataStreamParser.Xls.Biff.Records
{
	class EOF : Record
	{
		public void Save(BinaryWriter output)
		{
			Save(output, RecordType.EOF, 0);
		}
	}
}
