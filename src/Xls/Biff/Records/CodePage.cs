/*
 * Turns the record's two-byte code page number into an Encoding, registering the code pages
 * provider first so legacy Windows code pages can be resolved.
 */
using System;
using System.Text;

namespace DataStreamParser.Xls.Biff.Records
{
	internal class CodePage : Record
	{
		private Encoding encoding;

		public Encoding Encoding => encoding;

		public CodePage(byte[] data, int offset, int size)
			: base(data, offset, size)
		{
			Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
			encoding = Encoding.GetEncoding(BitConverter.ToUInt16(data, offset));
		}
	}
}
