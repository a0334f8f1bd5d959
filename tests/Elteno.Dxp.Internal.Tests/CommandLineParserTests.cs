/*
 * Checks a command-line parser built from one required switch, three optional switches and one
 * anonymous argument. Parse turns the strings into a result whose values are read back through the
 * same argument objects that declared them. ValidateAllRequiredSwitchesProvided is a separate
 * second step, so a parse without /file succeeds and only the validation throws. The shared static
 * objects serve as keys both for parsing and for every lookup.
 */
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities.CommandLine;
using Xunit;

namespace Elteno.Dxp.Internal.Tests
{
	public class CommandLineParserTests
	{
		private static readonly RequiredSwitchArgument<string> File = new RequiredSwitchArgument<string>("file", new StringParser());
		private static readonly RequiredSwitchArgument<int> Port = new RequiredSwitchArgument<int>("port", new IntParser());
		/// <summary>
		/// The ids value is a comma-separated list read item by item with IntParser, so "1,2,3"
		/// yields the list 1, 2, 3.
		/// </summary>
		private static readonly RequiredSwitchArgument<List<int>> Ids = new RequiredSwitchArgument<List<int>>("ids", new SeparatedListParser<int>(new IntParser(), ','));
		private static readonly RequiredSwitch FileSwitch = new RequiredSwitch("file", "The file to open.", File);
		private static readonly OptionalSwitch PortSwitch = new OptionalSwitch("port", "The port.", Port);
		private static readonly OptionalSwitch IdsSwitch = new OptionalSwitch("ids", "The ids.", Ids);
		/// <summary>
		/// A switch with no argument object: only whether it appeared is recorded.
		/// </summary>
		private static readonly OptionalSwitch Verbose = new OptionalSwitch("verbose", "Log more.");
		private static readonly RequiredSwitchArgument<string> Anonymous = new RequiredSwitchArgument<string>("target", new StringParser());

		private static CommandLineParser CreateParser()
		{
			return new CommandLineParser(new Switch[] { FileSwitch, PortSwitch, IdsSwitch, Verbose }, new Arguments[] { Anonymous });
		}

		[Fact]
		public void ParsesSwitchesWithValuesAndAnonymousArguments()
		{
			var parser = CreateParser();

			// "/file:C:\x" splits at the first colon only; switch names ignore case; "-" works as "/".
			var db = parser.Parse(new[] { "/FILE:C:\\data\\a.dxp", "target1", "-port", "8080", "/ids:1,2,3", "/verbose" });
			parser.ValidateAllRequiredSwitchesProvided(db);

			Assert.Equal("C:\\data\\a.dxp", db.Value(File));
			Assert.Equal(8080, db.Value(Port));
			Assert.Equal(new List<int> { 1, 2, 3 }, db.Value(Ids));
			Assert.True(db.IsProvided(Verbose));
			Assert.Equal("target1", db.Value(Anonymous));
			Assert.Equal("/file:<file> [/port:<port>] [/ids:<ids>] [/verbose] <target>", parser.Usage());
		}

		[Fact]
		public void RejectsBadCommandLines()
		{
			var parser = CreateParser();

			// The rejected lines are an unknown switch, a repeated switch, a port IntParser cannot
			// read, a bare /file giving neither its value nor the target, and an anonymous
			// argument beyond the one declared.
			Assert.Throws<CommandLineParseException>(() => parser.Parse(new[] { "/nosuch", "t" }));
			Assert.Throws<CommandLineParseException>(() => parser.Parse(new[] { "/verbose", "/verbose", "t" }));
			Assert.Throws<CommandLineParseException>(() => parser.Parse(new[] { "/port:abc", "t" }));
			Assert.Throws<CommandLineParseException>(() => parser.Parse(new[] { "/file" }));
			Assert.Throws<CommandLineParseException>(() => parser.Parse(new[] { "/file:a", "t", "extra" }));

			// A missing required switch does not make Parse fail; only the validation step reports
			// it.
			var withoutRequired = parser.Parse(new[] { "/verbose", "t" });
			Assert.False(withoutRequired.IsProvided(FileSwitch));
			Assert.Throws<CommandLineParseException>(() => parser.ValidateAllRequiredSwitchesProvided(withoutRequired));
		}
	}
}
