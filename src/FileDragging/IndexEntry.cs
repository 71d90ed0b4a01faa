  namespace FileDragging
  {
  using System;

  public class IndexEntry
  {
    public uint Hash;
    public Comparisons.ResourceEntry Resource;
    public uint Length; // length in bytes
    public uint Partition; // bigfile index, [ul]
    public uint Offset; // offset into bigfile, [ul]
    public uint Language; // own language
    public uint? Crc32;
    public uint? OriginalCrc32;

    public ulong AbsolutePosition() // combined offset
    { 
      // Partitions are 0x9600000 bytes long, so partition 2 at offset 0x800 gives 0x12C00800.
      return (ulong)Partition * 0x9600000 + Offset;
    }
  }
  } 
