using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A delegate that defines code that is executed if a property says internal.
    /// </summary>
    /// <remarks>
    /// This delegate is used as an argument to some methods and is used to define code
    /// that will be executed if a property is updated in an internal method execution (non-critical code).
    /// </remarks>
    /// <param name="changedNode">The node sending the event.</param>
    /// <param name="propertyName">The property that invoked the event.</param>
    [ApiVersion("2.0")]
    public delegate void InternalEventHandler(DocumentNode changedNode, PropertyName propertyName);
}
