/*
 * Orders index entries by resource DisplayPath, smallest first; string.Compare is
 * culture-sensitive and ranks a null path before any non-null one.
 */
using System.Collections.Generic;
using FileDragging;

namespace Collation
{
    class AscendingTextComparer : IComparer<IndexEntry>
    {
        public int Compare(IndexEntry i, IndexEntry j)
        {
            return string.Compare(i.Resource.DisplayPath, j.Resource.DisplayPath);
        }
    }
}
