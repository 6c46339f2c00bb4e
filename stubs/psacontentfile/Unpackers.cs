// Stand-in for the psacontentfile library, which is not to be had: unpacks zip, tar and tar.gz
// archives entry by entry on SharpZipLib, with only the members that the archive proxy calls.
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Zip;

namespace psacontentfile
{
    public interface IPSAUnpacker
    {
        void open(string archivePath);

        // The next entry's name, or null after the last one.
        string nextEntry();

        bool isDirectory();

        // Reads the current entry's data; 0 at its end.
        long read(byte[] buffer);

        void close();
    }

    public class PSAUnZipper : IPSAUnpacker
    {
        private ZipInputStream zip;
        private ZipEntry entry;

        public void open(string archivePath)
        {
            zip = new ZipInputStream(File.OpenRead(archivePath));
        }

        public string nextEntry()
        {
            entry = zip.GetNextEntry();
            return entry?.Name;
        }

        public bool isDirectory()
        {
            return entry.IsDirectory;
        }

        public long read(byte[] buffer)
        {
            return zip.Read(buffer, 0, buffer.Length);
        }

        public void close()
        {
            zip.Dispose();
        }
    }

    public class PSAUnTar : IPSAUnpacker
    {
        private readonly bool gzipped;
        private TarInputStream tar;
        private TarEntry entry;

        public PSAUnTar(bool gzipped)
        {
            this.gzipped = gzipped;
        }

        public void open(string archivePath)
        {
            Stream input = File.OpenRead(archivePath);
            tar = new TarInputStream(gzipped ? new GZipInputStream(input) : input, Encoding.UTF8);
        }

        public string nextEntry()
        {
            entry = tar.GetNextEntry();
            return entry?.Name;
        }

        public bool isDirectory()
        {
            return entry.IsDirectory;
        }

        public long read(byte[] buffer)
        {
            return tar.Read(buffer, 0, buffer.Length);
        }

        public void close()
        {
            tar.Dispose();
        }
    }
}
