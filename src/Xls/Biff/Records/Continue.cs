/*
 * Wraps a continuation record whose body extends the record before it, as with SST.
 */
namespace DataStreamParser.Xls.Biff.Records
{
	class Continue : Record
	{
		public Continue(byte[] data, int offset, int size)
			: base(data, offset, size)
		{

		}
	}
}
