using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A delegate that creates a result value.
    /// </summary>
    [ApiVersion("2.0")]
    public delegate T PropertyComputer<T>();
}
