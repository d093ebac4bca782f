/*
 * Turns the packed 32-bit number at offset+6 into formatted text: the low two bits are flags, and
 * the upper 30 bits hold either a signed integer or the top of a double.
 */
using System;


namespace DataStreamParser.Xls.Biff.Cells
{
	/// <summary>
	/// 
	/// </summary>
	internal class RK : FormattedCell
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
		public string Value;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="data"></param>
		/// <param name="offset"></param>
		/// <param name="size"></param>
		public RK( byte[] data, int offset, int size, WorkbookGlobals globals ) : base( data, offset, size )
		{
			UInt32 rk = BitConverter.ToUInt32( data, offset + 6 );

			RKType type = (RKType) ( rk & 0x03 );
			if( ( type & RKType.Integer ) == RKType.Integer )
			{
				// Casting to int before the shift keeps the sign; rk 0x00000193 has both flags,
				// gives 400 >> 2 = 100, then 100 / 100 = 1.
				double d = (int) ( rk & 0xFFFFFFFC ) >> 2;
				if( ( type & RKType.Multiplied ) == RKType.Multiplied )
				{
					d = d / 100;
				}
				Value = d.ToString();
				Value = Formatter.Format( Value, XFIndex, globals );
			}
			else
			{
				double d = BitConverter.Int64BitsToDouble( ( (long) ( rk & 0xFFFFFFFC ) << 32 ) );
				if( ( type & RKType.Multiplied ) == RKType.Multiplied )
				{
					d = d / 100;
				}
				Value = d.ToString();
				Value = Formatter.Format( Value, XFIndex, globals );
			}
		}
	}
}
