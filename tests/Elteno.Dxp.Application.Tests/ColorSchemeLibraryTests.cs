using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Login;
using Elteno.Dxp.Loader;
using Elteno.Dxp.Services;
using EltenoServer;
using Xunit;

namespace Elteno.Dxp.Application.Tests
{
	/// <summary>
	/// A color scheme saved to the library of the server stand-in as a visualization's Colors
	/// page saves it (109 ColorSchemeControl's Save to library) and created back from its entry as the
	/// Colors page's Open from library creates it (Coloring.Create), signed in as <see cref="LibraryTests"/>.
	/// </summary>
	[Collection(AnalysisHost.Collection)]
	public class ColorSchemeLibraryTests : IClassFixture<LibraryTests.HttpClients>
	{
		private const string Sales = "Category\tRegion\tSales\r\nA\tEast\t10\r\nB\tWest\t20\r\nA\tWest\t30\r\nC\tEast\t40\r\n";

		private static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>Whether a file of the temporary folder holds the scheme; one that another process removes or keeps to itself does not.</summary>
		private static bool HoldsTheScheme(string file)
		{
			try
			{
				return File.ReadAllText(file).Contains("Sales colors");
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				return false;
			}
		}

		/// <summary>
		/// A bar chart's gradient with a threshold rule, saved to the library, comes back from its
		/// entry with its name, colors and rules, and leaves no downloaded copy behind.
		/// </summary>
		[Fact]
		public void ColorSchemeSavedToTheLibrary_IsCreatedBackFromItsEntry()
		{
			using (var server = new StandInServer(FreePort(), "analyst", "s3cret"))
			{
				LoginInfo login = LoginInfo.CreateAndDownloadManifest(server.Address);
				login.Identity = new SerializableIdentity("analyst", null, "s3cret", AuthenticationScheme.Basic);
				LoginResult result = ProgramLoader.Login(login, out EltenoPrincipal principal, out LoginError error);
				Assert.True(result == LoginResult.Login, error?.Exception?.ToString());
				Thread.CurrentPrincipal = principal;

				AnalysisHost.Run(application =>
				{
					Assert.True(application.Open(AnalysisHost.TextSource(Sales)));
					Document document = application.Document;
					Coloring coloring = null;
					document.Transactions.ExecuteTransaction(() =>
					{
						BarChart bar = document.Pages.AddNew("Bars").Visuals.AddNew<BarChart>();
						bar.Data.DataTableReference = document.Data.Tables.Single();
						bar.XAxis.Expression = "<[Category]>";
						bar.YAxis.Expression = "Sum([Sales])";
						bar.ColorAxis.Expression = "Sum([Sales])";
						coloring = bar.ColorAxis.Coloring;
						coloring.Clear();
						coloring.AddContinuousColorRule(
							new KeyValuePair<ConditionValue, Color>(ConditionValue.MinValue, Color.Red),
							new KeyValuePair<ConditionValue, Color>(ConditionValue.MaxValue, Color.Blue));
						coloring.AddThresholdColorRule(RuleComparisonOperator.GreaterOrEqual, ConditionValue.CreateLiteral(30), Color.Gold);
						coloring.EmptyColor = Color.Silver;
					});

					// Saved as the Colors page's Save to library saves it.
					var library = application.GetService<InternalLibraryManager>();
					LibraryEntry entry = LibraryEntry.CreateUnsavedEntry(InternalLibraryItemType.Get(InternalLibraryItemType.KnownType.ColorScheme), library.GetRoot().Id, "Sales colors", string.Empty);
					Coloring exportable = coloring.GetExportableColoring(entry.Title);
					library.Save(entry, stream => exportable.SaveAs(stream), LibraryEntry.Fields.None, true);

					// Found and created as the Colors page's Open from library dialog finds and creates it.
					var search = new SearchParameters { SearchPattern = "*" };
					search.AddItemType(entry.ItemType);
					entry = Assert.Single(library.Search(search, LibraryEntry.Fields.Title | LibraryEntry.Fields.Description));
					string[] before = Directory.GetFiles(Path.GetTempPath());
					Coloring opened = Coloring.Create(entry, library);

					Assert.Equal("Sales colors", opened.DisplayName);
					Assert.Equal(Color.Silver.ToArgb(), opened.EmptyColor.ToArgb());
					Assert.Equal(new[] { typeof(ContinuousColorRule), typeof(ThresholdColorRule) }, opened.Select(rule => rule.GetType()));
					Assert.Equal(new[] { Color.Red.ToArgb(), Color.Blue.ToArgb() }, opened.GetContinuousColorRule().Breakpoints.Select(point => point.Color.ToArgb()));
					Assert.Equal(Color.Gold.ToArgb(), ((ThresholdColorRule)opened[1]).Color.ToArgb());
					Assert.DoesNotContain(Directory.GetFiles(Path.GetTempPath()).Except(before), HoldsTheScheme);
				}, connectivity: ConnectivityService.CreateMonitoredService(login.Server, principal, login));
			}
		}
	}
}
