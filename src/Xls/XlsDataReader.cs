/*
 * Builds an XlsReader from a file path or an open stream and hands it to the SpreadsheetDataReader
 * base, adding no other behaviour.
 */
using System.IO;
using DataStreamParser.Common;
using DataStreamParser.Xls.Biff;

namespace DataStreamParser.Xls
{
    public sealed class XlsDataReader : SpreadsheetDataReader
    {
        public XlsDataReader(string fileName)
            : base(new XlsReader(fileName))
        {
        }

        public XlsDataReader(Stream inputStream)
            : base(new XlsReader(inputStream))
        {
            
        }
    }
}
