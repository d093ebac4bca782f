using System;


namespace DataStreamParser.Xls.Biff.Cells
{
	/// <summary>
	/// Summary description for LabelSST.
	/// </summary>
	internal class LabelSST : FormattedCell
	{
		public int SSTIndex;

		/// <summary>
		/// 
		/// </summary>
		/// <param name="data"></param>
		/// <param name="offset"></param>
		/// <param name="size"></param>
		public LabelSST( byte[] data, int offset, int size ) : base( data, offset, size )
		{
			// An unsigned index above int.MaxValue wraps to a negative int.
			SSTIndex = (int)BitConverter.ToUInt32( data, offset + 6 );
		}
	}
}
