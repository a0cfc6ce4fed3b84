// Stand-in for ZipStorer: reads a zip's entries and extracts them, handing on to System.IO.Compression.ZipArchive.
using System;
using System.Collections.Generic;
using System.IO;

namespace System.IO.Compression
{
    public class ZipStorer : IDisposable
    {
        public struct ZipFileEntry
        {
            public string FilenameInZip;
            public long FileSize;
            public long CompressedSize;
            public DateTime ModifyTime;
            public string Comment;

            public override string ToString() => FilenameInZip;
        }

        private ZipArchive archive;
        private Stream stream;

        public static ZipStorer Open(string filename, FileAccess access)
        {
            var fs = new FileStream(filename, FileMode.Open, access == FileAccess.Read ? FileAccess.Read : FileAccess.ReadWrite);
            return Open(fs, access);
        }

        public static ZipStorer Open(Stream stream, FileAccess access)
        {
            var mode = access == FileAccess.Read ? ZipArchiveMode.Read : ZipArchiveMode.Update;
            return new ZipStorer { stream = stream, archive = new ZipArchive(stream, mode, false) };
        }

        public List<ZipFileEntry> ReadCentralDir()
        {
            var list = new List<ZipFileEntry>();
            foreach (var e in archive.Entries)
            {
                list.Add(new ZipFileEntry { FilenameInZip = e.FullName, FileSize = e.Length, CompressedSize = e.CompressedLength, ModifyTime = e.LastWriteTime.DateTime, Comment = e.Comment });
            }
            return list;
        }

        public bool ExtractFile(ZipFileEntry entry, string filename)
        {
            var e = archive.GetEntry(entry.FilenameInZip);
            if (e == null)
            {
                return false;
            }
            var dir = Path.GetDirectoryName(filename);
            if (!string.IsNullOrEmpty(dir))
            {
                Directory.CreateDirectory(dir);
            }
            if (entry.FilenameInZip.EndsWith("/"))
            {
                Directory.CreateDirectory(filename);
                return true;
            }
            e.ExtractToFile(filename, true);
            return true;
        }

        public void Close()
        {
            archive?.Dispose();
            stream?.Dispose();
            archive = null;
            stream = null;
        }

        public void Dispose() => Close();
    }
}
