using System;

namespace Elteno.Dxp.Application.Export.Pdf.Settings
{
    /// <summary>
    /// Exportable class containing information about bookmark.
    /// </summary>
    internal class ExportableBookmark
    {
        /// <summary>
        /// Gets or sets bookmark's Id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets bookmark's title.
        /// </summary>
        public string DisplayName { get; set; }
    }
}
