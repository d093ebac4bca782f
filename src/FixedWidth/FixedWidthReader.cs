using System;
using System.IO;
using System.Text;
using System.Data;
using System.Security.Permissions;
using DataStreamParser.Common;

namespace DataStreamParser.FixedWidth {
    /// <summary>
    /// Represents a reader that can read fixed column width CSV data.
    /// </summary>
    public sealed class FixedWidthReader : ReaderBase {

        /// <summary>
        /// Represents the text stream that will be read.
        /// </summary>
        private TextReader inputStream;

        /// <summary>
        /// Represents the filename of the stream to read.
        /// </summary>
        private string fileName;

        /// <summary>
        /// Represents the encoding to use to read the file.
        /// </summary>
        private Encoding encoding;

        /// <summary>
        /// Represents whether BOM will be detected when creating a StreamReader.
        /// </summary>
        private bool detectBom;

        /// <summary>
        /// Represents whether the underlying stream has been initialized yet.
        /// <para>This is needed for late initialization of the stream</para>
        /// </summary>
        private bool initialized;

        /// <summary>
        /// Represents the buffer that holds file data at one time.
        /// </summary>
        private DataBuffer dataBuffer = DataBuffer.Create();

        /// <summary>
        /// Represents the buffer that a column value will be placed in.
        /// </summary>
        private ColumnBuffer columnBuffer = ColumnBuffer.Create();

        /// <summary>
        /// Represents the buffer that a fragmented raw record will be placed in.
        /// </summary>
        private RawRecordBuffer rawBuffer = RawRecordBuffer.Create();

        /// <summary>
        /// Represents the columns that will be read.
        /// </summary>
        private ColumnCollection columns = new ColumnCollection();

        /// <summary>
        /// Represents the raw data of the current record.
        /// </summary>
        private string rawRecord = "";

        /// <summary>
        /// Represents all of the user settings.
        /// </summary>
        private UserSettings userSettings = new UserSettings();

        /// <summary>
        /// Represents whether there is more data to parse.
        /// </summary>
        private bool hasMoreData = true;

        /// <summary>
        /// Structure that represents the static settings used by the reader.
        /// </summary>
        private struct StaticSettings {

            /// <summary>
            /// Represents the maximum size that data parameter will be when creating a StreamReader.
            /// <para>If more buffer size is needed, another buffer with this size will be created.</para>
            /// </summary>
            public const int MaxFileBufferSize = 4096;

            /// <summary>
            /// Represents the default maximum data buffer size that holds file data at one time.
            /// </summary>
            public static int MaxBufferSize = 1024;

            /// <summary>
            /// Represents the default size of the columns collection.
            /// </summary>
            public static int InitialColumnCount = 10;

            /// <summary>
            /// Represents the default size of the column buffer.
            /// </summary>
            public static int InitialColumnBufferSize = 50;

        }

        /// <summary>
        /// Structure that represents charecter constants.
        /// </summary>
        private struct Letters {

            /// <summary>
            /// Represents the LF character ('\n').
            /// </summary>
            public const char Lf = '\n';

            /// <summary>
            /// Represents the CR character ('\r').
            /// </summary>
            public const char Cr = '\r';

            /// <summary>
            /// Represents the Space character (' ').
            /// </summary>
            public const char Space = ' ';

            /// <summary>
            /// Represents the Null character.
            /// </summary>
            public const char Null = '\0';

        }

        /// <summary>
        /// The data buffer that holds file data at one time.
        /// </summary>
        private struct DataBuffer {

            /// <summary>
            /// Represents a buffer that holds file data at one time.
            /// </summary>
            public char[] Buffer;

            /// <summary>
            /// Represents the position in the data buffer.
            /// </summary>
            public int Position;

            /// <summary>
            /// Represents the current buffer count.
            /// </summary>
            public int Count;

            /// <summary>
            /// Represents the position of the start of a record.
            /// </summary>
            public int RecordStart;

