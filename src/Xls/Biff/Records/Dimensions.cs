/*
 * Reads a sheet's used range as half-open bounds: first used and first unused row and column.
 * Worksheet uses the unused values directly as grid sizes; for example, a sheet used up to C5
 * gives 5 rows and 3 columns.
 */
using System;

namespace DataStreamParser.Xls.Biff.Records
{
	class Dimensions : Record
	{
		private int firstUsedColumn;
		private int firstUnusedColumn;
		private int firstUsedRow;
		private int firstUnusedRow;

		public int FirstUsedRow => firstUsedRow;
		public int FirstUnusedRow => firstUnusedRow;
		public int FirstUsedColumn => firstUsedColumn;
		public int FirstUnusedColumn => firstUnusedColumn;

		public Dimensions(byte[] data, int offset, int size, WorkbookGlobals globals)
			: base(data, offset, size)
		{
			// Biff8 stores the rows as 32-bit values and the columns as 16-bit values, 12 bytes in
			// all. Older versions use 16 bits for all four, 8 bytes in all.
			if (globals.Version == WorkbookGlobals.BiffVersion.Biff8)
			{
				this.firstUsedRow = (int)BitConverter.ToUInt32(data, offset);
				this.firstUnusedRow = (int)BitConverter.ToUInt32(data, offset + 4);
				this.firstUsedColumn = BitConverter.ToUInt16(data, offset + 8);
				this.firstUnusedColumn = BitConverter.ToUInt16(data, offset + 10);
			}
			else
			{
				this.firstUsedRow = BitConverter.ToUInt16(data, offset);
				this.firstUnusedRow = BitConverter.ToUInt16(data, offset + 2);
				this.firstUsedColumn = BitConverter.ToUInt16(data, offset + 4);
				this.firstUnusedColumn = BitConverter.ToUInt16(data, offset + 6);
			}
		}
	}
}
