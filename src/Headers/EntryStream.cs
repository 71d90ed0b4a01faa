  /*
   * Read-only, forward-only stream over one channel of the entry an EntryReader holds; Length,
   * Position, Seek, SetLength and Write all throw NotSupportedException, so callers can only read
   * it in order.
   */
  namespace Headers
  {
  using System;
  using Ordering; // EntryReader
  using FileDragging; // IndexEntry
  using System.Collections.Generic;

  public partial class EntryStream : System.IO.Stream
  {
    EntryReader owner;
    long dataStart;
    int streamIndex;
    readonly Queue<byte[]> buffers;
    /// <summary>
    /// Starts at 0 for each new stream; the EntryStream test shows it counting reads that reach
    /// past the audio.
    /// </summary>
    public int Cursor;

    public EntryStream(EntryReader reader, int index)
    {
      owner = reader;
      // Channel data begins 2048 bytes after the entry's offset, where EntryReader reads the
      // header.
      dataStart = (long)(reader.Entry.Offset + 2048);
      streamIndex = index;
      buffers = new Queue<byte[]>();
      Cursor = 0;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      throw new NotSupportedException();
    }

    public override bool CanRead { get { return true; } }
    public override bool CanSeek { get { return false; } }
    public override bool CanWrite { get { return false; } }
    public override void Flush()
    {
    }

    public override long Length { get { throw new NotSupportedException(); } }

    public override long Position
    {
      get => throw new NotSupportedException();
      set => throw new NotSupportedException();
    }

    public override long Seek(long offset, System.IO.SeekOrigin origin)
    {
      throw new NotSupportedException();
    }

    public override void SetLength(long value)
    {
      throw new NotSupportedException();
    }
  }
  }
