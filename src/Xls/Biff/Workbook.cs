/*
 * Loads an OLE2 compound document, finds its workbook stream and turns each visible worksheet into
 * a string grid. Loading parses the globals first, then counts the visible worksheets to size the
 * output arrays. It then parses each such sheet from the offset its BoundSheet record gives.
 * Saving writes a compound document whose workbook stream holds only default globals and one sheet
 * entry per name.
 */
using System;
using System.IO;
using DataStreamParser.Xls.Biff.Records;
using DataStreamParser.Xls.OLE;
using System.Globalization;

namespace DataStreamParser.Xls.Biff
{
	internal class Workbook : DataStreamParser.Common.WorkbookBase
	{
		private static CultureInfo enUS = new CultureInfo("en-US", false);

		public Workbook()
		{
		}

		public Workbook(Stream data)
		{
			CompoundDocument document = null;
			try
			{
				document = CompoundDocument.Load(data);
			}
			catch (IOException e) when (e.Message == "This is not a valid OLE2 compound document.")
			{
				throw new IOException("This is not a valid Excel 95 - Excel 2003 document.", e);
			}
			string streamName = null;

			// The exact names Workbook and Book are tried first, then any entry whose name equals
			// Workbook ignoring case.
			if (document.Contains("Workbook"))
			{
				streamName = "Workbook";
			}
			else if (document.Contains("Book"))
			{
				streamName = "Book";
			}
			else
			{
				for (int i = 0; i < document.Count; i++)
				{
					if (string.Compare(document.GetName(i), "Workbook", true, enUS) == 0)
					{
						streamName = document.GetName(i);
						break;
					}
				}
			}

			if (streamName == null)
			{
				throw new IOException("This is not a valid Excel file.");
			}

			byte[] workbook = (document[streamName] as StreamEntry).Data;

			int offset = 0;

			WorkbookGlobals workbookGlobals = new WorkbookGlobals(workbook);

			offset += workbookGlobals.Size;

			foreach (BoundSheet sheet in workbookGlobals.Sheets)
			{
				// This test must match the one in the loop below, or the arrays sized from Count
				// will not line up with the sheets filled in.
				if (sheet.Visibility == BoundSheet.VisibilitySetting.Visible && sheet.Type == BoundSheet.SheetType.Worksheet)
				{
					this.Count++;
				}
			}

			int bsCount = workbookGlobals.Sheets.Count;
			Sheets = new string[Count][,];
			SheetNames = new string[Count];

			// i walks every BoundSheet, while j counts only the kept sheets and so indexes the
			// output arrays.
			for (int i = 0, j = 0; i < bsCount; i++)
			{
				BoundSheet sheet = workbookGlobals.Sheets[i] as BoundSheet;

				if (sheet.Visibility == BoundSheet.VisibilitySetting.Visible && sheet.Type == BoundSheet.SheetType.Worksheet)
				{
					offset = sheet.StreamPos;

					Worksheet worksheet = new Worksheet(workbook, offset, sheet, workbookGlobals);
					SheetLookup[sheet.Name] = j;
					SheetNames[j] = sheet.Name;
					Sheets[j] = worksheet.Cells;
					j++;
				}
			}
		}

		public void Save(Stream output)
		{
			byte[] workbookData;

			using (MemoryStream workbook = new MemoryStream())
			{
				WorkbookGlobals workbookGlobals = new WorkbookGlobals();
				for (int i = 0; i < Count; i++)
				{
					workbookGlobals.Sheets.Add(new BoundSheet(SheetNames[i]));
				}

				// Only sheet names reach the saved stream; no cell contents are written.
				workbookGlobals.Save(workbook);
				workbookData = workbook.ToArray();
			}

			CompoundDocument document = new CompoundDocument();
			document["Workbook"] = new StreamEntry(workbookData);
			document.Save(output);
		}
	}
}
