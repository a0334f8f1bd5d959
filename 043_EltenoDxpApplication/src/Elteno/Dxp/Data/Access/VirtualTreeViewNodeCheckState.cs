using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access
{
    /// <summary>
    /// Specifies the possible check states for nodes or data in the virtual tree view.
    /// </summary>
    [DataAccessApi]
    public enum VirtualTreeViewNodeCheckState
    {
        /// <summary>
        /// Mixed is for a node whose children are partly checked.
        /// </summary>
        Unchecked,
        Checked,
        Mixed
    }
}
