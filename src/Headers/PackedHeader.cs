/*
 * Mirrors a RIFF WAVE header with an extensible fmt chunk, field for field. Sequential layout with
 * Pack = 1 leaves no padding, so the fields take 68 bytes in declaration order.
 */
namespace Headers {
    using System;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal class PackedHeader {
        public UInt32 RiffId;
        public UInt32 RiffSize;
        public UInt32 WaveId;
        public UInt32 FmtId;
        public UInt32 FmtSize;
        public UInt16 FormatTag;
        public UInt16 Channels;
        public UInt32 SampleRate;
        public UInt32 ByteRate;
        public UInt16 BlockAlign;
        public UInt16 BitsPerSample;
        public UInt16 ExtensionSize;
        public UInt16 ValidBitsPerSample;
        public UInt32 ChannelMask;
        /// <summary>
        /// The four SubFormat words hold the 16-byte format GUID.
        /// </summary>
        public UInt32 SubFormat1;
        public UInt32 SubFormat2;
        public UInt32 SubFormat3;
        public UInt32 SubFormat4;
        public UInt32 DataId;
        public UInt32 DataSize;

        public PackedHeader() : base() {
        }
    }
}
