using System;
using System.Reflection;
using Elteno.Dxp.Framework.ModuleHandling;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// Picking the assembly binding of a module for a requested assembly version.
	/// </summary>
	public class ClientModuleAssemblyBindingTests
	{
		[Fact]
		public void TheBindingOfTheRequestedVersionIsChosen()
		{
			var version1 = new AssemblyBinding(new AssemblyName("Sales.Charts, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null"), "v1/Sales.Charts.dll");
			var version2 = new AssemblyBinding(new AssemblyName("Sales.Charts, Version=2.0.0.0, Culture=neutral, PublicKeyToken=null"), "v2/Sales.Charts.dll");
			var module = new ClientModule(Guid.NewGuid(), "Sales", "1.0.0.0", "Sales", new[] { version1, version2 });

			Assert.True(module.GetBestMatchingAssemblyBinding(new AssemblyName("Sales.Charts, Version=2.0.0.0, Culture=neutral, PublicKeyToken=null"), out AssemblyBinding binding));
			Assert.Same(version2, binding);
		}
	}
}
