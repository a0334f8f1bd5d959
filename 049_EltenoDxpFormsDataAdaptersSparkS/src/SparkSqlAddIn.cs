/*
 * Add-in that tells the host which WinForms dialog to show for each Spark SQL and SnappyData view
 * model, and registers MruSparkSql and MruSnappyData as preferences, after the base class's own
 * registrations.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data.Adapters.SparkSql;
using Elteno.Dxp.Forms.Data.Access;
using Env = System.Environment;


namespace Elteno.Dxp.Forms.Data.Adapters.SparkSql
{
	internal class SparkSqlAddIn : AddIn
	{
		protected override void RegisterViews(ViewRegistrar registrar)
		{
			base.RegisterViews(registrar);

			// Each call maps a view model type to the dialog type used for it when a Form view is
			// requested.
			registrar.Register(typeof(Form), typeof(SparkSqlAdapterViewModel), typeof(SparkSqlConnectionDialog));
			registrar.Register(typeof(Form), typeof(SnappyDataAdapterViewModel), typeof(SnappyDataConnectionDialog));
			
			registrar.Register(typeof(Form), typeof(SparkSqlCredentialsPromptModel), typeof(SparkSqlCredentialsDialog));
		}

		protected override void RegisterPreferences(PreferenceRegistrar registrar)
		{
			base.RegisterPreferences(registrar);

			// Base preferences are registered first, above.
			registrar.Register<MruSparkSql>();
			registrar.Register<MruSnappyData>();
		}

	}
}
