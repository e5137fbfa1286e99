using System.IO;
using System.IO.Compression;

namespace Privobex.Installer
{
    internal static class Zipper
    {
        /// <summary>
        /// Compresses a file to a byte array.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="zipEntryName">Name of the entry.</param>
        /// <returns>Byte array.</returns>
        /// <remarks>
        /// The entire file contents is held as a byte array in memory, so files should be small.
        /// </remarks>
        public static byte[] ZipToArray(string fileName, string zipEntryName)
        {
            using (var stream = new MemoryStream())
            {
                // leaveOpen keeps the MemoryStream open after the archive is disposed. The
                // disposal writes the central directory, so ToArray must come after it.
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true))
                {
                    var file = archive.CreateEntry(zipEntryName);
                    // FileShare.ReadWrite lets a file still open for writing elsewhere, such as a
                    // live log, be read.
                    using (var inputStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    using (var outputStream = file.Open())
                    {
                        inputStream.CopyTo(outputStream);
                    }
                }
                return stream.ToArray();
            }
        }
    }
}
