/*
 * Adds a cross table on a three-row table and writes a red-to-blue pair through the measure axis's
 * color scheme entries. It then makes a new coloring with three breakpoints the plot's default
 * numeric coloring. The entries collection, fetched once before that swap, is read again afterward
 * and must show the new coloring's green, yellow and black breakpoints. So the collection follows
 * whichever coloring is currently the default rather than keeping the one it was taken from.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The color entries of a cross table's measure axis show the breakpoints of the cross table's
	/// current default numeric coloring, also after that coloring is replaced by another.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class CrossTableColorEntriesTests
	{
		private const string Sales = "Category\tValue\r\nA\t1\r\nB\t2\r\nA\t3\r\n";

		[Fact]
		public void ReplacedDefaultNumericColoring_EntriesFollowTheNewRule()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
				Document document = application.Document;
				CrossTablePlot plot = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					plot = document.Pages.AddNew("Cross").Visuals.AddNew<CrossTablePlot>();
					plot.Data.DataTableReference = document.Data.Tables.Single();
				});
#pragma warning disable CS0618 // the entries are the older face of the coloring's breakpoints
				ContinuousColorEntryCollection entries = plot.MeasureAxis.Continuous.ColorScheme.Entries;
				document.Transactions.ExecuteTransaction(() =>
				{
					// Clearing first leaves only the two new entries, so the next check sees Red
					// then Blue in that order.
					entries.Clear();
					entries.AddNew(Color.Red, ColorSchemeMethod.Min);
					entries.AddNew(Color.Blue, ColorSchemeMethod.Max);
				});
				Assert.Equal(new[] { Color.Red, Color.Blue }, entries.Select(e => e.Color).ToArray());

				document.Transactions.ExecuteTransaction(() =>
				{
					Coloring other = plot.Colorings.AddNew();
					// Three breakpoints, at the minimum, the literal 2.0 and the maximum, give
					// three entries in that order: green, yellow and black.
					other.AddContinuousColorRule(
						new KeyValuePair<ConditionValue, Color>(ConditionValue.MinValue, Color.Green),
						new KeyValuePair<ConditionValue, Color>(ConditionValue.CreateLiteral(2.0), Color.Yellow),
						new KeyValuePair<ConditionValue, Color>(ConditionValue.MaxValue, Color.Black));
					plot.Colorings.DefaultNumericReference = other;
				});

				Assert.Equal(new[] { Color.Green, Color.Yellow, Color.Black }, entries.Select(e => e.Color).ToArray());
#pragma warning restore CS0618
			});
		}
	}
}
