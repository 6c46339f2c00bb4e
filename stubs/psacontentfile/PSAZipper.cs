// Stand-in for the psacontentfile library, which is not to be had: packs zip archives on SharpZipLib,
// with only the members that the archive proxy and its example call.
using System.IO;
using ICSharpCode.SharpZipLib.Zip;

namespace psacontentfile
{
    public enum CompressionLevel { NO_COMPRESSION, BEST_SPEED, BEST_COMPRESSION }

    public class PSAZipper
    {
        private readonly ZipOutputStream zip;

        public PSAZipper(string zipPath, CompressionLevel level)
        {
            zip = new ZipOutputStream(File.Create(zipPath));
            zip.SetLevel(level == CompressionLevel.NO_COMPRESSION ? 0 : level == CompressionLevel.BEST_SPEED ? 1 : 9);
        }

        public void addFileToZip(string entryName, string sourceFileName)
        {
            zip.PutNextEntry(new ZipEntry(ZipEntry.CleanName(entryName)));
            using (FileStream source = File.OpenRead(sourceFileName))
            {
                source.CopyTo(zip);
            }
            zip.CloseEntry();
        }

        public void addDirToZip(string entryName, string dir)
        {
            zip.PutNextEntry(new ZipEntry(ZipEntry.CleanName(entryName) + "/"));
            zip.CloseEntry();
        }

        public void close()
        {
            zip.Dispose();
        }
    }
}
