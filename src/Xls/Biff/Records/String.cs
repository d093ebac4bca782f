using System;

namespace DataStreamParser.Xls.Biff.Records
{
	/// <summary>
	/// Summary description for String.
	/// </summary>
	internal class String : Record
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
		/// <param name="globals"></param>
		public String( byte[] data, int offset, int size, WorkbookGlobals globals ) : base( data, offset, size )
		{
			if( globals.Version == WorkbookGlobals.BiffVersion.Biff8 )
			{
				// Signed 16-bit character count sits at the start of the body, with text following
				// at offset 2.
				int cch = BitConverter.ToInt16( data, offset );
				UnicodeString us = new UnicodeString( data, offset + 2, cch, globals );
				Value = us.Value;
			}
			else
			{
				int cch = BitConverter.ToInt16( data, offset );
				Value = globals.Encoding.GetString( data, offset + 2, cch );
			}

			// Skips the Replace when there is no line feed.
			if( Value.IndexOf( '\n' ) > -1 )
			{
				Value = Value.Replace( "\n", "\r\n" );
			}
		}
	}
}
