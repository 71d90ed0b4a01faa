/*
 * Orders index entries by their uint Hash, largest first; equal hashes compare as 0.
 */
using System.Collections.Generic;
using FileDragging;

namespace Ordering
{
    class DescendingHashComparer : IComparer<IndexEntry>
    {
        public int Compare(IndexEntry i, IndexEntry j)
        {
            uint a = i.Hash;
            uint b = j.Hash;
            // A smaller a returns 1, which puts i after j; for example, hashes 3 and 8 sort as 8,
            // 3.
            if (a < b)
            {
                return 1;
            }
            else if (a > b)
            {
                return -1;
            }
            else
            {
                return 0;
            }
        }
    }
}
