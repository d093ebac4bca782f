using System;


namespace DataStreamParser.Xls.Biff.Cells
{
	/// <summary>
	/// Summary description for BoolErr.
	/// </summary>
	internal class BoolErr : FormattedCell
	{
		/// <summary>
		/// 
		/// </summary>
		private enum Type : byte
		{
			Boolean	= 0x00,
			Error	= 0x01
		}
		public string Value;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="data"></param>
		/// <param name="offset"></param>
		/// <param name="size"></param>
		public BoolErr( byte[] data, int offset, int size ) : base( data, offset, size )
		{
			// Byte 6 holds the value and byte 7 the type flag; any type byte other than 0 is
			// treated as an error code.
			if( data[offset + 7] == (byte)Type.Boolean )
			{
				// Only exactly 1 reads as True; every other byte, including 2, gives False.
				if( data[offset + 6] == 1 )
				{
					Value = Boolean.TrueString;
				}
				else
				{
					Value = Boolean.FalseString;
				}
			}
			else // Error
			{
				Value = ErrorCode.Lookup( data[offset + 6] );
			}
		}
	}
}
