using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// A delegate that creates a trigger that try to re-execute a property update when another
    /// property update has been executed.
    /// </summary>
    /// <remarks>
    /// This delegate is used as an argument to some methods and is only used for the
    /// declaration of a trigger when one property shall be updated in response to
    /// another property being updated.
    /// </remarks>
    [ApiVersion("2.0")]
    [System.Obsolete("Use StatelessDependencyDeclarer instead")]
    public delegate Trigger DependencyDeclarer();
}
