// 替身（stub）：Tiny.IO.Compression 不由任何包源提供。
// 这里只有安装程序调用的成员，实际的压缩与解压交给 .NET 的 System.IO.Compression.ZipFile。
namespace Tiny.IO.Compression
{
    public enum CompressionLevel
    {
        Optimal = System.IO.Compression.CompressionLevel.Optimal
    }

    public static class ZipFile
    {
        public static void ExtractToDirectory(string sourceArchiveFileName, string destinationDirectoryName)
        {
            System.IO.Compression.ZipFile.ExtractToDirectory(sourceArchiveFileName, destinationDirectoryName);
        }

        public static void CreateFromDirectory(string sourceDirectoryName, string destinationArchiveFileName, CompressionLevel compressionLevel, bool includeBaseDirectory)
        {
            System.IO.Compression.ZipFile.CreateFromDirectory(sourceDirectoryName, destinationArchiveFileName,
                (System.IO.Compression.CompressionLevel)compressionLevel, includeBaseDirectory);
        }
    }
}
