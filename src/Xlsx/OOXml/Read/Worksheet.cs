/*
 * Turns one worksheet XML part into a grid of display strings, in two passes over fresh streams
 * taken from a factory. The first pass, GetMaxes, walks every row and cell to find the largest
 * zero-based row and column, which size Cells. The second pass walks the same rows and cells and
 * places each cell by its r reference or by counting from the previous cell. It then converts the
 * raw value using the owning Workbook's SST, Styles, Formats and Use1904. Both passes use the same
 * placement rules and must stay in step, or a cell can land outside the grid.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using DataStreamParser.Xml.RecordReaders.Streaming;

namespace DataStreamParser.Xlsx.OOXml.Read
{
    internal class Worksheet
    {
        /// <summary>
        /// Days from 1899-12-30 to 1904-01-01, which is 1462; subtracting it turns a 1900-system
        /// serial into a day count from Date1904.
        /// </summary>
        private static readonly int dayDiff = (int)(new DateTime(1904, 1, 1) - new DateTime(1899, 12, 30)).TotalDays;
        private static readonly DateTime Date1904 = new DateTime(1904, 1, 1);
        /// <summary>
        /// Raw numbers are parsed with en-US, so a dot decimal separator is read the same under any
        /// current culture.
        /// </summary>
        private static readonly CultureInfo enUS = new CultureInfo("en-US", false);
        /// <summary>
        /// The navigator of an empty document, used only to compile XPath expressions that are then
        /// evaluated against other navigators.
        /// </summary>
        private static readonly XPathNavigator compiler = new XmlDocument().CreateNavigator();

        /// <summary>
        /// A zero-based cell position: X is the column and Y is the row.
        /// </summary>
        private struct Point
        {
            public int X;
            public int Y;
        }

        /// <summary>
        /// Indexed as [row, column]; cells that are never written keep string.Empty.
        /// </summary>
        public string[,] Cells;

        public Worksheet(Workbook wkBook, Func<Stream> getData)
        {
            XPathExpression row = Compile(@"/*[local-name(.)='worksheet']
					/*[local-name(.)='sheetData']
					/*[local-name(.)='row']");
            XPathExpression cell = Compile(@"*[local-name(.)='c']");
            XPathExpression rname = Compile("@r");

            Point lastCell;
            // This first stream is used only for measuring and is disposed here; the second
            // getData call below supplies a fresh stream for reading values.
            using (Stream xyData = getData())
            {
				var xtr = new XmlTextReader(xyData);
				xtr.DtdProcessing = DtdProcessing.Prohibit;
				using (var xydr = xtr)
                {
                    var xyreader = new XmlReaderNavigator(xydr);
                    lastCell = GetMaxes(xyreader);
                }
            }

            // An empty sheet gives -1 for both maxima, so Cells is 0 by 0. A sheet whose last cell
            // is C5 gives X 2 and Y 4, which makes a 5 by 3 grid.
            Cells = new string[lastCell.Y + 1, lastCell.X + 1];

            for (int x = 0; x < lastCell.X + 1; x++)
            {
                for (int y = 0; y < lastCell.Y + 1; y++)
                {
                    Cells[y, x] = string.Empty;
                }
            }

            using (Stream data = getData())
            {
				var xtr = new XmlTextReader(data);
				xtr.DtdProcessing = DtdProcessing.Prohibit;
				using (var dr = xtr)
                {
                    var reader = new XmlReaderNavigator(dr);
                    XPathNodeIterator iterator = reader.Select(row);
                    XPathExpression valEx = Compile("*[local-name(.)='v']");
                    XPathExpression tAttEx = Compile("@t");
                    XPathExpression sAttEx = Compile("@s");
                    XPathExpression isEx = Compile(@"*[local-name(.)='is']
				/*[local-name(.)='t']");

                    // currentRow carries across rows, so a row whose cells lack r continues from
                    // the last known row; the row element's own r attribute is not read.
                    int currentRow = -1;
                    while (iterator.MoveNext())
                    {

                        XPathNodeIterator cellIterator = EvaluateIterator(iterator.Current, cell);
                        //Loop on the cells
                        Point? lastPoint = null;
                        while (cellIterator.MoveNext())
                        {
                            XPathNavigator cellNav = cellIterator.Current;
                            string r = EvaluateString(cellNav, rname);
                            string t = EvaluateString(cellNav, tAttEx);

                            Point? resultPosition = null;
                            // An r reference decides the position and also resets currentRow. A
                            // cell without r goes one column right of the previous cell in the
                            // same row. The first cell of a row without r goes to column 0 of the
                            // next row, so after a row ending at C4 an unreferenced row fills A5,
                            // B5.
                            if (!string.IsNullOrEmpty(r))
                            {
                                resultPosition = CalculatePoint(r);
                                currentRow = resultPosition.Value.Y;
                            }
                            else if (lastPoint != null)
                            {
                                resultPosition =
                                new Point { X = lastPoint.Value.X + 1, Y = lastPoint.Value.Y };
                            }
                            else
                            {
                                currentRow++;

                                resultPosition = new Point { X = 0, Y = currentRow };
                            }

                            lastPoint = resultPosition;

                            string val = null;
                            // Inline strings take the text of a direct is/t child; when no such
                            // node matches, the value is an empty string.
                            if (t == "inlineStr")
                            {
                                val = EvaluateString(cellNav, isEx);
                            }
                            else
                            {
                                // val and sVal come back empty, not null, when the v element or
                                // the s attribute is absent, because EvaluateString returns an
                                // empty string for an empty node set.
                                val = EvaluateString(cellNav, valEx);
                                string sVal = EvaluateString(cellNav, sAttEx);

                                // Empty values skip all conversion and are stored as empty
                                // strings.
                                if (val.Length > 0)
                                {
                                    // strings
                                    try
                                    {
                                        // An absent, empty or n type means a number, which goes to
                                        // the style-based date and number handling below. Types
                                        // other than s and b keep their raw text.
                                        if (t != null && t != "" && t != "n")
                                        {
                                            if (t == "s")
                                            {
                                                // The value is a zero-based index into the
                                                // workbook's shared strings.
                                                val = (string)wkBook.SST[Int32.Parse(val)];
                                            }
                                            else if (t == "b")
                                            {
                                                // A value of 1 becomes True, and any other text
                                                // becomes False.
                                                val = val == "1" ? true.ToString() : false.ToString();
                                            }
                                        }
                                        // dates and numbers
                                        else if (sVal != null && sVal != "")
                                        {
                                            // s indexes the cellXfs list. The style's number
                                            // format id selects a custom Format, if one was
                                            // defined, and is also compared with built-in ids.
                                            var style = wkBook.Styles[Int32.Parse(sVal)] as Workbook.Style;
                                            var format = wkBook.Formats[style.NumFmtId] as Workbook.Format;
                                            var styleNumFmtId = Int32.Parse(style.NumFmtId);

                                            // In the 1900 system, serials of 61 and above count
                                            // from 1899-12-30, while serials below 61 get one day
                                            // added first. For example, serial 1 becomes 2, then 2
                                            // - 1462 = -1460 days from Date1904, which is
                                            // 1900-01-01; serial 45000 becomes 43538. Time-only
                                            // formats are not shifted.
                                            if (!wkBook.Use1904 && (styleNumFmtId == 14 || styleNumFmtId == 15 || styleNumFmtId == 16 || styleNumFmtId == 17 || styleNumFmtId == 22 || (format != null && format.IsDate)))
                                            {
                                                double res = double.Parse(val, enUS);
                                                if (res < 61)
                                                {
                                                    res++;
                                                }
                                                val = (res - dayDiff).ToString(enUS);
                                            }

                                            // The branches are tested in order, so a code flagged
                                            // both date and time takes this full date-and-time
                                            // branch before the date-only one. DateTime text uses
                                            // the current culture.
                                            if (styleNumFmtId == 22 || (format != null && format.IsDate && format.IsTime))
                                            {
                                                double res = double.Parse(val, enUS);
                                                // Days are turned into whole milliseconds, so a
                                                // value of 0.5 adds 43200000 ms, which is 12:00:00.
                                                val = Date1904.AddMilliseconds(Math.Round(res * 86400000)).ToString();
                                            }
                                            else if (styleNumFmtId == 14 || styleNumFmtId == 15 || styleNumFmtId == 16 || styleNumFmtId == 17 || (format != null && format.IsDate))
                                            {
                                                double res = double.Parse(val, enUS);
                                                val = Date1904.AddMilliseconds(Math.Round(res * 86400000)).ToShortDateString();
                                            }
                                            else if (styleNumFmtId == 18 || styleNumFmtId == 19 || styleNumFmtId == 20 || styleNumFmtId == 21 || styleNumFmtId == 45 || styleNumFmtId == 46 || styleNumFmtId == 47 || (format != null && format.IsTime))
                                            {
                                                double res = double.Parse(val, enUS);
                                                val = Date1904.AddMilliseconds(Math.Round(res * 86400000)).ToLongTimeString();
                                            }
                                            else
                                            {
                                                // Plain numbers are rounded to nine decimal places
                                                // and printed in the current culture, so
                                                // 0.30000000000000004 becomes 0.3.
                                                val = Math.Round(double.Parse(val, enUS), 9).ToString();
                                            }
                                        }
                                    }
                                    catch { }
                                }
                            }
                            // This line is reached even when conversion threw, because the empty
                            // catch swallows any failure, such as a bad index or an unparsable
                            // number. In that case val keeps its last assigned value, usually the
                            // raw v text.
                            Cells[resultPosition.Value.Y, resultPosition.Value.X] = val;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Returns the largest zero-based column and row seen, or -1 for each when there are no
        /// cells. It follows the constructor's placement rules, and a row without cells leaves
        /// currentRow unchanged.
        /// </summary>
        private Point GetMaxes(XmlReaderNavigator worksheet)
        {
            XPathExpression rowNum = Compile(@"/*[local-name(.)='worksheet']
					/*[local-name(.)='sheetData']
					/*[local-name(.)='row']");
            XPathExpression cellNum = Compile("*[local-name(.)='c']");
            XPathExpression rAttr = Compile("@r");

            XPathNodeIterator iter = Select(worksheet, rowNum);

            int maxRow = -1;
            int maxCol = -1;
            int currentRow = -1;
            while (iter.MoveNext())
            {
                XPathNodeIterator cellIterator = EvaluateIterator(iter.Current, cellNum);
                int currentCol = -1;
                // rowOverridden makes a row without r references advance currentRow once, on its
                // first cell, rather than once per cell.
                bool rowOverridden = false;
                //Loop on the cells
                while (cellIterator.MoveNext())
                {
                    string rval = EvaluateString(cellIterator.Current, rAttr);
                    // rval is empty, never null, when the cell has no r attribute.
                    if (rval != "")
                    {
                        Point rPos = CalculatePoint(rval);

                        currentRow = rPos.Y;
                        currentCol = rPos.X;
                        rowOverridden = true;
                    }
                    else
                    {
                        if (!rowOverridden)
                        {
                            currentRow++;
                            rowOverridden = true;
                        }
                        currentCol++;
                    }

                    if (currentCol > maxCol)
                        maxCol = currentCol;

                }
                // Checked once per row, after its cells; currentRow then holds the row of the last
                // cell seen.
                if (currentRow > maxRow)
                    maxRow = currentRow;
            }

            Point pt;
            pt.X = maxCol;
            pt.Y = maxRow;

            return pt;
        }

        private static XPathExpression Compile(string expr)
        {
            return compiler.Compile(expr);
        }

        /// <summary>
        /// For node-set expressions, returns the value of the single matching node, an empty string
        /// when nothing matches, and throws NotSupportedException when more than one node matches.
        /// Other result types are converted with ToString.
        /// </summary>
        private static string EvaluateString(XPathNavigator navigator, XPathExpression expr)
        {
            object val = navigator.Evaluate(expr);
            string ret = "";

            if (expr.ReturnType == XPathResultType.NodeSet)
            {
                var results = val as XPathNodeIterator;
                if (results.MoveNext())
                {
                    ret = results.Current.Value;
                    if (results.MoveNext())
                    {
                        throw new NotSupportedException("Expression, " + expr.Expression + ", resulted in more than one result.");
                    }
                }
                else
                {
                    ret = "";
                }
            }
            else
            {
                ret = val.ToString();
            }

            return ret;
        }

        private static XPathNodeIterator EvaluateIterator(XPathNavigator navigator, XPathExpression expr)
        {
            return Evaluate(navigator, expr) as XPathNodeIterator;
        }
        private static object Evaluate(XPathNavigator navigator, XPathExpression expr)
        {
            return navigator.Evaluate(expr);
        }

        private static XPathNodeIterator Select(XPathNavigator navigator, XPathExpression expr)
        {
            return navigator.Select(expr);
        }


        /// <summary>
        /// Parses an A1-style reference into zero-based indexes. Uppercase letters form a base-26
        /// column with A as 1, and the digits after them give the row. For AB12, A gives 1 and B
        /// gives 1*26+2 = 28, so X is 27 and Y is 11.
        /// </summary>
        private static Point CalculatePoint(string cellName)
        {
            Point rslt;
            rslt.X = 0;
            rslt.Y = 0;

            int i = 0;

            int column = 0;
            // Any character above '9' counts as a column letter. The loop stops at the first digit
            // with i already one past it, hence Substring(i - 1).
            for (char c = cellName[i++]; c > '9'; c = cellName[i++])
            {
                column *= 26;
                column += (c - 'A' + 1);
            }
            rslt.X = column - 1;

            rslt.Y = int.Parse(cellName.Substring(i - 1)) - 1;

            return rslt;
        }
    }
}
