namespace Keys
{
    /// <summary>
    /// Groups two strings and a rank into one key record.
    /// </summary>
    struct RecordKey
    {
        public string Primary;
        public string Secondary;
        public int Rank;
    }
}
