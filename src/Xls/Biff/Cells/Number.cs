using System;


namespace DataStreamParser.Xls.Biff.Cells
{
	/// <summary>
	/// Summary description for Number.
	/// </summary>
	internal class Number : FormattedCell
	{
		public string Value;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="data"></param>
		/// <param name="offset"></param>
		/// <param name="size"></param>
		public Number( byte[] data, int offset, int size, WorkbookGlobals globals ) : base( data, offset, size )
		{
			// The 8-byte IEEE double starts at byte 6; ToString is culture dependent before
			// formatting.
			Value = BitConverter.ToDouble(data, offset + 6).ToString();
			Value = Formatter.Format( Value, XFIndex, globals );
		}
	}
}
