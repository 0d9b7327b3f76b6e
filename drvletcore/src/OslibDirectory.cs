/*
 * Checks for and creates folders, returning false and logging rather than throwing. Create returns
 * early for an empty path or an existing folder, optionally requires the parent, then creates and
 * polls until the folder is seen.
 */
using System;
using System.IO;
using System.Threading;

namespace drvletcore
{
    /// <summary>
    /// The folder twin of OslibFile.
    /// </summary>
    public static class OslibDirectory
    {
        public static bool Exists(in string a_szDir)
        {
            // A null or empty path counts as absent without touching the file system.
            return !string.IsNullOrEmpty(a_szDir) && Directory.Exists(a_szDir);
        }

        /// <summary>
        /// Creates the folder with its parents (a_blParents), waiting up to a_iWaitMs for it to
        /// appear (a_blWait); an existing folder is fine when a_blExistsOk.
        /// </summary>
        public static bool Create(string a_szDir, bool a_blExistsOk, bool a_blParents, bool a_blWait, int a_iWaitMs)
        {
            if (string.IsNullOrEmpty(a_szDir))
            {
                return false;
            }
            if (Directory.Exists(a_szDir))
            {
                return a_blExistsOk;
            }
            try
            {
                // CreateDirectory would make missing parents, so without a_blParents the parent
                // must already exist.
                if (!a_blParents && !Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(a_szDir))))
                {
                    Oslib.LogError("no parent folder: " + a_szDir);
                    return false;
                }
                Directory.CreateDirectory(a_szDir);
                // Polls every 10 ms; a_iWaitMs of 50 allows at most five sleeps, and zero or less
                // skips waiting.
                for (int iWaited = 0; a_blWait && !Directory.Exists(a_szDir) && iWaited < a_iWaitMs; iWaited += 10)
                {
                    Thread.Sleep(10);
                }
                // The result reflects whether the folder is seen after waiting.
                return Directory.Exists(a_szDir);
            }
            catch (Exception exception) when (exception is IOException || exception is UnauthorizedAccessException || exception is ArgumentException)
            {
                Oslib.LogError("unable to create folder " + a_szDir + ": " + exception.Message);
                return false;
            }
        }
    }
}
