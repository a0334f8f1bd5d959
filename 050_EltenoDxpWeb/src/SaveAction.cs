namespace Elteno.Dxp.Web
{
    /// <summary>
    /// Defines operations that can be performed after an Analysis has been saved.
    /// </summary>
    internal enum SaveAction
    {
        /// <summary>
        /// Unknown save action.
        /// </summary>
        Unknown,

        /// <summary>
        /// No action.
        /// </summary>
        Save,

        /// <summary>
        /// Close the analysis.
        /// </summary>
        Close,

        /// <summary>
        /// Logout the analysis client session.
        /// </summary>
        Logout,

        /// <summary>
        /// Publish mod. Specific action to edit handling.
        /// </summary>
        PublishMod,

        /// <summary>
        /// Save as a new copy of the analysis.
        /// </summary>
        SaveCopy,

        /// <summary>
        /// Save data separately.
        /// </summary>
        SaveData
    }
}
