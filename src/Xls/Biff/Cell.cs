/*
 * Reads a BIFF cell record's row and column from its first four bytes as unsigned 16-bit values.
 */
using System;

namespace DataStreamParser.Xls.Biff
{
    internal class Cell : Record
    {
        public int Row;
        public int Column;

        public Cell(byte[] data, int offset, int size)
            : base(data, offset, size)
        {
            Row = BitConverter.ToUInt16(data, offset);
            Column = BitConverter.ToUInt16(data, offset + 2);
        }
    }
}
