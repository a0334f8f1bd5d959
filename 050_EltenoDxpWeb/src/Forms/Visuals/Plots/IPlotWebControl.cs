namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    /// <summary>
    /// Plots that can show a properties popout from the panel header.
    /// </summary>
    internal interface IPlotWebControl
    {
        /// <summary>
        /// True if the properties button should be shown in the panel header.
        /// </summary>
        bool IsPropertiesButtonEnabled { get; }

        /// <summary>
        /// Shows the transient properties panel for the configurable.
        /// </summary>
        /// <remarks>Should only be called when <see cref="IPlotWebControl.IsPropertiesButtonEnabled"/> is true.</remarks>
        void ShowPropertiesPopout();
    }
}
