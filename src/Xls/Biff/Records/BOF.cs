/*
 * Reads and writes the record that opens a BIFF substream. Parsing takes the format version from
 * the first two body bytes and the substream kind from the next two, both little-endian.
 */
using System;
using System.IO;

namespace DataStreamParser.Xls.Biff.Records
{
	class BOF : Record
	{
		public enum BiffVersion : ushort
		{
			Biff5OrBiff7 = 0x500,
			Biff8 = 0x600
		}

		public enum SubstreamType : ushort
		{
			WorkbookGlobals = 0x5,
			VBModule = 0x6,
			Worksheet = 0x10,
			Chart = 0x20,
			MacroSheet = 0x40,
			WorkspaceFile = 0x100
		}

		private BiffVersion biffVersion;
		private SubstreamType type;

		public SubstreamType Type
		{
			get
			{
				return type;
			}

			set
			{
				type = value;
			}
		}

		public BiffVersion Version => biffVersion;

		public BOF()
		{
		}

		public BOF(byte[] data, int offset, int size)
			: base(data, offset, size)
		{
			biffVersion = (BiffVersion)BitConverter.ToUInt16(data, offset);
			type = (SubstreamType)BitConverter.ToUInt16(data, offset + 2);
		}

		public void Save(BinaryWriter output)
		{
			// The header declares a 16-byte body, and the six fields below fill it exactly: four
			// ushorts, one uint and one int.
			Save(output, RecordType.BOF, 16);
			output.Write((ushort)BiffVersion.Biff8);
			output.Write((ushort)SubstreamType.WorkbookGlobals);
			output.Write((ushort)3412);
			output.Write((ushort)1996);
			output.Write((uint)(0x0080 | 0x0001));
			output.Write(0x00000000);
		}
	}
}
