using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Selections;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// The selection that a highlight keeps with the rows it was computed for.
	/// </summary>
	public class SelectionWithIndexSetTests
	{
		/// <summary>
		/// Without a filtering (which its constructor allows) the selection filters nothing: it is
		/// the one made with the full selection as its filtering, with its hash and complexity.
		/// </summary>
		[Fact]
		public void WithoutAFilteringItIsTheSelectionThatFiltersNothing()
		{
			var rows = new IndexSet(4, new[] { 1, 3 });
			var id = new CxxTableId("view");
			var withoutFiltering = new SelectionWithIndexSet(Selection.CreateFull(), null, rows, id);
			var withFullFiltering = new SelectionWithIndexSet(Selection.CreateFull(), Selection.CreateFull(), rows, id);

			Assert.Equal(withFullFiltering, withoutFiltering);
			Assert.Equal(withFullFiltering.GetHashCode(), withoutFiltering.GetHashCode());
			Assert.Equal(withFullFiltering.SelectionComplexity, withoutFiltering.SelectionComplexity);
		}
	}
}
