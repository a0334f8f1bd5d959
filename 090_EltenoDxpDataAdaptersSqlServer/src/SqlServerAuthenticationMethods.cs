/*
 * Declares four authentication methods: two built with Basic and two with Windows. Each has a key
 * string and a display name fetched from resources through a lambda, and all four are handed to
 * the base class in one fixed order.
 */
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Adapters.SqlServer.Properties;

namespace Elteno.Dxp.Data.Adapters.SqlServer
{
    internal sealed class SqlServerAuthenticationMethods : DataAdapterAuthenticationMethods
    {
	    /// <summary>
	    /// Because the name is read through a lambda, the resource is looked up only when the
	    /// display name is requested, not when the field is initialized.
	    /// </summary>
	    public static readonly DataAdapterAuthenticationMethod UsernameAndPassword = Basic("UsernameAndPassword", () => Resources.SQLServerAuthentication);
	    public static readonly DataAdapterAuthenticationMethod ActiveDirectoryPasswordAuthentication = Basic("ActiveDirectoryPasswordAuthentication", () => Resources.ActiveDirectoryPasswordAuthentication);
	    public static readonly DataAdapterAuthenticationMethod WindowsAuthentication = Windows("WindowsAuthentication", () => Resources.WindowsAuthentication);
	    public static readonly DataAdapterAuthenticationMethod ActiveDirectoryIntegratedAuthentication = Windows("ActiveDirectoryIntegratedAuthentication", () => Resources.ActiveDirectoryIntegratedAuthentication);

	    /// <summary>
	    /// The array lists the four methods in the order the base class receives them, starting
	    /// with username and password.
	    /// </summary>
	    public SqlServerAuthenticationMethods() : base(new []{UsernameAndPassword, ActiveDirectoryPasswordAuthentication, WindowsAuthentication, ActiveDirectoryIntegratedAuthentication})
	    {
	    }
    }

}
