using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Lazy streaming property computer that does not take any document node as argument.
    /// </summary>
    /// <remarks>
    /// This allows one to specify streaming property query argument parameters in a delegate closure.
    /// To keep the property thread safe the implementation custodian must make sure that properties
    /// used in the closure are properly triggered, or just not modified during the document life cycle.
    /// </remarks>
    /// <typeparam name="T">Property type.</typeparam>
    internal delegate T LazyStreamingPropertyQueryValueComputer<out T>();
}
