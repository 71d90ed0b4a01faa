/*
 * Converts entries of a partitioned index into standard files and supports placing entries in it.
 * WriteWave walks an entry's type-0 blocks through ReadAudioBlock, splits each block per channel
 * with DecodeChannel, and expands 36-byte IMA ADPCM frames with DecodeFrame and InterleaveFrame
 * into a WAVE_FORMAT_EXTENSIBLE file whose header is written last. ConvertSubtitles walks the same
 * block layout to turn type-1 text blocks into a SAMI XML document timed by the audio seen so far,
 * and WriteBitmap rewrites an image entry as a top-down 32-bit-per-pixel bitmap. HashFileName
 * relies on CrcTable, which the static constructor fills before any checksum runs, and
 * FindGapOffset finds free room between entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;

namespace Collation
{
  internal partial class SamiExtractor
  {
    /// <summary>
    /// FixedAddressValueType keeps each of these statics at one fixed address for the life of the
    /// application domain; the Reset and Clear methods below only zero them.
    /// </summary>
    [FixedAddressValueType]
    internal static int UnloadGuard;
    [FixedAddressValueType]
    internal static bool IsInitialized;
    [FixedAddressValueType]
    internal static int RegisteredCount;
    [FixedAddressValueType]
    internal static uint BufferCapacity;

    [FixedAddressValueType]
    internal unsafe static delegate*<void>* ThunkTable;

    [FixedAddressValueType]
    internal unsafe static delegate*<void>* ThunkTableCurrent;

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public extern static unsafe void* GetNativeHandle();

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public extern static void ReleaseHandle(int p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity]
    public extern static void Startup();

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public extern static void SetFlags(uint p0);

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public extern static void LogError(string p0, Exception p1);

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public extern static void LogMessage(string p0);

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public extern static void Shutdown();

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public extern static void LogException(Exception p0, Exception p1);

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public extern static void RegisterUnloadHandler(EventHandler p0);

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public extern static void DetachHandlers();

    /// <summary>
    /// The IMA ADPCM step sizes for step indexes 0 to 88, and the change of step index per code.
    /// </summary>
    internal static readonly int[] StepTable = { 7, 8, 9, 10, 11, 12, 13, 14, 16, 17, 19, 21, 23, 25, 28, 31, 34, 37, 41, 45, 50, 55, 60, 66, 73, 80, 88, 97, 107, 118, 130, 143, 157, 173, 190, 209, 230, 253, 279, 307, 337, 371, 408, 449, 494, 544, 598, 658, 724, 796, 876, 963, 1060, 1166, 1282, 1411, 1552, 1707, 1878, 2066, 2272, 2499, 2749, 3024, 3327, 3660, 4026, 4428, 4871, 5358, 5894, 6484, 7132, 7845, 8630, 9493, 10442, 11487, 12635, 13899, 15289, 16818, 18500, 20350, 22385, 24623, 27086, 29794, 32767 };
    /// <summary>
    /// Codes 0 to 3 and 8 to 11 lower the step index by 1, and the others raise it by 2, 4, 6 or 8;
    /// bit 8 (the sign) has no effect on the change.
    /// </summary>
    internal static readonly int[] IndexTable = { -1, -1, -1, -1, 2, 4, 6, 8, -1, -1, -1, -1, 2, 4, 6, 8 };

    /// <summary>
    /// Decodes one 36-byte ADPCM frame at source into 64 samples: the header's int16 sample, then
    /// the 4-bit codes low nibble first, skipping the first, each expanded from the header's step
    /// index.
    /// </summary>
    public static unsafe void DecodeFrame(uint* source, short* samples)
    {
      // Bytes 0 and 1 hold the first sample, byte 2 the step index, byte 3 is never read, and
      // bytes 4 to 35 hold the 4-bit codes.
      byte* frame = (byte*)source;
      int sample = *(short*)frame;
      // Clamping to 88 keeps the first StepTable lookup inside the 89-entry table whatever byte 2
      // holds.
      int index = Math.Min((int)frame[2], 88);
      samples[0] = (short)sample;
      for (int n = 1; n < 64; n++)
      {
        // Even n takes the low nibble of frame[4 + n / 2] and odd n the high one, so n = 1 reads
        // the high nibble of byte 4.
        int code = frame[4 + n / 2] >> ((n & 1) << 2) & 15;
        int step = StepTable[index];
        // The step is scaled by the three low code bits as step/8 + step + step/2 + step/4 for the
        // bits set. Example: index 0 (step 7) and code 5 give 0 + 7 + 1 = 8, so the sample rises
        // by 8 and the index moves to 4.
        int diff = step >> 3;
        if ((code & 4) != 0)
        {
          diff += step;
        }
        if ((code & 2) != 0)
        {
          diff += step >> 1;
        }
        if ((code & 1) != 0)
        {
          diff += step >> 2;
        }
        // The new sample is clamped to the int16 range, so the cast below never wraps.
        sample = Math.Max(-32768, Math.Min(32767, (code & 8) != 0 ? sample - diff : sample + diff));
        // The index is clamped to 0..88 after every code so the next StepTable lookup stays in
        // range.
        index = Math.Max(0, Math.Min(88, index + IndexTable[code]));
        samples[n] = (short)sample;
      }
    }

    /// <summary>
    /// Lays one channel's 64 samples into the interleaved output, one every channels shorts.
    /// </summary>
    public static unsafe void InterleaveFrame(short* output, short* samples, uint channels)
    {
      for (uint n = 0u; n < 64u; n++)
      {
        // Example: with channels 2, samples land at output positions 0, 2, 4 and so on, leaving
        // the slots between for the other channel.
        output[n * channels] = samples[n];
      }
    }

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public extern static unsafe void SetMemory(void* p0, int p1);

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public extern static int GetErrorCode();

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public extern static unsafe int GetStatus(void* p0);

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public extern static unsafe int CompareBlocks(void* p0, void* p1);

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public extern static unsafe int TransformBlock(void* p0, void* p1, int p2, void* p3);

    [MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public extern static unsafe void* AllocateBuffer(uint p0);

    /// <summary>
    /// The CRC table that BuildCrcTable fills, run by ComputeChecksum.
    /// </summary>
    internal static readonly uint[] CrcTable = new uint[256];

    /// <summary>
    /// Fills CrcTable before any member of the class is used, so ComputeChecksum and HashFileName
    /// always see a complete table.
    /// </summary>
    unsafe static SamiExtractor()
    {
      fixed (uint* table = CrcTable)
      {
        BuildCrcTable(table);
      }
    }

    /// <summary>
    /// Runs length bytes at data through the MSB-first CRC table, starting from crc; the caller starts
    /// with 0xFFFFFFFF and complements the result.
    /// </summary>
    public static unsafe uint ComputeChecksum(byte* data, uint length, uint crc)
    {
      for (uint index = 0u; index < length; index++)
      {
        // The top byte of crc XORed with the data byte always falls in 0..255, so it indexes
        // CrcTable directly; the low three bytes shift up into the result.
        crc = CrcTable[(crc >> 24) ^ data[index]] ^ (crc << 8);
      }
      return crc;
    }

    internal static unsafe int ReleaseBlock(void* i)
    {
      GC.KeepAlive(2147483647);
      return 0;
    }

    internal static void ResetRegisteredCount()
    {
      RegisteredCount = 0;
    }

    internal static void ResetUnloadGuard()
    {
      UnloadGuard = 0;
    }

    internal static void ClearInitialized()
    {
      IsInitialized = false;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetModuleHandle()
    {
      return typeof(SamiExtractor).Module.ModuleHandle;
    }

    [DebuggerStepThrough]
    internal unsafe static delegate*<void*> ResolveFunctionPointer(delegate*<void*> i)
    {
      // The pointer value is cast to int and resolved as a method token of this module, and the
      // runtime's function pointer for that method is returned.
      IntPtr intPtr = GetModuleHandle().ResolveMethodHandle((int)(void*)i).GetFunctionPointer();
      return (delegate* <void*>)intPtr.ToPointer();
    }

    /// <summary>
    /// Fills 256 entries of an MSB-first CRC-32 table with the polynomial 0x04C11DB7 (79764919). table
    /// must have room for 256 uints. Example: table[0] is 0 and table[1] is 0x04C11DB7.
    /// </summary>
    internal unsafe static uint* BuildCrcTable(uint* table)
    {
      for (uint index = 0u; index < 256u; index++)
      {
        uint crc = index << 24;
        for (int bit = 0; bit < 8; bit++)
        {
          if ((crc & 2147483648u) != 0)
          {
            crc = unchecked(crc << 1 ^ 79764919u);
          }
          else
          {
            crc = (crc << 1);
          }
        }
        table[index] = crc;
      }
      return table;
    }

    /// <summary>
    /// Rounds size up to a multiple of 2048. Example: 1 and 2048 give 2048, 2049 gives 4096; values
    /// above 4294965248 wrap to 0.
    /// </summary>
    internal static uint AlignTo2048(uint size)
    {
      return unchecked((size + (uint)2047) & (uint)4294965248);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsFileNameChar(sbyte c)
    {
      int num;
      // Accepts A to Z, a to z, the digits, and the codes 92, 95, 37 and 46, which are the
      // backslash, underscore, percent sign and full stop; negative values (bytes of 128 and up)
      // are always rejected.
      if (unchecked(c >= 65 && c <= 90))
      {
        num = 1;
      }
      else
      {
        if (unchecked(c >= 97 && c <= 122))
        {
          num = 1;
        }
        else
        {
          switch (unchecked((int)c))
          {
            case 92:
            case 95:
            {
              num = 1;
              break;
            }
            default:
            {
              if (unchecked(c >= 48 && c <= 57))
              {
                num = 1;
              }
              else
              {
                switch (unchecked((int)c))
                {
                  case 37:
                  case 46:
                  {
                    num = 1;
                    break;
                  }
                  default:
                  {
                    num = 0;
                    break;
                  }
                }
              }
              break;
            }
          }
        }
      }
      return (unchecked((byte)num) != 0);
    }

    internal static sbyte ToLowerAscii(sbyte c)
    {
      int num;
      // c + 191 as a byte falls in 0..25 only for 65..90, so only 'A' to 'Z' change. Example: 65
      // becomes 97.
      if (unchecked((byte)(c + 191) <= 25u))
      {
        // For 65..90 the sum is at most 122, so the checked cast to sbyte cannot overflow.
        num = unchecked((int)checked((sbyte)(unchecked(((int)c) + 32u))));
      }
      else
      {
        num = unchecked((int)c);
      }
      return (sbyte)num;
    }

    /// <summary>
    /// First-fit search: from the given partition and offset, it measures the gap before each entry
    /// in key order and returns as soon as one is at least length bytes. On return, partition and
    /// offset give the start of the room found and freeLength its size. Example: partition 0,
    /// offset 0, entries at 0 (length 3000) and 8192, length 4000: the first gap is 0, offset
    /// becomes 4096, and the gap of 8192 - 4096 = 4096 fits, so offset 4096 is returned.
    /// </summary>
    internal static void FindGapOffset(SortedDictionary<ulong, FileDragging.IndexEntry> sorted, uint length, ref uint partition, ref uint offset, ref uint freeLength)
    {
      SortedDictionary<ulong, FileDragging.IndexEntry>.ValueCollection.Enumerator enumerator = sorted.Values.GetEnumerator();
      while (enumerator.MoveNext())
      {
        FileDragging.IndexEntry current = enumerator.Current;
        if (current.Partition == partition)
        {
          freeLength = unchecked(current.Offset - offset);
          if (freeLength >= length)
          {
            return;
          }
        }
        else
        {
          // An entry in another partition ends the scan of the current one, so the free room is
          // what is left up to 157286400; if that is too small the search moves on to the entry's
          // partition from offset 0.
          freeLength = unchecked(157286400u - offset);
          if (freeLength >= length)
          {
            return;
          }
          partition = current.Partition;
          offset = 0u;
        }
        // The next gap starts at the end of this entry rounded up to 2048, as AlignTo2048
        // computes.
        offset = unchecked(current.Offset + current.Length + 2047u & 4294965248u);
      }
      // After the last entry only the tail of the partition is left; when even that is too small,
      // a fresh partition is taken with the whole 157286400 free.
      freeLength = unchecked(157286400u - offset);
      if (freeLength < length)
      {
        partition = unchecked(partition + 1u);
        offset = 0u;
        freeLength = 157286400u;
      }
    }

    /// <summary>
    /// Returns the last entry in key order whose Length is at most maximumLength, which need not be the longest
    /// such entry. The result is null when none qualifies or the dictionary is empty.
    /// </summary>
    internal static FileDragging.IndexEntry FindFloorEntry(SortedDictionary<ulong, FileDragging.IndexEntry> sorted, uint maximumLength)
    {
      FileDragging.IndexEntry current;
      FileDragging.IndexEntry found = null;
      SortedDictionary<ulong, FileDragging.IndexEntry>.ValueCollection.Enumerator enumerator = sorted.Values.GetEnumerator();
      if (enumerator.MoveNext())
      {
        do
        {
          current = enumerator.Current;
          if (current.Length <= maximumLength)
          {
            found = current;
          }
        }
        while (enumerator.MoveNext());
      }
      return found;
    }

    internal static void WriteBitmap(BinaryWriter writer, BinaryReader reader, FileDragging.IndexEntry entry)
    {
      long start = reader.BaseStream.Position;
      Keys.IndexHeader source = ReadBitmapHeader(reader);
      DragHost.FileHeader header = new DragHost.FileHeader();
      header.Signature = 19778;
      // The output always uses 4 bytes per pixel. Example: a 16 by 8 image gives an image size of
      // 512 and a file size of 568.
      uint imageSize = unchecked(source.Height * source.Width * 4u);
      header.ImageSize = imageSize;
      header.FileSize = unchecked(imageSize + 56u);
      header.PixelOffset = 56u;
      header.HeaderSize = 40u;
      header.Width = (int)source.Width;
      // A negative height marks the bitmap as top-down, so the source rows are copied in order
      // with no flipping.
      header.Height = (-(int)source.Height);
      header.Planes = 1;
      header.BitCount = unchecked((ushort)source.BitCount);
      WriteBitmapHeader(writer, header);
      // DataOffset is the pixel data offset counted from the start of the source header.
      reader.BaseStream.Position = source.DataOffset + start;
      // Pixel data always starts at 56, matching PixelOffset, whatever the marshaled header size
      // is.
      writer.BaseStream.Position = (long)header.PixelOffset;
      uint row = 0u;
      while (row < source.Height)
      {
        // Each row is Width * 4 bytes, read and written with no padding, Height times.
        byte[] bytes = reader.ReadBytes((int)source.Width << 2);
        writer.Write(bytes);
        row = unchecked(row + 1u);
      }
    }

    internal static Keys.IndexHeader ReadBitmapHeader(BinaryReader reader)
    {
      // The bytes are pinned so their address stays fixed while Marshal.PtrToStructure copies them
      // into the struct; the handle is freed right after.
      GCHandle handle = GCHandle.Alloc(reader.ReadBytes(Marshal.SizeOf(typeof(Keys.IndexHeader))), GCHandleType.Pinned);
      Keys.IndexHeader result = (Keys.IndexHeader)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(Keys.IndexHeader));
      handle.Free();
      return result;
    }

    internal static void WriteBitmapHeader(BinaryWriter writer, DragHost.FileHeader header)
    {
      // The struct is marshaled into a pinned buffer of its marshaled size and written as raw
      // bytes, so the field layout on disk is the struct's marshaling layout.
      byte[] array = new byte[checked(Marshal.SizeOf(typeof(DragHost.FileHeader)))];
      GCHandle handle = GCHandle.Alloc(array, GCHandleType.Pinned);
      IntPtr ptr = handle.AddrOfPinnedObject();
      Marshal.StructureToPtr(header, ptr, fDeleteOld: true);
      handle.Free();
      writer.Write(array, 0, Marshal.SizeOf(typeof(DragHost.FileHeader)));
    }

    internal static void ConvertSubtitles(BinaryWriter writer, BinaryReader reader, FileDragging.IndexEntry entry)
    {
      Console.WriteLine("ExtractSami");
      // The reader is expected at the start of the entry: the sample rate, one skipped int, the
      // sample count, a fourth int, then nine ints and a float that are skipped, 56 bytes in all.
      uint sampleRate = unchecked((uint)reader.ReadInt32());
      reader.ReadInt32();
      int sampleCount = reader.ReadInt32();
      uint samplesPerBlock = unchecked((uint)reader.ReadInt32());
      for (int skipped = 0; skipped < 9; skipped++)
      {
        reader.ReadInt32();
      }
      reader.ReadSingle();
      // Blocks are read from 1024 bytes into the entry up to its end.
      long position = unchecked(entry.Offset + 1024u);

      XmlDocument xmlDocument = new XmlDocument();
      XmlElement sami = xmlDocument.CreateElement("SAMI");
      xmlDocument.AppendChild(sami);
      XmlElement head = xmlDocument.CreateElement("HEAD");
      xmlDocument.DocumentElement.AppendChild(head);
      XmlElement samiParam = xmlDocument.CreateElement("SAMIParam");
      head.AppendChild(samiParam);
      // The total length in milliseconds. Example: 44100 samples at 22050 give 2000.
      int duration = (int)Math.Round((uint)sampleCount * 1000.0 / sampleRate);
      XmlNode paramText = xmlDocument.CreateTextNode("\r\nProgram {(C) EIDOS}\r\nMedia {}\r\nMetrics {time:ms; duration:" + duration.ToString() + "}\r\nSpec {MSFT:1.0;}\r\n");
      samiParam.AppendChild(paramText);
      XmlElement style = xmlDocument.CreateElement("STYLE");
      style.SetAttribute("TYPE", "text/css");
      head.AppendChild(style);
      XmlElement body = xmlDocument.CreateElement("BODY");
      xmlDocument.DocumentElement.AppendChild(body);
      XmlComment styleRules = xmlDocument.CreateComment("\r\nP { font-family:sans-serif; color:white; }\r\n#Source { color: orange; font-family: arial; font-size: 12pt; }\r\n#Small { Name: SmallTxt; font-size: 8pt; color: yellow; }\r\n#Big { Name: BigTxt; font-size: 12pt; color: magenta; }\r\n.US { Name: English (US) captions; lang: en-US; SAMIType: CC; }\r\n.FR { Name: French captions; lang: fr; SAMIType: CC; }\r\n.DE { Name: German captions; lang: de; SAMIType: CC; }\r\n.IT { Name: Italian captions; lang: it; SAMIType: CC; }\r\n.ES { Name: Spanish captions; lang: es; SAMIType: CC; }\r\n.JA { Name: Japanese captions; lang: ja; SAMIType: CC; }\r\n.PT { Name: Portuges captions; lang: pt; SAMIType: CC; }\r\n.PL { Name: Polish captions; lang: pl; SAMIType: CC; }\r\n.GB { Name: English (GB) captions; lang: en-GB; SAMIType: CC; }\r\n");
      style.AppendChild(styleRules);

      // Languages[0] gets no encoding, so language n in the text uses the code page of Languages[n
      // + 1].
      Encoding[] encodings = new Encoding[ClipboardNames.LanguageTable.Languages.Length - 1];
      for (int index = 1; index < ClipboardNames.LanguageTable.Languages.Length; index++)
      {
        encodings[index - 1] = Encoding.GetEncoding(ClipboardNames.LanguageTable.Languages[index].CodePage);
      }

      uint elapsed = 0u;
      // SyncWriter collects the caption lines under body; WriteSync is called once after every
      // block has been read.
      DragHost.SyncWriter syncWriter = new DragHost.SyncWriter(body);
      UTF8Encoding utf8 = new UTF8Encoding();
      while (position < (long)unchecked(entry.Length + entry.Offset))
      {
        reader.BaseStream.Position = position;
        uint blockType = unchecked((uint)reader.ReadInt32());
        uint blockSize = unchecked((uint)reader.ReadInt32());
        reader.ReadInt32();
        reader.ReadInt32();
        // position moves to the next block before the block is read, so every continue below
        // resumes at the following block. Example: a size of 100 puts the next block 116 bytes on.
        position += unchecked(blockSize + 16u);
        uint marker = unchecked((uint)reader.ReadInt32());
        // When this marker comes first, one int is skipped, the following size is used to step
        // over the chunk, and the int after it is taken as the marker instead.
        if (marker == 1128877637u)
        {
          reader.ReadInt32();
          uint skipSize = unchecked((uint)reader.ReadInt32());
          reader.BaseStream.Seek(unchecked(skipSize - 4u), SeekOrigin.Current);
          marker = unchecked((uint)reader.ReadInt32());
        }
        if (blockType == 0u)
        {
          // For an audio block the marker is the data size; divided into 36-byte frames and by the
          // fourth header int (which WriteWave reads as the channel count), times 64 samples, it
          // adds to elapsed. Example: 2304 bytes with 2 give 2304 / 36 / 2 * 64 = 2048 samples.
          elapsed = unchecked(marker / 36u / samplesPerBlock * 64u + elapsed);
          continue;
        }
        if (blockType != 1u)
        {
          continue;
        }
        reader.ReadInt32();
        uint textLength = unchecked((uint)reader.ReadInt32());
        // The text length must fit in the bytes left before the next block; a longer one drops the
        // whole block.
        if (textLength > position - reader.BaseStream.Position)
        {
          continue;
        }
        byte[] bytes = reader.ReadBytes(unchecked((int)textLength));
        string text = utf8.GetString(bytes, 0, bytes.Length);
        string[] lines = text.Split(new char[] { '\r' }, StringSplitOptions.RemoveEmptyEntries);
        if (lines.Length == 0)
        {
          continue;
        }
        int language = 0;
        // A line that parses as an int selects the language for the lines after it; any other line
        // is caption text in the current language, which starts at 0.
        foreach (string line in lines)
        {
          try
          {
            language = int.Parse(line);
          }
          catch (FormatException)
          {
            // Text under a language with no encoding is skipped.
            if (language < 0 || language >= encodings.Length)
            {
              continue;
            }
            // Each byte of the line in its code page becomes one char of the same value 0 to 255,
            // so the string carries the code-page bytes rather than the decoded text.
            byte[] encoded = encodings[language].GetBytes(line);
            char[] chars = new char[encoded.Length];
            for (int index = 0; index < encoded.Length; index++)
            {
              chars[index] = (char)encoded[index];
            }
            // The time of the line is elapsed samples in milliseconds. Example: elapsed 44100 at
            // 22050 gives 2000.
            syncWriter.AddLine(language, new string(chars), (int)Math.Round(elapsed * 1000.0 / sampleRate));
          }
        }
      }
      syncWriter.WriteSync();
      xmlDocument.Save(writer.BaseStream);
    }

    /// <summary>
    /// The hash of a file name: the CRC-32 of its bytes lower-cased, started at 0xFFFFFFFF and
    /// complemented.
    /// </summary>
    internal unsafe static uint HashFileName(string name)
    {
      byte[] bytes = Encoding.ASCII.GetBytes(name);
      for (int index = 0; index < bytes.Length; index++)
      {
        // Lower-casing first means names that differ only in ASCII letter case get the same hash.
        bytes[index] = unchecked((byte)ToLowerAscii(unchecked((sbyte)bytes[index])));
      }
      fixed (byte* data = bytes)
      {
        return ~ComputeChecksum(data, (uint)bytes.Length, uint.MaxValue);
      }
    }

    /// <summary>
    /// Reads the next audio block (type 0) from position on, before end: its data, every
    /// channel's part in turn. position moves past the block; null when no audio block is left.
    /// </summary>
    internal static byte[] ReadAudioBlock(BinaryReader reader, ref long position, long end)
    {
      while (position < end)
      {
        // A block is type, size and two ints, then size bytes; audio has a 16-byte sub-header
        // that starts with the data size.
        reader.BaseStream.Position = position;
        uint blockType = unchecked((uint)reader.ReadInt32());
        uint blockSize = unchecked((uint)reader.ReadInt32());
        // position moves past the whole block before its type is checked, so the next call starts
        // at the following block whether or not this one is returned.
        position += blockSize + 16L;
        if (blockType == 0u)
        {
          // Skips the two remaining block-header ints; the data size opens the sub-header and the
          // 12 bytes after it are skipped so the read starts at the frame data.
          reader.BaseStream.Position += 8L;
          int dataSize = reader.ReadInt32();
          reader.BaseStream.Position += 12L;
          return reader.ReadBytes(dataSize);
        }
      }
      return null;
    }

    /// <summary>
    /// Decodes a channel of an audio block of channels channels into output, one sample every stride
    /// shorts.
    /// </summary>
    internal unsafe static void DecodeChannel(byte[] block, uint channels, uint channel, short* output, uint stride)
    {
      // Channel c's frames sit together at c * part. Example: 4608 bytes with 2 channels give
      // parts of 2304 bytes, 64 frames and 4096 samples per channel.
      uint part = (uint)block.Length / channels;
      short* samples = stackalloc short[64];
      fixed (byte* data = block)
      {
        for (uint frame = 0u; frame < part / 36u; frame++)
        {
          DecodeFrame((uint*)(data + channel * part + frame * 36u), samples);
          // Frame f of the channel lands f * 64 * stride shorts into output, so consecutive frames
          // continue the same interleaved run.
          InterleaveFrame(output + frame * 64u * stride, samples, stride);
        }
      }
    }

    /// <summary>
    /// Writes the .mul entry, with the reader at its start and the writer at 0, as a
    /// WAVE_FORMAT_EXTENSIBLE .wav: the header, then each audio block's channels interleaved as
    /// 16-bit samples.
    /// </summary>
    internal unsafe static void WriteWave(BinaryWriter writer, BinaryReader reader, FileDragging.IndexEntry entry)
    {
      // The reader is expected at the entry start: the sample rate, two skipped ints, then the
      // channel count.
      uint sampleRate = unchecked((uint)reader.ReadInt32());
      reader.ReadInt32();
      reader.ReadInt32();
      uint channels = unchecked((uint)reader.ReadInt32());
      Headers.PackedHeader header = new Headers.PackedHeader();
      // Room for the header is left at the front, since its sizes are only known once every block
      // has been written.
      writer.BaseStream.Position = GetStructSize(header);
      uint dataSize = 0u;
      // Audio blocks are read from 2048 bytes into the entry up to its end.
      long position = entry.Offset + 2048L;
      byte[] block;
      while ((block = ReadAudioBlock(reader, ref position, (long)entry.Offset + entry.Length)) != null)
      {
        // The buffer holds whole 64-sample frames for every channel. Example: 4608 bytes with 2
        // channels give 4608 / 2 / 36 * 64 * 2 = 8192 shorts.
        short[] output = new short[(uint)block.Length / channels / 36u * 64u * channels];
        fixed (short* pcm = output)
        {
          for (uint channel = 0u; channel < channels; channel++)
          {
            // Starting channel c at pcm + c with a stride of channels puts its samples in slot c
            // of each interleaved sample frame.
            DecodeChannel(block, channels, channel, pcm + channel, channels);
          }
        }
        byte[] bytes = new byte[output.Length * 2];
        // The shorts are copied as bytes in the machine's byte order.
        Buffer.BlockCopy(output, 0, bytes, 0, bytes.Length);
        writer.Write(bytes);
        dataSize += (uint)bytes.Length;
      }
      // The fields in order: "RIFF", size, "WAVE", "fmt ", 40, WAVE_FORMAT_EXTENSIBLE, channels,
      // rate, bytes per second, block align, bits, 22, valid bits, channel mask, the PCM
      // sub-format GUID, "data", data size.
      header.RiffId = 0x46464952u;
      // The RIFF size leaves out the 8 bytes of the "RIFF" id and the size field itself.
      header.RiffSize = (uint)GetStructSize(header) - 8u + dataSize;
      header.WaveId = 0x45564157u;
      header.FmtId = 0x20746D66u;
      header.FmtSize = 40u;
      header.FormatTag = 0xFFFE;
      header.Channels = (ushort)channels;
      header.SampleRate = sampleRate;
      // Example: 22050 Hz with 2 channels gives 88200 bytes per second and a block align of 4.
      header.ByteRate = sampleRate * channels * 2u;
      header.BlockAlign = (ushort)(channels * 2u);
      header.BitsPerSample = 16;
      header.ExtensionSize = 22;
      header.ValidBitsPerSample = 16;
      // One mask bit per channel. Example: 2 channels give 3.
      header.ChannelMask = (1u << (int)channels) - 1u;
      header.SubFormat1 = 0x00000001u;
      header.SubFormat2 = 0x00100000u;
      header.SubFormat3 = 0xAA000080u;
      header.SubFormat4 = 0x719B3800u;
      header.DataId = 0x61746164u;
      header.DataSize = dataSize;
      // The finished header goes back over the space left at the front.
      writer.BaseStream.Position = 0L;
      WriteStruct(writer, header);
    }

    internal static void WriteStruct(BinaryWriter writer, Headers.PackedHeader header)
    {
      byte[] array = new byte[checked(Marshal.SizeOf(typeof(Headers.PackedHeader)))];
      GCHandle handle = GCHandle.Alloc(array, GCHandleType.Pinned);
      IntPtr ptr = handle.AddrOfPinnedObject();
      Marshal.StructureToPtr(header, ptr, fDeleteOld: true);
      handle.Free();
      writer.Write(array, 0, Marshal.SizeOf(typeof(Headers.PackedHeader)));
    }

    internal static int GetStructSize(Headers.PackedHeader header)
    {
      // The size comes from the type's marshaled layout; the header argument is not read.
      return Marshal.SizeOf(typeof(Headers.PackedHeader));
    }
  }
}
