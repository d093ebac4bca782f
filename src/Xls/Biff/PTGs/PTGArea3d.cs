/*
 * Reads a 3D area reference token's fields starting at offset, choosing the layout by the
 * workbook's BIFF version.
 */
using System;

using DataStreamParser.Xls.Biff.Cells;

namespace DataStreamParser.Xls.Biff.PTGs
{
	/// <summary>
	/// Summary description for PTGArea3d.
	/// </summary>
	internal class PTGArea3d : PTG
	{
		/// <summary>
		/// 
		/// </summary>
		/// <param name="data"></param>
		/// <param name="offset"></param>
		public PTGArea3d( byte[] data, int offset, WorkbookGlobals globals )
		{
			// In BIFF8, ixti comes first and the four 16-bit bounds, first and last row then first
			// and last column, follow at offsets 2 through 8.
			if( globals.Version == WorkbookGlobals.BiffVersion.Biff8 )
			{
				UInt16 ixti = BitConverter.ToUInt16( data, offset );
				UInt16 rwFirst = BitConverter.ToUInt16( data, offset + 2 );
				UInt16 rwLast = BitConverter.ToUInt16( data, offset + 4 );
				UInt16 colFirst = BitConverter.ToUInt16( data, offset + 6 );
				UInt16 colLast = BitConverter.ToUInt16( data, offset + 8 );
			}
			else
			{
				// Other versions read the same five fields at the same offsets plus chTab at
				// offset+10 and cchName at offset+12, so the token must span at least 14 bytes.
				UInt16 ixti = BitConverter.ToUInt16( data, offset );
				UInt16 chTab = BitConverter.ToUInt16( data, offset + 10 );
				UInt16 cchName = BitConverter.ToUInt16( data, offset + 12 );
				UInt16 rwFirst = BitConverter.ToUInt16( data, offset + 2 );
				UInt16 rwLast = BitConverter.ToUInt16( data, offset + 4 );
				UInt16 colFirst = BitConverter.ToUInt16( data, offset + 6 );
				UInt16 colLast = BitConverter.ToUInt16( data, offset + 8 );
			}
		}
	}
}
