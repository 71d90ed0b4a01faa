  /*
   * The record a hash gets from Ranking.Storage: its name, type and display path.
   */
  namespace Comparisons
  {
  public class ResourceEntry
  {
    public string FileName; // hash name
    public string FileType;
    public string DisplayPath;
    public uint TypeIndex;
  }
  } // Comparisons
