/*
 * Reads a text cell: a 16-bit character count at offset+6, then the text from offset+8, decoded
 * through UnicodeString for BIFF8 and through the workbook's Encoding otherwise, after which each
 * line feed becomes a carriage return plus line feed.
 */
using System;


namespace DataStreamParser.Xls.Biff.Cells
{
	/// <summary>
	/// Summary description for Label.
	/// </summary>
	internal class Label : FormattedCell
	{
		/// <summary>
		/// 
		/// </summary>
		public string Value;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="data"></param>
		/// <param name="offset"></param>
		/// <param name="size"></param>
		public Label( byte[] data, int offset, int size, WorkbookGlobals globals ) : base( data, offset, size )
		{
			int cch = BitConverter.ToInt16( data, offset + 6 );
            
			if( globals.Version == WorkbookGlobals.BiffVersion.Biff8 )
			{
				UnicodeString us = new UnicodeString( data, offset + 8, cch, globals );
				Value = us.Value;
			}
			else
			{
				Value = globals.Encoding.GetString( data, offset + 8, cch );
			}

			if( Value.IndexOf( '\n' ) > -1 )
			{
				Value = Value.Replace( "\n", "\r\n" );
			}
		}
	}
}
