using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	/// <summary>
	/// Abstract base class for command line arguments
	/// </summary>
	internal abstract class Arguments
	{
		/// <summary>
		/// Parse any arguments for a switch and if successful write tham into the commandLineDatabase object
		/// </summary>
		internal abstract void Parse(ParseState parseState);

		/// <summary>
		/// Infrastructure for help generation
		/// </summary>
		internal abstract string Usage();
	}

	/// <summary>
	/// Generic base class for command line arguments
	/// </summary>
	internal abstract class Arguments<T> : Arguments
	{
	}

	/// <summary>
	/// Database with results from command line parsing
	/// <para>Indexable by switch and generic argument types</para>
	/// </summary>
	internal class CommandLineDatabase
	{
		private readonly Dictionary<Switch, object> switchSet;
		private readonly Dictionary<Arguments, object> argumentDictionary;

		internal CommandLineDatabase()
		{
			switchSet = new Dictionary<Switch, object>();
			argumentDictionary = new Dictionary<Arguments, object>();
		}

		/// <summary>
		/// Add a switch without attached arguments, it is just present or not
		/// </summary>
		internal void Add(Switch theSwitch)
		{
			// The indexer is used, so a repeat is not an error here. Parse rejects duplicate
			// switches before this call.
			switchSet[theSwitch] = null;
		}

		/// <summary>
		/// Add one argument to the database
		/// </summary>
		internal void Add<T>(Arguments<T> argument, T value)
		{
			// Dictionary.Add throws on a duplicate key, so each argument object can be stored at
			// most once.
			argumentDictionary.Add(argument, value);
		}

		/// <summary>
		/// Returns an argument by index operator
		/// </summary>
		/// <param name="argument">the argument</param>
		/// <returns>the value associated with the argument or null if the index does not exist</returns>
		internal object Value(Arguments argument)
		{
			if (!IsProvided(argument))
			{
				return null;
			}
			return argumentDictionary[argument];
		}

		/// <summary>
		/// Returns an argument by generic index operator
		/// </summary>
		/// <returns>the value associated with the argument or default(T) if the index does not exist</returns>
		internal T Value<T>(Arguments<T> arguments)
		{
			if (!IsProvided(arguments))
			{
				return default(T);
			}
			// This cast is valid because Add<T> only stores a T under an Arguments<T>.
			return (T)argumentDictionary[arguments];
		}

		/// <summary>
		/// Checks if a switch was provided
		/// <note type="implement">
		/// We could have returned an argument similar to the generic index but the types changes between a
		/// present and a non present switch.
		/// (bool) vs (List(bool)) where the list contains the argument list.
		/// </note>
		/// </summary>
		/// <param name="theSwitch">the switch</param>
		/// <returns>true if switch was provided</returns>
		internal bool IsProvided(Switch theSwitch)
		{
			return switchSet.ContainsKey(theSwitch);
		}

		/// <summary>
		/// Checks if an argument was provided.
		/// </summary>
		/// <param name="argument">the argument</param>
		/// <returns>true if argument belonging to switch was provided</returns>
		internal bool IsProvided(Arguments argument)
		{
			return argumentDictionary.ContainsKey(argument);
		}
	}

	/// <summary>
	/// CommandLine Exception, any unexpected error or warning from CommandLine will cause this exception to be thrown by the CommandLine API.
	/// </summary>
	[Serializable]
	internal class CommandLineParseException : Exception
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public CommandLineParseException()
			: base(string.Empty)
		{
		}
		/// <summary>
		/// Constructor with message
		/// </summary>
		public CommandLineParseException(string message) : base(message)
		{

		}

		/// <summary>
		/// Constructor with message and exception to enable cascading of messages
		/// </summary>
		public CommandLineParseException(string message, Exception innerException)
			: base(message, innerException)
		{

		}

		/// <summary>
		/// Serialization constructor used by the CLR
		/// </summary>
		protected CommandLineParseException(System.Runtime.Serialization.SerializationInfo serializationInfo, System.Runtime.Serialization.StreamingContext streamingContext)
			: base(serializationInfo, streamingContext)
		{
		}
	}

	/// <summary>
	/// The command line parser definition and function to perform parsing
	/// </summary>
	internal class CommandLineParser
	{
		/// <summary>
		/// Switch arguments always starts with a slash.
		/// </summary>
		internal const string SwitchPrefix = "/";

		/// <summary>
		/// Alternative prefix for switch arguments.
		/// </summary>
		internal const string SwitchPrefixAlternative = "-";

		private readonly Switch[] switches;
		private readonly Arguments[] anonymousArguments;
		private readonly Dictionary<string, Switch> switchDictionary;

		/// <summary>
		/// Constructor for CommandLineParser
		/// </summary>
		internal CommandLineParser(Switch[] switches, Arguments[] anonymousArguments)
		{
			this.switches = switches;
			this.anonymousArguments = anonymousArguments;
			switchDictionary = new Dictionary<string, Switch>();
			Array.ForEach(switches, delegate(Switch theSwitch)
			{
				// Switch names are stored in lowercase, so lookups are case-insensitive. Two names
				// that differ only by case make this constructor throw.
				switchDictionary.Add(theSwitch.Name.ToLowerInvariant(), theSwitch);
			});
		}

		/// <summary>
		/// Parse a command line given a database for arguments (argc, argv)
		/// </summary>
		/// <param name="args">the string array usually provided as a main function argument</param>
		/// <returns>a command line database</returns>
		internal CommandLineDatabase Parse(string[] args)
		{
			// Split parameters like '/parameter:value' in 'parameter' 'value'.
			List<string> newArgs = new List<string>();
			foreach (string argument in args)
			{
				// Only the first ':' splits the token, so "/log:C:\a.txt" becomes "/log" and
				// "C:\a.txt". Tokens that do not start with a prefix are kept unchanged.
				if ((argument.StartsWith(SwitchPrefix) || argument.StartsWith(SwitchPrefixAlternative)) && argument.ContainsOrdinal(":"))
				{
					var index = argument.IndexOf(":");
					newArgs.Add(argument.Substring(0, index));
					newArgs.Add(argument.Substring(index + 1));
				}
				else
				{
					newArgs.Add(argument);
				}
			}

			CommandLineDatabase commandLineDatabase = new CommandLineDatabase();
			ParseState parseState = new ParseState(newArgs.ToArray(), commandLineDatabase);
			var anonymousParams = new List<string>();
			var deprecatedUsedSwitches = new List<Switch>();

			while (parseState.HasNext())
			{
				if (parseState.IsSwitch())
				{
					string switchName = parseState.SwitchName().ToLowerInvariant();
					Switch theSwitch;
					if (!switchDictionary.TryGetValue(switchName, out theSwitch))
					{
						// The error always shows the '/' prefix and the lowercased name, even when
						// '-' was typed.
						throw new CommandLineParseException(Localization.Format("Unknown switch '{0}'.", SwitchPrefix + switchName));
					}
					if (commandLineDatabase.IsProvided(theSwitch))
					{
						throw new CommandLineParseException(Localization.Format("The switch {0} occurs multiple times.", SwitchPrefix + theSwitch.Name) + System.Environment.NewLine +
							parseState.ErrorPos());
					}
					// The switch is recorded before its arguments are parsed, so it counts as
					// provided even if its argument parsing then throws.
					commandLineDatabase.Add(theSwitch);
					if (theSwitch.IsDeprecated)
					{
						deprecatedUsedSwitches.Add(theSwitch);
					}

					parseState.Advance();
					theSwitch.Arguments.Parse(parseState);
				}
				else
				{
					// Tokens that are not switches are collected from anywhere on the line and
					// parsed together after all switches, in the order they were given.
					anonymousParams.Add(parseState.Next());
					parseState.Advance();
				}
			}

			var anonymousArgumentsParseState = new ParseState(anonymousParams.ToArray(), commandLineDatabase);
			// Anonymous argument definitions consume the collected tokens in array order. A list
			// consumes all remaining tokens, so any definition after it receives nothing.
			Array.ForEach(anonymousArguments, delegate(Arguments arguments)
			{
				arguments.Parse(anonymousArgumentsParseState);
			});

			// Tokens left over after every anonymous argument has parsed are reported as an error.
			if (anonymousArgumentsParseState.HasNext())
			{
				throw new CommandLineParseException("Too many arguments:" + System.Environment.NewLine +
					anonymousArgumentsParseState.ErrorPos());
			}

			if (deprecatedUsedSwitches.Count > 0)
			{
				System.Console.WriteLine(Elteno.Dxp.SetupLauncher.Properties.Resources.DeprecatedSwitchesUsage + " " +
					string.Join(", ", deprecatedUsedSwitches.Select(s => s.Name)));
			}

			return commandLineDatabase;
		}

		/// <summary>
		/// Validate that all required switches is provided
		/// </summary>
		/// <param name="commandLineDatabase">database returned by Parse method</param>
		internal void ValidateAllRequiredSwitchesProvided(CommandLineDatabase commandLineDatabase)
		{
			Array.ForEach(switches, delegate(Switch theSwitch)
			{
				if (!theSwitch.IsOptional && !commandLineDatabase.IsProvided(theSwitch))
				{
					throw new CommandLineParseException(Localization.Format("The required switch {0} is not provided.", SwitchPrefix + theSwitch.Name));
				}
			});
		}

		/// <summary>
		/// Generates a command line help string with switches and anonymous arguments
		/// </summary>
		/// <returns>command line help string</returns>
		internal string Usage()
		{
			var switchesUsage = string.Join(" ", switches.Where(s => !s.Hidden && !s.IsDeprecated).Select(s => s.Usage()));
			var deprecatedSwitchesUsage = string.Join(" ", switches.Where(s => !s.Hidden && s.IsDeprecated).Select(s => s.Usage()));
			var argumentsUsage = string.Join(" ", anonymousArguments.Select(a => a.Usage()));
			// Avoids a leading or trailing space when one of the two parts is empty.
			var usage = (switchesUsage.Length == 0 || argumentsUsage.Length == 0) ? (switchesUsage + argumentsUsage) : switchesUsage + " " + argumentsUsage;
			if (!string.IsNullOrEmpty(deprecatedSwitchesUsage))
			{
				usage += Environment.NewLine + Environment.NewLine + Elteno.Dxp.SetupLauncher.Properties.Resources.DeprecatedSwitchesUsage + Environment.NewLine + deprecatedSwitchesUsage;
			}
			return usage;
		}

		/// <summary>
		/// Generates a command line help detailing the switches
		/// </summary>
		/// <returns>command line help string for switches</returns>
		internal string Help()
		{
			// Lists every switch, including hidden and deprecated ones.
			return string.Join(System.Environment.NewLine, switches.Select(s => s.Help()));
		}
	}
}
