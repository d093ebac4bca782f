/*
 * Decodes a formula cell's cached result into a ValueType tag and a display string. The tag byte
 * at offset+6 counts only when bytes 12 and 13 both hold 0xFF; otherwise the eight bytes from
 * offset+6 are taken as a double and formatted with the cell's XFIndex.
 */
using System;


namespace DataStreamParser.Xls.Biff.Cells
{
	/// <summary>
	/// Summary description for Formula.
	/// </summary>
	internal class Formula : FormattedCell
	{
		/// <summary>
		/// 
		/// </summary>
		public enum ValueType : byte
		{
			String	= 0x00,
			Boolean	= 0x01,
			Error	= 0x02,
			Empty	= 0x03,
			Numeric	= 0x04
		}
		public string		Value;
		public ValueType	Type;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="data"></param>
		/// <param name="offset"></param>
		/// <param name="size"></param>
		public Formula( byte[] data, int offset, int size, WorkbookGlobals globals ) : base( data, offset, size )
		{
			if( data[offset + 6] == (byte) ValueType.String && data[offset + 12] == 0xFF && data[offset + 13] == 0xFF )
			{
				// Value stays null on this branch, since no text is read from this record.
				Type = ValueType.String;
			}
			else if( data[offset + 6] == (byte) ValueType.Boolean  && data[offset + 12] == 0xFF && data[offset + 13] == 0xFF )
			{
				Type = ValueType.Boolean;
				// Boolean and error results keep their payload byte at offset+8; for booleans only
				// the value 1 means true.
				if( data[offset + 8] == 1 )
				{
					Value = Boolean.TrueString;
				}
				else
				{
					Value = Boolean.FalseString;
				}
			}
			else if( data[offset + 6] == (byte) ValueType.Error  && data[offset + 12] == 0xFF && data[offset + 13] == 0xFF )
			{
				Type = ValueType.Error;
				Value = ErrorCode.Lookup( data[offset + 8] );
			}
			else if( data[offset + 6] == (byte) ValueType.Empty && data[offset + 12] == 0xFF && data[offset + 13] == 0xFF )
			{
				Type = ValueType.Empty;
				Value = "";
			}
			else
			{
				Type = ValueType.Numeric;

				//Decoding the IEEE double
				Value = BitConverter.ToDouble( data, offset + 6).ToString();
				Value = Formatter.Format( Value, XFIndex, globals );
			}
		}
	}
}
