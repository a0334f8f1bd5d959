using Elteno.Dxp.Data.Import;
using Xunit;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// What a saved database data source keeps of its connection string.
	/// </summary>
	public class DatabaseCredentialsTests
	{
		/// <summary>A connection string with both spellings of user and password keeps neither when credentials are removed.</summary>
		[Fact]
		public void BothSpellingsOfUserAndPasswordAreRemoved()
		{
			var settings = new DatabaseDataSourceSettings(null, "Server=db;UID=ann;User ID=ann;PWD=secret;Password=secret", "select 1", false, true);

			Assert.Equal("server=db", settings.GetConnectionStringWithoutCredentials());
		}
	}
}
