using Elteno.Dxp.Application.Configurators;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// The settings of a script's set-marking action are checked before it runs
	/// (<see cref="SetMarkingConfigurator.ValidateSettings"/>).
	/// </summary>
	public class SetMarkingConfiguratorTests
	{
		[Fact]
		public void ValidateSettings_ClearInAnyCase_NeedsNoWhereClause()
		{
			var configurator = new SetMarkingConfigurator { Operation = "clear" };

			configurator.ValidateSettings();

			Assert.Equal("Clear", configurator.Operation);
		}
	}
}
