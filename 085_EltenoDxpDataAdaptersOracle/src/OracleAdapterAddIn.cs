using System;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.Oracle.Properties;
using Elteno.Dxp.Framework.License;

using log4net;

using Oracle.DataAccess.Client;


namespace Elteno.Dxp.Data.Adapters.Oracle
{
	#region "Add-in"
	/// <summary>
	/// Add-in class for Oracle adapter.
	/// </summary>
	internal class OracleAdapterAddIn : AddIn
	{
		/// <summary>
		/// Static logger.
		/// </summary>
		private static readonly ILog Logger = LogManager.GetLogger(typeof(OracleAdapterAddIn));

		#region Constructors

		/// <summary>
		/// Creates a new instance of the OracleAdapterAddIn class.
		/// </summary>
		public OracleAdapterAddIn()
		{
			/* Trying to open a connection to force initialization of the Oracle driver. */
			try
			{
				// Any failure other than the two expected ones reaches the catch below, so a
				// missing or broken driver never stops the add-in from being constructed.
				InitializeDriver();
			}
			catch (Exception exception)
			{
				// Only the message is logged, at debug level, because a machine without the Oracle
				// client is a normal case.
				Logger.DebugFormat("The Oracle driver couldn't be initialized (it's probably not installed): '{0}'.", exception.Message);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Registers data adapters.
		/// </summary>
		/// <param name="registrar">the data adapter registrar</param>
		protected override void RegisterDataAdapters(DataAdapterRegistrar registrar)
		{
			// The base registrations are kept before adding the Oracle factory.
			base.RegisterDataAdapters(registrar);
			// The factory is registered behind the Oracle connector licence feature.
			registrar.Register(new OracleAdapterFactory(), OracleLicensedFunction.Functions.OracleConnector);
		}

		/// <summary>
		/// Initializes the Oracle driver.
		/// </summary>
		private static void InitializeDriver()
		{
			/* Try to load and initialize the driver. */
			try
			{
				using (OracleConnection connection = new OracleConnection())
				{
					// Opening with no connect string is expected to throw; the point is only to
					// load the driver.
					connection.Open();
				}
			}
			catch (OracleException)
			{
				/* This is to be expected, since we don't have a DB to connect to.  The point is to trigger the load of the driver. */
			}
			catch (InvalidOperationException)
			{
				/* This is to be expected since the OracleConnection needs a connect string to open. */
			}
		}

		#endregion
	}
	#endregion
}
