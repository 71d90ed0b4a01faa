  /*
   * Position n is file type n; Name is the extension that is matched and Alias the text
   * lbExtensions shows, and entry 0 has an empty Name.
   */
  namespace Weighting
  {
  using System;
  using System.Collections;
  using Headers;

  abstract class FileTypeTable
    {
    public static TextKey[] Types = new TextKey[]
    {
  new TextKey() { Name = "", Alias = "● other" },
  new TextKey() { Name = ".drm", Alias = "DRModel" },
  new TextKey() { Name = ".mul", Alias = "Multiplexed" },
  new TextKey() { Name = ".mus", Alias = ".mus" },
  new TextKey() { Name = ".raw", Alias = "Bitmap" },
  new TextKey() { Name = ".sam", Alias = ".sam" },
  };
    }
  } // namespace
