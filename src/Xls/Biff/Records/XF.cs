using System;
using System.IO;

namespace DataStreamParser.Xls.Biff.Records
{
	/// <summary>
	/// Summary description for XF.
	/// </summary>
	internal class XF : Record
	{
		/// <summary>
		/// 
		/// </summary>
		public UInt16 FormatIndex;

		/// <summary>
		/// default constructor
		/// </summary>
		public XF()
		{
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="data"></param>
		/// <param name="offset"></param>
		/// <param name="size"></param>
		public XF( byte[] data, int offset, int size ) : base( data, offset, size )
		{
			// Format index is the 16-bit value at bytes 2 to 3.
			FormatIndex = BitConverter.ToUInt16( data, offset + 2 );
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="output"></param>
		public void Save( BinaryWriter output )
		{
			// Writes only a header with size 0.
			Save( output, RecordType.XF, 0 );
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="output"></param>
		public static void SaveDefaults( BinaryWriter output )
		{
			// Writes a single XF built by the default constructor, so FormatIndex is 0.
			XF xf = new XF();
			xf.Save( output );
		}
	}
}
