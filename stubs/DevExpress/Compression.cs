// Stand-in for the DevExpress Compression library (outside code not served here): zip reading over System.IO.Compression.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace DevExpress.Compression
{
    public class ZipArchive : IDisposable, IEnumerable<ZipItem>
    {
        readonly System.IO.Compression.ZipArchive archive;

        ZipArchive(System.IO.Compression.ZipArchive archive)
        {
            this.archive = archive;
        }

        public static ZipArchive Read(string fileName)
        {
            return new ZipArchive(ZipFile.OpenRead(fileName));
        }

        public IEnumerator<ZipItem> GetEnumerator()
        {
            return archive.Entries.Select(e => new ZipItem(e)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            archive.Dispose();
        }
    }

    public class ZipItem
    {
        readonly ZipArchiveEntry entry;

        internal ZipItem(ZipArchiveEntry entry)
        {
            this.entry = entry;
        }

        public string Name { get { return entry.FullName; } }

        public void Extract(Stream stream)
        {
            using (var source = entry.Open())
                source.CopyTo(stream);
        }
    }
}
