using System.Collections.Generic;
using FileDragging;

namespace DirectSoundPlayback
{
    /// <summary>
    /// Orders entries by partition, then by offset within the same partition, both largest first.
    /// </summary>
    class DescendingPositionComparer : IComparer<IndexEntry>
    {
        public int Compare(IndexEntry i, IndexEntry j)
        {
            uint a, b;
            uint c = i.Partition;
            uint d = j.Partition;
            if (c < d)
            {
                return 1;
            }
            else if (c > d)
            {
                return -1;
            }
            else
            {
                b = i.Offset;
                a = j.Offset;
                if (b < a)
                {
                    return 1;
                }
                else if (b > a)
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
