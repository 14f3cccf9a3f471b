/*
 * Opens a file read-only from the relative data directory, joined with the platform's path
 * separator.
 */
using System.IO;

namespace SollaLin.Core
{
        public static class DataMgr
        {
                public static Stream GetFile(string file)
                {
                        return new FileStream("data" + Path.DirectorySeparatorChar + file, FileMode.Open, FileAccess.Read);
                }
        }
}
