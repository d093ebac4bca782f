/*
 * Reads a zipped spreadsheet package entirely inside its constructor. It locates the workbook,
 * styles and shared-strings parts through [Content_Types].xml, falling back to fixed default
 * paths. It then fills Formats and Styles from the styles part, SST from the shared-strings part,
 * and sheet names and the 1904 flag from the workbook part. The workbook relationships part
 * resolves each sheet's XML path. Each visible sheet is then parsed by a Worksheet, which reads
 * Styles, Formats, SST and Use1904 back from this object, so those must be filled before any sheet
 * is built. Hidden sheets get no entry in Sheets, SheetNames or SheetLookup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;
using DataStreamParser.Common;

namespace DataStreamParser.Xlsx.OOXml.Read
{
    internal class Workbook : WorkbookBase
    {
        /// <summary>
        /// These fallback part paths are used only when [Content_Types].xml has no Override for the
        /// matching content type. Like PartName values after TrimStart, they have no leading slash,
        /// so they match zip entry names.
        /// </summary>
        private const string DefaultWorkbookFile = "xl/workbook.xml";
        private const string DefaultStylesFile = "xl/styles.xml";
        private const string DefaultSharedStringsFile = "xl/sharedStrings.xml";

        /// <summary>
        /// Set when workbookPr has a true date1904 attribute; Worksheet reads it to decide whether
        /// serial dates must be shifted from the 1900 base.
        /// </summary>
        public bool Use1904;
        /// <summary>
        /// Keyed by the numFmtId attribute text of each custom numFmt element; built-in ids with no
        /// numFmt entry are absent.
        /// </summary>
        public Hashtable Formats = new Hashtable();
        /// <summary>
        /// Shared strings in document order; a cell of type s stores a zero-based index into this
        /// list.
        /// </summary>
        public ArrayList SST = new ArrayList();
        /// <summary>
        /// Holds one Style per cellXfs xf element in document order, so a cell's s attribute is an
        /// index into this list.
        /// </summary>
        public ArrayList Styles = new ArrayList();

        /// <summary>
        /// Per-sheet data gathered from the workbook part, keyed by RID in idHash and completed
        /// with FileName from the relationships part.
        /// </summary>
        private class SheetInfo
        {
            public string Name;
            public int ID;
            public string RID;
            public string FileName;
            public bool Hidden;
        }

        /// <summary>
        /// Date and time flags guessed from a numFmt formatCode; both are true for a code that
        /// shows date and time together.
        /// </summary>
        public class Format
        {
            public bool IsDate;
            public bool IsTime;
        }

        public class Style
        {
            /// <summary>
            /// Stays null when the xf element has no numFmtId attribute.
            /// </summary>
            public string NumFmtId;
        }

        public Workbook(Stream data)
        {
            // The archive is opened with leaveOpen true, so disposing it leaves tempData to its
            // own using block. Both stay open until this constructor ends, which the Worksheet
            // stream factories below rely on.
            using (Stream tempData = new InMemoryStreamCopy(data))
            using (var excelFile = new ZipArchive(tempData, ZipArchiveMode.Read, true))
            {
                string workbookFileName = null;
                string sharedStringsFileName = null;
                string stylesFileName = null;


                using (Stream contentTypesStream = excelFile.GetEntry("[Content_Types].xml").Open())
                {
                    var doc = new XmlDocument();
					var xtr = new XmlTextReader(contentTypesStream);
					// DTD processing is prohibited, so Load throws on any part that declares a DTD
					// instead of processing it.
					xtr.DtdProcessing = DtdProcessing.Prohibit;
					using (var reader = xtr)
                        doc.Load(reader);
                    var nsmgr = new XmlNamespaceManager(doc.NameTable);
                    nsmgr.AddNamespace("default", "http://schemas.openxmlformats.org/package/2006/content-types");

                    XmlNode wbook = doc.SelectSingleNode("default:Types/default:Override[@ContentType='application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml']", nsmgr);
                    // PartName is an absolute package path such as /xl/workbook.xml; trimming the
                    // leading slash makes it match zip entry names such as xl/workbook.xml.
                    workbookFileName = wbook != null ? wbook.Attributes["PartName"].Value.TrimStart('/') : DefaultWorkbookFile;

                    XmlNode sst = doc.SelectSingleNode("default:Types/default:Override[@ContentType='application/vnd.openxmlformats-officedocument.spreadsheetml.sharedStrings+xml']", nsmgr);
                    sharedStringsFileName = sst != null ? sst.Attributes["PartName"].Value.TrimStart('/') : DefaultSharedStringsFile;

                    XmlNode sty = doc.SelectSingleNode("default:Types/default:Override[@ContentType='application/vnd.openxmlformats-officedocument.spreadsheetml.styles+xml']", nsmgr);
                    stylesFileName = sty != null ? sty.Attributes["PartName"].Value.TrimStart('/') : DefaultStylesFile;
                }


                // The styles and shared-strings parts are optional; when no entry has exactly this
                // name, Formats and Styles (or SST below) stay empty.
                if (stylesFileName != null && excelFile.Entries.Select(e => e.FullName).Contains(stylesFileName))
                {
                    // if styles file exists
                    using (Stream usStream = excelFile.GetEntry(stylesFileName).Open())
                    {
                        var doc = new XmlDocument();
						var xtr = new XmlTextReader(usStream);
						xtr.DtdProcessing = DtdProcessing.Prohibit;
						using (var reader = xtr)
                            doc.Load(reader);
                        IEnumerator formatEnum = doc.SelectNodes(@"/*[local-name(.)='styleSheet']
						/*[local-name(.)='numFmts']
						/*[local-name(.)='numFmt']").GetEnumerator();
                        while (formatEnum.MoveNext())
                        {
                            XmlNode formatNode = (XmlNode)formatEnum.Current;
                            string formatCode = formatNode.Attributes["formatCode"].Value;
                            string numFmtId = formatNode.Attributes["numFmtId"].Value;
                            var format = new Format();
                            // AM/PM is removed before lowercasing because am/pm contains m/ and
                            // would flag a pure time code as a date. For example, h:mm AM/PM
                            // becomes h:mm followed by a space, which matches :mm and is marked
                            // time only, while yyyy-mm-dd matches -mm and yy and is marked date
                            // only. Only the uppercase spelling is removed.
                            formatCode = formatCode.Replace("AM/PM", "").ToLower(System.Globalization.CultureInfo.InvariantCulture);
                            if (formatCode.IndexOf("ss") > -1 || formatCode.IndexOf("mm:") > -1 || formatCode.IndexOf(":mm") > -1)  //this ain't perfect	
                                format.IsTime = true;
                            if (formatCode.IndexOf("-mm") > -1 || formatCode.IndexOf("mm-") > -1 || formatCode.IndexOf("mmm") > -1 || formatCode.IndexOf("m/") > -1 || formatCode.IndexOf("/m") > -1 || formatCode.IndexOf("yy") > -1)  //this ain't perfect	
                                format.IsDate = true;

                            // A later numFmt with the same id replaces the earlier Format.
                            Formats[numFmtId] = format;
                        }

                        IEnumerator styleEnum = doc.SelectNodes(@"/*[local-name(.)='styleSheet']
						/*[local-name(.)='cellXfs']
						/*[local-name(.)='xf']").GetEnumerator();
                        while (styleEnum.MoveNext())
                        {
                            XmlNode styleNode = (XmlNode)styleEnum.Current;
                            var style = new Style();
                            var numFmtIdAttr = styleNode.Attributes["numFmtId"];
                            if (numFmtIdAttr != null)
                            {
                                style.NumFmtId = numFmtIdAttr.Value;
                            }
                            // Added even when numFmtId is missing, so list positions keep matching
                            // the xf indexes that cells refer to.
                            Styles.Add(style);
                        }
                    }
                }

                if (sharedStringsFileName != null && excelFile.Entries.Select(e => e.FullName).Contains(sharedStringsFileName))
                {
                    // if shared strings file exists
                    using (Stream usStream = excelFile.GetEntry(sharedStringsFileName).Open())
                    {
                        var doc = new XmlDocument();
						var xtr = new XmlTextReader(usStream);
						xtr.DtdProcessing = DtdProcessing.Prohibit;
						using (var reader = xtr)
                            doc.Load(reader);

                        var siEnum = doc.SelectNodes(@"/*[local-name(.)='sst']
						/*[local-name(.)='si']").GetEnumerator();

                        while (siEnum.MoveNext())
                        {
                            var siNode = (XmlNode)siEnum.Current;
                            string siValue = null;
                            // Collects every t element in the item, including those inside
                            // rich-text runs, but skips text whose parent is rPh, so phonetic text
                            // is not appended to the visible string.
                            var siTNodes = siNode.SelectNodes(".//*[local-name(.)='t'][not(parent::*[local-name(.)='rPh'])]");
                            // A single t node is used as is. With no nodes the value is an empty
                            // string, and several nodes are joined in order, so runs Hello and
                            // World give HelloWorld.
                            if (siTNodes.Count == 1)
                            {
                                siValue = siTNodes[0].InnerText;
                            }
                            else
                            {
                                siValue = "";
                                foreach (XmlNode tNode in siTNodes)
                                {
                                    siValue += tNode.InnerText;
                                }
                            }

                            // Added for every si element, even an empty one, so list positions
                            // match the indexes that cells store.
                            SST.Add(siValue);
                        }
                    }
                }

                var idHash = new Hashtable();
                var sheetList = new ArrayList();

                using (Stream wbStream = excelFile.GetEntry(workbookFileName).Open())
                {
                    var doc = new XmlDocument();
					var xtr = new XmlTextReader(wbStream);
					xtr.DtdProcessing = DtdProcessing.Prohibit;
					using (var reader = xtr)
                        doc.Load(reader);

                    var sheetNodes = doc.SelectNodes(@"/*[local-name(.)='workbook']
					/*[local-name(.)='sheets']
					/*[local-name(.)='sheet']");

                    for (int i = 0; i < sheetNodes.Count; i++)
                    {
                        XmlNode cur = sheetNodes[i];
                        var sheetInfo = new SheetInfo();
                        sheetInfo.Name = cur.Attributes["name"].Value;
                        sheetInfo.ID = int.Parse(cur.Attributes["sheetId"].Value);
                        // The attribute is looked up by its prefixed name r:id; its value is the
                        // key later matched against each Relationship Id.
                        sheetInfo.RID = cur.Attributes["r:id"].Value;

                        var stateAttribute = cur.Attributes["state"];
                        // Only state hidden excludes a sheet. Count is incremented once for every
                        // other sheet and later sizes Sheets and SheetNames.
                        if (stateAttribute != null && stateAttribute.Value == "hidden")
                        {
                            sheetInfo.Hidden = true;
                        }
                        else
                        {
                            Count++;
                        }

                        idHash[sheetInfo.RID] = sheetInfo;
                        // sheetList keeps workbook order, which becomes the output order; idHash
                        // serves only the relationship lookup below.
                        sheetList.Add(sheetInfo);
                    }

                    var workbookPr = doc.SelectSingleNode(@"/*[local-name(.)='workbook']
					/*[local-name(.)='workbookPr']");

                    // XmlConvert.ToBoolean accepts true, false, 1 and 0, so date1904="1" also sets
                    // the flag.
                    if (workbookPr != null && workbookPr.Attributes["date1904"] != null && XmlConvert.ToBoolean(workbookPr.Attributes["date1904"].Value))
                    {
                        Use1904 = true;
                    }
                }

                string workbookRelationshipsFilePath = "";

                // FileInfo is used only for its Name, the part of the path after the last slash.
                var workbookRelationshipsFile = new FileInfo(workbookFileName);
                if (workbookFileName.IndexOf("/") > -1)
                {
                    // Keeps the folder with its trailing slash, so xl/workbook.xml gives xl/ and
                    // the relationships part becomes xl/_rels/workbook.xml.rels. A workbook at the
                    // package root gives an empty prefix and _rels/workbook.xml.rels.
                    workbookRelationshipsFilePath = workbookFileName.Substring(0, workbookFileName.LastIndexOf("/") + 1);
                }
                using (Stream wbrelStream = excelFile.GetEntry(workbookRelationshipsFilePath + "_rels/" + workbookRelationshipsFile.Name + ".rels").Open())
                {
                    var doc = new XmlDocument();
					var xtr = new XmlTextReader(wbrelStream);
					xtr.DtdProcessing = DtdProcessing.Prohibit;
					using (var reader = xtr)
                        doc.Load(reader);

                    // Only relationships whose Type URI contains worksheet or chartsheet are
                    // taken; each Id is expected to match an r:id from the workbook part.
                    var sheetNodes = doc.SelectNodes(@"/*[local-name(.)='Relationships']
					/*[local-name(.)='Relationship' and (contains(@Type,'worksheet') or contains(@Type,'chartsheet'))]");

                    for (int i = 0; i < sheetNodes.Count; i++)
                    {
                        XmlNode cur = sheetNodes[i];
                        var sheetInfo = (SheetInfo)idHash[cur.Attributes["Id"].Value];
                        // A target starting with / is package-absolute and only loses the slash.
                        // Any other target is relative to the workbook's folder, so
                        // worksheets/sheet1.xml becomes xl/worksheets/sheet1.xml.
                        if (cur.Attributes["Target"].Value.StartsWith("/"))
                        {
                            sheetInfo.FileName = cur.Attributes["Target"].Value.Substring(1);
                        }
                        else
                        {
                            sheetInfo.FileName = workbookRelationshipsFilePath + cur.Attributes["Target"].Value;
                        }
                    }
                }

                Sheets = new string[Count][,];
                SheetNames = new string[Count];
                // sheetOut counts only visible sheets, so output indexes close the gaps left by
                // hidden ones: with sheets A, hidden B and C, sheet C gets index 1.
                int sheetOut = 0;
                foreach (SheetInfo sheet in sheetList)
                {
                    if (!sheet.Hidden)
                    {
                        // The factory reopens the zip entry on each call because Worksheet reads
                        // the sheet XML twice. It works only while excelFile is open, which here
                        // means during this constructor.
                        var newSheet = new Worksheet(this, () => excelFile.GetEntry(sheet.FileName).Open());

                        SheetLookup[sheet.Name] = sheetOut;
                        SheetNames[sheetOut] = sheet.Name;
                        // Only the filled cell grid is kept; the Worksheet object itself is not
                        // stored.
                        Sheets[sheetOut] = newSheet.Cells;
                        sheetOut++;
                    }
                }
            }
        }
    }
}
