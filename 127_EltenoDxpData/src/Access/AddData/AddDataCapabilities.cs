/*
 * Extension methods that map a DataDestination to what may be offered for it: which document types
 * can be picked, whether several items may be selected, and which import capabilities apply. The
 * capabilities can then be translated into AllowedImportModes flags.
 */
using System;
using System.Linq;
using System.Security.Policy;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;
namespace Elteno.Dxp.Data.Access.AddData
{
	internal static class AddDataCapabilities
	{
		public static DocumentTypes GetSupportedDocumentTypes(this DataDestination dataDestination)
		{
            // Every destination other than AddNewPage is limited to scripted data connections.
            if (dataDestination != DataDestination.AddNewPage)
			    return DocumentTypes.ScriptedDataConnection;

			return DocumentTypes.All;
		}

		public static bool SupportsMultiselect(this DataDestination dataDestination)
		{
			return dataDestination == DataDestination.AddNewPage ||
                   dataDestination == DataDestination.AddImportedTables;
		}

		public static SupportedImportCapabilities GetSupportedImportCapabilities(this DataDestination destination)
		{
			SupportedImportCapabilities importCapabilities = SupportedImportCapabilities.All;

			// Example: AddImportedTables loses InDb here and ExistingTable below, so it returns
			// All without those two flags; AddNewPage keeps All.
			if (new[] { DataDestination.AddRows,
						DataDestination.AddColumns,
						DataDestination.ReplaceSource,
						DataDestination.AddImportedTables }.Contains(destination))
				// Import-only options
				importCapabilities &= ~SupportedImportCapabilities.InDb;

			if (destination == DataDestination.AddImportedTables)
				importCapabilities &= ~SupportedImportCapabilities.ExistingTable;

			return importCapabilities;
		}

		public static AllowedImportModes ToAllowedImportModes(
			this SupportedImportCapabilities supportedModes)
		{
			AllowedImportModes allowedModes = AllowedImportModes.None;
			// Only Import and InDb have a matching mode. Other flags such as ExistingTable are
			// dropped, so an input with neither flag yields None.
			if (supportedModes.HasFlag(SupportedImportCapabilities.Import))
				allowedModes |= AllowedImportModes.Import;
			if (supportedModes.HasFlag(SupportedImportCapabilities.InDb))
				allowedModes |= AllowedImportModes.InDatabase;

			return allowedModes;
		}
	}
}
