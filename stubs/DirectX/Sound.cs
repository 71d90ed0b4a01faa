// Stand-in for Managed DirectX's DirectSound (Windows-only, served by no registry): a plain sound
// card that lets the program run. Buffers hold their bytes in memory and a play cursor advances in
// real time, setting the notification events it passes; no sound is output. Only the members that
// the program calls are here.
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;

namespace Microsoft.DirectX {
	public struct Vector3 {
		public float X, Y, Z;
		public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
	}
}

namespace Microsoft.DirectX.DirectSound {
	public enum CooperativeLevel { Priority = 2 }
	public enum WaveFormatTag : short { Pcm = 1 }
	public enum LockFlag { None = 0 }
	public enum BufferPlayFlags { Looping = 1 }

	public class Device : IDisposable {
		/// <summary>
		/// This stub does nothing here, whereas the real DirectSound method sets how the device is
		/// shared with other applications for the owner window.
		/// </summary>
		public void SetCooperativeLevel(Control owner, CooperativeLevel level) { }
		public void Dispose() { }
	}

	public struct WaveFormat {
		public WaveFormatTag FormatTag;
		public short Channels;
		public int SamplesPerSecond;
		public int AverageBytesPerSecond;
		public short BlockAlign;
		public short BitsPerSample;
	}

	public class BufferDescription : IDisposable {
		public WaveFormat Format;
		public bool PrimaryBuffer, Control3D, GlobalFocus, ControlPositionNotify, ControlVolume, CanGetCurrentPosition;
		public int BufferBytes;
		public BufferDescription() { }
		public BufferDescription(WaveFormat format) { Format = format; }
		public void Dispose() { }
	}

	public struct BufferPositionNotify {
		public int Offset;
		public IntPtr EventNotifyHandle;
	}

	public class Buffer {
		public readonly byte[] Memory;
		public readonly WaveFormat Format;
		/// <summary>
		/// The stub stores Volume but the value changes nothing, whereas DirectSound attenuates the
		/// buffer by it in hundredths of a decibel.
		/// </summary>
		public int Volume;
		internal BufferPositionNotify[] Notifications = new BufferPositionNotify[0];
		readonly object sync = new object();
		Thread cursorThread;
		volatile bool playing;
		bool looping;
		int position;

		public Buffer(BufferDescription description, Device device) {
			Memory = new byte[description.BufferBytes];
			Format = description.Format;
		}

		public int PlayPosition { get { lock (sync) return position; } }

		public void SetCurrentPosition(int newPosition) { lock (sync) position = newPosition; }

		public void Write(int offset, Stream data, int count, LockFlag flags) {
			byte[] bytes = new byte[count];
			int read = 0, n;
			while (read < count && (n = data.Read(bytes, read, count - read)) > 0) read += n;
			for (int i = 0; i < read; i++) Memory[(offset + i) % Memory.Length] = bytes[i];
		}

		public void Play(int priority, BufferPlayFlags flags) {
			Stop();
			looping = (flags & BufferPlayFlags.Looping) != 0;
			playing = true;
			cursorThread = new Thread(RunCursor) { IsBackground = true };
			cursorThread.Start();
		}

		public void Stop() {
			playing = false;
			if (cursorThread != null && cursorThread != Thread.CurrentThread) cursorThread.Join();
			cursorThread = null;
		}

		void RunCursor() {
			double bytesPerMs = Format.AverageBytesPerSecond / 1000.0;
			var clock = System.Diagnostics.Stopwatch.StartNew();
			long played = 0;
			int length = Memory.Length;
			while (playing && length > 0) {
				Thread.Sleep(2);
				long advance = (long)(clock.Elapsed.TotalMilliseconds * bytesPerMs) - played;
				if (advance <= 0) continue;
				played += advance;
				int from;
				lock (sync) {
					from = position;
					if (!looping && from + advance >= length) {
						advance = length - from;
						playing = false;
					}
					position = (int)((from + advance) % length);
				}
				// The bytes from..from+advance-1 have been played: each notification among them fires.
				foreach (BufferPositionNotify notify in Notifications)
					if (((notify.Offset - from) % length + length) % length < advance) SetEvent(notify.EventNotifyHandle);
			}
		}

		static void SetEvent(IntPtr handle) {
			using (var e = new EventWaitHandle(false, EventResetMode.AutoReset)) {
				SafeWaitHandle own = e.SafeWaitHandle;
				e.SafeWaitHandle = new SafeWaitHandle(handle, false);
				e.Set();
				e.SafeWaitHandle = own;
			}
		}

	}

	public class Notify {
		readonly Buffer buffer;
		public Notify(Buffer buffer) { this.buffer = buffer; }
		public void SetNotificationPositions(BufferPositionNotify[] positions, int count) {
			var copy = new BufferPositionNotify[count];
			Array.Copy(positions, copy, count);
			buffer.Notifications = copy;
		}
	}

	public class Buffer3D {
		public Vector3 Position;
		/// <summary>
		/// The stub ignores the buffer and Position has no effect, whereas in DirectSound a 3D
		/// buffer's position moves where its sound is heard.
		/// </summary>
		public Buffer3D(Buffer buffer) { }
	}

	public struct Listener3DOrientation {
		public Vector3 Front, Top;
		public Listener3DOrientation(Vector3 front, Vector3 top) { Front = front; Top = top; }
	}

	public class Listener3D {
		public Vector3 Position;
		public Listener3DOrientation Orientation;
		public Listener3D(Buffer buffer) { }
	}
}
