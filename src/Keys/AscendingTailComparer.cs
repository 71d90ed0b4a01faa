/*
 * Orders index entries by the last four characters of their resource DisplayPath, smallest first,
 * and puts entries with a null path before all entries that have one.
 */
using System.Collections.Generic;
using FileDragging;

namespace Keys
{
    class AscendingTailComparer : IComparer<IndexEntry>
    {
        public int Compare(IndexEntry i, IndexEntry j)
        {
            string a = i.Resource.DisplayPath;
            string b = j.Resource.DisplayPath;
            if (a != null)
            {
                // For example, "file.bin" and "data.dat" compare ".bin" with ".dat", so "file.bin"
                // sorts first.
                if (b != null)
                {
                    // A path shorter than four characters is compared whole.
                    return string.Compare(a.Substring(System.Math.Max(0, a.Length - 4)),
                        b.Substring(System.Math.Max(0, b.Length - 4)));
                }
                // Only i has a path, so i sorts after j.
                return 1;
            }
            if (b != null)
            {
                // Only j has a path, so i sorts before it.
                return -1;
            }
            return 0;
        }
    }
}
