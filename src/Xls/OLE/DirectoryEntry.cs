/*
 * Base for the two kinds of node in a compound document tree, storage and stream, with the kind
 * fixed at construction.
 */
namespace DataStreamParser.Xls.OLE
{
    internal abstract class DirectoryEntry
    {
        public enum EntryType
        {
            Stream,
            Storage
        }

        private EntryType type;

        public EntryType Type
        {
            get { return type; }
        }

        protected DirectoryEntry(EntryType type)
        {
            this.type = type;
        }
    }
}
