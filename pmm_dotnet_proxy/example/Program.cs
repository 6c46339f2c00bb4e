// Does the native side's part: packs the folder named on the command line into FOLDER.zip at the best
// compression, unpacks it into FOLDER.unpacked and prints each unpacked name.
using System;
using System.IO;
using zalnotor.pmm_dotnet_proxy;

internal static class Program
{
    private static int Main(string[] args)
    {
        // Exit code 2 means the usage was wrong: there was not exactly one argument, or that
        // argument is not an existing folder.
        if (args.Length != 1 || !Directory.Exists(args[0]))
        {
            Console.Error.WriteLine("usage: example.exe FOLDER");
            return 2;
        }
        // Trailing separators are trimmed so that the suffixes land beside the folder: C:\data\
        // becomes C:\data, giving C:\data.zip and C:\data.unpacked.
        string folder = Path.GetFullPath(args[0]).TrimEnd('/', '\\');
        string zipPath = folder + ".zip";
        string destination = folder + ".unpacked";

        psacontentfile.PSAZipper zipper = new psacontentfile.PSAZipper(zipPath, Module1.ConvertCompressionLevel(CompressionLevel.BestCompression));
        // The parent directory and the folder's own name are passed separately.
        Module1.AddItemToZip(zipper, Path.GetDirectoryName(folder), Path.GetFileName(folder));
        zipper.close();

        psacontentfile.IPSAUnpacker unpacker = Module1.CreateUnpacker(ArchiveFormat.Zip);
        unpacker.open(zipPath);
        // nextEntry returns null when there are no more entries; isDirectory and ExtractToFile act
        // on the current entry.
        for (string name = unpacker.nextEntry(); name != null; name = unpacker.nextEntry())
        {
            string filePath = Path.Combine(destination, name);
            if (unpacker.isDirectory())
            {
                Directory.CreateDirectory(filePath);
                continue;
            }
            // The parent directory is created first, since a file entry does not depend on an
            // earlier entry for its directory.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            Module1.ExtractToFile(unpacker, filePath);
            Console.WriteLine(name);
        }
        unpacker.close();
        return 0;
    }
}
