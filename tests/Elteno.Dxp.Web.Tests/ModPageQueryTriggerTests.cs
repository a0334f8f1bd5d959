using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Tests;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Web.Mods;
using Xunit;

namespace Elteno.Dxp.Web.Tests
{
	/// <summary>
	/// A mod's query for one page: the page's index is part of what it reads, so the query is read
	/// again when the page moves in the page list.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class ModPageQueryTriggerTests
	{
		[Fact]
		public void RemovingAnEarlierPageFiresThePageQuery()
		{
			AnalysisHost.Run(application =>
			{
				Assert.True(application.Open(AnalysisHost.TextSource("Category\tValue\r\nEast\t1\r\n")));
				Document document = application.Document;
				Page first = null, second = null;
				document.Transactions.ExecuteTransaction(() =>
				{
					first = document.Pages.AddNew("First");
					second = document.Pages.AddNew("Second");
				});
				var query = new PageQueryContext(second, document.Pages);
				int index = query.Read().GetInt("index");
				int fired = 0;
				using (var events = new ExternalEventManager())
				{
					events.AddEventHandler(() => fired++, query.GetTrigger());

					document.Transactions.ExecuteTransaction(() => document.Pages.Remove(first));
				}

				Assert.Equal(index - 1, query.Read().GetInt("index"));
				Assert.True(fired > 0);
			});
		}
	}
}
