using System.Collections.Generic;
using Elteno.Dxp.Forms.Data.Transformations;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The recently used naming patterns that the pivot dialog offers, as its constructor reads them.
	/// </summary>
	public class PivotNamingPreferenceTests
	{
		/// <summary>
		/// With two patterns to remember and two stored, neither of them the common pattern, reading
		/// the list keeps both stored patterns and adds the common one.
		/// </summary>
		[Fact]
		public void ValueNamingExpressions_TwoStoredWithLimitTwo_ReadsStoredAndCommon()
		{
			var settings = new RecentlyUsedPivotNamingExpressionsSettings();
			settings.NumberOfNamingExpressionsToRemember = 2;
			settings.ValueNamingExpressions = new List<string> { "%M(%V)", "%V for %C" };

			IList<string> expressions = settings.ValueNamingExpressions;

			Assert.Equal(new[] { "%M(%V)", "%V for %C", Properties.Resources.PivotResultNamingExpression }, expressions);
		}
	}
}
