using System.Windows.Forms;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.Access
{
    /// <summary>
    /// Used when populating the parameter control context menu with command line behavior
    ///   information.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class PromptTypeListItem
    {
        /// <summary>
        /// Set once in the constructor; the item never changes its prompt type.
        /// </summary>
        private readonly PromptType promptType;

        /// <summary>
        /// Creates a new PromptTypeListItem.
        /// </summary>
        /// <param name="promptType"></param>
        public PromptTypeListItem(PromptType promptType)
        {
            this.promptType = promptType;
        }

        /// <summary>
        /// Returns the prompt type for this parameter type.
        /// </summary>
        public PromptType PromptType
        {
            get { return promptType; }
        }

        /// <summary>
        /// Returns the display name for the parameter type.
        /// </summary>
        public string DisplayName
        {
            // Looked up on every read rather than cached.
            get { return PromptDefinition.GetDisplayName(promptType); }
        }
    }
}
