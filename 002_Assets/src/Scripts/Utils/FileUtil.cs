/*
 * Splits Windows-style paths on backslashes to get the file name or the directory part, and reads
 * a file's text, or logs and returns null when the file is missing.
 */
using System.IO;
using Race_Hub_Scripts.Services;

namespace Race_Hub_Scripts.Utils
{
    public static class FileUtil
    {
        public static string GetFileNameFromPath(string path, bool NoExtension = false)
        {
            // Only backslashes count as separators; a path that uses forward slashes comes back
            // whole.
            var arr = path.Split('\\');
            string strToReturn = arr[arr.Length - 1];
            if (!NoExtension) return strToReturn;

            // Keeps the text before the first dot, so "a.tar.gz" gives "a".
            return strToReturn.Split('.')[0];
        }

        public static string GetDirectoryPathFromFilename(string path)
        {
            var arr = path.Split('\\');
            string filename = arr[arr.Length - 1];
            int dirCharLength = path.Length - filename.Length;
            // Keeps the trailing separator, so "C:\data\f.txt" gives "C:\data\". A path without
            // backslashes gives an empty string.
            return path.Substring(0, dirCharLength);
        }

        /// <returns>The content of the file</returns>
        public static string GetFileIfExists(string filePath)
        {
            if (File.Exists(filePath)) return File.ReadAllText(filePath);
            ErrorInformer.AddMessageWithTrace($"File with path {filePath} does not exist", null);
            return null;
        }
    }
}
