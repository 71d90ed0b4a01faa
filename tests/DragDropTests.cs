/*
 * Drives the main window and FileDataObject to check drag and drop: where dragged entries are
 * named in the temp folder, when their bytes are written, how dropped files and key presses reach
 * the console, and how raw images and .mul subtitles are converted on the way out. Helpers load a
 * TestGame bigfile into a data object or capture console output around a shown form. Tests call
 * protected On… handlers through TestGame.Raise instead of giving real input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using FileDragging;
using Xunit;

namespace AudioChannels.Tests
{
  /// <summary>Jobs 11, 12, 15 and 16, then the rules of the dragged files' names and contents.</summary>
  public class DragDropTests
  {
    /// <summary>
    /// Full path of the temp folder. Every expected drag path is built from it, and the name test
    /// cuts this many characters off each path to leave the bare file name.
    /// </summary>
    static readonly string Temp = Path.GetFullPath(Path.GetTempPath());

    /// <summary>
    /// The file paths a data object hands out under the standard file-drop format.
    /// </summary>
    static string[] Paths(FileDataObject data) => (string[])data.GetData(DataFormats.FileDrop);

    /// <summary>
    /// Builds a data object over every entry of the game, with the hash and file-name options
    /// given, and returns its paths.
    /// </summary>
    static string[] Extract(TestGame game, bool hash = true, bool name = true)
    {
      var bigfile = game.Load();
      var data = new FileDataObject(bigfile, bigfile.Entries, true, true, hash, name);
      // The data is marked as inside a shell drag loop before the paths are asked for. Callers
      // read the files at the returned paths straight away, with no release step like the one the
      // first test raises.
      data.SetData(ClipboardNames.ClipboardFormats.InShellDragLoop, 0);
      return Paths(data);
    }

    /// <summary>
    /// Runs an action on a shown main window and returns everything written to the console
    /// meanwhile. The original writer is put back in finally, so a failing action does not leave
    /// later tests writing into this StringWriter.
    /// </summary>
    static string Capture(Action<MainForm> act)
    {
      TextWriter output = Console.Out;
      var captured = new StringWriter();
      Console.SetOut(captured);
      try
      {
        using (var form = new MainForm())
        {
          form.Show();
          act(form);
        }
      }
      finally
      {
        Console.SetOut(output);
      }
      return captured.ToString();
    }

    [Fact]
    public void DraggedEntriesAreWrittenToTheTempFolderWhenTheButtonIsReleased()
    {
      // A fresh GUID in the name keeps the temp file apart from other runs.
      var game = new TestGame(new Item { Name = "Data\\Drag" + Guid.NewGuid().ToString("N") + ".drm", Data = TestGame.Bytes(3000, 9) });
      using (var form = game.OpenForm())
      {
        var list = TestGame.Find<ListView>(form, "listView");
        // The form's private bigfile and dragData fields are reached by reflection, so the list's
        // drag handler works on a data object the test can inspect.
        var bigfile = (H.Bigfile)typeof(MainForm).GetField("bigfile", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        var data = new FileDataObject(bigfile, bigfile.Entries, true, true, true, true);
        typeof(MainForm).GetField("dragData", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, data);
        string path = Paths(data).Single();
        // Expected name: the entry hash as eight hex digits, then '#', then the entry name with
        // each backslash turned into a backtick.
        Assert.Equal(Path.Combine(Temp, $"{game.Items[0].Hash:X8}#{game.Items[0].Name.Replace('\\', '`')}"), path);

        // While the button is held a target may take the names, but nothing is written yet.
        var dragging = new QueryContinueDragEventArgs(0, false, DragAction.Continue);
        TestGame.Raise(list, "OnQueryContinueDrag", dragging);
        Assert.Equal(DragAction.Continue, dragging.Action);
        Assert.False(File.Exists(path));

        // Releasing the button drops, and only then are the entry's bytes in the file.
        var released = new QueryContinueDragEventArgs(0, false, DragAction.Drop);
        TestGame.Raise(list, "OnQueryContinueDrag", released);
        Assert.Equal(DragAction.Drop, released.Action);
        Assert.Equal(game.Items[0].Data, File.ReadAllBytes(path));

        // A drag run on a thread of its own runs in a single-threaded apartment and goes on while the button is held.
        var initiator = new DragHost.DragInitiator(data, form, null);
        // The initiator is built here only to check its thread. Join waits up to five seconds for
        // that thread, and a held-button query on the initiator still answers Continue.
        Assert.Equal(ApartmentState.STA, initiator.DragThread.GetApartmentState());
        initiator.DragThread.Join(5000);
        TestGame.Raise(initiator, "OnQueryContinueDrag", dragging);
        Assert.Equal(DragAction.Continue, dragging.Action);
      }
    }

    [Fact]
    public void FilesDroppedOnTheListHaveTheirNamesWrittenToTheConsole()
    {
      string output = Capture(form =>
      {
        var data = new DataObject();
        // One path under the "FileName" format is enough for the handler to print it.
        data.SetData("FileName", "/somewhere/dropped.txt");
        TestGame.Raise(TestGame.Find<ListView>(form, "listView"), "OnDragDrop", new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy));
      });
      Assert.Contains("/somewhere/dropped.txt", output);
    }

    [Fact]
    public void DebugLinesReachTheConsoleOnlyWhileShowDebugConsoleIsChecked()
    {
      string output = Capture(form =>
      {
        var list = TestGame.Find<ListView>(form, "listView");
        var box = TestGame.Find<CheckBox>(form, "cbShowConsole");
        // The same key is pressed once with the box cleared and once with it checked, so exactly
        // one KeyDown line shows that the box gates the output.
        box.Checked = false;
        TestGame.Raise(list, "OnKeyDown", new KeyEventArgs(System.Windows.Forms.Keys.X));
        box.Checked = true;
        TestGame.Raise(list, "OnKeyDown", new KeyEventArgs(System.Windows.Forms.Keys.X));
      });
      Assert.Equal(1, output.Split('\n').Count(l => l.Trim() == "KeyDown"));
    }

    [Fact]
    public void TheLinkLabelOpensTheAddressItShows()
    {
      string folder = Directory.CreateDirectory(Path.Combine(Temp, "ac-tests", "opener" + Guid.NewGuid().ToString("N"))).FullName;
      string opened = Path.Combine(folder, "opened.txt");
      // A shell script named xdg-open, put first on PATH, records the argument it is started with.
      // The test thus sees the address the label opens without starting a browser.
      File.WriteAllText(Path.Combine(folder, "xdg-open"), $"#!/bin/sh\necho \"$1\" > '{opened}'\n");
      System.Diagnostics.Process.Start("chmod", $"+x '{folder}/xdg-open'").WaitForExit();
      string path = Environment.GetEnvironmentVariable("PATH");
      Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
      try
      {
        using (var form = new MainForm())
        {
          form.Show();
          var label = TestGame.Find<LinkLabel>(form, "linkLabel1");
          TestGame.Raise(label, "OnLinkClicked", new LinkLabelLinkClickedEventArgs(label.Links[0]));
          // Polls up to 100 times at 20 ms for the script's file, then waits 100 ms more so the
          // echo has finished writing.
          for (int n = 0; n < 100 && !File.Exists(opened); n++) Thread.Sleep(20);
          Thread.Sleep(100);
          Assert.Equal("http://tool.example/", File.ReadAllText(opened).Trim());
        }
      }
      finally
      {
        // PATH is restored even when an assertion fails.
        Environment.SetEnvironmentVariable("PATH", path);
      }
    }

    [Fact]
    public void NamesFollowTheHashAndFileNameOptionsAndStayInTheTempFolder()
    {
      string id = Guid.NewGuid().ToString("N");
      var game = new TestGame(
        new Item { Name = "Data\\Name" + id + ".drm", Data = TestGame.Bytes(10, 1) },
        new Item { Name = "../../Escape" + id + ".txt", Data = TestGame.Bytes(10, 2) });
      var bigfile = game.Load();
      // An entry with no known name. Its display path is used as it is, without the hash prefix,
      // even with the hash option on.
      var unnamed = new IndexEntry { Hash = 0x0BADF00D, Resource = new Comparisons.ResourceEntry { DisplayPath = "0BADF00D.drm" } };
      string hash = $"{game.Items[0].Hash:X8}";
      Func<bool, bool, string[]> names = (withHash, withName) =>
        Paths(new FileDataObject(bigfile, bigfile.Entries.Concat(new[] { unnamed }), true, true, withHash, withName)).Select(p => p.Substring(Temp.Length)).ToArray();

      Assert.Contains($"{hash}#Data`Name{id}.drm", names(true, true));
      Assert.Contains("0BADF00D.drm", names(true, true));
      Assert.Contains($"Data`Name{id}.drm", names(false, true));
      // With names off, only the hash is left.
      Assert.Contains(hash, names(true, false));
      // The '../../' parts are dropped, so the file cannot land outside the temp folder.
      Assert.Contains($"Escape{id}.txt", names(false, true));
      // Asking for names writes nothing: the hash-only file does not exist.
      Assert.False(File.Exists(Path.Combine(Temp, hash)));
    }

    [Fact]
    public void ARawImageBecomesATopDownBitmap()
    {
      // The raw header is seventeen 32-bit words, 68 bytes, the value put in word 1. With words 5,
      // 6 and 8 at 2, 3 and 32, the bitmap comes out 2 by 3 pixels at 32 bits, which is the 24
      // pixel bytes appended.
      var header = new uint[17];
      header[1] = 68;
      header[5] = 2;
      header[6] = 3;
      header[8] = 32;
      byte[] pixels = TestGame.Bytes(24, 5);
      var raw = header.SelectMany(BitConverter.GetBytes).Concat(pixels).ToArray();
      var game = new TestGame(new Item { Name = "Textures\\Raw" + Guid.NewGuid().ToString("N") + ".raw", Type = ".raw", Data = raw });
      byte[] bmp = File.ReadAllBytes(Extract(game).Single());
      Assert.Equal("BM", System.Text.Encoding.ASCII.GetString(bmp, 0, 2));
      // File size 80 is the 56 bytes before the pixels plus 24 pixel bytes, with a 40-byte info
      // header, width 2 and height -3. The negative height marks top-down rows, so the pixels are
      // copied in their raw order.
      Assert.Equal(new[] { 80, 0, 56, 40, 2, -3 }, new[] { 2, 6, 10, 14, 18, 22 }.Select(n => BitConverter.ToInt32(bmp, n)));
      Assert.Equal(new[] { 1, 32 }, new[] { 26, 28 }.Select(n => (int)BitConverter.ToUInt16(bmp, n)));
      Assert.Equal(24, BitConverter.ToInt32(bmp, 34));
      Assert.Equal(pixels, bmp.Skip(56));
    }

    [Fact]
    public void SubtitlesAreGroupedByStartAndLanguage()
    {
      // A text block, ten audio frames, then a second text block. The second SYNC starts at 20,
      // which is 640 samples at 32000 per second, in milliseconds.
      byte[] mul = MulFile.Build(32000, 640, 1,
        MulFile.Text("0\r\nHello\r\n1\r\nBonjour & à <bientôt>\r\n0\r\nWorld"),
        MulFile.Audio(MulFile.Repeat(MulFile.Frame(0, 0), 10)),
        MulFile.Text("0\r\nBye"));
      var game = new TestGame(new Item { Name = "Sound\\Talk" + Guid.NewGuid().ToString("N") + ".mul", Type = ".mul", Data = mul });
      var smi = new XmlDocument();
      smi.Load(Extract(game).Single(p => p.EndsWith(".smi")));
      // Each BODY child becomes a string: a SYNC gives its Start, and any other element gives its
      // Class and child nodes, with BR kept as a marker.
      var body = smi.SelectSingleNode("/SAMI/BODY").ChildNodes.Cast<XmlElement>()
        .Select(e => e.Name == "SYNC" ? "SYNC " + e.GetAttribute("Start") : e.GetAttribute("Class") + " " + string.Join("|", e.ChildNodes.Cast<XmlNode>().Select(n => n.Name == "BR" ? "BR" : n.InnerText.Trim())));
      Assert.Equal(new[] { "SYNC 0", "US Hello|BR|World", "FR Bonjour & à <bientôt>", "SYNC 20", "US Bye" }, body);
    }
  }
}
