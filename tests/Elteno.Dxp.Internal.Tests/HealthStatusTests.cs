using Elteno.Dxp.Internal.Utilities;
using Xunit;

namespace Elteno.Dxp.Internal.Tests
{
	public class HealthStatusTests
	{
		[Fact]
		public void WcfStatusIsOkWithTheExhaustedLimitSwitchedOffAndNoCalls()
		{
			// An exhausted limit of 0 switches that check off, and caps the strained limit at 0.
			HealthStatus.ValidateAndSetWcfLimits(true, 0, 10);
			try
			{
				Assert.Equal(HealthStatus.Status.Ok, HealthStatus.CalculateWcfStatus());
			}
			finally
			{
				HealthStatus.ValidateAndSetWcfLimits(false, 0, 0);
			}
		}
	}
}
