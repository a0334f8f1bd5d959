using System.Text;
using Elteno.Dxp.SetupLauncher.Properties;

namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
    /// <summary>
    /// A class representing a switch in the command line.
    /// </summary>
    internal abstract class Switch
    {
        private readonly string switchName;
        private readonly Arguments arguments;
        private readonly string description;
        private readonly bool isOptional;

        internal Switch(string switchName, string description, Arguments arguments, bool isOptional)
        {
            this.switchName = switchName;
            this.arguments = arguments;
            this.description = description;
            this.isOptional = isOptional;
        }

        /// <summary>
        /// Gets the name of this switch (without the prefix symbol).
        /// </summary>
        internal string Name
        {
            get
            {
                return switchName;
            }
        }

        /// <summary>
        /// Checks if this switch is optional or not.
        /// </summary>
        internal bool IsOptional
        {
            get
            {
                return isOptional;
            }
        }

        /// <summary>
        /// Gets the arguments to this switch.
        /// </summary>
        internal Arguments Arguments
        {
            get
            {
                return arguments;
            }
        }

        /// <summary>
        /// Check or sets if this switch is deprecated
        /// </summary>
        internal bool IsDeprecated { get; set; }

        /// <summary>
        /// Checks or sets if this switch is hidden
        /// </summary>
        public bool Hidden { get; set; }

        internal string Help()
        {
            // Hidden switches give empty help, so callers can join the texts without special
            // cases.
            if(Hidden)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append("/");
            sb.Append(switchName);
            // Only switches that take a value show ":usage" in help.
            if (Arguments != null && !(arguments is NoArgument))
            {
                sb.Append(":");
                sb.Append(arguments.Usage());
            }
            sb.AppendLine();
            // The description goes on its own line, indented one tab under the switch syntax.
            sb.Append("\t"); // Add a tab to indent the description
            if (IsDeprecated)
            {
                // The deprecation notice comes before the description, separated by one space.
                sb.Append(Resources.DeprecatedSwitchHelp);
                sb.Append(' ');
            }
            sb.Append(description);

            return sb.ToString();
        }

        internal string Usage()
        {
            if (Hidden)
            {
                return string.Empty;
            }

            // Unlike Help, this does not check for null, so every switch shown in usage must have
            // Arguments set.
            string argument = arguments.Usage();
            if (argument.Length > 0)
            {
                argument = ":" + argument;
            }

            if (isOptional)
            {
                // Optional switches are shown bracketed, such as "[/name:value]".
                return "[/" + switchName + argument + "]";
            }
            else
            {
                return "/" + switchName + argument;
            }
        }
    }
}
