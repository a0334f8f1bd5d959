using System.Collections.Generic;
using Elteno.Dxp.Framework.Persistence;
using Xunit;

namespace Elteno.Dxp.Framework.Tests
{
	/// <summary>
	/// Field type bindings of the compatibility table, as add-ins register them for old files.
	/// </summary>
	public class CompatibilityTableFieldTypeTests
	{
		public class SeriesBase<T>
		{
		}

		public sealed class NumberSeries : SeriesBase<int>
		{
		}

		[Fact]
		public void ABindingOnAGenericBaseClassAppliesToADerivedClass()
		{
			var table = new CompatibilityTable();
			table.AddFieldTypeBinding(typeof(SeriesBase<>), "Values", typeof(List<int>));

			Assert.Equal(typeof(List<int>), table.LookupFieldType(typeof(NumberSeries), "Values"));
		}
	}
}
