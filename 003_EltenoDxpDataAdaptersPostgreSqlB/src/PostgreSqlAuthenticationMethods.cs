/*
 * Declares the two sign-in methods a PostgreSQL adapter offers, a basic database login and a
 * Windows login, as shared instances, and a set that hands both to its base.
 */
namespace Elteno.Dxp.Data.Adapters.PostgreSqlBase
{
    using Elteno.Dxp.Data.Access.Adapters;

    internal sealed class PostgreSqlAuthenticationMethods : DataAdapterAuthenticationMethods
    {
        public static readonly DataAdapterAuthenticationMethod DatabaseAuthentication = DataAdapterAuthenticationMethods.Basic("DatabaseAuthentication", null);
        public static readonly DataAdapterAuthenticationMethod WindowsAuthentication = DataAdapterAuthenticationMethods.Windows("WindowsAuthentication", null);

        /// <summary>
        /// The adapter's XML constructor builds one of these sets to resolve a stored method name.
        /// </summary>
        public PostgreSqlAuthenticationMethods()
            : base(PostgreSqlAuthenticationMethods.DatabaseAuthentication, PostgreSqlAuthenticationMethods.WindowsAuthentication)
        {
        }
    }
}
