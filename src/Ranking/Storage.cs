  /*
   * A 16-way trie over 32-bit hashes, eight levels deep and taking the lowest 4 bits first; only
   * the depth-eight nodes that GetOrAddEntry creates hold an entry.
   */
  namespace Ranking
  {
  using System;

  class Storage
  {
    public Storage[] Children;
    public Comparisons.ResourceEntry Entry;

    public Storage()
    {
      Children = new Storage[16];
      Entry = null;
    }

    public void Reset()
    {
      Children = new Storage[16];
      Entry = null;
    }

    public void Visit<T>(T item, ClipboardNames.ItemVisitor<T> visitor, uint key)
    {
      Comparisons.ResourceEntry entry = Entry;
      if (entry != null)
        visitor(item, key, entry);
      int index = 0;
      do
      {
        var children = Children;

        if (children[index] != null)
          children[index].Visit(item, visitor, (uint)(index << 28) | key >> 4);
        index++;
      } while (index < 16);

    }

    public Comparisons.ResourceEntry GetOrAddEntry(uint hash)
    {
      Storage node = this;
      uint shift = 0;
      do
      {
        var children = node.Children;
        // For example, hash 0x12345678 takes children 8, 7, 6, 5, 4, 3, 2, 1; the mask drops any
        // sign bits that the int shift brings in.
        ref var child = ref children[(int) hash >> (int) shift & 0xf];
        if (child == null)
          child = new Storage();
        node = child;
        shift += 4;
      } while (shift < 32);

      if (node.Entry == null)
      {
        node.Entry = new Comparisons.ResourceEntry();
      }

      return node.Entry;
    }

  } // class Storage

  } // Ranking
