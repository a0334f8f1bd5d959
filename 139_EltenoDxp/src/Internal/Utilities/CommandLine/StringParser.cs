namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
    /// <summary>
    /// A parser that parses the command line into a string.
    /// </summary>
    internal sealed class StringParser : IParser<string>
    {
        public string Parse(string str)
        {
            // Any value is accepted unchanged, empty strings included.
            return str;
        }
    }
}
