/*
 * Defines font attribute codes and writes one fixed default font record. SaveDefaults emits four
 * identical copies, which WorkbookGlobals.Save places after the window record.
 */
using System;
using System.IO;

namespace DataStreamParser.Xls.Biff.Records
{
	class Font : Record
	{
		[Flags]
		public enum Option : ushort
		{
			Bold = 0x1,
			Italic = 0x2,
			Underline = 0x4,
			Strikethrough = 0x8
		}

		public enum Underline : byte
		{
			None,
			Single,
			Double,
			SingleAcct = 0x21,
			DoubleAcct = 0x22
		}

		public enum Escapement : ushort
		{
			None,
			Superscript,
			Subscript
		}

		public enum Family : byte
		{
			None,
			Roman,
			Swiss,
			Modern,
			Script,
			Decorative
		}

		public enum CharSet : byte
		{
			Latin,
			SystemDefault = 0x1,
			Symbol = 0x2,
			AppleRoman = 0x4D,
			Japanese = 0x80,
			KoreanHangul = 0x81,
			KoreanJohab = 0x82,
			ChineseSimp = 0x86,
			ChineseTrad = 0x88,
			Greek = 0xA1,
			Turkish = 0xA2,
			Vietnamese = 0xA3,
			Hebrew = 0xB1,
			Arabic = 0xB2,
			Baltic = 0xBA,
			Cyrillic = 0xCC,
			Thai = 0xDE,
			LatinII = 0xEE,
			OEMLatin = 0xFF
		}

		public void Save(BinaryWriter output)
		{
			// The size 26 is 14 bytes of fixed fields plus the name. The name takes a length byte,
			// a flag byte and 10 bytes for the five UTF-16 characters of "Arial".
			Save(output, RecordType.Font, 26);
			output.Write((ushort)200);
			output.Write((ushort)0);
			output.Write((ushort)0x7FFF);
			output.Write((ushort)400);
			output.Write((ushort)0); // sub sup
			output.Write((byte)0); // underline
			output.Write((byte)0); // fam
			output.Write((byte)0); // charset
			output.Write((byte)0);
			new UnicodeString("Arial").Save(output);
		}

		public static void SaveDefaults(BinaryWriter output)
		{
			for (int i = 0; i < 4; i++)
			{
				new Font().Save(output);
			}
		}

	}
}
