using System.Collections.Generic;
using FileDragging;

namespace ClipboardNames
{
    /// <summary>
    /// Puts entries whose Crc32 and OriginalCrc32 are both set and unequal first, then orders by value,
    /// largest first.
    /// </summary>
    class DescendingCrc32Comparer : IComparer<IndexEntry>
    {
        public int Compare(IndexEntry i, IndexEntry j)
        {
            bool iDiffers = i.Crc32 != null && i.OriginalCrc32 != null && i.Crc32 != i.OriginalCrc32;
            bool jDiffers = j.Crc32 != null && j.OriginalCrc32 != null && j.Crc32 != j.OriginalCrc32;
            if (iDiffers && !jDiffers)
            {
                return -1;
            }
            if (!iDiffers && jDiffers)
            {
                return 1;
            }

            // Crc32 wins over OriginalCrc32; an entry with neither counts as 0, so it sorts last.
            uint a = i.Crc32 ?? i.OriginalCrc32 ?? 0u;
            uint b = j.Crc32 ?? j.OriginalCrc32 ?? 0u;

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
