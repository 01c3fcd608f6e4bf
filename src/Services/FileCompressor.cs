/*
 * Packs existing files into one zip archive and returns its path, or an empty string when nothing
 * was added. Paths that do not exist are skipped without error. Entry names are either bare file
 * names or full paths taken relative to their root.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace JALRATO.Services
{
    public class FileCompressor
    {
        /// <summary>
        /// zip共用
        /// </summary>
        /// <param name="pOriginalFiles">被壓縮的檔名</param>
        /// <param name="OutputFileName">輸出路徑</param>
        /// <param name="NoDirectory">是否單檔</param>
        /// <returns></returns>
        public static string ZipFiles(string[] pOriginalFiles, string OutputFileName = null, bool NoDirectory = false)
        {
            if (pOriginalFiles is null || pOriginalFiles.Length == 0)
            {
                return string.Empty;
            }
            if (string.IsNullOrEmpty(OutputFileName))
                OutputFileName = FileRepository.GetTempFileName(".zip");
            string path = Path.GetDirectoryName(OutputFileName);
            if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
                Directory.CreateDirectory(path);
            // FileMode.Create overwrites any file already at OutputFileName, and FileShare.None
            // keeps others from opening it while the archive is written.
            using (FileStream zipFileStream = new FileStream(OutputFileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                using (ZipArchive archive = new ZipArchive(zipFileStream, ZipArchiveMode.Create))
                {
                    int fileAryCount = 0;
                    foreach (string originalFile in pOriginalFiles)
                    {
                        if (File.Exists(originalFile))
                        {
                            string entryName = NoDirectory ? Path.GetFileName(originalFile) : GetEntryName(originalFile);
                            using (System.IO.Stream zipEntryStream = archive.CreateEntry(entryName, CompressionLevel.Optimal).Open())
                            {
                                using (FileStream fileToCompress = new FileStream(originalFile, FileMode.Open, FileAccess.Read, FileShare.Read))
                                {
                                    fileToCompress.CopyTo(zipEntryStream);
                                }
                            }
                            fileAryCount++;
                        }
                    }
                    // Returning here disposes the archive and then the stream, which finishes
                    // writing the zip before the caller gets the path.
                    if (fileAryCount > 0) return OutputFileName;
                }
            }
            // Reached only when no file was added; the delete comes after both using blocks so the
            // stream holding the file open is closed first.
            if (File.Exists(OutputFileName)) File.Delete(OutputFileName);
            return string.Empty;
        }

        private static string GetEntryName(string originalFile)
        {
            var dir = Path.GetFullPath(originalFile);
            var root = Path.GetPathRoot(dir);
            if (string.IsNullOrEmpty(root)) return Path.GetFileName(dir);
            // For example, C:\data\a.txt has root C:\ and becomes data/a.txt, and on Unix
            // /tmp/a.txt becomes tmp/a.txt.
            return Path.GetRelativePath(root, dir).Replace('\\', '/');
        }
    }
}
