/*
 * Orders entries by resource DisplayPath in reverse culture-sensitive order; negating
 * string.Compare also puts null paths last.
 */
using System.Collections.Generic;
using FileDragging;

namespace Ordering
{
    class DescendingTextComparer : IComparer<IndexEntry>
    {
        public int Compare(IndexEntry i, IndexEntry j)
        {
            return -string.Compare(i.Resource.DisplayPath, j.Resource.DisplayPath);
        }
    }
}