            /// <summary>
            /// Creates a new <see cref="DataBuffer"/> structure.
            /// </summary>
            /// <returns>A newly created <see cref="DataBuffer"/> structure.</returns>
            public static DataBuffer Create() {
                // Data is read in chunks of MaxBufferSize (1024) chars. A record or column longer
                // than one chunk is pieced together from several chunks through the column and raw
                // buffers.
                DataBuffer db = new DataBuffer();
                db.Buffer = new char[StaticSettings.MaxBufferSize];
                db.Position = 0;
                db.Count = 0;
                db.RecordStart = 0;
                return db;
            }

        }

        /// <summary>
        /// The column buffer that holds a fragmented column.
        /// </summary>
        private struct ColumnBuffer {

            /// <summary>
            /// Represents a buffer that holds a fragmented column.
            /// </summary>
            public char[] Buffer;

            /// <summary>
            /// Represents the position in the column buffer.
            /// </summary>
            public int Position;

            /// <summary>
            /// Creates a new <see cref="ColumnBuffer"/> structure.
            /// </summary>
            /// <returns>A newly created <see cref="ColumnBuffer"/> structure.</returns>
            public static ColumnBuffer Create() {
                ColumnBuffer cb = new ColumnBuffer();
                // Starts at 50 chars. ReadRecord grows it when a column is split across chunk
                // reads.
                cb.Buffer = new char[StaticSettings.InitialColumnBufferSize];
                cb.Position = 0;
                return cb;
            }

        }

        /// <summary>
        /// The raw record buffer that holds a fragmented raw record.
        /// </summary>
        private struct RawRecordBuffer {

            /// <summary>
            /// Represents a buffer that holds a fragmented raw record.
            /// </summary>
            public char[] Buffer;

            /// <summary>
            /// Represents the position in the raw record buffer.
            /// </summary>
            public int Position;

            /// <summary>
            /// Creates a new <see cref="RawRecordBuffer"/> structure.
            /// </summary>
            /// <returns>A newly created <see cref="RawRecordBuffer"/> structure.</returns>
            public static RawRecordBuffer Create() {
                RawRecordBuffer rb = new RawRecordBuffer();
                // Starts at 50 * 10 = 500 chars. CheckDataLength grows it when a raw record spans
                // more than that.
                rb.Buffer = new char[StaticSettings.InitialColumnBufferSize * StaticSettings.InitialColumnCount];
                rb.Position = 0;
                return rb;
            }

        }

        /// <summary>
        /// Represents the settings of this reader that a user specifies.
        /// </summary>
        public UserSettings Settings {
            get {
                return userSettings;
            }
        }

        /// <summary>
        /// Represents the raw data of the current record.
        /// </summary>
        public string RawRecord {
            get {
                return rawRecord;
            }
        }

        /// <summary>
        /// Represents the columns of data.
        /// </summary>
        public ColumnCollection Columns {
            get {
                return columns;
            }
            set {
                columns = value;
            }
        }

        /// <summary>
        /// Represents a column at a particular index.
        /// </summary>
        public string this[string columnName] {
            get {
                CheckDisposed();
                // The name is turned into a position in Columns, and the value is then read by
                // that position.
                int index = columns.GetIndex(columnName);
                return this[index];
            }
        }

        /// <summary>
        /// Represents settings that the user can configure.
        /// </summary>
        public class UserSettings {

            /// <summary>
            /// Represents whether the raw record will be captured.
            /// </summary>
            internal bool captureRawRecord = true;

            /// <summary>
            /// Gets or sets whether the raw record will be captured.
            /// </summary>
            public bool CaptureRawRecord {
                get {
                    return captureRawRecord;
                }
                set {
                    captureRawRecord = value;
                }
            }

            internal UserSettings() { }

        }

        /// <summary>
        /// Represents a column that contains attributes about the column.
        /// <para>You must set the settings of this column before parsing.</para>
        /// </summary>
        public sealed class Column {

            /// <summary>
            /// Represents the text alignment in this column.
            /// </summary>
            internal TextAlignment alignment;

            /// <summary>
            /// Represents the padding char of this column.
            /// </summary>
            internal char paddingChar = ' ';

            /// <summary>
            /// Represents whether this column should be trimmed.
            /// </summary>
            internal bool trimPadding = true;

