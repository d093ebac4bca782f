using System.IO;
using DataStreamParser.Common;

namespace DataStreamParser.Xlsx
{
	/// <summary>
	/// An IDataReader over a sheet of an Excel 2007+ workbook (.xlsx).
	/// </summary>
	public sealed class XlsxDataReader : SpreadsheetDataReader
	{
		/// <summary>
		/// Opens the .xlsx file.
		/// </summary>
		public XlsxDataReader(string fileName)
			: base(new XlsxReader(fileName))
		{
		}

		/// <summary>
		/// Reads an .xlsx workbook from the stream.
		/// </summary>
		public XlsxDataReader(Stream inputStream)
			: base(new XlsxReader(inputStream))
		{
		}
	}
}
