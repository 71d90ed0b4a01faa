namespace Headers {
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Pack = 1 lays the fields out back to back with no padding, so the 16-bit fields sit directly
    /// after the 32-bit ones.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal class PackedHeader {
        public UInt32 ChunkId;
        public UInt32 ChunkSize;
        public UInt32 FormatTag;
        public UInt32 Channels;
        public UInt32 SampleRate;
        public UInt16 BitsPerSample;
        public UInt16 BlockAlign;
        public UInt32 ByteRate;
        public UInt32 DataOffset;
        public UInt16 Width;
        public UInt16 Height;
        public UInt16 Planes;
        public UInt16 BitCount;
        public UInt32 Compression;
        public UInt32 ImageSize;
        public UInt32 MediaWriter;
        public UInt32 YPelsPerMeter;
        public UInt32 ColorsUsed;
        public UInt32 ColorsImportant;
        public UInt32 Reserved;

        public PackedHeader() : base() {
        }
    }
}