            /// <summary>
            /// Represents the width of this column.
            /// </summary>
            internal int width;

            /// <summary>
            /// Represents the minimum length of this column's value.
            /// </summary>
            internal int minLength;

            /// <summary>
            /// Represents the alignment of this column.
            /// </summary>
            public TextAlignment Alignment {
                get {
                    return alignment;
                }
                set {
                    alignment = value;
                }
            }

            /// <summary>
            /// Represents the padding char of this column.
            /// </summary>
            public char PaddingChar {
                get {
                    return paddingChar;
                }
                set {
                    paddingChar = value;
                }
            }

            /// <summary>
            /// Represents whether this columns padding should be trimmed.
            /// </summary>
            public bool TrimPadding {
                get {
                    return trimPadding;
                }
                set {
                    trimPadding = value;
                }
            }

            /// <summary>
            /// Represents the width of the column.
            /// </summary>
            public int Width {
                get {
                    return width;
                }
                set {
                    width = value;
                }
            }

            /// <summary>
            /// Represents the minimum length of the column.
            /// </summary>
            public int MinLength {
                get {
                    return minLength;
                }
                set {
                    minLength = value;
                }
            }

            /// <summary>
            /// Creates a new <see cref="Column"/> class.
            /// </summary>
            /// <param name="width">The width of the column.</param>
            public Column(int width) {
                this.width = width;
            }

        }

        /// <summary>
        /// Represents the columns in the column collection.
        /// </summary>
        public class ColumnCollection : NamedColumnCollection {

            /// <summary>
            /// Represents a column at a particular index.
            /// </summary>
            public Column this[int i] {
                get {
                    return base[i] as Column;
                }
                set {
                    base[i] = value;
                }
            }

            /// <summary>
            /// Represents a column at a particular index.
            /// </summary>
            public new Column this[string columnName] {
                get {
                    return base[columnName] as Column;
                }
                set {
                    base[columnName] = value;
                }
            }

            /// <summary>
            /// Adds a new <see cref="Column"/> to this collection.
            /// </summary>
            /// <param name="column"><see cref="Column"/> to add.</param>
            public void Add(Column column) {
                base.Add(column);
            }

            /// <summary>
            /// Adds a new <see cref="Column"/> to this collection.
            /// </summary>
            /// <param name="width">Width of the <see cref="Column"/> to add.</param>
            public void Add(int width) {
                base.Add(new Column(width));
            }

            /// <summary>
            /// Adds a new <see cref="Column"/> to this collection.
            /// </summary>
            /// <param name="width">Width of the <see cref="Column"/> to add.</param>
            /// <param name="columnName">Name of the <see cref="Column"/>.</param>
            public void Add(int width, string columnName) {
                base.Add(new Column(width), columnName);
            }

            /// <summary>
            /// Adds a new <see cref="Column"/> to this collection.
            /// </summary>
            /// <param name="column"><see cref="Column"/> to add.</param>
            /// <param name="columnName">Name of the <see cref="Column"/>.</param>
            public void Add(Column column, string columnName) {
                base.Add(column, columnName);
            }

        }

        /// <summary>
        /// Creates a new <see cref="FixedWidthReader"/> class.
        /// </summary>
        private FixedWidthReader() : base() {
            // Every slot of the values array starts as an empty string, so a slot that is never
            // read holds "" rather than null.
            ClearValues();
        }

        /// <summary>
        /// Creates a new <see cref="FixedWidthReader"/> class with the given string data parameter.
        /// </summary>
        /// <param name="fileName">The path of the file to read.</param>
        /// <param name="encoding">The encoding to read the file with.</param>
        public FixedWidthReader(string fileName, Encoding encoding) : this() {

            if (fileName == null) {
                throw new ArgumentNullException("fileName", "File name can not be null.");
            }
            if (encoding == null) {
                throw new ArgumentNullException("encoding", "Encoding can not be null.");
            }
            // The file's existence is checked here, but the file is only opened on the first read,
            // in CheckDataLength.
            if (!File.Exists(fileName)) {
                throw new FileNotFoundException("File " + fileName + " does not exist.");
            }
            this.fileName = fileName;
            this.encoding = encoding;
        }

