using Elteno.Dxp.Data.Access.Libraries;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// The error that a data library throws, made the ways an exception usually is.
	/// </summary>
	public class AdapterLibraryExceptionTests
	{
		[Fact]
		public void AnExceptionWithoutAMessageCarriesTheDefaultShortMessage()
		{
			var exception = new AdapterLibraryException();

			Assert.Equal(Elteno.Dxp.Data.Access.Properties.Resources.AdapterLibraryError_DefaultShortMessage, exception.Error.LocalizedShortMessage);
		}
	}
}
