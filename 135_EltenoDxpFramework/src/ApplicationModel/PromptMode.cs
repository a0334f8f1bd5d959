using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    /// <summary>
    /// Control when prompts, e.g. dialogs with modal progress indicator or user settings, are displayed.
    /// </summary>
    /// <since>2.0</since>
    [ApiVersion("2.0")]
    public enum PromptMode
    {
        /// <summary>
        /// No prompting when either an informative progress indicator or user settings.
        /// </summary>
        /// <since>2.0</since>
        [ApiVersion("2.0")]
        NotAllowed,

        /// <summary>
        /// Prompting when informative progress indicator or user settings is needed.
        /// </summary>
        /// <since>2.0</since>
        [ApiVersion("2.0")]
        Allowed,

        /// <summary>
        /// Prompt when any informative progress indicator or user settings.
        /// </summary>
        /// <since>2.0</since>
        [ApiVersion("2.0")]
        Always
    }
}