        /// <summary>
        /// Creates a new <see cref="FixedWidthReader"/> class with the given string data parameter.
        /// </summary>
        /// <param name="fileName">The path of the file to read.</param>
        public FixedWidthReader(string fileName) : this(fileName, Encoding.Default) {
            // Only this overload detects a byte order mark. When an encoding is given explicitly,
            // it is used as given.
            detectBom = true;
        }

        /// <summary>
        /// Creates a new <see cref="FixedWidthReader"/> class with the given stream inputStream parameter.
        /// </summary>
        /// <param name="inputStream">The stream to read the data from.</param>
        public FixedWidthReader(TextReader inputStream) : this() {

            if (inputStream == null) {
                throw new ArgumentNullException("inputStream", "Input stream can not be null.");
            }
            // Because initialized is set, no file is opened later, and this reader is disposed
            // together with this instance.
            this.inputStream = inputStream;
            initialized = true;
        }

        /// <summary>
        /// Creates a new <see cref="FixedWidthReader"/> class with the given stream inputStream parameter.
        /// </summary>
        /// <param name="inputStream">The stream to read the data from.</param>
        /// <param name="encoding">The encoding to read the stream with.</param>
        public FixedWidthReader(Stream inputStream, Encoding encoding) : this(new StreamReader(inputStream, encoding, false)) { }

        /// <summary>
        /// Creates a new <see cref="FixedWidthReader"/> class with the given string data parameter.
        /// </summary>
        /// <param name="data">The string to read the data from.</param>
        public static FixedWidthReader Parse(string data) {
            if (data == null) {
                throw new ArgumentNullException("data", "Data can not be null.");
            }
            // The string is wrapped in a StringReader, so it is parsed the same way as any other
            // stream.
            return new FixedWidthReader(new StringReader(data));
        }

        /// <summary>
        /// Clears the existing values in the values string array.
        /// </summary>
        private void ClearValues() {
            for (int i = 0; i < values.Length; i++) {
                this.values[i] = "";
            }
        }

        /// <summary>
        /// Gets a <see cref="DataTable"/> that represents the Read records.
        /// </summary>
        /// <param name="maxRecords">The maximum number of records to read.</param>
        /// <returns>The <see cref="DataTable"/> that represents the Read records.</returns>
        public DataTable ReadToEnd(ulong maxRecords) {
            DataTable dt = new DataTable();
            // BeginLoadData suspends notifications, index upkeep and constraint checks until
            // EndLoadData, which speeds up the bulk Add below.
            dt.BeginLoadData();
            // Columns first get positional names Column1, Column2 and so on, and named columns are
            // then renamed in place. With three columns where only the second is named "Id", the
            // result is Column1, Id, Column3.
            for (int i = 0; i < columns.Count; i++) {
                dt.Columns.Add("Column" + (i + 1).ToString());
            }
            foreach (string columnName in columns.Names) {
                dt.Columns[columns.GetIndex(columnName)].ColumnName = columnName;
            }
            // A limit of 0 means no limit. The limit is compared with the reader's running
            // currentRecord, so records read before this call count toward it. The limit is tested
            // before ReadRecord, so no extra record is consumed.
            bool usingMaxRecords = maxRecords != 0;
            DataRowCollection rows = dt.Rows;
            while ((!usingMaxRecords || currentRecord < maxRecords) && ReadRecord()) {
                rows.Add(this.Values);
            }
            dt.EndLoadData();
            return dt;
        }

        /// <summary>
        /// Gets a <see cref="DataTable"/> that represents the read records.
        /// </summary>
        /// <returns>The <see cref="DataTable"/> that represents the read records.</returns>
        public DataTable ReadToEnd() {
            return ReadToEnd(0);
        }

