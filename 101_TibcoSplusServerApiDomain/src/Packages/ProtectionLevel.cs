/*
 * Marks a package as protected or unprotected.
 */
namespace Tibco.SplusServer.Api.Domain.Packages
{
    public enum ProtectionLevel
    {
        Protected,
        Unprotected
    }
}
