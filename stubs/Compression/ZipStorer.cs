// Stand-in for ZipStorer: reads a zip's entries and extracts them, handing on to System.IO.Compression.ZipArchive.
using System.Collections.Generic;
using System.Linq;

namespace System.IO.Compression
{
    public class ZipStorer
    {
        public struct ZipFileEntry
        {
            public string FilenameInZip;
        }

        private ZipArchive archive;

        /// <summary>
        /// The access argument is ignored and the zip always opens read-only, whereas ZipStorer
        /// opens it with that access.
        /// </summary>
        public static ZipStorer Open(string filename, FileAccess access)
        {
            return new ZipStorer { archive = ZipFile.OpenRead(filename) };
        }

        public List<ZipFileEntry> ReadCentralDir()
        {
            return archive.Entries.Select(e => new ZipFileEntry { FilenameInZip = e.FullName }).ToList();
        }

        public bool ExtractFile(ZipFileEntry entry, string filename)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filename));
            if (entry.FilenameInZip.EndsWith("/"))
            {
                Directory.CreateDirectory(filename);
                return true;
            }
            archive.GetEntry(entry.FilenameInZip).ExtractToFile(filename, true);
            return true;
        }

        public void Close()
        {
            archive.Dispose();
        }
    }
}
