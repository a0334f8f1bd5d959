/*
 * Manages one document: its id, where it came from and where it is saved, save settings and load
 * report, a dirty flag, data section keys, and the views added to or removed from it.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal interface IDocumentManager : IDocumentNodeOwner
    {
        DocumentLocation DocumentOrigin { get; }

        Guid Id { get; }

        DocumentLocation DocumentSaveLocation { get; }

        object SaveSettings { get; set; }

        object LoadReport { get; set; }

        /// <summary>
        /// SetDirty and SetNotDirty are the writers of the state that IsDirty reads.
        /// </summary>
        void SetDirty();

        void SetNotDirty();

        bool IsDirty { get; }

        string WritableDataSectionKey { get; }

        /// <summary>
        /// Reading may use several section keys, while writing uses the single key above.
        /// </summary>
        IEnumerable<string> ReadableDataSectionKeys { get; }

        void AddView(DocumentView parentView, AnalysisView analysisView);

        void RemoveView(DocumentView documentView);
    }
}
