namespace DataStreamParser.Xls.Biff.Records
{
	/// <summary>
	/// Summary description for Use1904.
	/// </summary>
	internal class Use1904 : Record
	{
		private bool use1904;

		/// <summary>
		/// 
		/// </summary>
		public bool Value
		{
			get
			{
				return use1904;
			}
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="data"></param>
		/// <param name="offset"></param>
		/// <param name="size"></param>
		public Use1904( byte[] data, int offset, int size ) : base( data, offset, size )
		{
			// Only a byte of exactly 1 selects the 1904 date system; any other value gives false.
			if( data[offset] == 1 )
			{
				use1904 = true;
			}
			else
			{
				use1904 = false;
			}
		}
	}
}
