/*
 * Streams several mono 16-bit PCM channels from an EntryReader into DirectSound buffers on a
 * dedicated thread. The constructor creates one looping buffer per channel, each with its own
 * event signalled at the end of every quarter of the buffer. RunPlaybackLoop fills the buffers,
 * starts them, and refills one quarter of a channel each time that channel's event fires. Stop
 * sets a flag and wakes the wait so the thread can leave; with Looping set, the source header is
 * read again and playback restarts.
 */
namespace DirectSoundPlayback {
    using Ordering;
    using Microsoft.DirectX.DirectSound;
    using System;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Buffer = Microsoft.DirectX.DirectSound.Buffer;

    public sealed class StreamingPlayer {
        protected static int NotifyCount;
        protected static int BufferBytes;
        protected static int ChunkSize;
        protected readonly Thread playbackThread;
        protected AutoResetEvent[] notifyEvents;
        protected Device device;
        protected bool stopRequested;
        public volatile bool Looping;
        public EntryReader Source;
        public Microsoft.DirectX.DirectSound.Buffer[] Buffers;
        public Microsoft.DirectX.DirectSound.Buffer3D[] Buffers3D;

        static StreamingPlayer() {
            // 65536-byte buffers split into 4 chunks of 16384 bytes.
            StreamingPlayer.BufferBytes = ushort.MaxValue + 1;
            StreamingPlayer.NotifyCount = 4;
            StreamingPlayer.ChunkSize = StreamingPlayer.BufferBytes / StreamingPlayer.NotifyCount;
        }

        public StreamingPlayer(Device device, EntryReader source, [MarshalAs(UnmanagedType.U1)] bool looping) : base() {
            // The instance goes to Start as the thread argument, so the static ThreadProc can call
            // back into it.
            this.playbackThread = new Thread(new ParameterizedThreadStart(StreamingPlayer.ThreadProc));
            this.device = device;
            this.Looping = looping;
            this.Source = source;
            // With no channels, no buffers or events are created, so Stop and the playback loop
            // would index null arrays.
            if (0 != source.ChannelCount) {
                // A background thread does not keep the process alive once the foreground threads
                // end.
                this.playbackThread.IsBackground = true;
                this.playbackThread.Priority = ThreadPriority.Highest;
                WaveFormat format = new WaveFormat();
                format.BitsPerSample = 16;
                format.Channels = 1;
                // The source's SampleRate is used as the sample rate for mono 16-bit PCM, so
                // AverageBytesPerSecond is twice that value.
                format.SamplesPerSecond = (int)source.SampleRate;
                int bytesPerSample = format.BitsPerSample / 8;
                format.BlockAlign = (short)(format.Channels * bytesPerSample);
                format.AverageBytesPerSecond = format.SamplesPerSecond * format.BlockAlign;
                format.FormatTag = WaveFormatTag.Pcm;
                using (BufferDescription description = new BufferDescription(format)) {
                    description.GlobalFocus = true;
                    description.ControlPositionNotify = true;
                    description.Control3D = true;
                    description.ControlVolume = true;
                    description.CanGetCurrentPosition = true;
                    description.BufferBytes = StreamingPlayer.BufferBytes;
                    uint count = source.ChannelCount;
                    this.notifyEvents = new AutoResetEvent[count];
                    this.Buffers = new Buffer[count];
                    this.Buffers3D = new Buffer3D[count];
                    for (uint index = 0; index < source.ChannelCount; index++) {
                        this.Buffers[index] = new Buffer(description, device);
                        this.Buffers3D[index] = new Buffer3D(this.Buffers[index]);
                        this.notifyEvents[index] = new AutoResetEvent(false);
                        BufferPositionNotify[] positions = new BufferPositionNotify[StreamingPlayer.NotifyCount];
                        for (int n = 0; n < StreamingPlayer.NotifyCount; n++) {
                            // Offsets 16383, 32767, 49151 and 65535, the last byte of each chunk,
                            // so the event fires as each chunk finishes playing.
                            positions[n].Offset = StreamingPlayer.ChunkSize * (n + 1) - 1;
                            // All four positions of one buffer share that channel's event, so the
                            // index WaitAny returns names the channel.
                            positions[n].EventNotifyHandle = this.notifyEvents[index].SafeWaitHandle.DangerousGetHandle();
                        }
                        Notify notify = new Notify(this.Buffers[index]);
                        notify.SetNotificationPositions(positions, StreamingPlayer.NotifyCount);
                    }
                }
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsRunning() {
            return this.playbackThread.IsAlive;
        }

        public void StartPlayback() {
            // Thread.Start works only once per thread, so one player can start playback only once.
            this.playbackThread.Start(this);
        }

        public void Stop() {
            this.stopRequested = true;
            // Setting event 0 wakes WaitAny so the loop sees stopRequested; Join then waits at
            // most 200 ms.
            this.notifyEvents[0].Set();
            if (this.playbackThread.IsAlive) {
                this.playbackThread.Join(200);
            }
        }

        public void RunPlaybackLoop() {
            while (!(this.stopRequested)) {
                for (uint index = 0; index < this.Source.ChannelCount; index++) {
                    this.Buffers[index].SetCurrentPosition(0);
                }
                uint count = this.Source.ChannelCount;
                int[] writeOffsets = new int[count];
                // Four chunk writes fill the whole buffer, and each offset ends back at 0 (4 ×
                // 16384 mod 65536).
                for (uint pass = 4; pass > 0; pass--) {
                    for (uint index = 0; index < count; index++) {
                        this.Buffers[index].Write(writeOffsets[index], this.Source.Streams[index], StreamingPlayer.ChunkSize, LockFlag.None);
                        writeOffsets[index] = (writeOffsets[index] + StreamingPlayer.ChunkSize) % StreamingPlayer.BufferBytes;
                    }
                }
                for (uint index = 0; index < this.Source.ChannelCount; index++) {
                    this.Buffers[index].Play(0, BufferPlayFlags.Looping);
                }
                while (this.Source.Streams[0].Cursor < 5) {
                    int signalled = WaitHandle.WaitAny(this.notifyEvents, -1, true);
                    if (this.stopRequested) {
                        break;
                    }
                    // A chunk is written only when the write offset lies in another chunk than
                    // channel 0's play position, so the quarter being played is not overwritten.
                    // Example: write offset 16384 is chunk 1; with PlayPosition 20000, also chunk
                    // 1, the write is skipped.
                    if (writeOffsets[signalled] / StreamingPlayer.ChunkSize != this.Buffers[0].PlayPosition / StreamingPlayer.ChunkSize) {
                        this.Buffers[signalled].Write(writeOffsets[signalled], this.Source.Streams[signalled], StreamingPlayer.ChunkSize, LockFlag.None);
                        writeOffsets[signalled] = (writeOffsets[signalled] + StreamingPlayer.ChunkSize) % StreamingPlayer.BufferBytes;
                    }
                }
                Console.WriteLine("stopped");
                for (uint index = 0; index < this.Source.ChannelCount; index++) {
                    this.Buffers[index].Stop();
                }
                // Without looping the thread ends here; otherwise the header is read again and the
                // buffers are reset and refilled from the start.
                if (!(this.Looping)) {
                    break;
                }
                this.Source.ReadHeader();
            }
        }

        public static void ThreadProc(Object player) {
            ((StreamingPlayer)player).RunPlaybackLoop();
        }
    }
}
