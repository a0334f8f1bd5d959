/*
 * Base class for command-line switch definitions. It holds the name, description, argument spec
 * and optionality, and renders them as help and usage text. Deprecated and Hidden are settable
 * flags. The parser warns when deprecated switches are used, and hidden switches render as empty
 * strings in both Help and Usage.
 */
using System.Text;

namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	internal abstract class Switch
	{
		private readonly string switchName;
		private readonly Arguments arguments;
		private readonly string description;
		private readonly bool isOptional;

		internal Switch( string switchName, string description, Arguments arguments, bool isOptional)
		{
			this.switchName = switchName;
			this.arguments = arguments;
			this.description = description;
			this.isOptional = isOptional;
		}

		internal string Name
		{
			get { return switchName; }
		}

		internal bool IsOptional
		{
			get { return isOptional; }
		}

		internal Arguments Arguments
		{
			get { return arguments; }
		}

		internal bool IsDeprecated
		{
			get;
			set;
		}

        public bool Hidden
        {
            get;
            set;
        }

		internal string Help()
		{
            if (this.Hidden)
            {
                return string.Empty;
            }

			StringBuilder sb = new StringBuilder();
			sb.Append(CommandLineParser.SwitchPrefix);
			sb.Append(switchName);
			if (Arguments != null && !(arguments is NoArgument))
			{
				sb.Append(":");
				sb.Append(arguments.Usage());
			}
			sb.AppendLine();
			sb.Append("\t");
			if (IsDeprecated)
			{
				sb.Append(Elteno.Dxp.Internal.Properties.Resources.DeprecatedSwitchHelp);
				sb.Append(' ');
			}
			sb.Append(description);
			return sb.ToString();
		}

		internal string Usage()
		{
            if (this.Hidden)
            {
                return string.Empty;
            }

            string res = arguments.Usage();
			// The colon is added only when the argument spec prints something, so a flag renders
			// as "/v".
			if (res.Length != 0)
			{
				res = ":" + res;
			}
			if (isOptional)
			{
				return "[" + CommandLineParser.SwitchPrefix + switchName + res + "]";
			}
			return CommandLineParser.SwitchPrefix + switchName + res;
		}
	}
}
