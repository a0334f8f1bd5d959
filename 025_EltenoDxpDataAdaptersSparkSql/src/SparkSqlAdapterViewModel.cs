/*
 * Holds the settings view model for the default, non-SnappyData flavour, adding only a typed view
 * of its builder.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.SparkSql
{
    /// <summary>
    /// The view model for the SparkSQL data adapter settings.
    /// </summary>
    internal class SparkSqlAdapterViewModel : DataAdapterViewModel
    {
        public SparkSqlAdapterViewModel(IDataAdapterExecutionContext executionContext,
                CredentialsViewModel dataAdapterCredentialSettings,
                SparkSqlAdapterBuilder builder)
            : base(executionContext, dataAdapterCredentialSettings, builder)
        {
        }

        /// <summary>
        /// Hides the base member; the cast throws if DataAdapterBuilder is not a
        /// SparkSqlAdapterBuilder.
        /// </summary>
        public new SparkSqlAdapterBuilder Builder => (SparkSqlAdapterBuilder)DataAdapterBuilder;
    }
}
