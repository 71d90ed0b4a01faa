/*
 * Orders index entries by their uint Hash, smallest first, returning -1, 1 or 0.
 */
using System.Collections.Generic;

namespace FileDragging
{
    class AscendingHashComparer : IComparer<IndexEntry>
    {
        public int Compare(IndexEntry i, IndexEntry j)
        {
            uint a = i.Hash;
            uint b = j.Hash;
            // Explicit comparisons avoid the wraparound that subtracting two uint hashes could
            // cause.
            if (a < b)
            {
                return -1;
            }
            else if (a > b)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
    }
}