        /// <summary>
        /// Reads a record from the data.
        /// </summary>
        /// <returns>True if there is a record to read it.</returns>
        public override bool ReadRecord() {
            CheckDisposed();
            bool valid = false;
            if (hasMoreData) {
                // This is checked on every call while data remains, so columns can still be added
                // after construction, as long as it is before the first read.
                if (columns.Count == 0) {
                    throw new InvalidOperationException("At least one column must exist in the column collection. Columns may be added to the collection using the Columns property and its Add method.");
                }
                bool skippingChars = true;
                char prevChar = Letters.Null;
                // On the first call nothing has been loaded yet, so this pass is skipped and the
                // first load happens in the column loop below.
                if (dataBuffer.Count > 0) {
                    do {
                        if (dataBuffer.Position == dataBuffer.Count) {
                            CheckDataLength();
                        } else {
                            // At most one line terminator is consumed before the record: a lone
                            // CR, a lone LF, or CR followed by LF. prevChar survives a buffer
                            // reload, so a CRLF split across two chunks still counts as one
                            // terminator. A second terminator, as in "\n\n", fails the test and
                            // becomes the first char of the record.
                            char c = dataBuffer.Buffer[dataBuffer.Position];
                            //skipping non significant chars
                            if ((c == Letters.Lf && prevChar != Letters.Lf) || (c == Letters.Cr && prevChar != Letters.Lf && prevChar != Letters.Cr)) {
                                dataBuffer.Position++;
                                // Moving RecordStart past each skipped char keeps the terminator
                                // out of RawRecord.
                                dataBuffer.RecordStart = dataBuffer.Position;
                                prevChar = c;
                                skippingChars = true;
                            } else {
                                skippingChars = false;
                            }
                        }
                    } while (hasMoreData && skippingChars);
                }
                // A new record starts here, so any raw fragment left from a previous call is
                // discarded.
                rawBuffer.Position = 0;
                dataBuffer.RecordStart = dataBuffer.Position;
                int currentColumn = 0;
                // Columns are cut by width alone. A CR or LF inside a column's span becomes part
                // of its value, and a line shorter than the total width takes chars from the next
                // line.
                while (hasMoreData && currentColumn < columns.Count) {
                    if (dataBuffer.Position == dataBuffer.Count) {
                        CheckDataLength();
                    } else {
                        Column column = columns[currentColumn];
                        //check that the available chars are enough to fill the column
                        if (dataBuffer.Count - dataBuffer.Position >= column.width - columnBuffer.Position) {
                            string value = "";
                            if (columnBuffer.Position == 0) {
                                value = new string(dataBuffer.Buffer, dataBuffer.Position, column.width);
                            } else {
                                // Example: width 8 with 3 chars saved from the previous chunk
                                // takes the other 5 from the start of this chunk.
                                value = new string(columnBuffer.Buffer, 0, columnBuffer.Position) + new string(dataBuffer.Buffer, dataBuffer.Position, column.width - columnBuffer.Position);
                            }
                            if (column.trimPadding) {
                                // Any alignment other than Left puts the padding on the left, so
                                // padding is trimmed from the start. Example: width 6, right
                                // aligned, padding '0': "000042" becomes "42".
                                value = column.alignment != TextAlignment.Left ? value.TrimStart(new char[] { column.paddingChar }) : value.TrimEnd(new char[] { column.paddingChar });
                                // MinLength only applies when trimming. With MinLength 3, the "42"
                                // above is padded back to "042", and a value made only of padding
                                // trims to "" and is then padded back up to MinLength.
                                if (value.Length < column.minLength) {
                                    value = column.alignment != TextAlignment.Left ? value.PadLeft(column.minLength, column.paddingChar) : value.PadRight(column.minLength, column.paddingChar);
                                }
                            }
                            // The values array doubles when there are more columns than slots,
                            // keeping the values already stored.
                            if (currentColumn == values.Length) {
                                var newValues = new string[values.Length * 2];
                                Array.Copy(values, 0, newValues, 0, values.Length);
                                values = newValues;
                            }
                            values[currentColumn] = value;
                            // Only the part taken from this chunk advances the position, because
                            // the saved part was consumed in an earlier chunk.
                            dataBuffer.Position += column.width - columnBuffer.Position;
                            columnBuffer.Position = 0;
                            currentColumn++;
                            if (currentColumn == columns.Count) {
                                valid = true;
                            }
                        } else {
                            //not enough chars to fill the column
                            //buffering the column
                            if (columnBuffer.Buffer.Length < (dataBuffer.Count - dataBuffer.Position) + columnBuffer.Position) {
                                char[] newColumnBuffer = new char[columnBuffer.Buffer.Length + Math.Max(dataBuffer.Count - dataBuffer.Position, columnBuffer.Buffer.Length)];
                                Array.Copy(columnBuffer.Buffer, 0, newColumnBuffer, 0, columnBuffer.Position);
                                columnBuffer.Buffer = newColumnBuffer;
                            }
                            Array.Copy(dataBuffer.Buffer, dataBuffer.Position, columnBuffer.Buffer, columnBuffer.Position, dataBuffer.Count - dataBuffer.Position);
                            columnBuffer.Position += dataBuffer.Count - dataBuffer.Position;
                            // Marking the chunk as used up makes the next pass call
                            // CheckDataLength for more data.
                            dataBuffer.Position = dataBuffer.Count;
                        }
                    }
                }
                // A record cut short by the end of data is not counted, and ReadRecord returns
                // false.
                if (valid) {
                    currentRecord++;
                } else {
                    //record parsing aborted
                    //clearing raw buffer
                    rawBuffer.Position = 0;
                }
            }
            // This is set even when no data remains, so it reflects the column collection at the
            // time of the call.
            columnsCount = columns.Count;
            if (userSettings.captureRawRecord) {
                //raw buffer only contains the fragmented raw record
                //regular record raw values are not copied into it since they're still in the data buffer
                if (rawBuffer.Position == 0) {
                    //regular record
                    rawRecord = new string(dataBuffer.Buffer, dataBuffer.RecordStart, dataBuffer.Position - dataBuffer.RecordStart);
                } else {
                    //fragmented raw record
                    rawRecord = new string(rawBuffer.Buffer, 0, rawBuffer.Position) + new string(dataBuffer.Buffer, dataBuffer.RecordStart, dataBuffer.Position - dataBuffer.RecordStart);
                }
            } else {
                rawRecord = "";
            }
            return valid;
        }

