using System;
using System.IO;
using System.Linq;
using FileDragging;
using Xunit;

namespace AudioChannels.Tests
{
  /// <summary>The rules the index jobs rest on: the name hash, language masks, overlaps and placement.</summary>
  public class IndexRulesTests
  {
    [Fact]
    public void FileNameHashIsTheCrc32OfTheLowerCasedName()
    {
      Assert.Equal(0xFC891918u, Collation.SamiExtractor.HashFileName("123456789"));
      Assert.Equal(Collation.SamiExtractor.HashFileName("data\\level1.drm"), Collation.SamiExtractor.HashFileName("Data\\Level1.DRM"));
    }

    [Fact]
    public void LoadEntriesReadsLanguagesFromMasksInBothMaskModes()
    {
      var game = new TestGame();
      game.WriteIndex(new (uint, uint, ulong, uint)[] { (7, 0, 1, 0xFFFFFE04) });
      Assert.Equal(0u, game.Load().Entries.Single().Language);

      // A language bit seen twice for one hash switches to old mask mode; the duplicate is dropped.
      game.WriteIndex(new (uint, uint, ulong, uint)[] { (5, 0, 1, 1), (5, 0, 1, 1), (6, 0, 1, 0xFFFFFE04), (7, 0, 1, 0xFFFFFE03), (8, 0, 1, 4) });
      var entries = game.Load().Entries.Select(e => (e.Hash, e.Language)).OrderBy(e => e.Hash);
      Assert.Equal(new[] { (5u, 1u), (6u, 3u), (7u, 0u), (8u, 3u) }, entries);
    }

    [Fact]
    public void SaveIndexGivesEachLanguageItsBitAndLanguage0TheRest()
    {
      var game = new TestGame();
      game.WriteIndex(new (uint, uint, ulong, uint)[] { (9, 10, 1, 1), (9, 10, 2, uint.MaxValue), (9, 10, 3, 4) });
      var bigfile = game.Load();
      bigfile.SaveIndex();
      Assert.Equal(new[] { 4u, 1u, 0xFFFFFFFAu }, game.ReadIndex().Select(r => r.Mask));

      // Two entries of one hash and language cannot both be written; the index stays as it was.
      var saved = game.ReadIndex();
      bigfile.Entries.First.Value.Language = bigfile.Entries.Last.Value.Language;
      Assert.ThrowsAny<ArgumentException>(() => bigfile.SaveIndex());
      Assert.Equal(saved, game.ReadIndex());
    }

    [Fact]
    public void FindOverlapFindsEntriesOverlappingTheIndexOrEachOther()
    {
      var game = new TestGame();
      game.WriteIndex(new (uint, uint, ulong, uint)[] { (1, 0x801, 1, 1), (2, 10, 2, 1), (3, 10, 0x12C00 + 1, 1) });
      var bigfile = game.Load();
      Assert.Equal(2u, bigfile.FindOverlap(false).Hash);
      Assert.Throws<ArgumentOutOfRangeException>(() => bigfile.FindOverlap(true));

      bigfile.Entries.Single(e => e.Hash == 2).Offset = 0x1800;
      Assert.Null(bigfile.FindOverlap(true));
      bigfile.Entries.Single(e => e.Hash == 1).Offset = 0;
      Assert.Equal(1u, bigfile.FindOverlap(false).Hash);

      bigfile.Entries.Single(e => e.Hash == 1).Offset = 0x95FF800;
      Assert.Throws<ArgumentOutOfRangeException>(() => bigfile.FindOverlap(false));

      // 512 records fill five sectors exactly, so the 4-byte count takes the table into a sixth.
      game.WriteIndex(Enumerable.Range(1, 512).Select(n => ((uint)n, 1u, (ulong)n + 4, 1u)).ToArray());
      Assert.Equal(1u, game.Load().FindOverlap(false).Hash);
    }

    [Fact]
    public void AddEntryPlacesTheNewEntryInTheFirstGapLargeEnough()
    {
      var game = new TestGame();
      // Gaps: 0x800 bytes at 0x1000 and 0x2000 bytes at 0x2000; the last entry fills the partition.
      game.WriteIndex(new (uint, uint, ulong, uint)[] { (1, 0x800, 1, 1), (2, 0x800, 3, 1), (3, 0x9600000 - 0x4000, 8, 1) });
      var bigfile = game.Load();
      bigfile.AddEntry(new IndexEntry { Hash = 4, Length = 0x900, Language = 1 }).Close();
      IndexEntry added = bigfile.Entries.Single(e => e.Hash == 4);
      Assert.Equal((0u, 0x2000u), (added.Partition, added.Offset));

      bigfile.AddEntry(new IndexEntry { Hash = 5, Length = 0x1800, Language = 1 }).Close();
      added = bigfile.Entries.Single(e => e.Hash == 5);
      Assert.Equal((1u, 0u), (added.Partition, added.Offset));
      Assert.True(File.Exists(game.Partition(1)));

      // 511 records end the table just below a sector boundary; the new record takes it across.
      game.WriteIndex(Enumerable.Range(1, 511).Select(n => ((uint)n, 1u, (ulong)n + 5, 1u)).ToArray());
      bigfile = game.Load();
      bigfile.AddEntry(new IndexEntry { Hash = 600, Length = 1, Language = 1 }).Close();
      bigfile.SaveIndex();
      Assert.Equal(512, game.ReadIndex().Length);
    }

    [Fact]
    public void CompactMovesASmallerEntryWhenTheLastDoesNotFitTheGap()
    {
      var game = new TestGame(
        new Item { Name = "a", Offset = 0x800, Data = TestGame.Bytes(0x800, 1) },
        new Item { Name = "b", Offset = 0x1800, Data = TestGame.Bytes(0x700, 2) },
        new Item { Name = "c", Offset = 0x2000, Data = TestGame.Bytes(0x1000, 3) });
      var bigfile = game.Load();
      bigfile.Compact();
      var sectors = game.ReadIndex().ToDictionary(r => r.Hash, r => r.Sector);
      Assert.Equal(new[] { 1u, 2u, 4u }, game.Items.Select(i => sectors[i.Hash]));
      Assert.Equal(game.Items[1].Data, File.ReadAllBytes(game.Partition(0)).Skip(0x1000).Take(0x700));
      Assert.Equal(0x3000, new FileInfo(game.Partition(0)).Length);
    }
  }
}
