/*
 * Orders index entries by their uint Language value, largest first; equal values return 0.
 */
using System.Collections.Generic;
using FileDragging;

namespace Indexing
{
    class DescendingLanguageComparer : IComparer<IndexEntry>
    {
        public int Compare(IndexEntry i, IndexEntry j)
        {
            uint a = i.Language;
            uint b = j.Language;
            // A smaller a returns 1, which moves i after j; for example, languages 7 and 9 sort as
            // 9, 7.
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
