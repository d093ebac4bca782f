/*
 * Models the compound document tree. StorageEntry keeps named children in a SortedList, and
 * StreamEntry wraps a byte array. Children sort by the same name rule as the directory trees, so
 * index-based access returns them in that order.
 */
using System;
using System.Collections;

namespace DataStreamParser.Xls.OLE
{
    internal class StorageEntry : DirectoryEntry
    {
        protected class OleRedBlackNameComparer : IComparer
        {
            #region IComparer Members

            /// <summary>
            /// Shorter names sort first, and names of equal length compare ordinally char by char:
            /// "B" sorts before "AA".
            /// </summary>
            int IComparer.Compare(object x, object y)
            {
                string xValue = (string)x;
                string yValue = (string)y;

                if (xValue.Length < yValue.Length) return -1;

                if (xValue.Length > yValue.Length) return 1;

                return string.CompareOrdinal(xValue, yValue);
            }

            #endregion
        }

        private SortedList items = new SortedList(new OleRedBlackNameComparer());

        public StorageEntry()
            : base(EntryType.Storage)
        {
        }

        /// <summary>
        /// Names longer than 31 characters throw; a name already present is ignored, and the first
        /// entry stays.
        /// </summary>
        public void Add(DirectoryEntry entry, string name)
        {
            if (name.Length > 31) throw new System.Exception("Name of entry is longer than maximum length of 31 characters: " + name + ".");

            if (!items.ContainsKey(name))
            {
                items.Add(name, entry);
            }
        }

        public int GetIndex(string name)
        {
            return items.IndexOfKey(name);
        }

        public string GetName(int index)
        {
            return (string)items.GetKey(index);
        }

        public int Count
        {
            get { return items.Count; }
        }

        public DirectoryEntry this[int index]
        {
            get { return (DirectoryEntry)items.GetByIndex(index); }
        }

        public DirectoryEntry this[string name]
        {
            get { return (DirectoryEntry)items[name]; }
            // The setter replaces any entry already stored under name.
            set { items[name] = value; }
        }

        public bool Contains(string name)
        {
            return items.ContainsKey(name);
        }

        public void Remove(string name)
        {
            items.Remove(name);
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }
    }

    internal class StreamEntry : DirectoryEntry
    {
        private byte[] data;

        public byte[] Data
        {
            get { return data; }
        }

        /// <summary>
        /// The array is stored as given, not copied.
        /// </summary>
        public StreamEntry(byte[] data)
            : base(EntryType.Stream)
        {
            this.data = data;
        }
    }
}
