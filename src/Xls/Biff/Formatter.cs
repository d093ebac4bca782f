/*
 * Turns a numeric cell string into a date, time or date-time string when the cell's XF points at a
 * date or time number format. The decision uses a fixed table of built-in format indexes or the
 * Format record's IsDate and IsTime flags. Day counts are added as milliseconds to 1 January 1904
 * and printed with the current culture's DateTime formatting.
 */
using System;
using DataStreamParser.Xls.Biff.Records;

namespace DataStreamParser.Xls.Biff
{
    internal class Formatter
    {
        /// <summary>
        /// 1462 days lie between 30 December 1899 and 1 January 1904; subtracting this rebases a
        /// serial counted from 1899-12-30 onto the Date1904 base used below.
        /// </summary>
        private static readonly int dayDiff = (int)(new DateTime(1904, 01, 01) - new DateTime(1899, 12, 30)).TotalDays;
        private static readonly DateTime Date1904 = new DateTime(1904, 01, 01);

        public static string Format(string cellValue, int xfIndex, WorkbookGlobals globals)
        {
            try
            {
                int formatIndex = (globals.XF[xfIndex] as XF).FormatIndex;
                // format is null when the looked-up entry is not a Format, so every flag check
                // below tests for null first.
                Format format = globals.Formats[formatIndex] as Format;

                bool isDate;
                if (!globals.Use1904)
                {
                    switch (formatIndex)
                    {
                        case 0x0E:
                        case 0x0F:
                        case 0x10:
                        case 0x11:
                        case 0x16:
                        case 0x1B:
                        case 0x1C:
                        case 0x1D:
                        case 0x1E:
                        case 0x1F:
                        case 0x22:
                        case 0x23:
                        case 0x24:
                        case 0x32:
                        case 0x33:
                        case 0x34:
                        case 0x35:
                        case 0x36:
                        case 0x37:
                        case 0x38:
                        case 0x39:
                        case 0x3A:
                            isDate = true;
                            break;

                        default:
                            isDate = (format != null && format.IsDate);
                            break;
                    }
                }
                else
                {
                    // Under the 1904 date system serials already count from Date1904, so leaving
                    // isDate false here only skips the rebasing; the branches below still detect
                    // dates.
                    isDate = false;
                }

                if (isDate)
                {
                    double days = double.Parse(cellValue);

                    // Serials below 61 move up one day before rebasing. Example: serial 1 becomes
                    // 2, minus 1462 gives -1460, and 1904-01-01 minus 1460 days is 1900-01-01.
                    if (days < 61) days++;

                    cellValue = ((days) - dayDiff).ToString();
                }

                // Index 0x16 and custom formats flagged as both date and time print the full date
                // and time from the rebased value.
                if (formatIndex == 0x16 || (format != null && format.IsDate && format.IsTime))
                {
                    double days = double.Parse(cellValue);
                    cellValue = Date1904.AddMilliseconds(Math.Round(days * 86400000)).ToString();
                }
                else
                {
                    // The same date table as above without 0x16, which the previous branch already
                    // handles.
                    switch (formatIndex)
                    {
                        case 0x0E:
                        case 0x0F:
                        case 0x10:
                        case 0x11:
                        case 0x1B:
                        case 0x1C:
                        case 0x1D:
                        case 0x1E:
                        case 0x1F:
                        case 0x22:
                        case 0x23:
                        case 0x24:
                        case 0x32:
                        case 0x33:
                        case 0x34:
                        case 0x35:
                        case 0x36:
                        case 0x37:
                        case 0x38:
                        case 0x39:
                        case 0x3A:
                            isDate = true;
                            break;

                        default:
                            isDate = (format != null && format.IsDate);
                            break;
                    }

                    if (isDate)
                    {
                        double days = double.Parse(cellValue);
                        // At 86400000 ms per day, rounded to the nearest millisecond, the fraction
                        // becomes the time of day; only the date part is printed here.
                        cellValue = Date1904.AddMilliseconds(Math.Round(days * 86400000)).ToShortDateString();
                    }
                    else
                    {
                        // Built-in time-only indexes, or custom formats flagged IsTime, print just
                        // the time of day.
                        switch (formatIndex)
                        {
                            case 0x12:
                            case 0x13:
                            case 0x14:
                            case 0x15:
                            case 0x20:
                            case 0x21:
                            case 0x2D:
                            case 0x2E:
                            case 0x2F:
                                isDate = true;
                                break;

                            default:
                                isDate = (format != null && format.IsTime);
                                break;
                        }
                        if (isDate)
                        {
                            double days = double.Parse(cellValue);
                            cellValue = Date1904.AddMilliseconds(Math.Round(days * 86400000)).ToLongTimeString();
                        }
                    }
                }
            }
            catch { }
            // Returns the input unchanged when no date or time format applies. When an exception
            // was swallowed, for example on an unparsable number, it returns whatever cellValue
            // held at that point.
            return cellValue;
        }
    }
}
