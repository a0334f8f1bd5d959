using System;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.ApplicationModel
{
  /// <summary>
  /// Provides data for an event that is raised before a document is actually saved to file.
  /// </summary>
  [ApiVersion("3.1.0")]
  public sealed class DocumentSavingEventArgs : EventArgs
  {
    private readonly IDocumentSaveSettings saveSettings;

    /// <summary>
    /// Creates a new <see cref="DocumentSavingEventArgs"/> instance.
    /// </summary>
    /// <param name="saveSettings">Optional settings to use when saving.</param>
    internal DocumentSavingEventArgs(IDocumentSaveSettings saveSettings)
    {
      // Null is allowed; the settings are optional.
      this.saveSettings = saveSettings;
    }

    /// <summary>
    /// Gets the optionally provided <see cref="IDocumentSaveSettings"/>.
    /// </summary>
    internal IDocumentSaveSettings SaveSettings
    {
      get { return this.saveSettings; }
    }
  }
}
