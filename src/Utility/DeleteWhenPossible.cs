using System;
using System.Collections.Generic;
using System.IO;

namespace Utility
{
    /// <summary>
    /// Deletes files that may still be in use: a file that can't be deleted yet is kept and tried
    /// again at later calls.
    /// </summary>
    public static class DeleteWhenPossible
    {
        private static readonly List<string> s_pending = new List<string>();

        public static void AddFile(string path)
        {
            lock (s_pending)
            {
                s_pending.Add(path);
                s_pending.RemoveAll(TryDelete);
            }
        }

        private static bool TryDelete(string path)
        {
            try
            {
                File.Delete(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
