using Elteno.Dxp.Application.Visuals;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// A categorical axis made with only its name (as group-by, treemap and data view axes are)
	/// holds one set of scale labels: the one its Labels gives.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class CategoricalAxisLabelsTests
	{
		[Fact]
		public void NameOnlyAxis_HoldsOneScaleLabels()
		{
			AnalysisHost.Run(application =>
			{
				var axis = new CategoricalAxis("Columns");
				int count = 0;
				axis.ForEachNodeInSubTree(node =>
				{
					if (node is ScaleLabels labels)
					{
						count++;
						Assert.Same(axis.Labels, labels);
					}
				});
				Assert.Equal(1, count);
			});
		}
	}
}
