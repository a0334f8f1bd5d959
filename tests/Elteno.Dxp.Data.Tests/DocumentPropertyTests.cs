using System.Collections;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// Document properties as a user or a script adds and sets them through the document's data
	/// property registry.
	/// </summary>
	[Collection(DataDocument.Collection)]
	public class DocumentPropertyTests
	{
		/// <summary>
		/// A list-valued property given one value as text keeps it as a list of that one value.
		/// </summary>
		[Fact]
		public void AListValuedPropertySetFromTextHoldsTheParsedValue()
		{
			DataDocument.Run(document =>
			{
				DataProperty property = DataProperty.CreateCustomPrototype("Years", null, DataType.Integer,
					DataProperty.DefaultAttributes | DataPropertyAttributes.IsListValued);
				document.Transactions.ExecuteTransaction(() =>
				{
					document.Data.Properties.AddProperty(DataPropertyClass.Document, property);
					property.Value = "2024";
				});

				Assert.Equal(new object[] { 2024 }, (IList)property.Value);
			});
		}
	}
}
