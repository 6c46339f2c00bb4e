/*
 * Checks the archive helpers of Module1 against real files. A zipped folder unpacks with its names
 * and bytes intact, and tar and gzipped tar archives unpack to their files. An unknown format is
 * refused, and compression levels map onto the zipper's levels. xUnit builds a new instance per
 * test and calls Dispose afterwards, so each test gets a fresh temporary root.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Tar;
using Xunit;
using zalnotor.pmm_dotnet_proxy;

public class ArchiveTests : IDisposable
{
    /// <summary>
    /// A GUID in the name keeps tests that run at the same time from sharing a folder.
    /// </summary>
    private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    public ArchiveTests()
    {
        Directory.CreateDirectory(root);
    }

    public void Dispose()
    {
        Directory.Delete(root, true);
    }

    // Unpacks every file entry of the archive under root/out the way the native side does.
    private string Unpack(ArchiveFormat format, string archive)
    {
        string destination = Path.Combine(root, "out");
        psacontentfile.IPSAUnpacker unpacker = Module1.CreateUnpacker(format);
        unpacker.open(archive);
        for (string name = unpacker.nextEntry(); name != null; name = unpacker.nextEntry())
        {
            if (!unpacker.isDirectory())
            {
                // Parent folders are created per file because an archive need not hold directory
                // entries; the tar test writes only dir/readme.txt.
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(destination, name)));
                Module1.ExtractToFile(unpacker, Path.Combine(destination, name));
            }
        }
        unpacker.close();
        return destination;
    }

    [Fact]
    public void FolderPackedAndUnpackedKeepsNamesAndBytes()
    {
        string folder = Path.Combine(root, "site", "sub");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(root, "site", "index.html"), "<p>hi</p>");
        // Casting to byte keeps the low eight bits, so values wrap: i = 37 gives 259, stored as 3.
        byte[] data = Enumerable.Range(0, 5000).Select(i => (byte)(i * 7)).ToArray();
        File.WriteAllBytes(Path.Combine(folder, "data.bin"), data);

        string zip = Path.Combine(root, "site.zip");
        psacontentfile.PSAZipper zipper = new psacontentfile.PSAZipper(zip, Module1.ConvertCompressionLevel(CompressionLevel.BestCompression));
        // The assertions below expect the item site under root to be packed with entry names
        // starting at site/.
        Module1.AddItemToZip(zipper, root, "site");
        zipper.close();

        string destination = Unpack(ArchiveFormat.Zip, zip);
        Assert.Equal("<p>hi</p>", File.ReadAllText(Path.Combine(destination, "site", "index.html")));
        Assert.Equal(data, File.ReadAllBytes(Path.Combine(destination, "site", "sub", "data.bin")));
        // Exactly two files: Unpack skips any directory entries, and nothing beyond the two
        // written files was packed.
        Assert.Equal(2, Directory.GetFiles(destination, "*", SearchOption.AllDirectories).Length);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void TarArchivesUnpackToTheirFiles(bool gzipped)
    {
        ArchiveFormat format = gzipped ? ArchiveFormat.TarGz : ArchiveFormat.Tar;
        // The .tar name serves both cases; the unpacker is chosen from the format, not from the
        // file name.
        string archive = Path.Combine(root, "a.tar");
        using (Stream file = File.Create(archive))
        using (TarOutputStream tar = new TarOutputStream(format == ArchiveFormat.TarGz ? new GZipOutputStream(file) : file, Encoding.UTF8))
        {
            byte[] data = Encoding.UTF8.GetBytes("tar content");
            TarEntry entry = TarEntry.CreateTarEntry("dir/readme.txt");
            // A tar header holds the entry size, so it is set before PutNextEntry and matches the
            // bytes written.
            entry.Size = data.Length;
            tar.PutNextEntry(entry);
            tar.Write(data, 0, data.Length);
            tar.CloseEntry();
        }
        Assert.Equal("tar content", File.ReadAllText(Path.Combine(Unpack(format, archive), "dir", "readme.txt")));
    }

    [Fact]
    public void OtherFormatIsRefused()
    {
        ArgumentException error = Assert.Throws<ArgumentException>(() => Module1.CreateUnpacker((ArchiveFormat)3));
        Assert.Equal("Unexpected archive format", error.Message);
    }

    [Fact]
    public void CompressionLevelsMap()
    {
        Assert.Equal(psacontentfile.CompressionLevel.NO_COMPRESSION, Module1.ConvertCompressionLevel(CompressionLevel.NoCompression));
        Assert.Equal(psacontentfile.CompressionLevel.BEST_SPEED, Module1.ConvertCompressionLevel(CompressionLevel.BestSpeed));
        Assert.Equal(psacontentfile.CompressionLevel.BEST_COMPRESSION, Module1.ConvertCompressionLevel(CompressionLevel.BestCompression));
        // An undefined value such as 3 is expected to fall back to BEST_SPEED rather than throw.
        Assert.Equal(psacontentfile.CompressionLevel.BEST_SPEED, Module1.ConvertCompressionLevel((CompressionLevel)3));
    }
}
