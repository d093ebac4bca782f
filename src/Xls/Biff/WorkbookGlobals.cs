/*
 * Holds the workbook-wide state that sheet parsing needs: BIFF version, text encoding, shared
 * strings, date base, cell formats, number formats and the sheet list. Parsing walks records from
 * the stream start until EOF. Each record is a 2-byte type and a 2-byte size followed by its body,
 * and Size ends as the total bytes read. Save writes a fixed minimal globals substream with one
 * BoundSheet per sheet.
 */
using System;
using System.IO;
using System.Collections;
using DataStreamParser.Xls.Biff.Records;
using System.Text;

namespace DataStreamParser.Xls.Biff
{
	class WorkbookGlobals
	{
		public enum BiffVersion
		{
			Biff5,
			Biff7,
			Biff8,
		}

		public int Size;
		/// <summary>
		/// These defaults hold until a BOF or CodePage record replaces them. BoundSheet and Format
		/// read Version and Encoding while they parse, so they see whatever the earlier records
		/// set.
		/// </summary>
		public BiffVersion Version = BiffVersion.Biff8;
		public ArrayList Sheets = new ArrayList();
		public SST SST;
		public Encoding Encoding = Encoding.Unicode;
		public bool Use1904;
		public ArrayList XF = new ArrayList();
		public Hashtable Formats = new Hashtable();

		public WorkbookGlobals()
		{
		}

		public WorkbookGlobals(byte[] data)
		{
			int offset = 0;

			Record.RecordType recordType;

			do
			{
				recordType = (Record.RecordType)BitConverter.ToUInt16(data, offset);
				offset += 2;

				ushort recordSize = BitConverter.ToUInt16(data, offset);
				offset += 2;

				this.Size += recordSize + 4;

				switch (recordType)
				{
					case Record.RecordType.BOF:
						BOF bof = new BOF(data, offset, recordSize);
						if (bof.Version == BOF.BiffVersion.Biff8)
						{
							Version = BiffVersion.Biff8;
						}
						else
						{
							// Any version other than Biff8 is treated as Biff5, which sends later
							// readers down their older layouts.
							Version = BiffVersion.Biff5;
						}
						break;
					case Record.RecordType.BoundSheet:
						BoundSheet bsheet = new BoundSheet(data, offset, recordSize, this);
						Sheets.Add(bsheet);
						break;
					case Record.RecordType.CodePage:
						CodePage codePage = new CodePage(data, offset, recordSize);
						Encoding = codePage.Encoding;
						break;
					case Record.RecordType.SST:
						SST = new SST(data, offset, recordSize);

						// The SST may span Continue records, whose bodies are appended before the
						// strings are read. Each next type is only peeked, so after the loop
						// offset and recordSize still describe the last body read. The step at the
						// loop end then lands on the following header.
						recordType = (Record.RecordType)BitConverter.ToUInt16(data, offset + recordSize);

						while (recordType == Record.RecordType.Continue)
						{
							offset += recordSize;
							offset += 2;

							recordSize = BitConverter.ToUInt16(data, offset);

							offset += 2;

							this.Size += recordSize + 4;

							Continue ccont = new Continue(data, offset, recordSize);
							SST.Append(ccont);

							recordType = (Record.RecordType)BitConverter.ToUInt16(data, offset + recordSize);
						}

						SST.ReadStrings(this);
						break;
					case Record.RecordType.Use1904:
						Use1904 use1904 = new Use1904(data, offset, recordSize);
						this.Use1904 = use1904.Value;
						break;
					case Record.RecordType.XF:
						XF xf = new XF(data, offset, recordSize);
						XF.Add(xf);
						break;
					case Record.RecordType.Format:
						Format format = new Format(data, offset, recordSize, this);
						Formats[format.FormatIndex] = format;
						break;
				}

				offset += recordSize;
			} while (recordType != Record.RecordType.EOF);
		}

		public void Save(Stream output)
		{
			BinaryWriter binaryOutput = new BinaryWriter(output);

			BOF bof = new BOF();
			bof.Type = BOF.SubstreamType.WorkbookGlobals;
			bof.Save(binaryOutput);

			Window1 window1 = new Window1();
			window1.Save(binaryOutput);

			Font.SaveDefaults(binaryOutput);

			DataStreamParser.Xls.Biff.Records.XF.SaveDefaults(binaryOutput);

			Style style = new Style();
			style.Save(binaryOutput);

			foreach (BoundSheet bsheet in Sheets)
			{
				bsheet.Save(binaryOutput);
			}

			EOF eof = new EOF();
			eof.Save(binaryOutput);
		}
	}
}
