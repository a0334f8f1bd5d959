using System;
using System.Globalization;
using System.IO;
using Elteno.Dxp.Application;
using Elteno.Dxp.Automation.Extension;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Xunit;
using TaskCommon = Elteno.Dxp.Automation.Tasks.Common;

namespace Elteno.Dxp.Automation.Tests
{
	/// <summary>
	/// Running tasks: the tags that job text may hold, and the checks a task makes before it runs.
	/// </summary>
	public class TaskExecutionTests
	{
		private sealed class Context : TaskExecutionContext
		{
			private readonly string exportPath;

			public Context(string jobId, string exportPath)
				: base(null, Location.Local, null, jobId)
			{
				this.exportPath = exportPath;
			}

			public override string GetPreference(string preferenceName, string defaultValue) =>
				preferenceName == "Elteno.Automation.Common.ExportPath" ? exportPath : defaultValue;

			public override string CreateWebPlayerLibraryLink(AnalysisApplication application, string path, string name) => path + name;

			public override string CreateLibraryLink(AnalysisApplication application, string path, string name) => path + name;
		}

		[Fact]
		public void JobTextTagsExpandToTheJobsValues()
		{
			var context = new Context("job42", @"\\share\out");
			string today = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

			Assert.Equal(@"\\share\out\job42_" + today + ".csv", context.ExpandTags(@"{exportPath}\{jobid}_{yyyymmdd}.csv"));
			// Unknown tags and a compound tag without its closing brace stay as written.
			Assert.Equal("{nothing} {documentProperty:Author", context.ExpandTags("{nothing} {documentProperty:Author"));
			Assert.Equal(string.Empty, context.ExpandTags(null));
		}

		[Fact]
		public void TagsNeedingMissingSettingsOrDocumentFail()
		{
			// Without an export path preference the tag cannot expand; without a document neither
			// can a document property. Text without those tags still expands.
			var context = new Context("j", "  ");
			Assert.Throws<InvalidOperationException>(() => context.ExpandTags("{exportPath}"));
			Assert.Throws<InvalidOperationException>(() => context.ExpandTags("{documentProperty:Author}"));
			Assert.Equal("j", context.ExpandTags("{jobid}"));

			// In edit mode (no context) the tags show help text and the property name instead.
			TagReplacement editing = TagReplacement.CreateWithFrozenTime("j", null);
			Assert.Equal("Author", editing.ExpandTags(null, "{documentProperty:Author}"));
			Assert.Contains(@"\\server\share", editing.ExpandTags(null, "{exportPath}"));
		}

		[Fact]
		public void TaskWithoutAnAnalysisApplicationFailsWithoutRunning()
		{
			var task = new ExportDataToFile { FilePath = @"C:\out\data.csv" };

			TaskExecutionStatus status = task.Execute(new Context("j", null));

			Assert.False(status.Ok);
			Assert.Contains(task.Title, status.ErrorMessage);
			Assert.Throws<ArgumentNullException>(() => task.Execute(null));
		}

		[Fact]
		public void OutputPathsMustBeFullAndPointIntoAnExistingFolder()
		{
			// A full path in the Windows sense: on Unix only a "//" start counts as one.
			string folder = Path.GetTempPath();
			if (folder.StartsWith("/", StringComparison.Ordinal))
			{
				folder = "/" + folder;
			}
			string file = Path.Combine(folder, "report.pdf");

			Assert.True(TaskCommon.TrySplitOutputPathIntoDirectoryAndFileWithCheck(file, out string dir, out string name, out string error, true, true, false));
			Assert.Equal(Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar), dir.TrimEnd(Path.DirectorySeparatorChar));
			Assert.Equal("report.pdf", name);
			Assert.Null(error);

			Assert.False(TaskCommon.TrySplitOutputPathIntoDirectoryAndFileWithCheck("report.pdf", out _, out _, out error, true, true, false));
			Assert.Contains("relative", error);
			string missing = Path.Combine(folder, Guid.NewGuid().ToString("N"), "report.pdf");
			Assert.False(TaskCommon.TrySplitOutputPathIntoDirectoryAndFileWithCheck(missing, out _, out _, out error, true, true, false));
			Assert.Contains("does not exist", error);
			Assert.False(TaskCommon.TrySplitOutputPathIntoDirectoryAndFileWithCheck(folder, out _, out _, out error, true, true, false));
			Assert.Contains("File name cannot be empty", error);

			Assert.Equal("report.PDF", TaskCommon.AppendExtensionIfNotCorrectOrEmpty("report.PDF", "pdf"));
			Assert.Equal("report.txt.pdf", TaskCommon.AppendExtensionIfNotCorrectOrEmpty("report.txt", "pdf"));
		}
	}
}
