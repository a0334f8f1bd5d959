using System;
using System.Linq;
using Xunit;
using LinkResult = Elteno.Dxp.Data.InformationModel.ValidationResult;
using ServerPath = Elteno.Dxp.Services.ZalviniaSoapServices.DataSourceElementPath;
using ServerResult = Elteno.Dxp.Services.ZalviniaSoapServices.ValidationResult;

namespace Elteno.Dxp.Data.Tests
{
	/// <summary>
	/// The results of the server's check of an information link, as the client reads them to tell
	/// the user what is wrong.
	/// </summary>
	public class InformationLinkValidationTests
	{
		private static ServerPath Table(string name)
		{
			return new ServerPath { dataSourceId = Guid.NewGuid().ToString(), dataSourceName = "Sales", schema = "dbo", table = name };
		}

		/// <summary>
		/// An incomplete join path names as not joined only the tables the server names so.
		/// </summary>
		[Fact]
		public void AnIncompleteJoinPathNamesOnlyTheTablesNotJoined()
		{
			var reply = new ServerResult
			{
				elementId = Guid.NewGuid().ToString(),
				faultCode = LinkResult.FaultCodeIncompleteJoinPath,
				faultLevel = "Error",
				joinedTables = new[] { Table("Orders"), Table("Lines") },
				notJoinedTables = new[] { Table("Customers") },
			};

			var result = new LinkResult(reply);

			Assert.Equal(new[] { "Orders", "Lines" }, result.JoinedTables.Select(t => t.Name).ToArray());
			Assert.Equal(new[] { "Customers" }, result.NotJoinedTables.Select(t => t.Name).ToArray());
		}
	}
}
