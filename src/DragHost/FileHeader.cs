  /*
   * Byte layout of a BMP file's 14-byte file header followed by its 40-byte info header; Pack = 1
   * keeps the fields back to back, 54 bytes in all.
   */
  namespace DragHost
  {
  using System.Runtime.InteropServices;

  [StructLayout(LayoutKind.Sequential, Pack = 1)]
    class FileHeader
  {
    public ushort Signature;
    public uint FileSize;
    public ushort Reserved1;
    public ushort Reserved2;
    public uint PixelOffset;
    public uint HeaderSize;
    public int Width;
    public int Height;
    public ushort Planes;
    public ushort BitCount;
    public uint Compression;
    public uint ImageSize;
    public uint XPelsPerMeter;
    public uint YPelsPerMeter;
    public uint ColorsUsed;
    public uint ColorsImportant;
  }
  }
