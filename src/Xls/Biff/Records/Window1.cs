/*
 * Writes a fixed window settings record: the base Save header with length 18, then nine unsigned
 * 16-bit constants, 9 × 2 = 18 bytes, matching that length.
 */
using System;
using System.IO;

namespace DataStreamParser.Xls.Biff.Records
{
	/// <summary>
	/// Summary description for Window1.
	/// </summary>
	internal class Window1 : Record
	{
		/// <summary>
		/// 
		/// </summary>
		[Flags]
		private enum DisplayOption : ushort
		{
			Hidden      = 0x0001,
			Iconic      = 0x0002,
			HorizScroll = 0x0008,
			VertScroll  = 0x0010,
			DispTabs    = 0x0020
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="output"></param>
		public void Save( BinaryWriter output )
		{
			// The length passed here must stay equal to the bytes written below, so adding or
			// removing a value means changing 18.
			Save( output, RecordType.Window1, 18 );
			output.Write( ( ushort ) 120 );
			output.Write( ( ushort ) 120 );
			output.Write( ( ushort ) 15135 );
			output.Write( ( ushort ) 9300 );
			output.Write( ( ushort ) 56 );
			output.Write( ( ushort ) 0 );
			output.Write( ( ushort ) 0 );
			output.Write( ( ushort ) 1 );
			output.Write( ( ushort ) 600 );
		}
	}
}
