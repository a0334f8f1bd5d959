/*
 * Splits a command-line value on a separator and parses each piece with an inner parser, giving
 * one list element per piece.
 */
using System;
using System.Collections.Generic;

namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
    /// <summary>
    /// A parser that parses the command line into a list.
    /// </summary>
    internal class SeparatedListParser<T> : IParser<List<T>>
    {
        private readonly IParser<T> parser;
        private readonly char separator;

        internal SeparatedListParser(IParser<T> parser, char separator)
        {
            this.parser = parser;
            this.separator = separator;
        }

        public List<T> Parse(string str)
        {
            // For example, "1,,2" with ',' makes three calls, and the empty middle piece is passed
            // to the inner parser. An exception from any piece propagates.
            return new List<T>(Array.ConvertAll(str.Split(separator), subarg => parser.Parse(subarg)));
        }
    }
}
