using System.Collections.Generic;
using FileDragging;

namespace Ranking
{
    /// <summary>
    /// Orders entries by partition, then by offset, both smallest first, following the order of
    /// storage positions.
    /// </summary>
    class AscendingPositionComparer : IComparer<IndexEntry>
    {
        public int Compare(IndexEntry i, IndexEntry j)
        {
            uint a, b;
            uint c = i.Partition;
            uint d = j.Partition;
            if (c < d)
            {
                return -1;
            }
            else if (c > d)
            {
                return 1;
            }
            else
            {
                b = i.Offset;
                a = j.Offset;
                if (b < a)
                {
                    return -1;
                }
                else if (b > a)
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
}
