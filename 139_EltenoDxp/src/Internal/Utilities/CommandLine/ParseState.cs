using System;
using System.Text;

namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
    /// <summary>
    /// The state used for parsing the command line.
    /// </summary>
    internal class ParseState
    {
        private readonly string[] args;
        /// <summary>
        /// Position of the next unread token; it only moves forward, through Advance.
        /// </summary>
        private int index;
        private readonly CommandLineDatabase commandLineDataBase;

        internal ParseState(string[] args, CommandLineDatabase commandLineDataBase)
        {
            this.args = args;
            index = 0;
            this.commandLineDataBase = commandLineDataBase;
        }

        internal CommandLineDatabase CommandLineDataBase
        {
            get
            {
                return commandLineDataBase;
            }
        }

        /// <summary>
        /// Gets the next string that is to be read from the commandline stream.
        /// </summary>
        internal string Next()
        {
            // Callers must check HasNext first; past the end this throws IndexOutOfRangeException.
            return args[index];
        }

        /// <summary>
        /// Checks if there are more strings to read from the commandline stream.
        /// </summary>
        internal bool HasNext()
        {
            return index < args.Length;
        }

        internal static bool IsSwitch(string str)
        {
            // Either '/' or '-' marks a switch, so a value that starts with '-', like "-5", is
            // read as a switch.
            return str.StartsWith("/") || str.StartsWith("-");
        }

        /// <summary>
        /// Check if next string in commandline stream is a switch or not.
        /// </summary>
        internal bool IsSwitch()
        {
            return HasNext() && IsSwitch(Next());
        }

        /// <summary>
        /// Check if next string in commandline stream is an argument to the current switch or not.
        /// </summary>
        internal bool IsArgument()
        {
            return HasNext() && !IsSwitch();
        }

        /// <summary>
        /// Gets the name of the switch (without the prefix symbol)
        /// </summary>
        internal string SwitchName()
        {
            // Strips exactly one prefix character, so "--x" yields "-x".
            return Next().Substring(1);
        }

        /// <summary>
        /// Advances one string in the command line stream.
        /// </summary>
        internal void Advance()
        {
            index++;
        }

        /// <summary>
        /// Checks if there are more switches in the commandline stream.
        /// </summary>
        internal bool HasRemainingSwitches()
        {
            // Scans from the current position onward, so switches already consumed are not
            // counted.
            for (int i = index; i < args.Length; i++)
            {
                if (IsSwitch(args[i]))
                {
                    return true;
                }
            }

            return false;
        }

        internal string ErrorPos()
        {
            StringBuilder sb = new StringBuilder();
            // The first line echoes the whole command line, joined by single spaces.
            sb.Append(string.Join(" ", args) + Environment.NewLine);
            for (int i = 0; i < index; i++)
            {
                // Each consumed token adds its length plus one for the joining space, so the caret
                // lands under the current token. Example: for "a bb c" at index 2, the pad is
                // 2+3=5 and the caret sits under "c".
                sb.Append(String.Empty.PadLeft(args[i].Length + 1));
            }
            sb.Append("^");

            return sb.ToString();
        }
    }
}
