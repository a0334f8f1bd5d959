using System.IO;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Interface for exporting tabular (and cross tab) representation of visualization.
    /// </summary>
    internal interface IExportableTabularVisualization
    {
        /// <summary>
        /// onlyMarked defaults to false, so all rows are exported unless a caller asks for marked
        /// rows only.
        /// </summary>
        void ExportDataByTypeIdentifier(TypeIdentifier typeIdentifier, Stream outputStream, bool useInvariantFormatter, bool onlyMarked = false);
        bool EnableDataExport { get; }
        /// <summary>
        /// Callers check this before passing useInvariantFormatter as true.
        /// </summary>
        bool SupportInvariantFormattedExport { get; }
        string Title { get; }
        void ExportText(TextWriter writer);
    }
}
