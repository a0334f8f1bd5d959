/*
 * Declares the public persisted scale enumeration and an internal interface pairing a mapping on
 * doubles with its inverse.
 */
namespace Elteno.Dxp.Application.Filters
{
    using System.Windows;
    using System.Xml.Serialization;

    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;

    [ApiVersion("2.0")]
    [PersistenceVersion(2,0)]
    public enum VisualScale
    {
        /// <summary>
        /// Log10 is 0 and Linear is 1; reordering them would swap each member's integer value.
        /// </summary>
        [ApiVersion("2.0")]
        Log10,
        
        [ApiVersion("2.0")]
        Linear
    }

    [DoNotUseOutsideAssembly]
    internal interface Transformer
    {
        double Transform(double val);
        
        double InverseTransform(double val);
    }
}
