  /*
   * Fixed language table: position n is language number n, and MainForm fills lbLanguages with
   * each Secondary name in this order.
   */
  namespace ClipboardNames
  {
  using Keys;

  abstract class LanguageTable
    {
    /// <summary>
    /// The order matters, since tests read languages 0, 1 and 2 as XX, US and FR; CodePage is a
    /// Windows code page, and entry 0 has 0.
    /// </summary>
    public static RecordKey[] Languages = new RecordKey[]
    {
  new RecordKey() { Primary = "XX", Secondary = "● default", CodePage = 0, },
  new RecordKey() { Primary = "US", Secondary = "English", CodePage = 1252, },
  new RecordKey() { Primary = "FR", Secondary = "Français", CodePage = 1252, },
  new RecordKey() { Primary = "DE", Secondary = "Deutsch", CodePage = 1252 },
  new RecordKey() { Primary = "IT", Secondary = "Italiano", CodePage = 1252 },
  new RecordKey() { Primary = "ES", Secondary = "Español", CodePage = 1252, },
  new RecordKey() { Primary = "JA", Secondary = "日本語", CodePage = 932, },
  new RecordKey() { Primary = "PT", Secondary = "Português", CodePage = 1252, },
  new RecordKey() { Primary = "PL", Secondary = "Polski", CodePage = 1250, },
  new RecordKey() { Primary = "UK", Secondary = "English (UK)", CodePage = 1252, },
  new RecordKey() { Primary = "CS", Secondary = "中文 (简体)", CodePage = 936, },
  new RecordKey() { Primary = "CT", Secondary = "中文 (繁体)", CodePage = 950, },
      };
    }
  } // namespace
