/*
 * Orders index entries by position, largest first: Partition is compared first and Offset only
 * breaks ties, so an entry in a higher partition precedes every entry in a lower one.
 */
using System.Collections.Generic;
using FileDragging;

namespace DirectSoundPlayback
{
    class DescendingPositionComparer : IComparer<IndexEntry>
    {
        public int Compare(IndexEntry i, IndexEntry j)
        {
            uint jOffset, iOffset;
            uint iPartition = i.Partition;
            uint jPartition = j.Partition;
            // The signs are inverted to give descending order, and comparing with < and > avoids
            // the wraparound that subtracting two uint values would cause.
            if (iPartition < jPartition)
            {
                return 1;
            }
            else if (iPartition > jPartition)
            {
                return -1;
            }
            else
            {
                // Offsets are read only when the partitions match; for example, (2, 10) sorts
                // before (2, 5), which sorts before (1, 99).
                iOffset = i.Offset;
                jOffset = j.Offset;
                if (iOffset < jOffset)
                {
                    return 1;
                }
                else if (iOffset > jOffset)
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
}
