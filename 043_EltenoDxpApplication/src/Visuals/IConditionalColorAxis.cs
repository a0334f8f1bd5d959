namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Interface describing a color axis that possibly doesn't exist.
    /// </summary>
    internal interface IConditionalColorAxis : IColorAxis
    {
        /// <summary>
        /// Gets whether this color axis has a color axis instance. In some cases this instance hasn't been
        /// created and calling ColorAxis may thus return null.
        /// </summary>
        bool HasColorAxis { get; }
        }
}
