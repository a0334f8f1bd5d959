using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    /// <summary>
    /// An operation to perform in the gui thread while application runs.
    /// </summary>
    /// <since>2.0</since>
    [ApiVersion("2.0")]
    public delegate void ApplicationInvocation();
}
