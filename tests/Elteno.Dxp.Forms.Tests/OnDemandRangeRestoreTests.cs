using Elteno.Dxp.Data;
using Elteno.Dxp.Data.OnDemand;
using Elteno.Dxp.Forms.Data.OnDemand;
using Xunit;

namespace Elteno.Dxp.Forms.Tests
{
	/// <summary>
	/// The range input of an on-demand parameter, given a stored range and read back as the
	/// settings dialog does when it is opened and closed again.
	/// </summary>
	public class OnDemandRangeRestoreTests
	{
		[Fact]
		public void RestoredRangeKeepsItsDistinctValuesSetting()
		{
			using (var control = new OnDemandRangeInputControl())
			{
				var lower = new DataOnDemandParameterPropertyValue("Low", DataPropertyClass.Document, null, null, false, true);
				var upper = new DataOnDemandParameterPropertyValue("High", DataPropertyClass.Document, null, null, false, true);

				Assert.True(control.TrySetParameterValue(new DataOnDemandParameterValueRange(lower, upper)));

				var range = (DataOnDemandParameterValueRange)((IOnDemandInputControl)control).ParameterValue;
				Assert.True(range.LowerBound.DistinctValues);
				Assert.True(range.UpperBound.DistinctValues);
			}
		}
	}
}
