/*
 * Describes one sheet listed in the workbook globals: where its substream starts, its visibility,
 * its kind and its name. In Biff8 the name is read as a flagged Unicode string; in older versions
 * it is bytes in the workbook's code page.
 */
using System;
using System.Text;
using System.IO;

namespace DataStreamParser.Xls.Biff.Records
{
	class BoundSheet : Record
	{
		public enum VisibilitySetting : byte
		{
			Visible,
			Hidden,
			VeryHidden
		}

		public enum SheetType : byte
		{
			Worksheet,
			Chart = 0x2,
			VBModule = 0x6
		}

		private int streamPos;
		private SheetType type;
		private VisibilitySetting visibility;
		private string name;

		public int StreamPos => streamPos;
		public SheetType Type => type;
		public VisibilitySetting Visibility => visibility;
		public string Name => name;

		public BoundSheet(byte[] data, int offset, int size, WorkbookGlobals globals)
			: base(data, offset, size)
		{
			// Offset of the sheet's BOF record within the workbook stream; Workbook starts parsing
			// the sheet there.
			streamPos = BitConverter.ToInt32(data, offset);
			visibility = (VisibilitySetting)data[offset + 4];
			type = (SheetType)data[offset + 5];
			// The length is a single byte counting characters, so a name has at most 255 of them.
			int nameLength = data[offset + 6];

			if (globals.Version == WorkbookGlobals.BiffVersion.Biff8)
			{
				UnicodeString uString = new UnicodeString(data, offset + 7, nameLength, globals);
				name = uString.Value;
			}
			else
			{
				name = globals.Encoding.GetString(data, offset + 7, nameLength);
			}
		}

		public BoundSheet(string name)
		{
			this.name = name;
		}

		public void Save(BinaryWriter output)
		{
			Save(output, RecordType.BoundSheet, 0);
		}
	}
}
