/*
 * Parses a number format record and decides from substrings of its lowercased format string
 * whether cells using it hold dates, times or both.
 */
using System;
using System.Text;
using System.Globalization;

namespace DataStreamParser.Xls.Biff.Records
{
	class Format : Record
	{
		public int FormatIndex;
		public bool IsDate = false;
		public bool IsTime = false;

		public Format(byte[] data, int offset, int size, WorkbookGlobals globals)
			: base(data, offset, size)
		{
			FormatIndex = BitConverter.ToUInt16(data, offset);
			offset += 2;

			string format;
			if (globals.Version == WorkbookGlobals.BiffVersion.Biff8)
			{
				// Biff8 stores a 16-bit character count followed by a flagged Unicode string.
				// Older versions store a one-byte length followed by code-page bytes.
				int length = BitConverter.ToInt16(data, offset);

				UnicodeString formatString = new UnicodeString(data, offset + 2, length, globals);
				format = formatString.Value;
			}
			else
			{
				int length = data[offset];
				format = globals.Encoding.GetString(data, offset + 1, length);
			}


			//need to remove this, otherwise it gets considered a date, which it isn't
			format = format.Replace("AM/PM", "").ToLower(CultureInfo.InvariantCulture);

			//seconds or minutes next to a colon mark a time format
			if ((format.IndexOf("ss") > -1 || format.IndexOf("mm:") > -1) || (format.IndexOf(":mm") > -1))
			{
				IsTime = true;
			}

			// For example, "dd/mm/yyyy" contains "/m" and "yy", so only IsDate is set. "h:mm"
			// matches only ":mm", so only IsTime is set.
			if ((format.IndexOf("-mm") > -1 || format.IndexOf("mm-") > -1 || format.IndexOf("mmm") > -1 || format.IndexOf("m/") > -1 || format.IndexOf("/m") > -1 || format.IndexOf("yy") > -1))
			{
				IsDate = true;
			}
		}

	}
}
