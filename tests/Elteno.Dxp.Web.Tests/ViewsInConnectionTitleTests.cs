using System.ComponentModel.Design;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Web.Forms.Data;
using Xunit;

namespace Elteno.Dxp.Web.Tests
{
	/// <summary>
	/// The title of the views-in-connection dialog, by what the dialog is opened for.
	/// </summary>
	public class ViewsInConnectionTitleTests
	{
		private static string Title(DataDestination destination)
		{
			var services = new ServiceContainer();
			services.AddService(typeof(GlobalDataAdapterRegistry), new GlobalDataAdapterRegistry());
			var typeId = new DataAdapterTypeIdentifier("Sales");
			var dataSource = new DataAccessDataSource(null, null, new DataAccessDataSourceLink(null, typeId));
			var model = VirtualJoinViewsModel.Create(new DataAdapterExecutionContext(services), dataSource, new DataConnectionModellingBuilder(typeId), null, null, null, destination);
			using (var view = new ViewsInConnectionWebView(model))
			{
				return view.Title;
			}
		}

		/// <summary>
		/// Loading data from a new connection is titled as a load, editing a view of a saved
		/// connection (ManagedDataConnection.EditView) as an edit.
		/// </summary>
		[Fact]
		public void LoadingDataIsTitledLoadAndEditingASourceIsTitledEdit()
		{
			Assert.Equal("Load Data from Sales", Title(DataDestination.AddData));
			Assert.Equal("Edit Sales", Title(DataDestination.EditSource));
		}
	}
}
