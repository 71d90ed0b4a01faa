  /*
   * Seventeen packed 32-bit fields, 68 bytes in all; the named ones, DataOffset, Width, Height and
   * BitCount, sit at byte offsets 4, 20, 24 and 32.
   */
  namespace Keys
  {
  using System.Runtime.InteropServices;

  [StructLayout(LayoutKind.Sequential, Pack = 1)]
    class IndexHeader
  {
    public uint HeaderField01;
    public uint DataOffset;
    public uint HeaderField03;
    public uint HeaderField04;
    public uint HeaderField05;
    public uint Width;
    public uint Height;
    public uint HeaderField08;
    public uint BitCount;
    public uint HeaderField10;
    public uint HeaderField11;
    public uint HeaderField12;
    public uint HeaderField13;
    public uint HeaderField14;
    public uint HeaderField15;
    public uint HeaderField16;
    public uint HeaderField17;
  }
  }
