using System;
using System.Collections;
using System.IO;
using System.Text;

namespace DataStreamParser.Xls.OLE
{
    internal class CompoundDocument : StorageEntry
    {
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

        struct SIDMarkers
        {
            public const int FreeSID = -1;
            public const int EndOfChainSID = -2;
            public const int SATSID = -3;
            public const int MSATSID = -4;
        }

        protected class RedBlackTree
        {
            private Node root = Node.Nil;
            private IComparer comparer = new OleRedBlackNameComparer();

            public Node Root
            {
                get { return root; }
            }

            public void Add(string name, DirectoryEntry entry)
            {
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

                root.Color = Node.NodeColor.Black;
            }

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

        public static CompoundDocument Load(Stream data)
        {
            byte[] buffer = null;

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
            int satSectorShift = BitConverter.ToInt16(buffer, 32);
            if (sectorShift < 7 || sectorShift > 30 || satSectorShift < 0 || satSectorShift > sectorShift)
            {
                throw new IOException("This is not a valid OLE2 compound document.");
            }
            int sectorSize = (int)Math.Pow(2, sectorShift);
            int shortSectorSize = sectorSize / 4;
            int satSectorSize = (int)Math.Pow(2, satSectorShift);
            int maxSectorCount = (buffer.Length - 512) / sectorSize + 1;

            int shortStreamSectorID = BitConverter.ToInt32(buffer, 48);
            int standardStreamSize = BitConverter.ToInt32(buffer, 56);
            int shortSATSectorID = BitConverter.ToInt32(buffer, 60);
            int longSATSectorID = BitConverter.ToInt32(buffer, 68);

            ArrayList satIDs = new ArrayList();
            for (int i = 0; i < 109; i++)
            {
                int sectorID = BitConverter.ToInt32(buffer, 76 + i * 4);
                if (sectorID == -1) break;

                for (int j = 0; j < shortSectorSize; j++)
                {
                    satIDs.Add(BitConverter.ToInt32(buffer, 512 + sectorID * sectorSize + j * 4));
                }
            }

            int masterSectorCount = 0;
            while (longSATSectorID != -1 && longSATSectorID != -2)
            {
                if (++masterSectorCount > maxSectorCount)
                {
                    throw new IOException("This is not a valid OLE2 compound document.");
                }
                for (int i = 0; i < shortSectorSize - 1; i++)
                {
                    int sectorID = BitConverter.ToInt32(buffer, 512 + longSATSectorID * sectorSize + i * 4);
                    if (sectorID == -1) continue;
                    for (int j = 0; j < shortSectorSize; j++)
                    {
                        satIDs.Add(BitConverter.ToInt32(buffer, 512 + sectorID * sectorSize + j * 4));
                    }
                }
                longSATSectorID = BitConverter.ToInt32(buffer, 512 + longSATSectorID * sectorSize + sectorSize - 4);
            }

            ArrayList ssatIDs = new ArrayList();
            ssatIDs.Add(shortStreamSectorID);
            for (int sid = (int)satIDs[shortStreamSectorID]; sid != -2; sid = (int)satIDs[sid])
            {
                if (ssatIDs.Count >= satIDs.Count)
                {
                    throw new IOException("This is not a valid OLE2 compound document.");
                }
                ssatIDs.Add(sid);
            }

            ArrayList ssats = new ArrayList();
            int ssatSectorCount = 0;
            while (shortSATSectorID != -2)
            {
                if (++ssatSectorCount > satIDs.Count)
                {
                    throw new IOException("This is not a valid OLE2 compound document.");
                }
                for (int i = 0; i < shortSectorSize; i++)
                {
                    ssats.Add(BitConverter.ToInt32(buffer, 512 + shortSATSectorID * sectorSize + i * 4));
                }
                shortSATSectorID = (int)satIDs[shortSATSectorID];
            }

            ArrayList streams = new ArrayList();
            int rootDirectorySectorID = BitConverter.ToInt32(buffer, 512 + shortStreamSectorID * sectorSize + 116);
            while (rootDirectorySectorID != -1 && rootDirectorySectorID != -2)
            {
                if (streams.Count >= satIDs.Count)
                {
                    throw new IOException("This is not a valid OLE2 compound document.");
                }
                streams.Add(rootDirectorySectorID);
                rootDirectorySectorID = (int)satIDs[rootDirectorySectorID];
            }

            CompoundDocument root = new CompoundDocument();

            int directorySID = BitConverter.ToInt32(buffer, 512 + shortStreamSectorID * sectorSize + 76);
            Stack stack = new Stack();
            if (directorySID != -1)
            {
                stack.Push(new object[] { directorySID, root });
            }

            int count = sectorSize / 128;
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
                int offset = 512 + sectorSize * (int)ssatIDs[currentID / count] + (currentID % count) * 128;
                int nameLength = BitConverter.ToInt16(buffer, offset + 64);
                string name = Encoding.Unicode.GetString(buffer, offset, nameLength - 2);
                int left = BitConverter.ToInt32(buffer, offset + 68);
                if (left != -1) stack.Push(new object[] { left, currentStorage });
                int right = BitConverter.ToInt32(buffer, offset + 72);
                if (right != -1) stack.Push(new object[] { right, currentStorage });

                switch ((EntryType)buffer[offset + 66])
                {
                    case EntryType.UserStorage:
                        int directory = BitConverter.ToInt32(buffer, offset + 76);
                        StorageEntry storage = new StorageEntry();
                        if (directory != -1)
                            stack.Push(new object[] { directory, storage });
                        currentStorage.Add(storage, name);
                        break;

                    case EntryType.UserStream:
                        int sectorID = BitConverter.ToInt32(buffer, offset + 116);
                        int size = BitConverter.ToInt32(buffer, offset + 120);
                        if (sectorID == SIDMarkers.EndOfChainSID) break;
                        if (size < 0 || size > buffer.Length)
                        {
                            throw new IOException("This is not a valid OLE2 compound document.");
                        }
                        byte[] streamData = new byte[size];

                        if (size < standardStreamSize)
                        {
                            int i = 0;
                            while (sectorID != -2)
                            {
                                int rest = ((i == size / satSectorSize) ? (size % satSectorSize) : satSectorSize);
                                Array.Copy(buffer, 512 + (int)streams[(sectorID * satSectorSize) / sectorSize] * sectorSize + (sectorID % (sectorSize / satSectorSize)) * satSectorSize, streamData, i * satSectorSize, rest);
                                sectorID = (int)ssats[sectorID];
                                i++;
                            }
                        }
                        else
                        {
                            int i = 0;
                            while (sectorID != -2)
                            {
                                int rest = 0;
                                rest = ((i == size / sectorSize) ? (size % sectorSize) : sectorSize);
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

        public void Save(string fileName)
        {
            using (FileStream output = new FileStream(fileName, FileMode.Create))
            {
                Save(output);
            }
        }

        public void Save(Stream outputStream)
        {
            int sectorSize = (int)Math.Pow(2, 9);
            int shortSectorSize = sectorSize / 4;
            int satSectorSize = (int)Math.Pow(2, 6);
            int satSectorCount = 0;
            int chainStart = -2;
            int standardStreamSize = 4096;
            int directoryStart = -2;
            int shortSATSectorCount = 0;
            int shortSATSectorStart = -2;
            int masterChainSectorCount = 0;
            int masterChainStart = -2;
            int streamSectorCount = 0;
            int smallSectorCount = 0;

            int sectorTotal = 1;

            ArrayList streams = new ArrayList();
            ArrayList smallStreams = new ArrayList();
            Stack stack = new Stack();

            if (Count > 0)
            {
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
                            smallSectorCount += (int)Math.Ceiling(data.Length / (double)satSectorSize);
                            smallStreams.Add(data);
                        }
                        else
                        {
                            streamSectorCount += (int)Math.Ceiling(data.Length / (double)sectorSize);
                            streams.Add(data);
                        }
                        sectorTotal++;
                        position++;
                    }
                    else if (entry.Type == DirectoryEntry.EntryType.Storage)
                    {
                        if (storage.Count > position)
                        {
                            stack.Push(new object[] { storage, position + 1 });
                        }
                        storage = (StorageEntry)entry;
                        position = 0;
                        sectorTotal++;
                    }
                }
            }

            int clusterSize = streamSectorCount;

            int directorySectorCount = (int)Math.Ceiling(sectorTotal * 128 / (double)sectorSize);
            clusterSize += directorySectorCount;

            int shortSectorsPerSector = sectorSize / satSectorSize;
            int shortStreamSectorCount = (int)Math.Ceiling(smallSectorCount / (double)shortSectorsPerSector);
            clusterSize += shortStreamSectorCount;

            shortSATSectorCount = (int)Math.Ceiling(smallSectorCount / (double)shortSectorSize);
            clusterSize += shortSATSectorCount;

            while (satSectorCount < (int)Math.Ceiling((clusterSize + satSectorCount + masterChainSectorCount) / (double)shortSectorSize))
            {
                satSectorCount = (int)Math.Ceiling((clusterSize + satSectorCount + masterChainSectorCount) / (double)shortSectorSize);
                masterChainSectorCount = (int)Math.Ceiling(Math.Max(0, satSectorCount - 109) / (double)(shortSectorSize - 1));
            }

            clusterSize += satSectorCount;
            clusterSize += masterChainSectorCount;

            int position2 = 0;
            if (streamSectorCount > 0)
            {
                position2 += streamSectorCount;
            }
            if (smallSectorCount > 0)
            {
                shortSATSectorStart = position2;
                position2 += shortStreamSectorCount;
            }
            if (satSectorCount > 109)
            {
                masterChainStart = position2;
                position2 += masterChainSectorCount;
            }

            int bat = position2;
            position2 += satSectorCount;

            if (shortSATSectorCount > 0)
            {
                directoryStart = position2;
                position2 += shortSATSectorCount;
            }

            chainStart = position2;

            Hashtable positions = new Hashtable();

            BinaryWriter document = new BinaryWriter(outputStream);

            try
            {
                document.Write(CompoundDocumentID);
                document.Write(0L);
                document.Write(0L);
                document.Write((ushort)62);
                document.Write((ushort)3);
                document.Write((ushort)65534);
                document.Write((ushort)9);
                document.Write((ushort)6);
                for (int i = 0; i < 5; i++)
                {
                    document.Write((ushort)0);
                }
                document.Write(satSectorCount);
                document.Write(chainStart);
                document.Write(0);
                document.Write(standardStreamSize);
                document.Write(directoryStart);
                document.Write(shortSATSectorCount);
                document.Write(masterChainStart);
                document.Write(masterChainSectorCount);

                for (int i = 0; i < 109; i++)
                {
                    if (i < satSectorCount)
                    {
                        document.Write(bat + i);
                    }
                    else
                    {
                        document.Write(-1);
                    }
                }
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

                position2 = 0;
                foreach (byte[] stream in smallStreams)
                {
                    document.Write(stream);
                    if (stream.Length % satSectorSize > 0)
                    {
                        for (int i = (int)(stream.Length % satSectorSize); i < satSectorSize; i++)
                        {
                            document.Write((byte)0);
                        }
                    }
                    position2 += (int)Math.Ceiling(stream.Length / (double)satSectorSize);
                }
                if (position2 % shortSectorsPerSector > 0)
                {
                    for (int i = (position2 % shortSectorsPerSector) * satSectorSize; i < sectorSize; i++)
                    {
                        document.Write((byte)0);
                    }
                }

                if (masterChainSectorCount > 0)
                {
                    for (int i = 0; i < masterChainSectorCount; i++)
                    {
                        for (int j = 0; j < shortSectorSize - 1; j++)
                        {
                            if (109 + i * (shortSectorSize - 1) + j < satSectorCount)
                            {
                                document.Write(bat + 109 + i * (shortSectorSize - 1) + j);
                            }
                            else
                            {
                                document.Write(-1);
                            }
                        }
                        if (i == masterChainSectorCount - 1)
                        {
                            document.Write(-2);
                        }
                        else
                        {
                            document.Write(masterChainStart + i + 1);
                        }
                    }
                }

                position2 = 1;
                foreach (byte[] stream in streams)
                {
                    positions[stream] = position2 - 1;
                    for (int i = 0; i < Math.Ceiling(stream.Length / (double)sectorSize) - 1; i++)
                    {
                        document.Write(position2++);
                    }
                    document.Write(-2);
                    position2++;
                }

                for (int i = 0; i < shortStreamSectorCount - 1; i++)
                {
                    document.Write(position2++);
                }
                if (shortStreamSectorCount > 0)
                {
                    document.Write(-2);
                    position2++;
                }

                for (int i = 0; i < masterChainSectorCount; i++)
                {
                    document.Write(-4);
                    position2++;
                }

                for (int i = 0; i < satSectorCount; i++)
                {
                    document.Write(-3);
                    position2++;
                }

                for (int i = 0; i < shortSATSectorCount - 1; i++)
                {
                    document.Write(position2++);
                }
                if (shortSATSectorCount > 0)
                {
                    document.Write(-2);
                    position2++;
                }

                for (int i = 0; i < directorySectorCount - 1; i++)
                {
                    document.Write(position2++);
                }
                document.Write(-2);

                if (clusterSize % shortSectorSize > 0)
                {
                    for (int i = clusterSize % shortSectorSize; i < shortSectorSize; i++)
                    {
                        document.Write(-1);
                    }
                }

                if (smallStreams.Count > 0)
                {
                    int shortPosition = 1;
                    foreach (byte[] stream in smallStreams)
                    {
                        // an empty stream holds no short sector, so its chain is empty
                        if (stream.Length == 0)
                        {
                            positions[stream] = -2;
                            continue;
                        }
                        positions[stream] = shortPosition - 1;
                        for (int i = 0; i < Math.Ceiling(stream.Length / (double)satSectorSize) - 1; i++)
                        {
                            document.Write(shortPosition++);
                        }
                        document.Write(-2);
                        shortPosition++;
                    }

                    if (smallSectorCount % shortSectorSize > 0)
                    {
                        for (int i = smallSectorCount % shortSectorSize; i < shortSectorSize; i++)
                        {
                            document.Write(-1);
                        }
                    }
                }

                RedBlackTree entryTree = GetTree(this);

                int directoryID = 0;
                // we need a queue for breadth-first-search, not a stack.
                Queue queue = new Queue();

                // now write out the dir entries, in breadth-first order.
                WriteEntryName(document, "Root Entry");
                document.Write((ushort)((("Root Entry".Length + 1) * 2)));
                document.Write((byte)5);
                if (this.Count == 0) document.Write((byte)0); else document.Write((byte)1);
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
                TimeSpan epochCorrection = DateTime.Now - new DateTime(1601, 1, 1);
                document.Write((long)(epochCorrection.TotalMilliseconds * 10000)); // CreationDate
                document.Write((long)(epochCorrection.TotalMilliseconds * 10000)); // LastModifyDate
                document.Write(shortSATSectorStart);
                document.Write(smallSectorCount * satSectorSize);
                document.Write(0);

                while (queue.Count > 0)
                {
                    RedBlackTree.Node current = queue.Dequeue() as RedBlackTree.Node;
                    WriteEntryName(document, current.Name);
                    document.Write((ushort)((current.Name.Length + 1) * 2));
                    if (current.Entry.Type == DirectoryEntry.EntryType.Storage)
                        document.Write((byte)1);
                    else
                        document.Write((byte)2);

                    if (current.Color == RedBlackTree.Node.NodeColor.Red)
                        document.Write((byte)0);
                    else
                        document.Write((byte)1);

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

                if (sectorTotal % (sectorSize / 128) > 0)
                {
                    for (int i = sectorTotal % (sectorSize / 128) * 128; i < sectorSize; i += 4)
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

        private static void WriteEntryName(BinaryWriter outputStream, string name)
        {
            outputStream.Write(Encoding.Unicode.GetBytes(name));

            for (int i = name.Length; i < 32; i++)
            {
                outputStream.Write((ushort)0);
            }
        }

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
