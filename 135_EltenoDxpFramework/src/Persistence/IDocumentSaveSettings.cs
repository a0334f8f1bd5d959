/*
 * Read-only save options: configuration block text, save mode, target location type, bookmark
 * deletion and compatibility version.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Persistence
{
	interface IDocumentSaveSettings
	{
		string ConfigurationBlockText { get; }

		SaveMode SaveMode { get; }

		DocumentLocationType SaveTarget { get; }

		bool DeleteExistingBookmarks { get; }
		
		bool SaveCompatibilityVersion { get; }
	}
}
