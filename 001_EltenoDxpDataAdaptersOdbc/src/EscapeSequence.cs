/*
 * Immutable pair of a text to find and its replacement, both set once by the constructor.
 */
namespace Elteno.Dxp.Data.Adapters.Odbc
{
    internal sealed class EscapeSequence
    {
        public EscapeSequence(string find, string replace)
        {
            Find = find;
            Replace = replace;
        }

        public string Find { get; }

        public string Replace { get; }
    }
}
