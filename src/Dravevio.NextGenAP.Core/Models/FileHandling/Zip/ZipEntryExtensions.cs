using Ionic.Zip;

namespace Dravevio.NextGenAP.Core.Models.FileHandling.Zip
{
    /// <summary>
    /// Extensions of zip entries.
    /// </summary>
    public static class ZipEntryExtensions
    {
        /// <summary>
        /// The directory of the entry: its name before the last '/', or "" at the root.
        /// </summary>
        public static string GetZipEntryDirectory(this ZipEntry entry)
        {
            int index = entry.FileName.LastIndexOf('/');
            return index < 0 ? string.Empty : entry.FileName.Substring(0, index);
        }
    }
}
