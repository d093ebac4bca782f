/*
 * Adds the unsigned 16-bit XF index at bytes 4–5, right after row and column.
 */
using System;

namespace DataStreamParser.Xls.Biff
{
    internal class FormattedCell : Cell
    {
        public ushort XFIndex;

        public FormattedCell(byte[] data, int offset, int size)
            : base(data, offset, size)
        {
            XFIndex = BitConverter.ToUInt16(data, offset + 4);
        }
    }
}