        /// <summary>
        /// Checks the data length and loads more data if needed.
        /// </summary>
        private void CheckDataLength() {
            //late initialization of the underlying stream
            if (!initialized) {
                // The file is opened on the first read with FileShare.ReadWrite, so other
                // processes may keep it open for writing. It uses the BOM setting chosen by the
                // constructor.
                if (fileName != null) {
                    inputStream = new StreamReader(new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, StaticSettings.MaxFileBufferSize, false), encoding, detectBom);
                }
                // The encoding is only needed to open the file, so it is dropped once the reader
                // exists.
                encoding = null;
                initialized = true;
            }
            // Before the chunk is overwritten, the record's chars from RecordStart to the end of
            // the chunk are saved. Count is 0 only before the first load, when there is nothing to
            // save. While terminators are being skipped, RecordStart equals Count, so nothing is
            // copied.
            if (userSettings.captureRawRecord && dataBuffer.Count > 0) {
                //if record has to fill another buffer, buffer the raw record parsed so far
                if (rawBuffer.Buffer.Length - rawBuffer.Position < dataBuffer.Count - dataBuffer.RecordStart) {
                    // The buffer grows by the larger of the needed length and twice its old
                    // length. Example: a 500-char buffer with 400 used that needs 1024 more
                    // becomes 500 + max(1024, 1000) = 1524.
                    var newRawBuffer = new char[rawBuffer.Buffer.Length + Math.Max(dataBuffer.Count - dataBuffer.RecordStart, rawBuffer.Buffer.Length * 2)];
                    Array.Copy(rawBuffer.Buffer, 0, newRawBuffer, 0, rawBuffer.Position);
                    rawBuffer.Buffer = newRawBuffer;
                }
                Array.Copy(dataBuffer.Buffer, dataBuffer.RecordStart, rawBuffer.Buffer, rawBuffer.Position, dataBuffer.Count - dataBuffer.RecordStart);
                rawBuffer.Position += dataBuffer.Count - dataBuffer.RecordStart;
            }
            try {
                // Read may return fewer chars than requested. Only a return of 0 means the end of
                // data, which stops every loop through hasMoreData.
                dataBuffer.Count = inputStream.Read(dataBuffer.Buffer, 0, dataBuffer.Buffer.Length);
            } catch {
                // The reader is closed first, and then the original exception is rethrown with its
                // stack trace.
                Close();
                throw;
            }
            if (dataBuffer.Count == 0) {
                hasMoreData = false;
            }
            // New data always starts at index 0, so a record continuing from the previous chunk
            // also starts there.
            dataBuffer.Position = 0;
            dataBuffer.RecordStart = 0;
        }

