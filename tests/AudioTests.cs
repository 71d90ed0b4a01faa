/*
 * xUnit tests for sound. A single click on a .mul row plays it in the channel window, and repeat
 * plays it again until stopped. Channel points drag, snap and toggle, and a dragged-out .mul
 * becomes a two-channel .wav. A frame and an EntryStream decode as expected. MulFile builds the
 * data, and TestGame pumps window messages so that timers and events fire.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace AudioChannels.Tests
{
  /// <summary>Jobs 13 and 14 and the .wav of job 11, then the decoding rules they rest on.</summary>
  public class AudioTests
  {
    // 20 frames a channel: channel 0 holds 1000, channel 1 holds -1000 (codes 0 keep the sample).
    static readonly byte[] Tone = MulFile.Build(16000, 1280, 2,
      MulFile.Audio(MulFile.Repeat(MulFile.Frame(1000, 0), 20), MulFile.Repeat(MulFile.Frame(-1000, 0), 20)));

    /// <summary>
    /// Pumps messages 20 ms at a time until the condition holds or the time runs out, then checks
    /// once more so that a condition met at the deadline still counts.
    /// </summary>
    static bool WaitUntil(Func<bool> done, int milliseconds)
    {
      var end = DateTime.Now.AddMilliseconds(milliseconds);
      while (!done() && DateTime.Now < end) TestGame.Pump(20);
      return done();
    }

    /// <summary>
    /// Inverse of HandleMouseMove's mapping: unit y grows upward, so it is subtracted from CenterY,
    /// and (1, 0) lands Scale pixels to the right of the center.
    /// </summary>
    static PointF Pixel(AnglePositioner positioner, PointF unit) =>
      new PointF(unit.X * positioner.Scale + positioner.CenterX, positioner.CenterY - unit.Y * positioner.Scale);

    /// <summary>
    /// Pixels are rounded to whole numbers, so the unit point read back is only close to the one
    /// asked for.
    /// </summary>
    static MouseEventArgs Mouse(MouseButtons button, PointF pixel) => new MouseEventArgs(button, 1, (int)Math.Round(pixel.X), (int)Math.Round(pixel.Y), 0);

    [Fact]
    public void OneClickOnAMulEntryPlaysItThroughTheChannelsWindow()
    {
      var game = new TestGame(new Item { Name = "Sound\\Tone.mul", Type = ".mul", Data = Tone });
      using (var form = game.OpenForm())
      {
        TestGame.Find<Button>(form, "btnChannels").PerformClick();
        var channels = Application.OpenForms.OfType<ChannelForm>().Single();
        var list = TestGame.Find<ListView>(form, "listView");
        list.SelectedIndices.Add(0);
        TestGame.Raise(list, "OnMouseClick", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
        // Tone holds 20 frames of 64 samples per channel, which is 1280 samples, and 1280 / 16000
        // = 0.08 s.
        Assert.Equal("2 channels, 16000 Hz, 0.08 s", TestGame.Status(channels));
        var player = (DirectSoundPlayback.StreamingPlayer)typeof(ChannelForm).GetField("currentPlayer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(channels);
        TestGame.Pump(150);
        // Byte 2558 is sample 1279, the last of the audio, and still holds 1000 and -1000; byte
        // 2560, sample 1280, is already silence.
        Assert.Equal(new short[] { 1000, -1000 }, player.Buffers.Select(b => BitConverter.ToInt16(b.Memory, 2558)));
        Assert.Equal(new short[] { 0, 0 }, player.Buffers.Select(b => BitConverter.ToInt16(b.Memory, 2560)));
        Assert.True(WaitUntil(() => !player.IsRunning(), 6000));
        // By the Cursor rule in the EntryStream test below, channel 0 had five reads past its
        // audio when the player stopped.
        Assert.Equal(5, player.Source.Streams[0].Cursor);
        channels.Hide();
      }
    }

    [Fact]
    public void RepeatPlaysTheEntryAgainUntilStopped()
    {
      var game = new TestGame(new Item { Name = "Sound\\Tone.mul", Type = ".mul", Data = Tone });
      var bigfile = game.Load();
      var entry = bigfile.Entries.Single();
      using (var channels = new ChannelForm())
      {
        channels.Show();
        TestGame.Find<CheckBox>(channels, "bRepeat").Checked = true;
        var reader = new Ordering.EntryReader(bigfile.GetPartition(0).OpenReader(entry.Offset), entry);
        var first = reader.Streams[0];
        channels.Play(reader);
        // With bRepeat on, the second pass reads the header again, which replaces Streams, so a
        // new Streams[0] shows the second pass began.
        Assert.True(WaitUntil(() => reader.Streams[0] != first, 6000));
        var player = (DirectSoundPlayback.StreamingPlayer)typeof(ChannelForm).GetField("currentPlayer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(channels);
        Assert.True(player.IsRunning());
        channels.Stop();
        Assert.True(WaitUntil(() => !player.IsRunning(), 1000));
        channels.Hide();
      }
    }

    [Fact]
    public void ChannelPointsDragSnapToggleAndTheWindowCloses()
    {
      using (var channels = new ChannelForm())
      {
        channels.Show();
        var positioner = TestGame.Find<AnglePositioner>(channels, "positioner");
        // The positioner never reports -2, so any change proves the event fired; the release then
        // reports -1.
        int reported = -2;
        positioner.AddIndexChanged(i => reported = i);
        TestGame.Raise(positioner, "OnMouseDown", Mouse(MouseButtons.Left, Pixel(positioner, positioner.Positions[1])));
        // The point (0.96, -0.05) misses the (0.7071, 0.7071) snap and is caught by (1, 0), so it
        // lands exactly there.
        TestGame.Raise(positioner, "OnMouseMove", Mouse(MouseButtons.Left, Pixel(positioner, new PointF(0.96f, -0.05f))));
        Assert.Equal(new PointF(1f, 0f), positioner.Positions[1]);
        Assert.Equal(1, reported);
        TestGame.Raise(positioner, "OnMouseUp", Mouse(MouseButtons.Left, Pixel(positioner, positioner.Positions[1])));
        Assert.Equal(-1, reported);

        TestGame.Raise(positioner, "OnMouseDown", Mouse(MouseButtons.Right, Pixel(positioner, positioner.Positions[1])));
        Assert.False(positioner.PointEnabled[1]);
        // The key '1' reaches the focused point field first, as the window system hands it on.
        var key = new object[] { Message.Create(positioner.Handle, 0x102, (IntPtr)'1', IntPtr.Zero) };
        typeof(Control).GetMethod("ProcessKeyMessage", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(positioner, key);
        Assert.False(positioner.PointEnabled[0]);
        TestGame.Find<Button>(channels, "btnOk").PerformClick();
        // OK only hides the window, which is not yet disposed inside the using block.
        Assert.False(channels.Visible);
      }
    }

    [Fact]
    public void ShiftHeldTurnsSnappingOffAndUnchecksTheBox()
    {
      using (var channels = new ChannelForm())
      {
        channels.Show();
        var positioner = TestGame.Find<AnglePositioner>(channels, "positioner");
        // Holding Shift unchecks bSnap, so the drag keeps X near 0.96 (checked to one decimal)
        // instead of snapping; releasing Shift checks the box again.
        TestGame.Raise(positioner, "OnKeyDown", new KeyEventArgs(System.Windows.Forms.Keys.ShiftKey));
        Assert.False(TestGame.Find<CheckBox>(channels, "bSnap").Checked);
        TestGame.Raise(positioner, "OnMouseDown", Mouse(MouseButtons.Left, Pixel(positioner, positioner.Positions[1])));
        PointF near = Pixel(positioner, new PointF(0.96f, -0.05f));
        TestGame.Raise(positioner, "OnMouseMove", Mouse(MouseButtons.Left, near));
        Assert.NotEqual(new PointF(1f, 0f), positioner.Positions[1]);
        Assert.Equal(0.96f, positioner.Positions[1].X, 1);
        TestGame.Raise(positioner, "OnKeyUp", new KeyEventArgs(System.Windows.Forms.Keys.ShiftKey));
        Assert.True(TestGame.Find<CheckBox>(channels, "bSnap").Checked);
        channels.Hide();
      }
    }

    [Fact]
    public void AMulEntryDraggedOutBecomesAWaveWithInterleavedChannels()
    {
      var game = new TestGame(new Item { Name = "Sound\\Tone.mul", Type = ".mul", Data = Tone });
      var bigfile = game.Load();
      var data = new FileDragging.FileDataObject(bigfile, bigfile.Entries, true, true, true, true);
      data.SetData(ClipboardNames.ClipboardFormats.InShellDragLoop, 0);
      string wav = ((string[])data.GetData(DataFormats.FileDrop)).Single(p => p.EndsWith(".wav"));
      using (var reader = new BinaryReader(File.OpenRead(wav)))
      {
        Assert.Equal("RIFF", new string(reader.ReadChars(4)));
        // The RIFF size leaves out its own first 8 bytes: 'WAVE', the 8-byte fmt header, 40 fmt
        // bytes and the 8-byte data header make 60, plus 2 channels × 1280 samples × 2 bytes =
        // 5120.
        Assert.Equal(60 + 5120, reader.ReadInt32());
        Assert.Equal("WAVEfmt ", new string(reader.ReadChars(8)));
        // A 40-byte WAVE_FORMAT_EXTENSIBLE fmt chunk: tag 0xFFFE with 2 channels, 16000 Hz, 64000
        // bytes a second (16000 × 4), block align 4 with 16 bits, 22 extra bytes with 16 valid
        // bits, and channel mask 3 for front left and front right.
        Assert.Equal(new[] { 40, 0xFFFE | 2 << 16, 16000, 64000, 4 | 16 << 16, 22 | 16 << 16, 3 }, Enumerable.Range(0, 7).Select(n => reader.ReadInt32()));
        // The PCM subformat GUID of the extensible format.
        Assert.Equal(new Guid("00000001-0000-0010-8000-00aa00389b71"), new Guid(reader.ReadBytes(16)));
        Assert.Equal("data", new string(reader.ReadChars(4)));
        Assert.Equal(5120, reader.ReadInt32());
        var samples = Enumerable.Range(0, 2560).Select(n => reader.ReadInt16()).ToArray();
        // Even samples belong to channel 0 and odd ones to channel 1, so the channels alternate
        // frame by frame.
        Assert.All(samples.Where((s, n) => n % 2 == 0), s => Assert.Equal(1000, s));
        Assert.All(samples.Where((s, n) => n % 2 == 1), s => Assert.Equal(-1000, s));
      }
    }

    [Fact]
    public unsafe void AFrameDecodesWithTheImaStepsSignAndClamping()
    {
      var samples = new short[64];
      fixed (byte* frame = MulFile.Frame(1000, 0, 0xF, 7, 0xF, 0, 0))
      fixed (short* output = samples)
        Collation.SamiExtractor.DecodeFrame((uint*)frame, output);
      // Sample 0 is the frame's starting value, 1000, unchanged; the others follow from the codes
      // given.
      Assert.Equal(new short[] { 1000, 1011, 981, 985, 988 }, samples.Take(5));

      fixed (byte* frame = MulFile.Frame(32000, 200, 0, 7, 0xF, 0xF))
      fixed (short* output = samples)
        Collation.SamiExtractor.DecodeFrame((uint*)frame, output);
      // 32767 and -32768 are the 16-bit limits, so these two samples were clamped.
      Assert.Equal(new short[] { 32000, 32767, -28669, -32768 }, samples.Take(4));
    }

    [Fact]
    public void EntryStreamGivesItsChannelOfEachAudioBlockThenSilenceCountingCursor()
    {
      // Two audio blocks around a text block: first one frame (64 samples) per channel, then two
      // frames (128).
      byte[] mul = MulFile.Build(16000, 192, 2,
        MulFile.Audio(MulFile.Frame(1, 0), MulFile.Frame(2, 0)),
        MulFile.Text("1\r\nHello"),
        MulFile.Audio(MulFile.Repeat(MulFile.Frame(3, 0), 2), MulFile.Repeat(MulFile.Frame(4, 0), 2)));
      var game = new TestGame(new Item { Name = "Sound\\Two.mul", Type = ".mul", Data = mul });
      var bigfile = game.Load();
      var entry = bigfile.Entries.Single();
      var stream = new Ordering.EntryReader(bigfile.GetPartition(0).OpenReader(entry.Offset), entry).Streams[1];
      // The buffer is prefilled with 0xAA, so zeros in the result prove that silence was written.
      var buffer = Enumerable.Repeat((byte)0xAA, 500).ToArray();
      Assert.Equal(500, stream.Read(buffer, 0, 500));
      var samples = Enumerable.Range(0, 250).Select(n => BitConverter.ToInt16(buffer, n * 2)).ToArray();
      // 500 bytes are 250 samples: channel 1 gives 64 twos, then 128 fours with the text block
      // skipped, then 58 zeros to fill the request.
      Assert.Equal(Enumerable.Repeat((short)2, 64).Concat(Enumerable.Repeat((short)4, 128)).Concat(new short[58]), samples);
      // The first read went past the audio, which makes Cursor 1; the next read, all silence,
      // makes it 2.
      Assert.Equal(1, stream.Cursor);
      Assert.Equal(10, stream.Read(buffer, 0, 10));
      Assert.Equal(2, stream.Cursor);
    }
  }
}
