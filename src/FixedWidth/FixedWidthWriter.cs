using System;
using System.IO;
using System.Text;
using System.Data;
using DataStreamParser.Common;

namespace DataStreamParser.FixedWidth {
    /// <summary>
    /// Represents a writer that can write fixed column width csv data.
    /// </summary>
    public sealed class FixedWidthWriter : WriterBase {

        /// <summary>
        /// Represents the current column index.
        /// </summary>
        private int currentColumnIndex;

        /// <summary>
        /// Represents settings that the user can configure.
        /// </summary>
        public class UserSettings {

            /// <summary>
            /// Represents the delimiter that will be put at the end of a record.
            /// </summary>
            internal char recordDelimiter;

            /// <summary>
            /// Represents whether the user wants a custom record delimiter.
            /// </summary>
            internal bool useCustomRecordDelimiter = false;

            /// <summary>
            /// Represents whether the user wants to use a record delimiter.
            /// </summary>
            internal bool useRecordDelimiter = true;

            /// <summary>
            /// Represents the delimiter that will be put at the end of a record.
            /// <para>The default is the carriage return + line feed delimiter.</para>
            /// </summary>
            public char RecordDelimiter {
                get {
                    return recordDelimiter;
                }
                set {
                    // Any assignment, including '\0', switches EndRecord from WriteLine to writing
                    // this single char.
                    recordDelimiter = value;
                    useCustomRecordDelimiter = true;
                }
            }