        /// <summary>
        /// Skips the record.
        /// </summary>
        /// <returns>Whether the record was valid.</returns>
        public bool SkipRecord() {
            CheckDisposed();
            bool valid = false;
            if (hasMoreData) {
                // The record is read in full and yields false if data ends before all columns are
                // filled. The count is then undone so ReadToEnd's limit is unaffected. RawRecord
                // still holds the skipped record's raw text.
                valid = ReadRecord();
                if (valid) {
                    currentRecord--;
                }
            }
            // Values are cleared even when nothing was read.
            ClearValues();
            return valid;
        }

        /// <summary>
        /// Skips the line.
        /// </summary>
        /// <returns>Whether the skip was passed the end of the data.</returns>
        public bool SkipLine() {
            CheckDisposed();
            bool valid = false;
            if (hasMoreData) {
                bool recordEnd = false;
                if (dataBuffer.Count > 0) {
                    //first skip the chars until at a significant char
                    char c = Letters.Cr;
                    do {
                        if (dataBuffer.Position == dataBuffer.Count) {
                            CheckDataLength();
                        } else {
                            c = dataBuffer.Buffer[dataBuffer.Position];
                            if (c == Letters.Lf || c == Letters.Cr) { //skipping non significant chars
                                dataBuffer.Position++;
                                dataBuffer.RecordStart = dataBuffer.Position;
                            }
                        }
                    } while (hasMoreData && (c == Letters.Lf || c == Letters.Cr));
                }
                //then skip until reaching record end or end of data
                do {
                    // The CR or LF that ends the line is not consumed, so the next ReadRecord or
                    // SkipLine skips it.
                    if (dataBuffer.Position == dataBuffer.Count) {
                        CheckDataLength();
                    } else {
                        // This becomes true once any char is seen after the leading line breaks. A
                        // result of false means the data ran out first.
                        valid = true;
                        char c = dataBuffer.Buffer[dataBuffer.Position];
                        if (c == Letters.Cr || c == Letters.Lf) {
                            recordEnd = true;
                        }
                        if (!recordEnd) {
                            dataBuffer.Position++;
                        }
                        // Keeping RecordStart equal to Position means a buffer reload here copies
                        // nothing into the raw buffer.
                        dataBuffer.RecordStart = dataBuffer.Position;
                    }
                } while (hasMoreData && !recordEnd);
            }
            // Skipping a line leaves the record count unchanged and clears the values and
            // RawRecord.
            ClearValues();
            rawRecord = "";
            return valid;
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing">Whether the object is being disposed.</param>
        protected override void Dispose(bool disposing) {
            if (!disposed) {
                // Managed references are released only on explicit disposal.
                if (disposing) {
                    encoding = null;
                    columns = null;
                    dataBuffer.Buffer = null;
                    columnBuffer.Buffer = null;
                    rawBuffer.Buffer = null;
                }
                // initialized is false only for a file that was never read, in which case no
                // stream was opened. A TextReader, or a Stream wrapped in a StreamReader, that was
                // given to a constructor is disposed here too, on explicit disposal only.
                if (disposing && initialized) {
                    inputStream.Dispose();
                }
                inputStream = null;
                disposed = true;
            }
        }

        /// <summary>
        /// Destroys the object.
        /// </summary>
        ~FixedWidthReader() {
            Dispose(false);
        }

    }

}
