/*
 * Parses command-line tokens into a CommandLineDatabase, using a fixed set of switches and
 * positional argument specs. The constructor indexes the switches by lower-cased name. Parse first
 * splits "/name:value" tokens in two, then walks the tokens with a ParseState: each switch's
 * Arguments consumes the tokens after it, and tokens that are not switches are set aside for the
 * positional specs. Parse does not check required switches, so callers run
 * ValidateAllRequiredSwitchesProvided on its result afterwards. Usage and Help build their text
 * from the same switch definitions.
 */
using Elteno.Dxp.Shared;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Internal.Utilities.CommandLine
{
	internal class CommandLineParser
	{
		internal const string SwitchPrefix = "/";
		internal const string SwitchPrefixAlternative = "-";
		private readonly Switch[] switches;
		private readonly Arguments[] anonymousArguments;
		private readonly Dictionary<string, Switch> switchDictionary;

		internal CommandLineParser( Switch[] switches, Arguments[] anonymousArguments )
		{
			this.switches = switches;
			this.anonymousArguments = anonymousArguments;
			this.switchDictionary = new Dictionary<string, Switch>();
			// Lookup ignores case because names are lower-cased both here and in Parse. Two switch
			// names that differ only in case make Dictionary.Add throw.
			Array.ForEach( switches, theSwitch => switchDictionary.Add( theSwitch.Name.ToLowerInvariant(), theSwitch ) );
		}

		internal CommandLineDatabase Parse( string[] args )
		{
			List<string> unescapedArgsList = new List<string>();
			foreach (string arg in args)
			{
				// Make it possible to escape colon. E.g.: Logging.exe /l "C:\Program Files\Elteno\Logging.log"
				if (arg.StartsWith(SwitchPrefix) || arg.StartsWith(SwitchPrefixAlternative))
				{
					if (arg.ContainsOrdinal(":"))
					{
						// Splits at the first colon only, so "/l:C:\Logs\a.log" becomes "/l" and
						// "C:\Logs\a.log". Tokens that do not start with a prefix keep their
						// colons.
						int pos = arg.IndexOf(":");
						unescapedArgsList.Add(arg.Substring(0, pos));
						unescapedArgsList.Add(arg.Substring(pos + 1));
						continue;
					}
				}
				unescapedArgsList.Add(arg);
			}


			CommandLineDatabase commandLineDatabase = new CommandLineDatabase();
			ParseState parseState = new ParseState(unescapedArgsList.ToArray(), commandLineDatabase);
			List<string> anonymousArgumentsList = new List<string>();
			List<Switch> deprecatedSwitchesList = new List<Switch>();
			while ( parseState.HasNext() )
			{
				if ( parseState.IsSwitch() )
				{
					string switchName = parseState.SwitchName().ToLowerInvariant();
					Switch theSwitch;
					if ( !switchDictionary.TryGetValue( switchName, out theSwitch ) )
					{
						throw new CommandLineParseException(Localization.Format("Unknown switch '{0}'.", "/" + switchName));
					}
					// A switch given twice, such as "/v /V", is rejected because the database
					// already records it.
					if (commandLineDatabase.IsProvided( theSwitch ))
					{
						throw new CommandLineParseException(Localization.Format("The switch {0} occurs multiple times.", "/" + theSwitch.Name) + Environment.NewLine + parseState.ErrorPos());
					}

					commandLineDatabase.Add( theSwitch );
					if (theSwitch.IsDeprecated)
					{
						deprecatedSwitchesList.Add(theSwitch);
					}
					// Advance has to run before Arguments.Parse, so that the spec sees the token
					// after the switch name rather than the name itself.
					parseState.Advance();
					theSwitch.Arguments.Parse( parseState );
				}
				else
				{
					anonymousArgumentsList.Add(parseState.Next());
					parseState.Advance();
				}
			}
			ParseState anonymousArgumentsParseState = new ParseState(anonymousArgumentsList.ToArray(), commandLineDatabase);
			// Positional specs run in declaration order over the collected tokens, each taking
			// what it needs from the shared state. Any tokens left over mean there were more
			// positional values than specs.
			Array.ForEach(anonymousArguments, arguments => arguments.Parse(anonymousArgumentsParseState));

			if (anonymousArgumentsParseState.HasNext())
			{
				throw new CommandLineParseException("Too many arguments:" + Environment.NewLine + anonymousArgumentsParseState.ErrorPos());
			}

			if (deprecatedSwitchesList.Count > 0)
			{
				// The deprecation warning is printed only once the whole line has parsed without
				// error.
				System.Console.WriteLine(Elteno.Dxp.Internal.Properties.Resources.DeprecatedSwitchesUsage + " " + string.Join(", ", deprecatedSwitchesList.Select(s => s.Name)));
			}

			return commandLineDatabase;
		}

		internal void ValidateAllRequiredSwitchesProvided(CommandLineDatabase commandLineDatabase)
		{
			Array.ForEach( switches, theSwitch =>
			{
				if ( !theSwitch.IsOptional )
				{
					if ( !commandLineDatabase.IsProvided( theSwitch ) )
					{
						throw new CommandLineParseException(Localization.Format("The required switch {0} is not provided.", "/" + theSwitch.Name));
					}
				}
			});
		}

		internal string Usage()
		{
			string normalSwitches = string.Join(" ", switches.Where(s => !s.Hidden && !s.IsDeprecated).Select(s => s.Usage()));
			string deprecatedSwitches = string.Join(" ", switches.Where(s => !s.Hidden && s.IsDeprecated).Select(s => s.Usage()));
			string anonymousArgs = string.Join(" ", anonymousArguments.Select(a => a.Usage()));
			string result = normalSwitches;
			// The joining space is added only when both parts are non-empty, so the result never
			// gains a leading or trailing space.
			if (result.Length == 0 || anonymousArgs.Length == 0)
			{
				result += anonymousArgs;
			}
			else
			{
				result = result + " " + anonymousArgs;
			}
			if (!String.IsNullOrEmpty(deprecatedSwitches))
			{
				result += Environment.NewLine + Environment.NewLine + Elteno.Dxp.Internal.Properties.Resources.DeprecatedSwitchesUsage + Environment.NewLine + deprecatedSwitches;
			}

			return result;
		}

		internal string Help()
		{
			// Hidden switches return an empty string from Switch.Help, and that string still takes
			// a slot in the join.
			return string.Join(Environment.NewLine, switches.Select(s => s.Help()));
		}
	}
}
