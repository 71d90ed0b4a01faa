/*
 * Declares a callback that takes an item of any type, its uint index and a ResourceEntry, and
 * returns nothing.
 */
using Comparisons;

namespace ClipboardNames
{
    delegate void ItemVisitor<T>(T item, uint index, ResourceEntry entry);
}
