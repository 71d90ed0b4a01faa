using System;
using System.IO;
using System.Linq;
using System.Text;

namespace AudioChannels.Tests
{
  /// <summary>Builds .mul entries: the header, then audio and subtitle blocks from +0x800.</summary>
  internal static class MulFile
  {
    /// <summary>One 36-byte ADPCM frame: the first sample, the step index, then 64 codes.</summary>
    public static byte[] Frame(short sample, byte index, params byte[] codes)
    {
      var frame = new byte[36];
      BitConverter.GetBytes(sample).CopyTo(frame, 0);
      frame[2] = index;
      for (int n = 0; n < codes.Length; n++) frame[4 + n / 2] |= (byte)(codes[n] << (n % 2 * 4));
      return frame;
    }

    /// <summary>An audio block: each channel's frames, one part after the other.</summary>
    public static byte[] Audio(params byte[][] parts)
    {
      byte[] data = parts.SelectMany(p => p).ToArray();
      return Block(0, new[] { BitConverter.GetBytes(data.Length), new byte[12], data });
    }

    /// <summary>A subtitle block: text lines, a number line choosing the language of those after it.</summary>
    public static byte[] Text(string text)
    {
      byte[] bytes = Encoding.UTF8.GetBytes(text);
      return Block(1, new[] { new byte[8], BitConverter.GetBytes(bytes.Length), bytes });
    }

    static byte[] Block(int type, byte[][] body)
    {
      byte[] content = body.SelectMany(b => b).ToArray();
      return new[] { BitConverter.GetBytes(type), BitConverter.GetBytes(content.Length), new byte[8], content }.SelectMany(b => b).ToArray();
    }

    public static byte[] Build(int rate, int sampleCount, int channels, params byte[][] blocks)
    {
      var stream = new MemoryStream();
      var writer = new BinaryWriter(stream);
      writer.Write(rate);
      writer.Write(0);
      writer.Write(sampleCount);
      writer.Write(channels);
      stream.Position = 0x800;
      foreach (byte[] block in blocks) writer.Write(block);
      return stream.ToArray();
    }

    public static byte[] Repeat(byte[] frame, int count) => Enumerable.Repeat(frame, count).SelectMany(f => f).ToArray();
  }
}
