/*
 * Parses a defined-name record: a fixed 14-byte header, then the name text, then, when the next
 * byte is 0x3B, a 3D area token.
 */
using System;
using System.Text;

namespace DataStreamParser.Xls.Biff.Records
{
	/// <summary>
	/// Summary description for Name.
	/// </summary>
	internal class Name : Record
	{
		/// <summary>
		/// 
		/// </summary>
		[Flags]
		private enum NameOption : ushort
		{
			Hidden		= 0x0001,
			Func		= 0x0002,
			VBasic		= 0x0004,
			Macro		= 0x0008,
			Complex		= 0x0010,
			Binary		= 0x1000
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="data"></param>
		/// <param name="offset"></param>
		/// <param name="size"></param>
		public Name( byte[] data, int offset, int size, WorkbookGlobals globals ) : base( data, offset, size )
		{
			UInt16 grbit = BitConverter.ToUInt16( data, offset );
			// The name length is one byte at offset+3, while cce and ixals are 16-bit values at
			// offset+4 and offset+8.
			int cch		 = data[offset + 3];
			UInt16 cce	 = BitConverter.ToUInt16( data, offset + 4 );
			int ixals	 = BitConverter.ToUInt16( data, offset + 8 );
			// A nonzero ixals is made zero-based, so 1 becomes 0; 0 stays 0.
			if( ixals != 0 ) ixals--;

			offset += 14;
			if( globals.Version == WorkbookGlobals.BiffVersion.Biff8 )
			{
				UnicodeString ustr = new UnicodeString( data, offset, cch, globals );
				string name = ustr.Value;
				// Advancing by ustr.Size rather than cch is what places offset on the byte tested
				// below.
				offset += ustr.Size;
			}
			else
			{
				string name = Encoding.ASCII.GetString( data, offset, cch );
				offset += cch;
			}
			if( data[offset] == 0x3B )
			{
				PTGs.PTGArea3d range = new PTGs.PTGArea3d( data, offset+1, globals );
			}
		}
	}
}
