  /*
   * Opens one partition file for reading or writing with the stream already at the given byte
   * offset; the caller owns and closes what it returns.
   */
  namespace Comparisons
  {
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Windows.Forms;
  using System.Drawing;
  using System.IO;

  class PartitionFile
  {
    public FileInfo PartitionInfo;
    
    public BinaryReader OpenReader(ulong position)
    {
      // ReadWrite sharing lets readers and writers on the same file stay open together.
      BinaryReader reader = new BinaryReader(PartitionInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
      reader.BaseStream.Position = (long)position;
      return reader;
    }

    public BinaryWriter OpenWriter(ulong position)
    {
      BinaryWriter writer = new BinaryWriter(PartitionInfo.Open(FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite));
      writer.BaseStream.Position = (long)position;
      return writer;
    }
  }

  } // namespace
