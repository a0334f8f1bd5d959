/*
 * Defines the MySQL adapter's three authentication choices as static fields, built through the
 * base class helpers, and passes them all to the base collection.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.MySql.Properties;

namespace Elteno.Dxp.Data.Adapters.MySql;

/// <summary>
/// The constructor order lists username and password first, then Windows integrated security, then
/// no authentication.
/// </summary>
internal sealed class MySqlAuthenticationMethods : DataAdapterAuthenticationMethods
{
    /// <summary>
    /// Each field's identifier is its own name via nameof, and its label comes from Resources
    /// through a delegate rather than a fixed string.
    /// </summary>
    public static readonly DataAdapterAuthenticationMethod UsernamePassword =
        Basic(nameof(UsernamePassword), () => Resources.DatabaseAuthentication);

    public static readonly DataAdapterAuthenticationMethod IntegratedSecurity =
        Windows(nameof(IntegratedSecurity), () => Resources.WindowsAuthentication);

    public static readonly DataAdapterAuthenticationMethod NoAuthentication =
        None(nameof(NoAuthentication), () => Resources.NoAuthentication);

    public MySqlAuthenticationMethods() : base(UsernamePassword, IntegratedSecurity, NoAuthentication) { }
}
