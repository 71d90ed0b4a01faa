/*
 * xUnit tests that open the standard four-entry game in the main window and drive it as a user
 * would. They cover the listing, a missing partition, the filters, column sorting, the status
 * line, Ctrl+A and Ctrl+C, Delete, Save, Compact and Verify. TestGame.Pump lets queued updates run
 * before each check.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using Key = System.Windows.Forms.Keys;

namespace AudioChannels.Tests
{
  /// <summary>Jobs 2 to 10, each through the main window as a user drives it.</summary>
  public class BigfileJobTests
  {
    static ListView List(Form form) => TestGame.Find<ListView>(form, "listView");

    /// <summary>
    /// Reads one column of the virtual list row by row; sub-item 0 is the item text, so column 1 is
    /// the path.
    /// </summary>
    static string[] Column(Form form, int column) =>
      Enumerable.Range(0, List(form).VirtualListSize).Select(n => List(form).Items[n].SubItems[column].Text).ToArray();

    [Fact]
    public void OpeningAGameListsItsEntries()
    {
      var game = TestGame.Standard();
      using (var form = game.OpenForm())
      {
        Assert.Equal(4, List(form).VirtualListSize);
        var sky = Enumerable.Range(0, 4).Select(n => List(form).Items[n]).Single(i => i.SubItems[1].Text == "Textures`Sky.raw");
        // Sub-items 1 to 7 are the path, the hash in 8 hex digits, the partition, the offset, the
        // length, the language and the CRC32.
        Assert.Equal(new[] { "Textures`Sky.raw", $"{game.Items[2].Hash:X8}", "0", "8192", "300", "XX", $"{TestGame.Crc(game.Items[2].Data):X8}" },
          sky.SubItems.Cast<ListViewItem.ListViewSubItem>().Skip(1).Select(s => s.Text));
        // Both sides are sorted because the list order is not fixed here.
        Assert.Equal(new[] { "US", "FR", "US", "XX" }.OrderBy(s => s), Column(form, 6).OrderBy(s => s));
        Assert.True(TestGame.Find<Button>(form, "btnSave").Enabled);
      }
    }

    [Fact]
    public void AMissingBigfileShowsTheErrorAndResetsTheGame()
    {
      var game = TestGame.Standard();
      File.Delete(game.Partition(0));
      string shown = null;
      // The modal error box would hold up OpenForm, so a timer closes it and notes its title.
      var timer = new Timer { Interval = 100 };
      timer.Tick += (s, e) =>
      {
        foreach (Form open in Application.OpenForms.Cast<Form>().ToArray())
          if (open.Text == "Error") { shown = open.Text; open.Close(); }
      };
      timer.Start();
      using (var form = game.OpenForm())
      {
        timer.Stop();
        Assert.Equal("Error", shown);
        Assert.Equal(0, TestGame.Find<ComboBox>(form, "cbOpenGame").SelectedIndex);
        Assert.False(TestGame.Find<Button>(form, "btnSave").Enabled);
        Assert.Equal(0, List(form).VirtualListSize);
      }
    }

    [Fact]
    public void FiltersByLanguageFileTypeAndSearchText()
    {
      var game = TestGame.Standard();
      using (var form = game.OpenForm())
      {
        var languages = TestGame.Find<ListBox>(form, "lbLanguages");
        // Item 2 is Français, FR, and hiding the one French entry leaves 3.
        languages.SetSelected(2, false);
        TestGame.Pump();
        Assert.DoesNotContain("FR", Column(form, 6));
        Assert.Equal(3, List(form).VirtualListSize);
        languages.SetSelected(2, true);
        // Type 1 is .drm, and deselecting it leaves only the .mul and .raw entries.
        TestGame.Find<ListBox>(form, "lbExtensions").SetSelected(1, false);
        TestGame.Pump();
        Assert.Equal(new[] { "Sound`Voice.mul", "Textures`Sky.raw" }, Column(form, 1).OrderBy(s => s));
        TestGame.Find<ListBox>(form, "lbExtensions").SetSelected(1, true);
        var search = TestGame.Find<TextBox>(form, "tbQuickSearch");
        // The search ignores case, so 'SKY' finds Sky.raw.
        search.Text = "SKY";
        TestGame.Pump();
        Assert.Equal(new[] { "Textures`Sky.raw" }, Column(form, 1));
        // The first five lowercase hex digits of Voice's hash find it, so the search also looks at
        // the hash.
        search.Text = $"{game.Items[3].Hash:x8}".Substring(0, 5);
        TestGame.Pump();
        Assert.Equal(new[] { "Sound`Voice.mul" }, Column(form, 1));
        search.Text = "";
        TestGame.Pump();
        Assert.Equal(4, List(form).VirtualListSize);
      }
    }

    [Fact]
    public void ColumnClicksSortAscendingThenDescending()
    {
      var game = TestGame.Standard();
      using (var form = game.OpenForm())
      {
        // Column 5 is the length; the four lengths 50, 100, 200 and 300 add up to the 650 in the
        // status test.
        TestGame.Raise(List(form), "OnColumnClick", new ColumnClickEventArgs(5));
        TestGame.Pump();
        Assert.Equal(new[] { "50", "100", "200", "300" }, Column(form, 5));
        TestGame.Raise(List(form), "OnColumnClick", new ColumnClickEventArgs(5));
        TestGame.Pump();
        Assert.Equal(new[] { "300", "200", "100", "50" }, Column(form, 5));
      }

      // The type column sorts by the path's last four characters, or all of a shorter one.
      var shortNames = new TestGame(new Item { Name = "b.c", Data = TestGame.Bytes(1, 1) }, new Item { Name = "ab", Offset = 0x1000, Data = TestGame.Bytes(1, 2) });
      using (var form = shortNames.OpenForm())
      {
        TestGame.Raise(List(form), "OnColumnClick", new ColumnClickEventArgs(0));
        TestGame.Pump();
        // Ascending by type puts 'ab' (the whole name, being shorter than four characters) before
        // 'b.c'.
        Assert.Equal(new[] { "ab", "b.c" }, Column(form, 1));
        TestGame.Raise(List(form), "OnColumnClick", new ColumnClickEventArgs(0));
        TestGame.Pump();
        Assert.Equal(new[] { "b.c", "ab" }, Column(form, 1));
      }
    }

    [Fact]
    public void StatusLineCountsSelectedAndTotalEntriesAndBytes()
    {
      var game = TestGame.Standard();
      using (var form = game.OpenForm())
      {
        // Sorting by length first makes row 3 the 300-byte entry.
        TestGame.Raise(List(form), "OnColumnClick", new ColumnClickEventArgs(5));
        TestGame.Pump();
        List(form).SelectedIndices.Add(3);
        // Pump(100) gives the status line time to update.
        TestGame.Pump(100);
        Assert.Equal("Selection: 1 of 4 entries, 300 of 650 bytes", TestGame.Status(form));
      }
    }

    [Fact]
    public void CtrlASelectsAllAndCtrlCCopiesOneLineAnEntry()
    {
      var game = TestGame.Standard();
      using (var form = game.OpenForm())
      {
        TestGame.Raise(List(form), "OnKeyDown", new KeyEventArgs(Key.Control | Key.A));
        Assert.Equal(4, List(form).SelectedIndices.Count);
        TestGame.Raise(List(form), "OnKeyDown", new KeyEventArgs(Key.Control | Key.C));
        string[] lines = Clipboard.GetText().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        Assert.Equal(4, lines.Length);
        // 157288448 is 0x9600000 + 0x800, which IndexEntry.AbsolutePosition gives for partition 1,
        // offset 2048.
        Assert.Contains($"{game.Items[3].Hash:X8}\tSound`Voice.mul\t1\t2048\t200\t1\t00000000\t2\t157288448\t\t{TestGame.Crc(game.Items[3].Data):X8}", lines);
      }
    }

    [Fact]
    public void DeleteRemovesTheSelectedEntryAndWritesTheIndex()
    {
      var game = TestGame.Standard();
      using (var form = game.OpenForm())
      {
        int french = Array.IndexOf(Column(form, 6), "FR");
        List(form).SelectedIndices.Add(french);
        TestGame.Raise(List(form), "OnKeyDown", new KeyEventArgs(Key.Delete));
        // Delete writes the index at once, without Save; the French entry's record is the one with
        // Mask 2.
        var index = game.ReadIndex();
        Assert.Equal(3, index.Length);
        Assert.DoesNotContain(index, r => r.Mask == 2);
        TestGame.Pump();
        Assert.Equal(3, List(form).VirtualListSize);
      }
    }

    [Fact]
    public void SaveWritesTheIndexTableSortedByHash()
    {
      var game = TestGame.Standard();
      using (var form = game.OpenForm())
      {
        TestGame.Find<Button>(form, "btnSave").PerformClick();
        var index = game.ReadIndex();
        // Saved records run in ascending hash order, whatever the order of the items.
        Assert.Equal(game.Items.Select(i => i.Hash).OrderBy(h => h), index.Select(r => r.Hash));
        var voice = index.Single(r => r.Hash == game.Items[3].Hash);
        // Sector is the absolute position in 2048-byte units: (0x9600000 + 0x800) >> 11 = 76801.
        Assert.Equal((200u, (0x9600000u + 0x800) >> 11, 1u), (voice.Length, voice.Sector, voice.Mask));
      }
    }

    [Fact]
    public void CompactMovesEntriesIntoGapsAndCutsThePartitions()
    {
      var game = TestGame.Standard();
      using (var form = game.OpenForm())
      {
        TestGame.Find<Button>(form, "btnCompact").PerformClick();
        var voice = game.ReadIndex().Single(r => r.Hash == game.Items[3].Hash);
        // Voice (200 bytes) moves from partition 1 into the gap at 0x1800 in partition 0, and
        // partition 1's file is removed. Partition 0 ends at 0x2800, the next 2048-byte boundary
        // after Sky's end at 8192 + 300 = 8492.
        Assert.Equal(0x1800u >> 11, voice.Sector);
        Assert.False(File.Exists(game.Partition(1)));
        byte[] data = File.ReadAllBytes(game.Partition(0));
        Assert.Equal(0x2800, data.Length);
        Assert.Equal(game.Items[3].Data, data.Skip(0x1800).Take(200));
      }
    }

    [Fact]
    public void VerifyShowsEachCrc32GreenOrRedAgainstTheOriginal()
    {
      var game = TestGame.Standard();
      using (var form = game.OpenForm())
      {
        TestGame.Find<Button>(form, "btnVerify").PerformClick();
        for (int n = 0; n < 4; n++)
        {
          var row = List(form).Items[n];
          // Each row is matched to its item by hash and language together, mapping XX, US and FR
          // back to 0, 1 and 2.
          Item item = game.Items.Single(i => $"{i.Hash:X8}" == row.SubItems[2].Text && i.Language == Array.IndexOf(new[] { "XX", "US", "FR" }, row.SubItems[6].Text));
          Assert.Equal($"{TestGame.Crc(item.Data):X8}", row.SubItems[7].Text);
          // Items marked WrongCrc must show their CRC in red, and the rest in green.
          Assert.Equal(item.WrongCrc ? System.Drawing.Color.Red : System.Drawing.Color.Green, row.SubItems[7].ForeColor);
        }
      }
    }
  }
}
