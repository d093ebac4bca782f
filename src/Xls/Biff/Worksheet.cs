/*
 * Reads one worksheet substream, from its BOF to its EOF, into Cells, a grid of display strings
 * indexed by row then column. The grid is created from the Dimensions record, which therefore has
 * to precede any cell record; VerifySize enlarges it when a cell falls outside. Values come from
 * number, label, shared-string, RK, formula and bool-or-error records, using the globals for
 * version, encoding and shared strings. Size accumulates the bytes of every record passed over.
 */
using System;
using DataStreamParser.Xls.Biff.Records;
using DataStreamParser.Xls.Biff.Cells;
using System.Linq;

namespace DataStreamParser.Xls.Biff
{
	class Worksheet
	{
		private int size = 0;
		public int Size => size;
		public string[,] Cells;

		public Worksheet(byte[] data, int offset, BoundSheet sheet, WorkbookGlobals globals)
		{
			Record.RecordType recordType;

			bool keepReading = true;

			do
			{
				recordType = (Record.RecordType)BitConverter.ToUInt16(data, offset);
				offset += 2;

				ushort recordSize = BitConverter.ToUInt16(data, offset);
				offset += 2;

				this.size += recordSize + 4;

				switch (recordType)
				{
					case Record.RecordType.Dimensions:
						Dimensions dims = new Dimensions(data, offset, recordSize, globals);
						// Every cell starts as an empty string, so positions without a record read
						// as empty rather than null.
						Cells = new string[dims.FirstUnusedRow, dims.FirstUnusedColumn];

						for (int rows = dims.FirstUnusedRow, columns = dims.FirstUnusedColumn, i = 0; i < rows; i++)
						{
							for (int j = 0; j < columns; j++)
							{
								Cells[i, j] = string.Empty;
							}
						}
						break;
					case Record.RecordType.Number:
						Number number = new Number(data, offset, recordSize, globals);
						VerifySize(number.Row, number.Column);
						Cells[number.Row, number.Column] = number.Value;
						break;
					case Record.RecordType.Label:
						Label label = new Label(data, offset, recordSize, globals);
						VerifySize(label.Row, label.Column);
						Cells[label.Row, label.Column] = label.Value;
						break;

					case Record.RecordType.RString:
						RString rstring = new RString(data, offset, recordSize, globals);
						VerifySize(rstring.Row, rstring.Column);
						Cells[rstring.Row, rstring.Column] = rstring.Value;
						break;

					case Record.RecordType.LabelSST:
						LabelSST labelSST = new LabelSST(data, offset, recordSize);
						VerifySize(labelSST.Row, labelSST.Column);
						Cells[labelSST.Row, labelSST.Column] = globals.SST.Strings[labelSST.SSTIndex];
						break;
					case Record.RecordType.RK:
						RK rk = new RK(data, offset, recordSize, globals);
						VerifySize(rk.Row, rk.Column);
						Cells[rk.Row, rk.Column] = rk.Value;
						break;
					case Record.RecordType.MulRK:
						MulRK mulRK = new MulRK(data, offset, recordSize, globals);
						// Only the last column of the run needs checking; for example, a run
						// starting at column 2 with 4 values needs columns up to 5.
						VerifySize(mulRK.Row, mulRK.Column + mulRK.Count - 1);
						for (int i = 0; i < mulRK.Count; i++)
						{
							Cells[mulRK.Row, mulRK.Column + i] = mulRK[i];
						}
						break;
					case Record.RecordType.Formula:
						Formula formula = new Formula(data, offset, recordSize, globals);
						VerifySize(formula.Row, formula.Column);
						// A string result is stored in a later String record, so the records
						// before it are skipped, with their sizes still added to size.
						if (formula.Type == Formula.ValueType.String)
						{
							offset += recordSize;

							recordType = (Record.RecordType)BitConverter.ToUInt16(data, offset);
							//skip any records up to the String record that holds the formula's result
							while (recordType != Record.RecordType.String)
							{
								offset += 2;

								recordSize = BitConverter.ToUInt16(data, offset);

								offset += 2;

								this.size += recordSize + 4;

								offset += recordSize;

								recordType = (Record.RecordType)BitConverter.ToUInt16(data, offset);
							}

							offset += 2;

							recordSize = BitConverter.ToUInt16(data, offset);

							offset += 2;

							this.size += recordSize + 4;

							Records.String stringRecord = new Records.String(data, offset, recordSize, globals);
							// offset now points at the String body and recordSize holds its size,
							// so the step at the loop end moves past it.
							this.Cells[formula.Row, formula.Column] = stringRecord.Value;
						}
						else
						{
							this.Cells[formula.Row, formula.Column] = formula.Value;
						}
						break;
					case Record.RecordType.BoolErr:
						BoolErr boolerr = new BoolErr(data, offset, recordSize);
						VerifySize(boolerr.Row, boolerr.Column);
						Cells[boolerr.Row, boolerr.Column] = boolerr.Value;
						break;
					case Record.RecordType.BOF:
						//a nested substream that is not a worksheet
						BOF bof = new BOF(data, offset, recordSize);
						if (bof.Type != BOF.SubstreamType.Worksheet)
						{
							//skip it up to its own EOF, so the outer worksheet keeps being read
							do
							{
								offset += recordSize;
								recordType = (Record.RecordType)BitConverter.ToUInt16(data, offset);
								offset += 2;

								recordSize = BitConverter.ToUInt16(data, offset);
								offset += 2;

								// The inner loop ends on the nested EOF with keepReading still
								// true, so only the worksheet's own EOF stops reading.
								this.size += recordSize + 4;
							} while (recordType != Record.RecordType.EOF);
						}
						break;
					case Record.RecordType.EOF:
						keepReading = false;
						break;
				}

				//this jumps to the next record and allows us to read
				offset += recordSize;
			} while (keepReading);
		}

		/// <summary>
		/// Grows Cells to at least row+1 by column+1 while keeping the old values. Array.Copy sees
		/// both grids in row-major order, so each old row is copied to the start of the same row in
		/// the wider grid. For example, growing 2x3 to 4x5 copies row 1 from index 3 to index 5.
		/// Columns 3-4 and rows 2-3 are then filled with empty strings.
		/// </summary>
		private void VerifySize(int row, int column)
		{
			int height = Cells.GetLength(0);
			int width = Cells.GetLength(1);
			if (row > height - 1 || column > width - 1)
			{
				int newHeight = Math.Max(row + 1, height);
				int newWidth = Math.Max(column + 1, width);

				string[,] oldCells = Cells;
				Cells = new string[newHeight, newWidth];

				//normal copy first
				for (int i = 0; i < height; i++)
				{
					Array.Copy(oldCells, i * width, Cells, i * newWidth, width);

					//empty rest of row, since we know it won't be overwritten by the copy below

					for (int j = width; j < newWidth; j++)
					{
						Cells[i, j] = string.Empty;
					}
				}

				//empty what wasn't in old array
				for (int i = height; i < newHeight; i++)
				{
					for (int j = 0; j < newWidth; j++)
					{
						Cells[i, j] = string.Empty;
					}
				}
			}
		}
	}
}
