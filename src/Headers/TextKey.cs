/*
 * Pairs a name string with an alias string as one value.
 */
namespace Headers
{
    struct TextKey
    {
        public string Name;
        public string Alias;
    }
}
