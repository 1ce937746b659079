namespace Helpers
{
    public static class FileHelper
    {
        /// <summary>
        /// <see langword="true"/> for a fully qualified path; <see langword="false"/> for a bare file name or a relative path.
        /// </summary>
        public static bool IsFullPath(in string path) => Path.IsPathFullyQualified(path);
    }
}
