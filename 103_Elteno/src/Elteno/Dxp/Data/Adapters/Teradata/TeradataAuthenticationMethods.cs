/*
 * Offers three authentication choices in a fixed order: Teradata and LDAP as basic methods, plus
 * Windows authentication. Each display name is a lambda, so its resource string is read when the
 * delegate is called.
 */
using Elteno.Dxp.Data.Access.Adapters;

namespace Elteno.Dxp.Data.Adapters.Teradata
{
    internal sealed class TeradataAuthenticationMethods : DataAdapterAuthenticationMethods
    {
        public TeradataAuthenticationMethods() : base(TeradataAuthentication, LdapAuthentication, WindowsAuthentication)
        {
        }
        public static readonly DataAdapterAuthenticationMethod TeradataAuthentication = Basic(nameof(TeradataAuthentication), () => Properties.Resources.TeradataAuthentication);
        public static readonly DataAdapterAuthenticationMethod LdapAuthentication = Basic(nameof(LdapAuthentication), () => Properties.Resources.LDAP);
        public static readonly DataAdapterAuthenticationMethod WindowsAuthentication = Windows(nameof(WindowsAuthentication), () => Properties.Resources.WindowsAuthentication);
    }
}
