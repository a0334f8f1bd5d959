using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.ApplicationModel
{
    /// <summary>
    /// Define prompt result.
    /// </summary>
    /// <since>2.0</since>
    [ApiVersion("2.0")]
    public enum PromptResult
    {
        /// <summary>
        /// Prompt result cancel, e.g. cancel button pressed.
        /// </summary>
        /// <since>2.0</since>
        [ApiVersion("2.0")]
        Cancel,

        /// <summary>
        /// Prompt result ok, e.g. OK-button pressed.
        /// </summary>
        /// <since>2.0</since>
        [ApiVersion("2.0")]
        Ok,

        /// <summary>
        /// The user skipped the prompt.
        /// </summary>
        Skip
    }

}
