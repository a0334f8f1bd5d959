using System.Xml.Linq;

namespace Elteno.Dxp.Web.Webdav.Client
{
    /// <summary>
    ///     Associates a Webdav property with its value.
    /// </summary>
    /// <remarks>
    ///     This is a non-public API where interfaces and methods are subject to change.
    /// </remarks>
    public interface IDavProperty
    {
        /// <summary>
        ///     Gets the name of the property.
        /// </summary>
        XName Name { get; }

        /// <summary>
        ///     Gets the value of the property.
        /// </summary>
        object Value { get; }
    }
}
