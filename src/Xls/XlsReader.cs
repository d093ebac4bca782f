/*
 * Builds a Workbook from a file path or a caller's stream and then calls Reset, after first
 * passing the same source to the SpreadsheetReader base.
 */
using System.IO;
using DataStreamParser.Common;
using DataStreamParser.Xls.Biff;

namespace DataStreamParser.Xls
{
    public sealed class XlsReader : SpreadsheetReader
    {
        public XlsReader(string fileName)
            : base(fileName)
        {
            // This file stream is disposed as soon as the Workbook is built and Reset has run.
            using (var dataStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, StaticSettings.MaxFileBufferSize))
            {
                wkBook = new Workbook(dataStream);
                Reset();
            }
        }

        public XlsReader(Stream inputStream)
            : base(inputStream)
        {
            wkBook = new Workbook(inputStream);
            Reset();
        }

    }
}
