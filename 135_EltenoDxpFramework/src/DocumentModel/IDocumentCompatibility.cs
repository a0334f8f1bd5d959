namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Defines the possibility that each document might have different compatibility properties.
    /// </summary>
    interface IDocumentCompatibility
    {
        /// <summary>
        /// Each flag turns on a legacy behavior for this document only.
        /// </summary>
        bool UseLegacyLimitByMarkingBehavior { get; }

        /// <summary>
        /// This flag controls serial data loading for this document.
        /// </summary>
        bool UseLegacySerialDataLoading { get; }
    }
}
