/*
 * Abstract source of file paths for new history blocks, plus static wrappers over File.Delete and
 * File.Exists that HistoryCollectionsController uses when dropping a block.
 */
using System.IO;

namespace GardaDex.CoreProcessor
{
    public abstract class FilesNamer
    {
        public abstract string ProvideFilePath(DateBlockedHistoryElements data);
        public abstract void Provide();

        public static void RemoveFile(string filePath)
        {
            File.Delete(filePath);
        }
        public static bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }
    }
}
