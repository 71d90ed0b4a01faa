/*
 * Orders index entries by position, smallest first: Partition is compared first and Offset only
 * breaks ties, so every entry in a lower partition precedes any entry in a higher one.
 */
using System.Collections.Generic;
using FileDragging;

namespace Ranking
{
    class AscendingPositionComparer : IComparer<IndexEntry>
    {
        public int Compare(IndexEntry i, IndexEntry j)
        {
            uint jOffset, iOffset;
            uint iPartition = i.Partition;
            uint jPartition = j.Partition;
            // Comparing with < and > rather than subtracting avoids uint wraparound when the
            // values are far apart.
            if (iPartition < jPartition)
            {
                return -1;
            }
            else if (iPartition > jPartition)
            {
                return 1;
            }
            else
            {
                // Offsets are read only when the partitions match; for example, (1, 99) sorts
                // before (2, 5), which sorts before (2, 10).
                iOffset = i.Offset;
                jOffset = j.Offset;
                if (iOffset < jOffset)
                {
                    return -1;
                }
                else if (iOffset > jOffset)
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
