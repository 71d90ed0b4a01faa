using System.Collections.Generic;
using FileDragging;

namespace Ranking
{
    /// <summary>
    /// Puts entries whose Tag and ExtraValue are both set and unequal first, then orders by value,
    /// smallest first.
    /// </summary>
    class AscendingCrc32Comparer : IComparer<IndexEntry>
    {
        public int Compare(IndexEntry i, IndexEntry j)
        {
            bool iDiffers = i.Tag != null && i.ExtraValue != null && i.Tag != i.ExtraValue;
            bool jDiffers = j.Tag != null && j.ExtraValue != null && j.Tag != j.ExtraValue;
            if (iDiffers && !jDiffers)
            {
                return -1;
            }
            if (!iDiffers && jDiffers)
            {
                return 1;
            }

            // Tag wins over ExtraValue; with neither set the value is 0, so Tag 5 sorts before
            // ExtraValue 7.
            uint a = i.Tag ?? i.ExtraValue ?? 0u;
            uint b = j.Tag ?? j.ExtraValue ?? 0u;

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
