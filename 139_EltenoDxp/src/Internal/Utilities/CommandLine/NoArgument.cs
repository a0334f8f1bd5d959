namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
    /// <summary>
    /// An argument that is empty.
    /// </summary>
    internal class NoArgument : Arguments
    {
        public NoArgument() { }

        /// <summary>
        /// A switch with no value consumes nothing, so the next token stays for the caller.
        /// </summary>
        internal override void Parse(ParseState parseState)
        {
            // No arguments needed
        }

        internal override string Usage()
        {
            // An empty usage string lets Switch.Usage leave out the ':' separator.
            return string.Empty;
        }
    }
}
