/*
 * Serves one channel's decoded audio as bytes: Read fetches blocks through the owner's reader,
 * decodes this stream's channel to 16-bit samples and queues them, then copies them out across
 * calls, with headOffset keeping the place in the first queued buffer.
 */
namespace Headers
{
  using System;

  public partial class EntryStream
  {
    /// <summary>
    /// Bytes of the queue's head buffer already copied out; it returns to 0 whenever that buffer is
    /// dequeued.
    /// </summary>
    int headOffset;

    /// <summary>
    /// Gives this channel's decoded 16-bit PCM, block by block; past the entry's end the rest is
    /// silence and each such read counts Cursor up by one.
    /// </summary>
    public override unsafe int Read(byte[] buffer, int offset, int count)
    {
      int done = 0;
      while (done < count)
      {
        if (buffers.Count == 0)
        {
          byte[] block = Collation.SamiExtractor.ReadAudioBlock(owner.Reader, ref dataStart, (long)owner.Entry.Offset + owner.Entry.Length);
          if (block == null)
          {
            Array.Clear(buffer, offset + done, count - done);
            Cursor++;
            return count;
          }
          // Each channel gets 64 samples per 36 bytes of block, so a 288-byte block with 2
          // channels gives 144 / 36 * 64 = 256 samples, or 512 bytes.
          short[] pcm = new short[(uint)block.Length / owner.ChannelCount / 36u * 64u];
          fixed (short* output = pcm)
          {
            Collation.SamiExtractor.DecodeChannel(block, owner.ChannelCount, (uint)streamIndex, output, 1u);
          }
          byte[] bytes = new byte[pcm.Length * 2];
          Buffer.BlockCopy(pcm, 0, bytes, 0, bytes.Length);
          buffers.Enqueue(bytes);
          continue;
        }
        byte[] head = buffers.Peek();
        int chunk = Math.Min(count - done, head.Length - headOffset);
        Array.Copy(head, headOffset, buffer, offset + done, chunk);
        done += chunk;
        headOffset += chunk;
        if (headOffset == head.Length)
        {
          buffers.Dequeue();
          headOffset = 0;
        }
      }
      return count;
    }
  }
}
