namespace Elteno.Dxp.Cef
{
    /// <summary>
    /// The kind of CEF child process, from the --type switch of its command line.
    /// </summary>
    internal enum SubProcessType
    {
        /// <summary>
        /// No --type switch was given.
        /// </summary>
        None,

        Renderer,

        Gpu,

        Utility,

        /// <summary>
        /// A --type that is none of the above, such as crashpad-handler.
        /// </summary>
        Other
    }
}
