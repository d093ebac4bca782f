/*
 * Reads and writes OLE2 compound documents, which are sector-based containers holding a tree of
 * storages and streams. Load reads the whole input into memory and rebuilds the sector allocation
 * table (SAT), short SAT, directory chain and short-stream container. It then walks the
 * directory's sibling trees with a stack to fill StorageEntry and StreamEntry objects. Save counts
 * sectors over the tree, plans a fixed sector layout, then writes header, data, tables and
 * directory entries in exactly that order. RedBlackTree orders each storage's children so their
 * left, right and child links can be written.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

namespace DataStreamParser.Xls.OLE
{
    internal class CompoundDocument : StorageEntry
    {
        /// <summary>
        /// The signature is read as a little-endian 64-bit value from the first eight bytes; Load
        /// rejects any buffer that does not start with it.
        /// </summary>
        private const ulong CompoundDocumentID = 0xE11AB1A1E011CFD0;

        enum ByteOrder : ushort
        {
            BigEndian = 0xFEFF,
            LittleEndian = 0xFFFE
        }

        enum NodeColor : byte
        {
            Red = 0,
            Black = 1
        }

        enum EntryType : byte
        {
            Empty = 0,
            UserStorage = 1,
            UserStream = 2,
            LockBytes = 3,
            Property = 4,
            RootStorage = 5
        }

        /// <summary>
        /// Special values stored in SAT and short SAT slots in place of a next-sector number.
        /// </summary>
        struct SIDMarkers
        {
            public const int FreeSID = -1;
            public const int EndOfChainSID = -2;
            public const int SATSID = -3;
            public const int MSATSID = -4;
        }

        /// <summary>
        /// Holds one storage's children so Save can write them as the directory's left and right
        /// sibling links; nodes are ordered by OleRedBlackNameComparer, which puts shorter names
        /// first.
        /// </summary>
        protected class RedBlackTree
        {
            /// <summary>
            /// The tree starts empty, with root set to the sentinel; the comparer is the same one
            /// StorageEntry sorts its items with.
            /// </summary>
            private Node root = Node.Nil;
            private IComparer comparer = new OleRedBlackNameComparer();

            public Node Root
            {
                get { return root; }
            }

            /// <summary>
            /// Binary-search insertion followed by rebalancing. Equal names go right, because only
            /// a negative comparison turns left. The loop ends once the new node has been given a
            /// parent.
            /// </summary>
            public void Add(string name, DirectoryEntry entry)
            {
                // New nodes start red, because the public Node constructor leaves color at its
                // default value, Red.
                Node newNode = new Node(name, entry);

                if (root == Node.Nil)
                {
                    root = newNode;
                }
                else
                {
                    Node current = root;

                    while (newNode.Parent == Node.Nil)
                    {
                        if (comparer.Compare(name, current.Name) < 0)
                        {
                            if (current.Left == Node.Nil)
                            {
                                newNode.Parent = current;
                                current.Left = newNode;
                            }
                            else
                            {
                                current = current.Left;
                            }
                        }
                        else
                        {
                            if (current.Right == Node.Nil)
                            {
                                newNode.Parent = current;
                                current.Right = newNode;
                            }
                            else
                            {
                                current= current.Right;
                            }
                        }
                    }

                    FixAfterInsert(newNode);
                }

                // The root is forced black after every insert, which also repairs a red root left
                // when recoloring climbs to the top.
                root.Color = Node.NodeColor.Black;
            }

            /// <summary>
            /// Restores the red-black rules after an insert. While the parent is red, a red uncle
            /// means recoloring and moving up to the grandparent. A black uncle means at most two
            /// rotations, after which the parent is black and the loop ends. The climb stops at the
            /// root because the root's parent is the black sentinel.
            /// </summary>
            private void FixAfterInsert(Node node)
            {
                Node x = node;
                while (x.Parent.Color == Node.NodeColor.Red)
                {
                    Node p = x.Parent;
                    Node g = p.Parent;

                    if (p == g.Left)
                    {
                        Node uncle = g.Right;
                        if (uncle.Color == Node.NodeColor.Red)
                        {
                            p.Color = Node.NodeColor.Black;
                            uncle.Color = Node.NodeColor.Black;
                            g.Color = Node.NodeColor.Red;
                            x = g;
                        }
                        else
                        {
                            // For an inner grandchild, first rotate it to the outer side so that a
                            // single rotation at the grandparent fixes the subtree.
                            if (x == p.Right)
                            {
                                x = p;
                                RotateLeft(x);
                                p = x.Parent;
                                g = p.Parent;
                            }
                            p.Color = Node.NodeColor.Black;
                            g.Color = Node.NodeColor.Red;
                            RotateRight(g);
                        }
                    }
                    else
                    {
                        Node uncle = g.Left;
                        if (uncle.Color == Node.NodeColor.Red)
                        {
                            p.Color = Node.NodeColor.Black;
                            uncle.Color = Node.NodeColor.Black;
                            g.Color = Node.NodeColor.Red;
                            x = g;
                        }
                        else
                        {
                            if (x == p.Left)
                            {
                                x = p;
                                RotateRight(x);
                                p = x.Parent;
                                g = p.Parent;
                            }
                            p.Color = Node.NodeColor.Black;
                            g.Color = Node.NodeColor.Red;
                            RotateLeft(g);
                        }
                    }
                }
            }

            /// <summary>
            /// Raises node's right child into node's place and makes node its left child; the
            /// child's former left subtree becomes node's right subtree. The grandparent's link, or
            /// root, is then pointed at the raised child.
            /// </summary>
            private void RotateLeft(Node node)
            {
                node.Right.Parent = node.Parent;
                node.Parent = node.Right;
                node.Right = node.Right.Left;
                if (node.Right != Node.Nil) node.Right.Parent = node;

                node.Parent.Left = node;
                if (node.Parent.Parent == Node.Nil)
                {
                    root = node.Parent;
                }
                else
                {
                    if (node == node.Parent.Parent.Right)
                    {
                        node.Parent.Parent.Right = node.Parent;
                    }
                    else
                    {
                        node.Parent.Parent.Left = node.Parent;
                    }
                }
            }

            /// <summary>
            /// Mirror of RotateLeft: the left child rises and node becomes its right child.
            /// </summary>
            private void RotateRight(Node node)
            {
                node.Left.Parent = node.Parent;
                node.Parent = node.Left;
                node.Left = node.Left.Right;
                if (node.Left != Node.Nil) node.Left.Parent = node;

                node.Parent.Right = node;
                if (node.Parent.Parent == Node.Nil)
                {
                    root = node.Parent;
                }
                else
                {
                    if (node == node.Parent.Parent.Right)
                    {
                        node.Parent.Parent.Right = node.Parent;
                    }
                    else
                    {
                        node.Parent.Parent.Left = node.Parent;
                    }
                }
            }

            /// <summary>
            /// One tree node: Name is the sort key and Entry is the DirectoryEntry written for it.
            /// </summary>
            public class Node
            {
                private NodeColor color;
                private string name;
                private DirectoryEntry entry;
                private Node parent = Nil;
                private Node left = Nil;
                private Node right = Nil;

                private Node()
                {
                    color = NodeColor.Black;
                }

                /// <summary>
                /// The shared sentinel is built with the private constructor, so it is black and
                /// stands for every missing child and for the root's parent.
                /// </summary>
                public static Node Nil = new Node();

                public Node(string name, DirectoryEntry entry)
                {
                    this.name = name;
                    this.entry = entry;
                }

                public Node Left
                {
                    get { return left; }
                    set { left = value; }
                }

                public Node Right
                {
                    get { return right; }
                    set { right = value; }
                }

                public Node Parent
                {
                    get { return parent; }
                    set { parent = value; }
                }

                public NodeColor Color
                {
                    get { return color; }
                    set { color = value; }
                }

                public string Name
                {
                    get { return name; }
                }

                public DirectoryEntry Entry
                {
                    get { return entry; }
                }

                public enum NodeColor
                {
                    Red, Black
                }
            }
        }

        internal CompoundDocument()
        {
        }

        /// <summary>
        /// Sector n lies at file offset 512 + n × sectorSize, because sector 0 follows the 512-byte
        /// header. A bad signature or shifts, chains longer than the file allows, and directory
        /// cycles raise IOException.
        /// </summary>
        public static CompoundDocument Load(Stream data)
        {
            byte[] buffer = null;

            // The using disposes the caller's stream once it has been read to its end.
            using (data)
            using (MemoryStream ms = new MemoryStream())
            {
                byte[] buf = new byte[4092];
                for (int bytesRead = data.Read(buf, 0, buf.Length); bytesRead > 0; bytesRead = data.Read(buf, 0, buf.Length))
                {
                    ms.Write(buf, 0, bytesRead);
                }

                buffer = ms.ToArray();
            }

            if (BitConverter.ToUInt64(buffer, 0) != CompoundDocumentID)
            {
                throw new IOException("This is not a valid OLE2 compound document.");
            }

            // Sector size in bytes
            int sectorShift = BitConverter.ToInt16(buffer, 30);
            int shortSectorShift = BitConverter.ToInt16(buffer, 32);
            // Sizes are stored as powers of two: shift 9 gives 512-byte sectors and shift 6 gives
            // 64-byte short sectors. Shifts outside 7..30, or a short shift larger than the sector
            // shift, are rejected.
            if (sectorShift < 7 || sectorShift > 30 || shortSectorShift < 0 || shortSectorShift > sectorShift)
            {
                throw new IOException("This is not a valid OLE2 compound document.");
            }
            int sectorSize = (int)Math.Pow(2, sectorShift);
            // Each table slot is a 4-byte sector ID, so a 512-byte sector holds 128 of them.
            int idsPerSector = sectorSize / 4;
            int shortSectorSize = (int)Math.Pow(2, shortSectorShift);
            // The number of sectors the file can hold after the header, plus one; it bounds the
            // master SAT walk so a looping chain cannot run forever.
            int maxSectorCount = (buffer.Length - 512) / sectorSize + 1;

            // Header fields: the first directory sector at 48, the size below which streams live
            // in the short-stream container at 56, the first short SAT sector at 60 and the first
            // master SAT sector at 68.
            int directorySectorID = BitConverter.ToInt32(buffer, 48);
            int standardStreamSize = BitConverter.ToInt32(buffer, 56);
            int shortSATSectorID = BitConverter.ToInt32(buffer, 60);
            int masterSATSectorID = BitConverter.ToInt32(buffer, 68);

            // The SAT becomes one flat list: entry k holds the sector after sector k in its chain,
            // or a SIDMarkers value.
            ArrayList satIDs = new ArrayList();
            // The header holds up to 109 SAT sector IDs from byte 76; the first FreeSID ends the
            // list, and each listed sector contributes all of its IDs in order.
            for (int i = 0; i < 109; i++)
            {
                int sectorID = BitConverter.ToInt32(buffer, 76 + i * 4);
                if (sectorID == SIDMarkers.FreeSID) break;

                for (int j = 0; j < idsPerSector; j++)
                {
                    satIDs.Add(BitConverter.ToInt32(buffer, 512 + sectorID * sectorSize + j * 4));
                }
            }

            int masterSectorCount = 0;
            // Further SAT sector IDs come from the master SAT chain. Each master sector holds
            // idsPerSector − 1 IDs, with FreeSID slots skipped, and its last 4 bytes name the next
            // master sector.
            while (masterSATSectorID != SIDMarkers.FreeSID && masterSATSectorID != SIDMarkers.EndOfChainSID)
            {
                if (++masterSectorCount > maxSectorCount)
                {
                    throw new IOException("This is not a valid OLE2 compound document.");
                }
                for (int i = 0; i < idsPerSector - 1; i++)
                {
                    int sectorID = BitConverter.ToInt32(buffer, 512 + masterSATSectorID * sectorSize + i * 4);
                    if (sectorID == SIDMarkers.FreeSID) continue;
                    for (int j = 0; j < idsPerSector; j++)
                    {
                        satIDs.Add(BitConverter.ToInt32(buffer, 512 + sectorID * sectorSize + j * 4));
                    }
                }
                masterSATSectorID = BitConverter.ToInt32(buffer, 512 + masterSATSectorID * sectorSize + sectorSize - 4);
            }

            ArrayList directorySectorIDs = new ArrayList();
            directorySectorIDs.Add(directorySectorID);
            // The directory chain is followed through the SAT until EndOfChainSID; a chain longer
            // than the SAT's entry count must be looping, so it is rejected.
            for (int sid = (int)satIDs[directorySectorID]; sid != SIDMarkers.EndOfChainSID; sid = (int)satIDs[sid])
            {
                if (directorySectorIDs.Count >= satIDs.Count)
                {
                    throw new IOException("This is not a valid OLE2 compound document.");
                }
                directorySectorIDs.Add(sid);
            }

            // The short SAT has the same flat layout as the SAT but is indexed by short sector
            // number; its own sectors are chained through the SAT.
            ArrayList ssats = new ArrayList();
            int ssatSectorCount = 0;
            while (shortSATSectorID != SIDMarkers.EndOfChainSID)
            {
                if (++ssatSectorCount > satIDs.Count)
                {
                    throw new IOException("This is not a valid OLE2 compound document.");
                }
                for (int i = 0; i < idsPerSector; i++)
                {
                    ssats.Add(BitConverter.ToInt32(buffer, 512 + shortSATSectorID * sectorSize + i * 4));
                }
                shortSATSectorID = (int)satIDs[shortSATSectorID];
            }

            ArrayList shortStreamSectorIDs = new ArrayList();
            // Entry 0, at the very start of the first directory sector, is the root entry. Its
            // start sector at offset 116 begins the short-stream container, whose sectors are
            // listed in order so a short sector can be found by position.
            int shortStreamSectorID = BitConverter.ToInt32(buffer, 512 + directorySectorID * sectorSize + 116);
            while (shortStreamSectorID != SIDMarkers.FreeSID && shortStreamSectorID != SIDMarkers.EndOfChainSID)
            {
                if (shortStreamSectorIDs.Count >= satIDs.Count)
                {
                    throw new IOException("This is not a valid OLE2 compound document.");
                }
                shortStreamSectorIDs.Add(shortStreamSectorID);
                shortStreamSectorID = (int)satIDs[shortStreamSectorID];
            }

            CompoundDocument root = new CompoundDocument();

            // The root entry's child field at offset 76 points at the top of the tree of
            // root-level children; -1 means there are none.
            int rootChildID = BitConverter.ToInt32(buffer, 512 + directorySectorID * sectorSize + 76);
            // Each stack item pairs a directory entry ID with the storage that entry is added to.
            Stack stack = new Stack();
            if (rootChildID != -1)
            {
                stack.Push(new object[] { rootChildID, root });
            }

            int directoryEntriesPerSector = sectorSize / 128;
            // Each entry ID may be visited only once; meeting it again means the left, right or
            // child links form a cycle.
            Hashtable visitedIDs = new Hashtable();
            while (stack.Count > 0)
            {
                object[] item = (object[])stack.Pop();

                int currentID = (int)item[0];
                if (visitedIDs.ContainsKey(currentID))
                {
                    throw new IOException("This is not a valid OLE2 compound document.");
                }
                visitedIDs[currentID] = true;
                StorageEntry currentStorage = (StorageEntry)item[1];
                // Directory entries are 128 bytes. With 512-byte sectors there are 4 per sector,
                // so entry 6 is read from the second directory sector at byte 256.
                int offset = 512 + sectorSize * (int)directorySectorIDs[currentID / directoryEntriesPerSector] + (currentID % directoryEntriesPerSector) * 128;
                // The stored length counts bytes including the UTF-16 terminating null, which the
                // -2 leaves out of the name.
                int nameLength = BitConverter.ToInt16(buffer, offset + 64);
                string name = Encoding.Unicode.GetString(buffer, offset, nameLength - 2);
                // Left and right siblings belong to the same storage as the current entry, so they
                // are pushed with currentStorage.
                int left = BitConverter.ToInt32(buffer, offset + 68);
                if (left != -1) stack.Push(new object[] { left, currentStorage });
                int right = BitConverter.ToInt32(buffer, offset + 72);
                if (right != -1) stack.Push(new object[] { right, currentStorage });

                // Only storages and streams are built; an entry of any other type adds nothing,
                // though its siblings have already been pushed.
                switch ((EntryType)buffer[offset + 66])
                {
                    case EntryType.UserStorage:
                        // The new storage's children are pushed with it as their parent. It is
                        // added to its own parent at once and filled in as those items are popped
                        // later.
                        int directory = BitConverter.ToInt32(buffer, offset + 76);
                        StorageEntry storage = new StorageEntry();
                        if (directory != -1)
                            stack.Push(new object[] { directory, storage });
                        currentStorage.Add(storage, name);
                        break;

                    case EntryType.UserStream:
                        int sectorID = BitConverter.ToInt32(buffer, offset + 116);
                        int size = BitConverter.ToInt32(buffer, offset + 120);
                        // A stream whose chain starts at EndOfChainSID holds no data and is not
                        // added to the storage.
                        if (sectorID == SIDMarkers.EndOfChainSID) break;
                        if (size < 0 || size > buffer.Length)
                        {
                            throw new IOException("This is not a valid OLE2 compound document.");
                        }
                        byte[] streamData = new byte[size];

                        // Streams smaller than the header cutoff live in short sectors inside the
                        // short-stream container; larger ones are chained directly through the
                        // SAT.
                        if (size < standardStreamSize)
                        {
                            int i = 0;
                            while (sectorID != SIDMarkers.EndOfChainSID)
                            {
                                // Every chunk is a full short sector except chunk number size /
                                // shortSectorSize, which gets the remainder: size 100 with 64-byte
                                // short sectors copies 64 bytes, then 36.
                                int rest = ((i == size / shortSectorSize) ? (size % shortSectorSize) : shortSectorSize);
                                // Short sector k lies k × shortSectorSize bytes into the
                                // container. With 512/64 sizes, short sector 10 is in the
                                // container's second sector (640 / 512 = 1), at byte (10 % 8) × 64
                                // = 128.
                                Array.Copy(buffer, 512 + (int)shortStreamSectorIDs[(sectorID * shortSectorSize) / sectorSize] * sectorSize + (sectorID % (sectorSize / shortSectorSize)) * shortSectorSize, streamData, i * shortSectorSize, rest);
                                sectorID = (int)ssats[sectorID];
                                i++;
                            }
                        }
                        else
                        {
                            int i = 0;
                            while (sectorID != SIDMarkers.EndOfChainSID)
                            {
                                // The same remainder rule with full sectors, following the chain
                                // through the SAT.
                                int rest = ((i == size / sectorSize) ? (size % sectorSize) : sectorSize);
                                Array.Copy(buffer, 512 + sectorID * sectorSize, streamData, i * sectorSize, rest);
                                sectorID = (int)satIDs[sectorID];
                                i++;
                            }
                        }

                        currentStorage.Add(new StreamEntry(streamData), name);

                        break;
                }
            }

            buffer = null;

            return root;
        }

        /// <summary>
        /// FileMode.Create replaces any existing file, and the file is closed after writing.
        /// </summary>
        public void Save(string fileName)
        {
            using (FileStream output = new FileStream(fileName, FileMode.Create))
            {
                Save(output);
            }
        }

        /// <summary>
        /// Writes a version 3 document with 512-byte sectors, 64-byte short sectors and a 4096-byte
        /// cutoff. Sector numbers in the header, SAT and directory come from the planned layout,
        /// not from stream positions, so the writes must follow that plan exactly. Disposing the
        /// writer at the end also closes outputStream.
        /// </summary>
        public void Save(Stream outputStream)
        {
            int sectorSize = (int)Math.Pow(2, 9);
            int idsPerSector = sectorSize / 4;
            int shortSectorSize = (int)Math.Pow(2, 6);
            int satSectorCount = 0;
            int directoryStart = SIDMarkers.EndOfChainSID;
            int standardStreamSize = 4096;
            int shortSATSectorStart = SIDMarkers.EndOfChainSID;
            int shortSATSectorCount = 0;
            int shortStreamStart = SIDMarkers.EndOfChainSID;
            int masterChainSectorCount = 0;
            int masterChainStart = SIDMarkers.EndOfChainSID;
            int streamSectorCount = 0;
            int smallSectorCount = 0;

            // Starts at 1 for the root entry, which is written even when the tree is empty.
            int directoryEntryCount = 1;

            // Streams are split by size in depth-first order. That same order is used later both
            // for their data and for their SAT or short SAT chains.
            ArrayList streams = new ArrayList();
            ArrayList smallStreams = new ArrayList();
            Stack stack = new Stack();

            if (Count > 0)
            {
                // Stack items are (storage, next child index) pairs, so the walk can resume a
                // parent after finishing a sub-storage.
                stack.Push(new object[] { this, 0 });
            }

            while (stack.Count > 0)
            {
                object[] item = (object[])stack.Pop();
                StorageEntry storage = (StorageEntry)item[0];
                int position = (int)item[1];

                while (position < storage.Count)
                {
                    DirectoryEntry entry = storage[position];
                    string name = storage.GetName(position);
                    if (entry.Type == DirectoryEntry.EntryType.Stream)
                    {
                        byte[] data = ((StreamEntry)entry).Data;
                        if (data.Length < standardStreamSize)
                        {
                            // Small streams are counted in 64-byte short sectors, rounded up: 100
                            // bytes need 2.
                            smallSectorCount += (int)Math.Ceiling(data.Length / (double)shortSectorSize);
                            smallStreams.Add(data);
                        }
                        else
                        {
                            streamSectorCount += (int)Math.Ceiling(data.Length / (double)sectorSize);
                            streams.Add(data);
                        }
                        directoryEntryCount++;
                        position++;
                    }
                    else if (entry.Type == DirectoryEntry.EntryType.Storage)
                    {
                        // Saves the point to resume at in the current storage, then descends into
                        // the sub-storage from its first child.
                        if (storage.Count > position)
                        {
                            stack.Push(new object[] { storage, position + 1 });
                        }
                        storage = (StorageEntry)entry;
                        position = 0;
                        directoryEntryCount++;
                    }
                }
            }

            int totalSectorCount = streamSectorCount;

            // Each entry takes 128 bytes, four per sector: 5 entries need 2 directory sectors.
            int directorySectorCount = (int)Math.Ceiling(directoryEntryCount * 128 / (double)sectorSize);
            totalSectorCount += directorySectorCount;

            int shortSectorsPerSector = sectorSize / shortSectorSize;
            // The short-stream container is stored in ordinary sectors of 8 short sectors each.
            int shortStreamSectorCount = (int)Math.Ceiling(smallSectorCount / (double)shortSectorsPerSector);
            totalSectorCount += shortStreamSectorCount;

            shortSATSectorCount = (int)Math.Ceiling(smallSectorCount / (double)idsPerSector);
            totalSectorCount += shortSATSectorCount;

            // The SAT must also describe its own sectors and the master SAT sectors, so its size
            // is raised until it covers them. Example: 128 other sectors first need 1 SAT sector,
            // then 129 entries need 2, and 130 still fit in 2, so the loop stops.
            while (satSectorCount < (int)Math.Ceiling((totalSectorCount + satSectorCount + masterChainSectorCount) / (double)idsPerSector))
            {
                satSectorCount = (int)Math.Ceiling((totalSectorCount + satSectorCount + masterChainSectorCount) / (double)idsPerSector);
                // Only SAT sectors beyond the 109 listed in the header need master sectors, and
                // each master sector lists 127 of them.
                masterChainSectorCount = (int)Math.Ceiling(Math.Max(0, satSectorCount - 109) / (double)(idsPerSector - 1));
            }

            totalSectorCount += satSectorCount;
            totalSectorCount += masterChainSectorCount;

            // Planned layout by sector number: large streams from sector 0, then the short-stream
            // container, master SAT, SAT, short SAT, and last the directory.
            int sectorIndex = 0;
            if (streamSectorCount > 0)
            {
                sectorIndex += streamSectorCount;
            }
            if (smallSectorCount > 0)
            {
                shortStreamStart = sectorIndex;
                sectorIndex += shortStreamSectorCount;
            }
            if (satSectorCount > 109)
            {
                masterChainStart = sectorIndex;
                sectorIndex += masterChainSectorCount;
            }

            // bat is the first SAT sector; the header and master SAT list bat, bat + 1 and onward.
            int bat = sectorIndex;
            sectorIndex += satSectorCount;

            if (shortSATSectorCount > 0)
            {
                shortSATSectorStart = sectorIndex;
                sectorIndex += shortSATSectorCount;
            }

            directoryStart = sectorIndex;

            Hashtable positions = new Hashtable();

            BinaryWriter document = new BinaryWriter(outputStream);

            try
            {
                // Header: signature, 16 zero bytes of class ID, minor version 62, major version 3,
                // byte order, shifts 9 and 6, then 10 reserved bytes. From offset 44 come the
                // counts and start sectors. With the 109 MSAT slots the header ends at exactly 512
                // bytes.
                document.Write(CompoundDocumentID);
                document.Write(0L);
                document.Write(0L);
                document.Write((ushort)62);
                document.Write((ushort)3);
                document.Write((ushort)ByteOrder.LittleEndian);
                document.Write((ushort)9);
                document.Write((ushort)6);
                for (int i = 0; i < 5; i++)
                {
                    document.Write((ushort)0);
                }
                document.Write(satSectorCount);
                document.Write(directoryStart);
                document.Write(0);
                document.Write(standardStreamSize);
                document.Write(shortSATSectorStart);
                document.Write(shortSATSectorCount);
                document.Write(masterChainStart);
                document.Write(masterChainSectorCount);

                // The header's 109 slots list the first SAT sectors; unused slots are FreeSID.
                for (int i = 0; i < 109; i++)
                {
                    if (i < satSectorCount)
                    {
                        document.Write(bat + i);
                    }
                    else
                    {
                        document.Write(SIDMarkers.FreeSID);
                    }
                }
                // Each large stream is padded with zeros to a whole sector, so the next one starts
                // on its planned sector.
                foreach (byte[] stream in streams)
                {
                    document.Write(stream);
                    if (stream.Length % sectorSize > 0)
                    {
                        for (int i = (int)(stream.Length % sectorSize); i < sectorSize; i++)
                        {
                            document.Write((byte)0);
                        }
                    }
                }

                // sectorIndex now counts short sectors, so the container's last sector can be
                // padded.
                sectorIndex = 0;
                foreach (byte[] stream in smallStreams)
                {
                    document.Write(stream);
                    if (stream.Length % shortSectorSize > 0)
                    {
                        for (int i = (int)(stream.Length % shortSectorSize); i < shortSectorSize; i++)
                        {
                            document.Write((byte)0);
                        }
                    }
                    sectorIndex += (int)Math.Ceiling(stream.Length / (double)shortSectorSize);
                }
                // Pads the container to a full sector: 10 short sectors use 640 bytes, so zeros
                // run from (10 % 8) × 64 = 128 to 512.
                if (sectorIndex % shortSectorsPerSector > 0)
                {
                    for (int i = (sectorIndex % shortSectorsPerSector) * shortSectorSize; i < sectorSize; i++)
                    {
                        document.Write((byte)0);
                    }
                }

                if (masterChainSectorCount > 0)
                {
                    // Master sector i lists SAT sectors 109 + i × 127 onward. Its last slot names
                    // the next, adjacent master sector, or EndOfChainSID.
                    for (int i = 0; i < masterChainSectorCount; i++)
                    {
                        for (int j = 0; j < idsPerSector - 1; j++)
                        {
                            if (109 + i * (idsPerSector - 1) + j < satSectorCount)
                            {
                                document.Write(bat + 109 + i * (idsPerSector - 1) + j);
                            }
                            else
                            {
                                document.Write(SIDMarkers.FreeSID);
                            }
                        }
                        if (i == masterChainSectorCount - 1)
                        {
                            document.Write(SIDMarkers.EndOfChainSID);
                        }
                        else
                        {
                            document.Write(masterChainStart + i + 1);
                        }
                    }
                }

                // SAT entries are written in layout order, so the k-th value describes sector k,
                // and sectorIndex runs one ahead as the "next sector". Example: streams of 1000
                // and 512 bytes start at sectors 0 and 2, with entries 1, EndOfChain, EndOfChain.
                sectorIndex = 1;
                foreach (byte[] stream in streams)
                {
                    // positions is keyed by the byte array reference, so the directory pass can
                    // find each StreamEntry.Data's start sector.
                    positions[stream] = sectorIndex - 1;
                    for (int i = 0; i < Math.Ceiling(stream.Length / (double)sectorSize) - 1; i++)
                    {
                        document.Write(sectorIndex++);
                    }
                    document.Write(SIDMarkers.EndOfChainSID);
                    sectorIndex++;
                }

                for (int i = 0; i < shortStreamSectorCount - 1; i++)
                {
                    document.Write(sectorIndex++);
                }
                if (shortStreamSectorCount > 0)
                {
                    document.Write(SIDMarkers.EndOfChainSID);
                    sectorIndex++;
                }

                // Master SAT and SAT sectors get marker values instead of chain links.
                for (int i = 0; i < masterChainSectorCount; i++)
                {
                    document.Write(SIDMarkers.MSATSID);
                    sectorIndex++;
                }

                for (int i = 0; i < satSectorCount; i++)
                {
                    document.Write(SIDMarkers.SATSID);
                    sectorIndex++;
                }

                for (int i = 0; i < shortSATSectorCount - 1; i++)
                {
                    document.Write(sectorIndex++);
                }
                if (shortSATSectorCount > 0)
                {
                    document.Write(SIDMarkers.EndOfChainSID);
                    sectorIndex++;
                }

                // The directory chain is the last part of the layout, so its final EndOfChainSID
                // needs no increment.
                for (int i = 0; i < directorySectorCount - 1; i++)
                {
                    document.Write(sectorIndex++);
                }
                document.Write(SIDMarkers.EndOfChainSID);

                // Fills the rest of the last SAT sector with FreeSID: 200 used entries leave 56
                // free slots.
                if (totalSectorCount % idsPerSector > 0)
                {
                    for (int i = totalSectorCount % idsPerSector; i < idsPerSector; i++)
                    {
                        document.Write(SIDMarkers.FreeSID);
                    }
                }

                // The short SAT uses the same scheme in short sector numbers, counting from the
                // container's first short sector.
                if (smallStreams.Count > 0)
                {
                    int shortPosition = 1;
                    foreach (byte[] stream in smallStreams)
                    {
                        // an empty stream holds no short sector, so its chain is empty
                        if (stream.Length == 0)
                        {
                            positions[stream] = SIDMarkers.EndOfChainSID;
                            continue;
                        }
                        positions[stream] = shortPosition - 1;
                        for (int i = 0; i < Math.Ceiling(stream.Length / (double)shortSectorSize) - 1; i++)
                        {
                            document.Write(shortPosition++);
                        }
                        document.Write(SIDMarkers.EndOfChainSID);
                        shortPosition++;
                    }

                    if (smallSectorCount % idsPerSector > 0)
                    {
                        for (int i = smallSectorCount % idsPerSector; i < idsPerSector; i++)
                        {
                            document.Write(SIDMarkers.FreeSID);
                        }
                    }
                }

                // IDs are handed out as nodes are queued, and the queue writes nodes in that same
                // order, so each left, right or child ID equals the slot where that entry is
                // written.
                RedBlackTree entryTree = GetTree(this);

                int directoryID = 0;
                // we need a queue for breadth-first-search, not a stack.
                Queue queue = new Queue();

                // now write out the dir entries, in breadth-first order.
                WriteEntryName(document, "Root Entry");
                // The name length is in bytes including the UTF-16 terminator: "Root Entry" gives
                // 22.
                document.Write((ushort)((("Root Entry".Length + 1) * 2)));
                document.Write((byte)EntryType.RootStorage);
                if (this.Count == 0) document.Write((byte)NodeColor.Red); else document.Write((byte)NodeColor.Black);
                document.Write(-1);
                document.Write(-1);
                if (entryTree.Root == RedBlackTree.Node.Nil)
                {
                    document.Write(-1);
                }
                else
                {
                    document.Write(++directoryID);
                    queue.Enqueue(entryTree.Root);
                }
                document.Write(0L);
                document.Write(0L);
                document.Write(0);
                // Timestamps are 100-nanosecond intervals since 1601-01-01 taken from local time;
                // every entry gets the same value in both fields.
                TimeSpan epochCorrection = DateTime.Now - new DateTime(1601, 1, 1);
                document.Write((long)(epochCorrection.TotalMilliseconds * 10000)); // CreationDate
                document.Write((long)(epochCorrection.TotalMilliseconds * 10000)); // LastModifyDate
                // The root's start sector and size describe the short-stream container:
                // smallSectorCount × 64 bytes from shortStreamStart, which stays EndOfChainSID
                // when there are no small streams.
                document.Write(shortStreamStart);
                document.Write(smallSectorCount * shortSectorSize);
                document.Write(0);

                while (queue.Count > 0)
                {
                    RedBlackTree.Node current = queue.Dequeue() as RedBlackTree.Node;
                    WriteEntryName(document, current.Name);
                    document.Write((ushort)((current.Name.Length + 1) * 2));
                    if (current.Entry.Type == DirectoryEntry.EntryType.Storage)
                        document.Write((byte)EntryType.UserStorage);
                    else
                        document.Write((byte)EntryType.UserStream);

                    if (current.Color == RedBlackTree.Node.NodeColor.Red)
                        document.Write((byte)NodeColor.Red);
                    else
                        document.Write((byte)NodeColor.Black);

                    if (current.Left == RedBlackTree.Node.Nil)
                    {
                        document.Write(-1);
                    }
                    else
                    {
                        document.Write(++directoryID);
                        queue.Enqueue(current.Left);
                    }

                    if (current.Right == RedBlackTree.Node.Nil)
                    {
                        document.Write(-1);
                    }
                    else
                    {
                        document.Write(++directoryID);
                        queue.Enqueue(current.Right);
                    }

                    if (current.Entry.Type == DirectoryEntry.EntryType.Storage)
                    {
                        // A storage's children get their own tree, whose root becomes this entry's
                        // child link and is queued after this node's siblings.
                        RedBlackTree lowEntryTree = GetTree(current.Entry as StorageEntry);
                        if (lowEntryTree.Root == RedBlackTree.Node.Nil)
                        {
                            document.Write(-1);
                        }
                        else
                        {
                            document.Write(++directoryID);
                            queue.Enqueue(lowEntryTree.Root);
                        }
                    }
                    else
                    {
                        document.Write(-1); // No child directory id.
                    }

                    document.Write(0L); // ClassIdentifier
                    document.Write(0L);
                    document.Write(0);
                    document.Write((long)(epochCorrection.TotalMilliseconds * 10000)); // CreationDate
                    document.Write((long)(epochCorrection.TotalMilliseconds * 10000)); // LastModifyDate

                    if (current.Entry.Type == DirectoryEntry.EntryType.Stream)
                    {
                        StreamEntry strmEntry = current.Entry as StreamEntry;
                        // The start comes from positions: a sector number for large streams, a
                        // short sector number for small ones, or EndOfChainSID for empty ones.
                        document.Write((int)positions[strmEntry.Data]);
                        document.Write(strmEntry.Data.Length);
                    }
                    else
                    {
                        document.Write(0);
                        document.Write(0);
                    }

                    document.Write(0);
                }

                // Zero-fills the last directory sector: 3 entries fill 384 bytes, so 32 four-byte
                // zeros reach 512.
                if (directoryEntryCount % (sectorSize / 128) > 0)
                {
                    for (int i = directoryEntryCount % (sectorSize / 128) * 128; i < sectorSize; i += 4)
                    {
                        document.Write(0);
                    }
                }
            }
            finally
            {
                document.Dispose();
            }
        }

        /// <summary>
        /// Writes the name as UTF-16, padded with zero chars to the 64-byte name field;
        /// StorageEntry limits names to 31 chars, so a terminator always remains.
        /// </summary>
        private static void WriteEntryName(BinaryWriter outputStream, string name)
        {
            outputStream.Write(Encoding.Unicode.GetBytes(name));

            for (int i = name.Length; i < 32; i++)
            {
                outputStream.Write((ushort)0);
            }
        }

        /// <summary>
        /// Builds the tree for one storage's direct children only; sub-storages get their own trees
        /// when Save reaches them.
        /// </summary>
        private static RedBlackTree GetTree(StorageEntry entry)
        {
            RedBlackTree result = new RedBlackTree();

            for (int i = 0; i < entry.Count; i++)
            {
                string name = entry.GetName(i);
                result.Add(name, entry[name]);
            }

            return result;
        }
    }
}
