using Elteno.Dxp.Framework.DocumentModel;


namespace Elteno.Dxp.Application.Visuals.Miniatures
{
    /// <summary>
    /// An element hosted by a <see cref="IMiniatureVisualizationHost"/>.
    /// </summary>
    internal interface IMiniatureVisualizationLayoutElement
    {
        /// <summary>
        /// Trigger that fires when the size of the element changes.
        /// </summary>
        Trigger SizeTrigger { get; }

        /// <summary>
        /// The width of the element.
        /// </summary>
        int Width { get; }
    }
}
