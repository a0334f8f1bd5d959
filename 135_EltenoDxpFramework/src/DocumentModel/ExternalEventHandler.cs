using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A delegate that defines code that is executed if a property says external.
    /// </summary>
    /// <remarks>
    /// This delegate is used as an argument to some methods and is used to define code
    /// that will be executed if a property is updated in an external method execution (critical code).
    /// </remarks>
    [ApiVersion("2.0")]
    public delegate void ExternalEventHandler();
}
