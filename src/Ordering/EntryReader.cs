  /*
   * Reads a sound entry's header from the shared reader as soon as the object is built, then makes
   * one EntryStream per channel. At the entry's offset come the sample rate, a skipped int, the
   * sample count, the channel count, nine skipped ints, a float scale, and 32 floats that are only
   * printed.
   */
  namespace Ordering
  {
  using System;
  using System.Collections;
  using System.IO;
  using FileDragging;
  using Headers;

  public class EntryReader
  {
    public EntryStream[] Streams;
    public BinaryReader Reader;
    public IndexEntry Entry;
    public uint SampleRate;
    public uint ChannelCount;
    public uint SampleCount;
    public float Scale;

    public EntryReader(BinaryReader reader, IndexEntry entry)
    {
      Reader = reader;
      Entry = entry;
      ReadHeader();
    }

    public void ReadHeader()
    {

      BinaryReader reader = Reader;
      IndexEntry entry = Entry;

      Stream stream = reader.BaseStream;
      // The seek is absolute, so ReadHeader can run again on the same reader; each call builds new
      // Streams and so restarts every channel.
      stream.Position = (long)(entry.Offset);

      SampleRate = (uint)reader.ReadInt32();
      reader.ReadInt32();
      SampleCount = (uint)reader.ReadInt32();

      int value, index;

      value = reader.ReadInt32();
      ChannelCount = (uint)value;
      // The unsigned compare also rejects negative counts, since -1 becomes 4294967295.
      if (value == 0 || (uint)value > 8)
        throw new DirectSoundPlayback.InvalidFileException();

      value = reader.ReadInt32();
      value = reader.ReadInt32();
      value = reader.ReadInt32();
      value = reader.ReadInt32();
      value = reader.ReadInt32();
      value = reader.ReadInt32();
      value = reader.ReadInt32();
      value = reader.ReadInt32();
      value = reader.ReadInt32();
      Scale = reader.ReadSingle();

      index = 0;
      do
      {
        Console.WriteLine("{0:D} {1:G}, ", index, reader.ReadSingle());
        index++;
      } while (index < 32);

      Console.WriteLine();

      var count = ChannelCount;
      var streams = new EntryStream[count];
      Streams = streams;

      index = 0;
      if (0 < count)
      do
      {
        streams[index] = new EntryStream(this, index);
        index++;
      } while (index < ChannelCount);


    }

  }
  }
