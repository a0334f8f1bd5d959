using System.Linq;
using Elteno.Dxp.Application.Visuals.Components;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// A visualization collects the problems it reports in a <see cref="VisualizationIssueCollection"/>,
	/// one issue a signature, whose title and message are compared ignoring case.
	/// </summary>
	public class VisualizationIssueTests
	{
		[Fact]
		public void Reports_DifferingOnlyInCase_MergeIntoOneIssue()
		{
			var issues = new VisualizationIssueCollection();
			issues.Report("Missing values", "Some rows have no value.", SeverityRank.Warning, "Bars");
			issues.Report("MISSING VALUES", "some rows have no value.", SeverityRank.Warning, "Lines");

			Assert.Equal(1, issues.Count);
			Assert.Equal(new[] { "Bars", "Lines" }, issues.Single().Reporters);
		}
	}
}
