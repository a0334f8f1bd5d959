using System;
using Elteno.Dxp.Application;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Import
{
	/// <summary>
	/// The desktop service that opens a data source as a new analysis, e.g. an information link
	/// given on the command line or in a link.
	/// </summary>
	public sealed class DataSourceFactoryService
	{
		/// <summary>
		/// Opens the data source in the application, using the given open settings.
		/// </summary>
		/// <param name="source">The data source to open.</param>
		/// <param name="settings">The settings of the open.</param>
		/// <param name="application">The application that opens it.</param>
		/// <returns>True if the data source was opened.</returns>
		public static bool OpenDataSource(DataSource source, DocumentOpenSettings settings, AnalysisApplication application)
		{
			Robustness.ValidateArgumentNotNull("source", source);
			Robustness.ValidateArgumentNotNull("application", application);
			return application.Open(source, settings);
		}
	}
}
