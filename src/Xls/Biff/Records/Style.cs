using System.IO;

namespace DataStreamParser.Xls.Biff.Records
{
	/// <summary>
	/// Summary description for Style.
	/// </summary>
	internal class Style : Record
	{
		/// <summary>
		/// 
		/// </summary>
		/// <param name="output"></param>
		public void Save( BinaryWriter output )
		{
			// Writes the Style header with a size of 0 and no body after it.
			Save( output, RecordType.Style, 0 );
		}
	}
}
