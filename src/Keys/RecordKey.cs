namespace Keys
{
    /// <summary>
    /// Groups two strings and a code page into one key record.
    /// </summary>
    struct RecordKey
    {
        public string Primary;
        public string Secondary;
        public int CodePage;
    }
}
