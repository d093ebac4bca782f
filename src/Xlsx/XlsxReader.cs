using System.IO;
using DataStreamParser.Common;
using DataStreamParser.Xlsx.OOXml.Read;

namespace DataStreamParser.Xlsx
{
	/// <summary>
	/// Reads the sheets of an Excel 2007+ workbook (.xlsx).
	/// </summary>
	public sealed class XlsxReader : SpreadsheetReader
	{
		/// <summary>
		/// Opens the .xlsx file and reads its first sheet.
		/// </summary>
		public XlsxReader(string fileName)
			: base(fileName)
		{
			using (var dataStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, StaticSettings.MaxFileBufferSize))
			{
				wkBook = new Workbook(dataStream);
				Reset();
			}
		}

		/// <summary>
		/// Reads an .xlsx workbook from the stream, starting at its first sheet.
		/// </summary>
		public XlsxReader(Stream inputStream)
			: base(inputStream)
		{
			wkBook = new Workbook(inputStream);
			Reset();
		}
	}
}
