using Elteno.Dxp.Data.Import;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// The settings of a text import, as the text import dialog and scripts give columns their types.
	/// </summary>
	public class TextImportSettingsTests
	{
		/// <summary>
		/// Clearing the types that were not set by hand keeps a column type that was set twice.
		/// </summary>
		[Fact]
		public void ClearingUnsetTypesKeepsAColumnTypeSetTwice()
		{
			var settings = new TextDataReaderSettings();
			settings.SetDataType(1, DataType.Real);
			settings.SetDataType(1, DataType.Real);

			settings.ClearDataTypes(false);

			Assert.Equal(DataType.Real, settings.GetDataType(1));
		}
	}
}
