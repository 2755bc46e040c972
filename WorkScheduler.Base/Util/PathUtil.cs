using System.IO;

namespace WorkScheduler.Base.Util
{
    public static class PathUtil
    {
        /// <summary>
        /// The full path without the file's extension.
        /// </summary>
        public static string GetFullPathWithoutExtension(string path)
        {
            var fullPath = Path.GetFullPath(path);
            return Path.Combine(Path.GetDirectoryName(fullPath) ?? string.Empty, Path.GetFileNameWithoutExtension(fullPath));
        }
    }
}
