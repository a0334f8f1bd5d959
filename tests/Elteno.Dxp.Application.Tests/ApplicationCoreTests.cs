using System;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Elteno.Dxp.Application.Configurators;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Scripting;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The application's embedded resources, its configuration block language and its script
	/// languages.
	/// </summary>
	public class ApplicationCoreTests
	{
		[Fact]
		public void Resources_GiveTheEmbeddedTextsAndExportTemplates()
		{
			// A format text keeps its placeholders, so callers can fill them in.
			Assert.Equal("View {0} per {1}", Resources.TreemapRecommendation_CreateVisualCore_Description_View__0__per__1__);
			Assert.Equal("View Sales per Region", string.Format(Resources.TreemapRecommendation_CreateVisualCore_Description_View__0__per__1__, "Sales", "Region"));

			// The PowerPoint templates hold one prototype slide each, in the two slide formats.
			using (var stream = new MemoryStream())
			{
				stream.Write(Resources.TemplatePresentation, 0, Resources.TemplatePresentation.Length);
				using (PresentationDocument presentation = PresentationDocument.Open(stream, false))
				{
					Assert.Single(presentation.PresentationPart.SlideParts);
					Assert.Equal(9144000, (int)presentation.PresentationPart.Presentation.SlideSize.Cx);
				}
			}

			using (var stream = new MemoryStream(Resources.TemplateWidescreenPresentation))
			using (PresentationDocument presentation = PresentationDocument.Open(stream, false))
			{
				Assert.Equal(12192000, (int)presentation.PresentationPart.Presentation.SlideSize.Cx);
			}

			// The spreadsheet template has one sheet with an empty SheetData and no columns.
			using (var stream = new MemoryStream(Resources.TemplateSpreadsheet))
			using (SpreadsheetDocument spreadsheet = SpreadsheetDocument.Open(stream, false))
			{
				WorksheetPart sheet = spreadsheet.WorkbookPart.WorksheetParts.Single();
				Assert.NotNull(sheet.Worksheet.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.SheetData>());
				Assert.Null(sheet.Worksheet.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.Columns>());
			}

			// The web page error template has the slots the web server fills in.
			string errorTemplate = System.Text.Encoding.UTF8.GetString(Resources.WebServerErrorHandling);
			Assert.Contains("[errormessage]", errorTemplate);
			Assert.Contains("[tryagain]", errorTemplate);
		}

		[Fact]
		public void ConfigurationBlock_ParsesAssignmentsAndCalls()
		{
			ConfigurationParser.ParsedBlock block = ConfigurationParser.ParseBlock(new StringReader(
				"title = \"A \\\"quoted\\\" name\";\n" +
				"Data.Limit = 12; ratio = -1.5e2;\n" +
				"regions = {East, \"West\"};\n" +
				"SetPage(pageTitle = \"Page 2\");"));

			Assert.Equal(new[] { "title", "Data.Limit", "ratio", "regions" }, block.Assignments.Select(a => a.Name));
			Assert.Equal("A \"quoted\" name", block.Assignments[0].Value);
			Assert.Equal("12", block.Assignments[1].Value);
			Assert.Equal("-1.5e2", block.Assignments[2].Value);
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
			Assert.False(ScriptLanguage.IronPython202.Equals(ScriptLanguage.IronPython27));
			Assert.Equal("IronPython 2.7", ScriptLanguage.IronPython27.GetDisplayString());
			Assert.Equal("JavaScript", ScriptLanguage.JavaScript.GetDisplayString());

			// An unknown language keeps its name and version, and is equal to another read of it.
			ScriptLanguage unknown = ScriptLanguage.GetInstance("Lua", "5.4");
			Assert.False(unknown.IsIronPython());
			Assert.Equal("Lua 5.4", unknown.GetDisplayString());
			Assert.Equal(unknown, ScriptLanguage.GetInstance("Lua", "5.4"));
		}
	}
}
