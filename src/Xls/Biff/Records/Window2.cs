using System.IO;

namespace DataStreamParser.Xls.Biff.Records
{
	/// <summary>
	/// Summary description for Window2.
	/// </summary>
	internal class Window2 : Record
	{
		/// <summary>
		/// 
		/// </summary>
		/// <param name="output"></param>
		public void Save( BinaryWriter output )
		{
			// Header only, with size 0 and no body.
			Save( output, RecordType.Window2, 0 );
		}
	}
}
