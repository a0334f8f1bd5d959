using System;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Framework.ApplicationModel
{
  /// <summary>
  /// Provides data for an event that is raised after a document has been saved.
  /// </summary>
  internal sealed class DocumentSavedEventArgs : EventArgs
  {
    private readonly IDocumentSaveSettings saveSettings;

    /// <summary>
    /// Creates a new <see cref="DocumentSavedEventArgs"/> instance.
    /// </summary>
    /// <param name="saveSettings">Optional settings that were used during save.</param>
    internal DocumentSavedEventArgs(IDocumentSaveSettings saveSettings)
    {
      // Null is allowed; the settings are optional.
      this.saveSettings = saveSettings;
    }


    /// <summary>
    /// Gets the optional <see cref="IDocumentSaveSettings"/> used when saving the document.
    /// </summary>
    internal IDocumentSaveSettings SaveSettings
    {
      get { return this.saveSettings; }
    }
  }
}
