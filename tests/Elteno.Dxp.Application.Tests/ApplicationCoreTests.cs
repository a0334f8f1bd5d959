/*
 * Tests the configuration block parser and the script language lookup directly, without starting
 * the application, so this class has no collection attribute. ParseBlock reads text into ordered
 * assignments and calls; GetInstance maps a stored name and version to a language.
 */
using System;
using System.IO;
using System.Linq;
using Elteno.Dxp.Application.Configurators;
using Elteno.Dxp.Application.Scripting;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The application's configuration block language and its script languages.
	/// </summary>
	public class ApplicationCoreTests
	{
		[Fact]
		public void ConfigurationBlock_ParsesAssignmentsAndCalls()
		{
			ConfigurationParser.ParsedBlock block = ConfigurationParser.ParseBlock(new StringReader(
				"title = \"A \\\"quoted\\\" name\";\n" +
				"Data.Limit = 12; ratio = -1.5e2;\n" +
				"regions = {East, \"West\"};\n" +
				"SetPage(pageTitle = \"Page 2\");"));

			// Assignments keep source order, and a dotted name stays one name.
			Assert.Equal(new[] { "title", "Data.Limit", "ratio", "regions" }, block.Assignments.Select(a => a.Name));
			// Escaped quotes come back without their backslashes.
			Assert.Equal("A \"quoted\" name", block.Assignments[0].Value);
			Assert.Equal("12", block.Assignments[1].Value);
			// Numbers come back as their source text, unconverted: "-1.5e2" stays as written.
			Assert.Equal("-1.5e2", block.Assignments[2].Value);
			// A braced list gives a list of strings, whether its items are bare or quoted.
			Assert.Equal(new[] { "East", "West" }, (System.Collections.Generic.IList<string>)block.Assignments[3].Value);

			ConfigurationParser.ParsedCall call = Assert.Single(block.Calls);
			Assert.Equal("SetPage", call.MethodName);
			Assert.True(call.Parameters.TryGetParameterValue("pageTitle", out object pageTitle));
			Assert.Equal("Page 2", pageTitle);
		}

		[Fact]
		public void ConfigurationBlock_RejectsMalformedText()
		{
			// A missing value, an unterminated string and a stray character all fail to parse.
			Assert.Throws<ArgumentException>(() => ConfigurationParser.ParseBlock(new StringReader("a = ;")));
			// Only the missing value is pinned to ArgumentException; these two accept any
			// exception type.
			Assert.ThrowsAny<Exception>(() => ConfigurationParser.ParseBlock(new StringReader("a = \"open;")));
			Assert.ThrowsAny<Exception>(() => ConfigurationParser.ParseBlock(new StringReader("a = 1 # 2;")));
		}

		[Fact]
		public void ScriptLanguage_ResolvesTheStoredNameAndVersion()
		{
			// Scripts stored without a language, or IronPython without a version, are IronPython 2.0.2.
			Assert.Same(ScriptLanguage.IronPython202, ScriptLanguage.GetInstance(string.Empty, string.Empty));
			Assert.Same(ScriptLanguage.IronPython202, ScriptLanguage.GetInstance("IronPython", null));
			Assert.Same(ScriptLanguage.IronPython27, ScriptLanguage.GetInstance("IronPython", "2.7"));
			Assert.Same(ScriptLanguage.JavaScript, ScriptLanguage.GetInstance("JavaScript", string.Empty));

			Assert.True(ScriptLanguage.IronPython202.IsSameLanguageAs(ScriptLanguage.IronPython27));
			// Same language but not equal: equality also compares the version.
			Assert.False(ScriptLanguage.IronPython202.Equals(ScriptLanguage.IronPython27));
			Assert.Equal("IronPython 2.7", ScriptLanguage.IronPython27.GetDisplayString());
			Assert.Equal("JavaScript", ScriptLanguage.JavaScript.GetDisplayString());

			// An unknown language keeps its name and version, and is equal to another read of it.
			ScriptLanguage unknown = ScriptLanguage.GetInstance("Lua", "5.4");
			Assert.False(unknown.IsIronPython());
			Assert.Equal("Lua 5.4", unknown.GetDisplayString());
			// Equal rather than Same, because an unknown language may be a new instance on each
			// read.
			Assert.Equal(unknown, ScriptLanguage.GetInstance("Lua", "5.4"));
		}
	}
}