            /// <summary>
            /// Represents whether the user wants to use a record delimiter.
            /// </summary>
            public bool UseRecordDelimiter {
                get {
                    return useRecordDelimiter;
                }
                set {
                    // With false, records follow each other with no separator, and each one is
                    // still the sum of the column widths long.
                    useRecordDelimiter = value;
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
            /// Represents the width of this column.
            /// </summary>
            internal int width;

            /// <summary>
            /// Represents the text alignment in this column.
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
        public sealed class ColumnCollection : NamedColumnCollection {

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
            /// Adds a new column to this collection.
            /// </summary>
            /// <param name="column">Column to add.</param>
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
            /// <param name="columnName"> Name of the <see cref="Column"/>.</param>
            public void Add(int width, string columnName) {
                base.Add(new Column(width), columnName);
            }

            /// <summary>
            /// Adds a new <see cref="Column"/> to this collection.
            /// </summary>
            /// <param name="column"><see cref="Column"/> to add.</param>
            /// <param name="columnName">Name <see cref="Column"/>.</param>
            public void Add(Column column, string columnName) {
                base.Add(column, columnName);
            }

        }

        /// <summary>
        /// Structure that represents control and character constants.
        /// </summary>
        private struct Letters {

            /// <summary>
            /// Represents the Null character.
            /// </summary>
            public const char Null = '\0';

            /// <summary>
            /// Represents the Space character (' ').
            /// </summary>
            public const char Space = ' ';

        }

        /// <summary>
        /// Represents the settings of this writer that a user specifies.
        /// </summary>
        public UserSettings Settings {
            get {
                return userSettings;
            }
        }

        /// <summary>
        /// Represents the columns in this data.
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
        /// Represents the settings for this class.
        /// </summary>
        private UserSettings userSettings = new UserSettings();

        /// <summary>
        /// Represents the columns in this data.
        /// </summary>
        private ColumnCollection columns = new ColumnCollection();

        /// <summary>
        /// Creates a new <see cref="FixedWidthWriter"/> class with the given string data parameter.
        /// </summary>
        /// <param name="fileName">The path of the file to write.</param>
        /// <param name="encoding">The encoding to write the file with.</param>
        public FixedWidthWriter(string fileName, Encoding encoding) {

            if (fileName == null) {
                throw new ArgumentNullException("fileName", "File name can not be null.");
            }
            if (encoding == null) {
                throw new ArgumentNullException("encoding", "Encoding can not be null.");
            }
            this.fileName = fileName;
            this.encoding = encoding;
            Init();
        }

        /// <summary>
        /// Creates a new <see cref="FixedWidthWriter"/> class with the given string data parameter.
        /// </summary>
        /// <param name="fileName">The path of the file to write.</param>
        public FixedWidthWriter(string fileName) : this(fileName, Encoding.Default) { }

        /// <summary>
        /// Creates a new <see cref="FixedWidthWriter"/> class.
        /// </summary>
        /// <param name="outputStream">The stream to write the values to.</param>
        public FixedWidthWriter(TextWriter outputStream) {
            if (outputStream == null) {
                throw new ArgumentNullException("outputStream", "Output stream can not be null.");
            }
            // The writer is used as is and is disposed together with this instance.
            this.outputStream = outputStream;
            initialized = true;
        }

        /// <summary>
        /// Creates a new <see cref="FixedWidthWriter"/> class with the given stream outputStream parameter.
        /// </summary>
        /// <param name="outputStream">The stream to write the data to.</param>
        /// <param name="encoding">The encoding to write the stream with.</param>
        public FixedWidthWriter(Stream outputStream, Encoding encoding) : this(new StreamWriter(outputStream, encoding)) { }

        /// <summary>
        /// Writes a value to the stream.
        /// </summary>
        /// <param name="content">The content to write to the stream.</param>
        public void Write(string content) {
            CheckDisposed();
            // A null value is written as a column made only of padding.
            if (content == null) {
                content = "";
            }
            //when we're out of bounds of the column list do nothing
            if (currentColumnIndex < columns.Count) {
                // Values past the last column are dropped without error, and the index only
                // advances while it is inside the column list.
                Column column = columns[this.currentColumnIndex++];
                // A value that is too long is cut to the width, keeping its leftmost chars
                // whatever the alignment. Example: with width 5, "1234567" becomes "12345". Right
                // aligned with padding '0', "42" becomes "00042".
                if (content.Length > column.width) {
                    content = content.Substring(0, column.width);
                } else if (column.alignment != TextAlignment.Left) {
                    content = content.PadLeft(column.width, column.paddingChar);
                } else {
                    content = content.PadRight(column.width, column.paddingChar);
                }
                // Nothing is written between columns, so position in the line alone separates
                // them.
                outputStream.Write(content);
            }
        }

        /// <summary>
        /// Writes all values to the stream.
        /// </summary>
        /// <param name="data">The data to write to the stream.</param>
        public void WriteAll(DataTable data) {
            if (data != null) {
                // Table columns are matched to writer columns by position, not by name. Extra
                // table columns are dropped, and missing ones are padded by EndRecord. A DBNull is
                // written as an empty column.
                int columnCount = data.Columns.Count;
                foreach (DataRow dr in data.Rows) {
                    for (int i = 0; i < columnCount; i++) {
                        this.Write(dr[i].ToString());
                    }
                    EndRecord();
                }
                // The output is flushed once, after all rows. A null table writes and flushes
                // nothing.
                outputStream.Flush();
            }
        }

        /// <summary>
        /// Writes a record to the stream.
        /// </summary>
        /// <param name="values">The values to write to the stream.</param>
        public void WriteRecord(string[] values) {
            // A null or empty array writes nothing, not even a blank record, whereas EndRecord on
            // its own writes one full record of padding. If Write was called before, values
            // continue from the current column.
            if (values != null && values.Length != 0) {
                foreach (string value in values) {
                    Write(value);
                }
                EndRecord();
            }
        }

        /// <summary>
        /// Writes all of the column delimiters to end the record.
        /// </summary>
        public void EndRecord() {
            CheckDisposed();
            // Filling the remaining columns keeps every record exactly the sum of the column
            // widths long.
            while (this.currentColumnIndex < columns.Count) {
                //empty the remaining columns
                Write("");
            }
            if (userSettings.useRecordDelimiter) {
                if (userSettings.useCustomRecordDelimiter) {
                    outputStream.Write(userSettings.recordDelimiter);
                } else {
                    // WriteLine writes the output's NewLine string.
                    outputStream.WriteLine();
                }
            }
            // The index is reset last, so the next Write starts at the first column.
            currentColumnIndex = 0;
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        /// <param name="disposing">Whether the object is being disposed.</param>
        protected override void Dispose(bool disposing) {
            if (!disposed) {
                if (disposing) {
                    encoding = null;
                }
                // A TextWriter, or a Stream wrapped in a StreamWriter, that was given to a
                // constructor is disposed along with this writer, on explicit disposal only.
                // Disposing a StreamWriter also flushes it.
                if (disposing && initialized) {
                    outputStream.Dispose();
                }
                outputStream = null;
                disposed = true;
            }
        }

        /// <summary>
        /// Destroys the object.
        /// </summary>
        ~FixedWidthWriter() {
            Dispose(false);
        }

    }

}
