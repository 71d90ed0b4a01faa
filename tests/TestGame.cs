using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace AudioChannels.Tests
{
  /// <summary>One entry of a test bigfile: its name, type, language mask, place and bytes.</summary>
  internal sealed class Item
  {
    public string Name, Type = "";
    public uint Mask = 1, Partition, Offset = 0x800;
    public byte[] Data = new byte[0];
    public bool WrongCrc;
    public uint Hash => TestGame.Crc(Encoding.ASCII.GetBytes(Name.ToLowerInvariant()));
    public int Language => Mask == uint.MaxValue ? 0 : (int)Math.Log(Mask & (uint)-(int)Mask, 2) + 1;
  }

  /// <summary>
  /// A game folder built for a test: bigfile partitions with an index table, the metadata folder of
  /// "Tomb Raider: Legend" in a fresh working directory, and the registry's InstallPath for it.
  /// </summary>
  internal sealed class TestGame
  {
    public const string Game = "Tomb Raider: Legend";
    public readonly string GameDir, WorkDir;
    public readonly Item[] Items;

    static TestGame()
    {
      Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", NewFolder("registry"));
    }

    public TestGame(params Item[] items)
    {
      Items = items;
      GameDir = NewFolder("game");
      WorkDir = NewFolder("work");
      string meta = Directory.CreateDirectory(Path.Combine(WorkDir, Game.Replace(":", "."))).FullName;
      File.WriteAllLines(Path.Combine(meta, "filenames.txt"), items.Select(i => i.Name).Distinct());
      File.WriteAllLines(Path.Combine(meta, "filetypes.txt"), items.Select(i => $"{i.Hash:X8} {i.Type}").Distinct());
      File.WriteAllLines(Path.Combine(meta, "filecrc32.txt"), items.Select(i => $"{i.Hash:X8} {i.Language} {Crc(i.Data) ^ (i.WrongCrc ? 1u : 0u):X8}"));
      WriteIndex(items.Select(i => (i.Hash, (uint)i.Data.Length, (i.Partition * 0x9600000UL + i.Offset) >> 11, i.Mask)).ToArray());
      foreach (Item item in items)
        using (var file = new FileStream(Partition(item.Partition), FileMode.OpenOrCreate))
        {
          file.Position = item.Offset;
          file.Write(item.Data, 0, item.Data.Length);
        }
      Environment.CurrentDirectory = WorkDir;
      using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey("SOFTWARE\\Crystal Dynamics\\" + Game))
        key.SetValue("InstallPath", GameDir);
    }

    /// <summary>The standard game: two languages, a default entry, a gap, and a second partition.</summary>
    public static TestGame Standard()
    {
      return new TestGame(
        new Item { Name = "Data\\Level1.DRM", Type = ".drm", Mask = 1, Offset = 0x800, Data = Bytes(100, 1) },
        new Item { Name = "Data\\Level1.DRM", Type = ".drm", Mask = 2, Offset = 0x1000, Data = Bytes(50, 2), WrongCrc = true },
        new Item { Name = "Textures\\Sky.raw", Type = ".raw", Mask = uint.MaxValue, Offset = 0x2000, Data = Bytes(300, 3) },
        new Item { Name = "Sound\\Voice.mul", Type = ".mul", Mask = 1, Partition = 1, Offset = 0x800, Data = Bytes(200, 4) });
    }

    public string Partition(uint index) => Path.Combine(GameDir, $"bigfile.{index:D3}");

    public void WriteIndex((uint Hash, uint Length, ulong Sector, uint Mask)[] records)
    {
      using (var writer = new BinaryWriter(new FileStream(Partition(0), FileMode.OpenOrCreate)))
      {
        writer.Write(records.Length);
        foreach (var r in records) writer.Write(r.Hash);
        foreach (var r in records) { writer.Write(r.Length); writer.Write((uint)r.Sector); writer.Write(r.Mask); writer.Write(0); }
      }
    }

    /// <summary>The index table of bigfile.000 as (hash, length, sector, mask) records.</summary>
    public (uint Hash, uint Length, uint Sector, uint Mask)[] ReadIndex()
    {
      using (var reader = new BinaryReader(File.OpenRead(Partition(0))))
      {
        var hashes = new uint[reader.ReadUInt32()];
        for (int n = 0; n < hashes.Length; n++) hashes[n] = reader.ReadUInt32();
        return hashes.Select(h => { var r = (h, reader.ReadUInt32(), reader.ReadUInt32(), reader.ReadUInt32()); reader.ReadUInt32(); return r; }).ToArray();
      }
    }

    public H.Bigfile Load()
    {
      var bigfile = new H.Bigfile { DataDirectory = GameDir };
      string meta = Game.Replace(":", ".") + "/";
      bigfile.LoadFileNames(meta + "filenames.txt");
      bigfile.LoadFileTypes(meta + "filetypes.txt");
      bigfile.LoadOriginalCrc32s(meta + "filecrc32.txt");
      bigfile.LoadEntries();
      return bigfile;
    }

    /// <summary>Opens the main window and the game through its combo box, as a user does.</summary>
    public MainForm OpenForm()
    {
      var form = new MainForm();
      form.Show();
      Find<ComboBox>(form, "cbOpenGame").SelectedIndex = 1;
      Pump();
      return form;
    }

    public static T Find<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

    public static string Status(Control form) => Find<StatusStrip>(form, "statusStrip1").Items[0].Text;

    /// <summary>Raises a control's event through its protected On… method, as the window system does.</summary>
    public static void Raise(Control control, string method, EventArgs e)
    {
      Type type = control.GetType();
      while (type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null) == null)
        type = type.BaseType;
      type.GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { e.GetType() }, null).Invoke(control, new object[] { e });
    }

    /// <summary>Runs the message loop long enough for the 500 ms filter timer to fire.</summary>
    public static void Pump(int milliseconds = 800)
    {
      var end = DateTime.Now.AddMilliseconds(milliseconds);
      while (DateTime.Now < end)
      {
        Application.DoEvents();
        Thread.Sleep(10);
      }
    }

    public static byte[] Bytes(int count, int seed) => Enumerable.Range(0, count).Select(n => (byte)(n * 7 + seed)).ToArray();

    /// <summary>CRC-32, MSB first, polynomial 0x04C11DB7, start 0xFFFFFFFF, complemented.</summary>
    public static uint Crc(byte[] bytes)
    {
      uint crc = uint.MaxValue;
      foreach (byte b in bytes)
      {
        crc ^= (uint)b << 24;
        for (int bit = 0; bit < 8; bit++) crc = (crc & 0x80000000) != 0 ? crc << 1 ^ 0x04C11DB7 : crc << 1;
      }
      return ~crc;
    }

    static string NewFolder(string name) => Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ac-tests", name + Guid.NewGuid().ToString("N"))).FullName;
  }
}
