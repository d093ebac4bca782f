/*
 * Expands a record of consecutive RK numbers in one row into formatted strings, entry i belonging
 * to column Column + i, up to the last column stored in the record's final two bytes. Each entry
 * is six bytes, a 16-bit format index then a packed RK value, decoded as in RK but formatted with
 * its own index.
 */
using System;
using System.Collections.Generic;


namespace DataStreamParser.Xls.Biff.Cells
{
	/// <summary>
	/// Summary description for MulRK.
	/// </summary>
	internal class MulRK : Cell
	{
		/// <summary>
		/// 
		/// </summary>
		[Flags]
		private enum RKType : byte
		{
			Multiplied	= 0x01,
			Integer		= 0x02
		}
		public int Count
		{
			get
			{
				return cellValues.Count;
			}
		}
		public string this[int i]
		{
			get
			{
				return cellValues[i];
			}
		}
		private List<string> cellValues = new System.Collections.Generic.List<string>();

		/// <summary>
		/// 
		/// </summary>
		/// <param name="data"></param>
		/// <param name="offset"></param>
		/// <param name="size"></param>
		public MulRK( byte[] data, int offset, int size, WorkbookGlobals globals ) : base( data, offset, size )
		{
			int cell_tail = offset + size;
			offset += 4;
                    
			// The column range is inclusive: Column 2 and last 4 give three entries, 18 bytes.
			for( int j = Column, last = BitConverter.ToInt16( data, cell_tail - 2 ); j <= last; j ++ )
			{
				UInt16 format = BitConverter.ToUInt16( data, offset );
				UInt32 rk = BitConverter.ToUInt32( data, offset + 2 );

				RKType type = (RKType) ( rk & 0x03 );
				if( ( type & RKType.Integer ) == RKType.Integer )
				{
					double d = (int) ( rk & 0xFFFFFFFC ) >> 2;
					if( ( type & RKType.Multiplied ) == RKType.Multiplied )
					{
						d = d / 100;
					}
					cellValues.Add(Formatter.Format(d.ToString(), format, globals));
				}
				else
				{
					// The 30 value bits become the high half of a double with a zeroed low half,
					// so rk 0x3FF00000 yields 1.0.
					double d = BitConverter.Int64BitsToDouble( ( (long) ( rk & 0xFFFFFFFC ) << 32 ) );
					if( ( type & RKType.Multiplied ) == RKType.Multiplied )
					{
						d = d / 100;
					}
					cellValues.Add(Formatter.Format(d.ToString(), format, globals));
				}
                        
				offset += 6;
			}
		}
	}
}
