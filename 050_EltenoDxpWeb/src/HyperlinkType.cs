namespace Elteno.Dxp.Web
{
    /// <summary>
    ///     The type of hyperlink, which affects how the hyperlink is opened in the
    ///     client.
    /// </summary>
    public enum HyperlinkType
    {
        /// <summary>
        ///     The default external URL base on the target. Normally opens a new
        ///     window as a tab or a separate window.
        /// </summary>
        Default,

        /// <summary>
        ///     The hyperlink will navigated inside the same page and window.
        /// </summary>
        Internal
    }
}
