/*
 * Reads a BIFF string body: a flag byte, an optional rich text run count, an optional extension
 * size, then the characters as UTF-16 or single bytes. Size counts every byte consumed, including
 * skipped run and extension data. Save writes a length byte, the flag byte and UTF-16 text.
 */
using System;
using System.IO;
using System.Text;

namespace DataStreamParser.Xls.Biff
{
	internal class UnicodeString
	{
		public string Value;
		public int Size;

		/// <summary>
		/// Single-byte characters are decoded through this fixed code page rather than through the
		/// workbook's encoding.
		/// </summary>
		private static readonly Encoding ANSIHandler = Encoding.GetEncoding(28591);

		public UnicodeString(byte[] data, int offset, int length, WorkbookGlobals globals)
		{
			int originalOffset = offset;

			Option options = (Option)data[offset];
			offset++;

			int cRun = 0;

			if ((options & Option.RichText) == Option.RichText)
			{
				cRun = BitConverter.ToUInt16(data, offset);
				offset += 2;
			}

			int extRst = 0;

			if ((options & Option.ExtendedFormat) == Option.ExtendedFormat)
			{
				extRst = BitConverter.ToInt32(data, offset);
				offset += 4;
			}

			if ((options & Option.HighByte) == Option.HighByte)
			{
				this.Value = Encoding.Unicode.GetString(data, offset, length * 2);
				offset += length * 2;
			}
			else
			{
				this.Value = ANSIHandler.GetString(data, offset, length);
				offset += length;
			}

			if (globals.Version == WorkbookGlobals.BiffVersion.Biff8)
			{
				// Each formatting run takes 4 bytes in Biff8 and 2 otherwise; for example, 3 runs
				// skip 12 bytes in Biff8.
				offset += cRun * 4;
			}
			else
			{
				offset += cRun * 2;
			}

			offset += extRst;
			this.Size = offset - originalOffset;
		}

		public UnicodeString(string value)
		{
			this.Value = value;
		}

		public void Save(BinaryWriter output)
		{
			output.Write((byte)Value.Length);
			output.Write((byte)Option.HighByte);
			output.Write(Encoding.Unicode.GetBytes(Value));
		}

		[Flags]
		private enum Option : byte
		{
			None = 0,
			HighByte = 1,
			ExtendedFormat = 4,
			RichText = 8,
		}
	}
}
