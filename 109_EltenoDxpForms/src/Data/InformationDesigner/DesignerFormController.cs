using System;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	/// <summary>
	/// Connects the information designer window to the application: it hands out the services
	/// and loads executed information links into the analysis.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DesignerFormController
	{
		private readonly IServiceProvider serviceProvider;

		/// <summary>
		/// Creates a controller working with the given services.
		/// </summary>
		public DesignerFormController(IServiceProvider serviceProvider)
		{
			Robustness.ValidateArgumentNotNull("serviceProvider", serviceProvider);
			this.serviceProvider = serviceProvider;
		}

		/// <summary>
		/// Gets the services of the application.
		/// </summary>
		public IServiceProvider ServiceProvider
		{
			get { return serviceProvider; }
		}

		/// <summary>
		/// Runs the information link as it stands in the designer and adds its data as a new table
		/// of the open analysis, or opens a new analysis with it when none is open.
		/// </summary>
		public void ExecuteInformationLink(CachedInformationLinkElement informationLink)
		{
			Robustness.ValidateArgumentNotNull("informationLink", informationLink);

			var application = (AnalysisApplication)serviceProvider.GetService(typeof(AnalysisApplication));
			var dataSource = new InformationLinkDataSource((InformationLinkElement)informationLink.Build(), null);
			var document = application.Document;
			if (document == null)
			{
				application.Open(dataSource);
				return;
			}

			document.Transactions.ExecuteTransaction(() =>
				document.Data.Tables.Add(document.Data.Tables.CreateUniqueName(informationLink.Name), dataSource));
		}
	}
}
