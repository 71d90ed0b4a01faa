/*
 * Orders index entries by their uint Length, smallest first; equal lengths compare as 0.
 */
using System.Collections.Generic;
using FileDragging;

namespace Keys
{
    class AscendingLengthComparer : IComparer<IndexEntry>
    {
        public int Compare(IndexEntry i, IndexEntry j)
        {
            // For example, lengths 300 and 12 sort as 12, 300, because 300 > 12 returns 1.
            uint a = i.Length;
            uint b = j.Length;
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
