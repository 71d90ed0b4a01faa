  /*
   * Reads, edits and writes an archive stored as numbered partition files bigfile.000, bigfile.001
   * and so on, each holding up to 0x9600000 bytes (150 MiB), with an index table at the start of
   * partition 0. LoadEntries parses that table into Entries, one IndexEntry per hash and language,
   * and ends by calling ResolveEntries. ResolveEntries joins each entry with the names, types and
   * reference CRC32s that the three Load methods put into EntryIndex and OriginalCrc32s, so those
   * must be loaded before it runs. AddEntry and Compact re-sort entries by absolute position
   * (partition × 0x9600000 + offset), placing or moving data into gaps. SaveIndex writes the table
   * back and calls FindOverlap first.
   */
  namespace H
  {
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Windows.Forms;
  using System.Drawing;
  using System.IO;
  using Headers;
  using Ordering;
  using Comparisons;
  using Collation;
  using Keys;
  using Ranking;
  using Weighting;
  using FileDragging;
  using ClipboardNames;

  class Bigfile
  {
    /// <summary>
    /// Folder holding the partition files; each partition path is built as this folder plus
    /// "\\bigfile.NNN".
    /// </summary>
    public string DataDirectory;
    
    /// <summary>
    /// One record per hash and language; after LoadEntries it is ordered by language then hash, and
    /// after AddEntry by position on disk.
    /// </summary>
    public readonly LinkedList<IndexEntry> Entries = new LinkedList<IndexEntry>();
    /// <summary>
    /// Indexed by partition number; slots may be null until GetPartition fills them.
    /// </summary>
    public readonly List<PartitionFile> Partitions = new List<PartitionFile>();
    /// <summary>
    /// Per-hash names and types, shared through entry.Resource by every entry with the same hash.
    /// </summary>
    public readonly Storage EntryIndex = new Storage();
    /// <summary>
    /// Keyed by language in the high 32 bits and hash in the low 32, the same key LoadEntries sorts
    /// on.
    /// </summary>
    public readonly SortedDictionary<ulong, uint> OriginalCrc32s = new SortedDictionary<ulong, uint>();

    public Bigfile()
    {

    }

    public void LoadEntries()
    {
      // Partition 0 is rebuilt from DataDirectory on every load, since the list was just cleared.
      Partitions.Clear();
      Entries.Clear();
      GC.Collect();
      if (Partitions.Count <= 0)
        Partitions.Add(null);

      var partition = Partitions[0];
      if (partition == null)
      {
        partition = new PartitionFile();
        partition.PartitionInfo =
          new FileInfo
            (
            string.Format(DataDirectory + "\\bigfile.{0:D3}", 0)
            );
        Partitions[0] = partition;
      }

      // The table holds a count, that many hashes, then for each hash a 16-byte record: length,
      // position in 2048-byte units, language mask and an unused word.
      BinaryReader reader = partition.OpenReader(0);

      uint mask, max = reader.ReadUInt32();

      // A zero count reads no hashes and no records.
      if (0 < max)
        do
        {
          var entry = new IndexEntry();
          entry.Hash = reader.ReadUInt32();
          Entries.AddLast(entry);
        } while (--max > 0);

      bool oldMaskMode = false;

      uint currentHash = 1;
      uint seenMask = 0;


      foreach (IndexEntry entry in Entries)
      {
        entry.Length = reader.ReadUInt32();

        // A stored position of 0x14000 gives 0xA000000 bytes, which splits into partition 1 at
        // offset 0xA00000.
        ulong position = reader.ReadUInt32() * 2048UL;
        entry.Partition = (uint)(position / 0x9600000);
        entry.Offset = (uint)(position % 0x9600000);

        mask = reader.ReadUInt32();
        reader.ReadUInt32();

        var hash = entry.Hash;
        // seenMask collects the masks of consecutive records sharing a hash and is cleared when
        // the hash changes.
        if (hash != currentHash)
        {
          currentHash = hash;
          seenMask = 0;
        }

        // Two records of one hash sharing a mask bit switch the rest of the load to old mask mode;
        // records read before the switch keep the language they were given.
        if ((mask & seenMask) != 0)
        {
          if (!oldMaskMode)
            Console.WriteLine("detected old language mask mode");
          oldMaskMode = true;
        }
        seenMask |= mask;

        // Language stays 0 for every record that reaches a continue below, and for a zero mask.
        entry.Language = 0;

        // In old mode this single hash with this single mask is kept as language 0.
        if (oldMaskMode && entry.Hash == 0x7CD333D3)
        {
          if (mask == 0xFFFFFFE1)
            continue;
        }
        else if ((mask & 0xFFFFFE00) == 0xFFFFFE00)
        {
          // A mask with all of bits 9 to 31 set means language 0 in new mode; SaveIndex writes
          // such masks for language 0 when the other languages of the hash use only the low nine
          // bits.
          if (!oldMaskMode)
            continue;

          // In old mode the set bits among bits 0 to 8 are counted; more than one leaves language
          // 0, otherwise the lowest set bit gives the language.
          int count = 0;
          if ((mask & (1 << 0)) != 0)
            count++;
          if ((mask & (1 << 1)) != 0)
            count++;
          if ((mask & (1 << 2)) != 0)
            count++;
          if ((mask & (1 << 3)) != 0)
            count++;
          if ((mask & (1 << 4)) != 0)
            count++;
          if ((mask & (1 << 5)) != 0)
            count++;
          if ((mask & (1 << 6)) != 0)
            count++;
          if ((mask & (1 << 7)) != 0)
            count++;
          if ((mask & (1 << 8)) != 0)
            count++;

          if (count > 1)
            continue;
        }

        // Language is the lowest set bit plus one: mask 0x4 gives 3, and mask 0x6 also gives 3.
        for (uint bit = 0; bit < 32; bit++)
        {
          if ((mask >> (int)bit & 1) != 0)
          {
            entry.Language = bit + 1;
            break;
          }
        }
        
      }
      reader.Close();

      // Records are re-sorted by language then hash; a second record with the same pair is
      // reported and dropped from Entries.
      var sorted = new SortedDictionary<ulong, IndexEntry>();

      foreach (IndexEntry entry in Entries)
      {
        try
        {
          sorted.Add((ulong)entry.Language << 32 | entry.Hash, entry);
        }
        catch (ArgumentException)
        {
          Console.WriteLine("Oops! Duplicate entry {0:X8}.", entry.Hash);
        }
      }

      Entries.Clear();

      foreach (IndexEntry entry in sorted.Values)
        Entries.AddLast(entry);

      ResolveEntries();

    }

    /// <summary>
    /// Drops entries and partitions only; EntryIndex, OriginalCrc32s and DataDirectory are kept.
    /// </summary>
    public void Reset()
    {
      Partitions.Clear();
      Entries.Clear();
      GC.Collect();
    }

    /// <summary>
    /// Each line is a file name; its hash selects the EntryIndex record whose FileName is set, and
    /// a later line with the same hash replaces the earlier name.
    /// </summary>
    public void LoadFileNames(string path)
    {
      string line;

      using (StreamReader reader = new StreamReader(path))
      {
        line = reader.ReadLine();
        if (line != null)
        do
        {
          uint hash = Collation.SamiExtractor.HashFileName(line);
          EntryIndex.GetOrAddEntry(hash).FileName = line;
          line = reader.ReadLine();
        } while (line != null);
        reader.Close();
      }

    }

    /// <summary>
    /// Each line is a hex hash, a space and a type string; fields after a second space are ignored.
    /// </summary>
    public void LoadFileTypes(string path)
    {
      string line;
      string[] parts;
      uint hash;
      char[] separators;

      using (StreamReader reader = new StreamReader(path))
      {
        line = reader.ReadLine();

        if (line != null)
        do
        {
          separators = new char[1];
          separators[0] = ' ';

          parts = line.Split(separators);

          // HexNumber takes digits only, so "1A2B3C4D" parses and "0x1A2B3C4D" does not.
          hash = uint.Parse(parts[0], System.Globalization.NumberStyles.HexNumber);
          EntryIndex.GetOrAddEntry(hash).FileType = parts[1];

          line = reader.ReadLine();
        } while (line != null);

        reader.Close();
      }  
    }

    /// <summary>
    /// Each line is a hex hash, a decimal language and a hex CRC32, separated by single spaces.
    /// </summary>
    public void LoadOriginalCrc32s(string path)
    {
      string line;
      string[] parts;
      uint hash;
      uint language;
      uint value;
      char[] separators;

      StreamReader reader = new StreamReader(path);
      try
      {
        while ((line = reader.ReadLine()) != null)
        {
          separators = new char[1];
          separators[0] = ' ';

          parts = line.Split(separators);

          hash = uint.Parse(parts[0], System.Globalization.NumberStyles.HexNumber);
          language = (uint)int.Parse(parts[1], System.Globalization.NumberStyles.Integer);
          value = uint.Parse(parts[2], System.Globalization.NumberStyles.HexNumber);

          try
          {
            // The same language and hash on two lines makes Add throw; it is rethrown with the
            // hash in the message, and lines read before it stay in the dictionary.
            OriginalCrc32s.Add((ulong)language << 32 | (ulong)hash, value);
          }
          catch (ArgumentException ex)
          {
            throw new ArgumentException(String.Format("hash={0:X8}", hash), ex);
          }
        }
        reader.Close();
      }
      finally
      {
        reader.Dispose();
      }
    }

    /// <summary>
    /// Uses the hash, language, CRC format that LoadOriginalCrc32s reads, so a listing can be
    /// loaded back as reference CRCs; lines follow the current order of Entries.
    /// </summary>
    public void WriteListing(string path)
    {
      using (StreamWriter writer = new StreamWriter(path))
      {
        foreach (IndexEntry entry in Entries)
        {
          Console.WriteLine("{0:X8} {1} {2:X8}", entry.Hash, entry.Language, entry.Crc32);
          writer.WriteLine("{0:X8} {1} {2:X8}", entry.Hash, entry.Language, entry.Crc32);
        }
        writer.Close();
      }

    }

    // enrich file data with human readable information if present in dictionary
    public void ResolveEntries()
    {
      Storage index = EntryIndex;
        
      foreach (IndexEntry entry in Entries)
      {
        // With no match, OriginalCrc32 keeps whatever value it already had.
        if (OriginalCrc32s.TryGetValue((ulong)entry.Language << 32 | entry.Hash, out var original))
          entry.OriginalCrc32 = original;

        // GetOrAddEntry creates an empty record for an unknown hash, so every entry gets a
        // Resource, and entries of one hash share it.
        entry.Resource = index.GetOrAddEntry(entry.Hash);

        // Taken afresh from FileName on each call, so running ResolveEntries again does not apply
        // the replacement below twice.
        entry.Resource.DisplayPath = index.GetOrAddEntry(entry.Hash).FileName;

        // filetype
        string type = index.GetOrAddEntry(entry.Hash).FileType;
        if (type == null)
          type = "";

        // Stays 0 when the type is empty or matches no name in FileTypeTable.Types after slot 0.
        entry.Resource.TypeIndex = 0;

        // 0 is "other", start with 1
        var typeIndex = 1;
        if (1 < FileTypeTable.Types.Length)
        do
        {
          if (type.Equals(FileTypeTable.Types[typeIndex].Name))
          {
            entry.Resource.TypeIndex = (uint)typeIndex;
            break;
          }
          typeIndex++;
        } while (typeIndex < FileTypeTable.Types.Length);

        var resource = entry.Resource;
        // Backslashes in known names become backquotes; an unnamed hash 0x00ABCDEF with type ""
        // shows as "00ABCDEF", and any type string is appended as it stands.
        if (resource.DisplayPath != null)
          entry.Resource.DisplayPath = resource.DisplayPath.Replace('\\', '`');
        else
          entry.Resource.DisplayPath = string.Format("{0:X8}{1}", entry.Hash, type);
      }
    }

    /// <param name="throwOnOverlap">true to throw exception, else return the entry</param>
    /// <returns>data or null</returns>
    // check offset table for errors, particularly overlapping offsets
    public IndexEntry FindOverlap(bool throwOnOverlap)
    {
      uint end, partition, current;
      // Key is absolute position plus 1 for a non-empty entry, so an empty entry at the same spot
      // as a non-empty one sorts first; two equal keys make Add throw.
      var sorted = new SortedDictionary<ulong, IndexEntry>();

      foreach (IndexEntry entry in Entries)
      {
        var used = entry.Length == 0 ? 0 : 1;
        var position = entry.Partition * 0x9600000UL + entry.Offset;
        sorted.Add((ulong)used + position, entry);
      }

      current = 0;
      // The index table sits at the start of partition 0 with a 4-byte count, then 4 bytes of hash
      // and 16 bytes of record per entry. It is rounded up to 2048 bytes, so 100 entries use 2004
      // bytes, which becomes 0x800. Data in partition 0 must start at or after this point.
      end = IndexSize();

      // When the partition changes, the first entry there is not checked, and its end starts the
      // bound for the new partition.
      foreach (IndexEntry entry in sorted.Values)
      {
        partition = entry.Partition;
        if (current != partition)
          current = partition;
        else if (entry.Offset < end)
        {
          if (throwOnOverlap)
            throw new ArgumentOutOfRangeException("offset", string.Format("{0:X8}: overlapping previous entry", entry.Hash));
          return entry;
        }
        // Rounds up to 2048: offset 0x800 with length 0x900 gives end 0x1800, while a zero-length
        // entry at 0x800 gives 0x800, so the next entry may start there.
        end = entry.Length + entry.Offset + 0x7FF & 0xFFFFF800;

        // Throws even when throwOnOverlap is false.
        if (end > 0x9600000)
          throw new ArgumentOutOfRangeException("offset", string.Format("{0:X8}: bigfile.{1:D3} is overallocated", entry.Hash, entry.Partition));
      }
      return null;
    }

    public void SaveIndex()
    {
      Console.WriteLine("Saving index table");

      // Runs first so that a bad layout throws before anything is written to partition 0.
      FindOverlap(true);

      var sorted = new SortedDictionary<ulong, IndexEntry>();

      // Orders by hash, then by descending language within a hash: for hash 5, language 1 gives
      // 1534 and language 0 gives 1535, so language 0 is written last.
      foreach (IndexEntry entry in Entries)
        sorted.Add(entry.Hash * 256UL - entry.Language + 255, entry);

      if (Partitions.Count <= 0)
        Partitions.Add(null);

      var partition = Partitions[0];
      if (partition == null)
      {
        partition = new PartitionFile();
        partition.PartitionInfo =
          new FileInfo
            (
            string.Format(DataDirectory + "\\bigfile.{0:D3}", 0)
            );
        Partitions[0] = partition;
      }

      var writer = partition.OpenWriter(0);
      writer.Write((uint)sorted.Count);
      foreach (IndexEntry entry in sorted.Values)
        writer.Write(entry.Hash);

      uint currentHash = 1;
      uint seenMask = 0;
      uint mask;
      foreach (IndexEntry entry in sorted.Values)
      {
        var hash = entry.Hash;
        if (hash != currentHash)
        {
          currentHash = hash;
          seenMask = 0;
        }
        var language = entry.Language;
        // Language n owns bit n-1; language 0 takes every bit not claimed by earlier records of
        // its hash, for example 0xFFFFFFFE after a language 1 record, which LoadEntries reads back
        // as language 0.
        if (language == 0)
          mask = ~seenMask;
        else
          mask = 1u << (int)language - 1;

        // Two records with the same hash and language produce the same bit and throw here, after
        // the count and hashes were already written.
        if ((mask & seenMask) != 0)
          throw new ArgumentOutOfRangeException("languageMask", String.Format("{0:X8}: duplicate language for hash", currentHash));

        seenMask |= mask;

        writer.Write(entry.Length);
        // Absolute position in 2048-byte units, the inverse of the split in LoadEntries; offset
        // bits below 2048 are dropped.
        writer.Write((uint)(entry.Partition * 0x9600000UL + entry.Offset >> 11));
        writer.Write(mask);
        writer.Write(0);
      }

      writer.Close();
    }

    public uint IndexSize()
    {
      // Count times 20 plus 4, rounded up to 2048; the + binds tighter than &.
      return (uint)(Entries.Count * 20 + 4 + 0x7ff & ~0x7ff);
    }

    /// <summary>
    /// Returns a writer positioned at the new entry's data, and the caller writes the bytes; the
    /// index on disk is unchanged until SaveIndex runs.
    /// </summary>
    public BinaryWriter AddEntry(IndexEntry newEntry)
    {
      SortedDictionary<ulong, IndexEntry> sorted;

      using (Formats timer = new Formats("AddEntry"))
      {
        sorted = new SortedDictionary<ulong, IndexEntry>();

        foreach (IndexEntry entry in Entries)
        {
          uint hash = entry.Hash;
          // An existing record with the same hash and language is left out, so the new entry
          // replaces it.
          if (hash == newEntry.Hash)
          {
            uint language = entry.Language;
            if (language == newEntry.Language)
            {
              Console.WriteLine("Removed existing {0:X8}, language {1}", hash, language);
              continue;
            }
          }

          int used;
          if (entry.Length == 0)
            used = 0;
          else
            used = 1;

          var position = entry.Partition * 0x9600000UL + entry.Offset;
          sorted.Add((ulong)used + position, entry);
        }

        uint partition = 0;
        // Placement search starts right after the index table in partition 0, as it will be with
        // the new record, and the search updates partition, offset and freeLength.
        uint offset = (uint)((sorted.Count + 1) * 20 + 4 + 0x7ff & ~0x7ff);
        uint freeLength = 0;

        Collation.SamiExtractor.FindGapOffset(sorted, newEntry.Length, ref partition, ref offset, ref freeLength);

        newEntry.Resource = EntryIndex.GetOrAddEntry(newEntry.Hash);
        newEntry.Offset = offset;
        newEntry.Partition = partition;

        int newUsed;
        if (newEntry.Length == 0)
          newUsed = 0;
        else
          newUsed = 1;

        var newPosition = newEntry.Partition * 0x9600000UL + newEntry.Offset;
        sorted.Add((ulong)newUsed + newPosition, newEntry);

        // Entries is rebuilt in position order, no longer in language and hash order.
        Entries.Clear();

        foreach (IndexEntry entry in sorted.Values)
          Entries.AddLast(entry);

        // GetPartition creates any missing partition files up to the chosen one.
        return GetPartition((int)newEntry.Partition).OpenWriter(newEntry.Offset);
      }
    }

    /// <summary>
    /// Moves data toward the front in passes, then saves the index, trims partitions and deletes
    /// the ones after the last partition in use.
    /// </summary>
    public void Compact()
    {
      using (var timer = new Formats("Compact"))
      {
        var sorted = new SortedDictionary<ulong, IndexEntry>();
        uint freeLength = 0;

        foreach (IndexEntry entry in Entries)
        {
          int used;
          if (entry.Length == 0)
            used = 0;
          else
            used = 1;

          var position = entry.Partition * 0x9600000UL + entry.Offset;
          sorted.Add((ulong)used + position, entry);
        }

        Console.WriteLine("Moving data");

        // Each outer pass restarts with the largest length bound; a pass that moves nothing ends
        // the method.
        while (true)
        {
          int moved = 0;
          uint maximumLength = 0x9600000;

          while (true)
          {
            Console.WriteLine("maximumLength = {0}", maximumLength);
            // After a move, the same bound is tried again.
            IndexEntry candidate = Collation.SamiExtractor.FindFloorEntry(sorted, maximumLength);

            if (candidate != null)
            {
              // The gap search starts after the index table, whose size is not changed by moving.
              uint partition = 0, offset = IndexSize();

              Collation.SamiExtractor.FindGapOffset(sorted, candidate.Length, ref partition, ref offset, ref freeLength);

              // can't relocate item closer than what we have currently
              uint currentPartition = candidate.Partition;
              // Data moves only to an earlier partition, or to an earlier offset in the same
              // partition.
              if (currentPartition > partition || currentPartition == partition && candidate.Offset > offset)
              {
                moved++;

                Console.WriteLine("{0:X8} from: part {1} offset {2} length {3}", candidate.Hash, currentPartition, candidate.Offset, candidate.Length);
                Console.WriteLine("{0:X8} to  : part {1} offset {2} length {3}-", candidate.Hash, partition, offset, freeLength);

                var reader = GetPartition((int)candidate.Partition).OpenReader(candidate.Offset);
                var writer = GetPartition((int)partition).OpenWriter(offset);

                // Copies in 1 MiB chunks: a 2.5 MiB entry takes two full chunks and one of 0.5
                // MiB.
                var buffer = new byte[1048576];
                uint remaining = candidate.Length;
                int bufferLength;
                if (remaining != 0) do
                {
                  bufferLength = buffer.Length;
                  uint chunk;
                  if (remaining < bufferLength)
                    chunk = remaining;
                  else
                    chunk = (uint)bufferLength;
                  reader.Read(buffer, 0, (int)chunk);
                  writer.Write(buffer, 0, (int)chunk);
                  remaining -= chunk;
                } while (remaining != 0);

                reader.Close();
                writer.Close();

                int oldUsed;
                if (candidate.Length == 0)
                  oldUsed = 0;
                else
                  oldUsed = 1;

                // The old key must be removed before Partition and Offset change, because the key
                // is built from them.
                var oldKey = candidate.Partition * 0x9600000UL + candidate.Offset + (ulong)oldUsed;
                sorted.Remove(oldKey);
                candidate.Partition = partition;
                candidate.Offset = offset;

                int newUsed;
                if (candidate.Length == 0)
                  newUsed = 0;
                else
                  newUsed = 1;

                var newKey = candidate.Partition * 0x9600000UL + candidate.Offset + (ulong)newUsed;
                sorted.Add(newKey, candidate);

                continue;
              }

              uint length = candidate.Length;
              if (length > 0)
              {
                // A candidate that cannot move lowers the bound below its length, so the next
                // search looks at shorter entries; a zero-length or missing candidate ends the
                // pass.
                maximumLength = length - 1;
                continue;
              }
            }

            // A pass that moved something starts another pass, since its moves can open new gaps.
            if (moved != 0)
              break;

            // Saved only once nothing moves, so the written index matches the final layout.
            SaveIndex();

            Console.WriteLine("Removing unused space at end of partitions");

            // removeOffset tracks the rounded end of the last entry seen in removePartition; when
            // the partition changes, the finished one is cut to that length.
            uint removePartition = 0, removeOffset = IndexSize();
            foreach (IndexEntry entry in sorted.Values)
            {
              if (entry.Partition != removePartition)
              {
                var partitionFile = GetPartition((int)removePartition);
                var partitionWriter = partitionFile.OpenWriter(removeOffset);
                partitionWriter.BaseStream.SetLength(removeOffset);
                partitionWriter.Close();
                removePartition = entry.Partition;
              }
              removeOffset = entry.Length + entry.Offset + 0x7ff & 0xFFFFF800;
            }

            // The last partition holding data is cut after its last entry; with no entries,
            // partition 0 is cut to the index size.
            var lastPartition = GetPartition((int)removePartition);
            var lastWriter = lastPartition.OpenWriter(removeOffset);
            lastWriter.BaseStream.SetLength(removeOffset);
            lastWriter.Close();

            Console.WriteLine("Deleting unused partitions");

            try
            {
              // Later partitions in the list have their files deleted and their slots set to null.
              for (int index = (int)removePartition + 1; index < Partitions.Count; index++)
              {
                if (Partitions[index] != null && Partitions[index].PartitionInfo != null)
                  Partitions[index].PartitionInfo.Delete();
                Partitions[index] = null;
              }
            }
            catch (System.IO.FileNotFoundException)
            {
            }

            return;
          }
        }
      }
    }

    /// <summary>
    /// Fills every slot from 0 to index, creating the file for any missing partition above 0;
    /// partition 0's file is not created here, and a negative index makes the final lookup throw.
    /// </summary>
    public PartitionFile GetPartition(int index)
    {
      int current = 0;

      if (index >= 0)
      do
      {
        if (current >= Partitions.Count)
          Partitions.Add(null);

        if (Partitions[current] == null)
        {
          Partitions[current] = new PartitionFile();
          Partitions[current].PartitionInfo = new FileInfo(string.Format(DataDirectory + "\\bigfile.{0:D3}", current));
          if (current > 0 && !Partitions[current].PartitionInfo.Exists)
          {
            Partitions[current].PartitionInfo.Create().Close();
          }
        }

        current++;
      } while (current <= index);

      return Partitions[index];
    }

  } // class

  } // namespace
