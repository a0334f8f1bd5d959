/*
 * Builds the default information model for a table-like data source item: a folder named after the
 * item, an element reference for each child that can produce one, and an information link that
 * lists those references. Children come from the information model manager. Each child's path is
 * removed from the set of extra item paths whether or not a reference was created for it.
 */
using LibraryItem = Elteno.Dxp.Framework.Library.LibraryItem;
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Data.InformationModel
{
	/// <summary>
	/// Implements the functionality shared by <see cref="DataSourceTable"/>, <see cref="DataSourceTableAlias"/>,<see cref="DataSourceProcedure"/> and <see cref="DataSourceColumn"/>
	/// </summary>
	internal abstract class DataSourceITable : DataSourceItem
	{
		protected DataSourceITable(Guid dataSourceId, string dataSourceName, string name, DataSourceItemType itemType, string relativePath)
			: base(dataSourceId, dataSourceName, name, itemType, relativePath)
		{ }

		protected DataSourceITable(Guid dataSourceId, string dataSourceName, DataSourceElement element, DataSourceItemType itemType, string relativePath)
			: base(dataSourceId, dataSourceName, element, itemType, relativePath)
		{ }

		protected override void CreateDefaultModelCore(LibraryItem saveFolder, Set<string> extraItemPaths, InternalLibraryManager libraryManager, InternalInformationModelManager internalInformationModelManager, LibraryItemMetadataSettings settings, Dictionary<string, string> properties, NameConflictStrategy conflictStrategy)
		{
			// References for the children are created inside this new folder, while the
			// information link below is placed in saveFolder, beside the folder.
			LibraryItem thisFolder = CreateFolder(saveFolder, libraryManager, settings, conflictStrategy);

			var childReferences = new List<ElementReference>();
			foreach (var child in internalInformationModelManager.ListDataSourceItemChildren(this))
			{
				ElementReference childReference;
				if (child.TryCreateElementReference(thisFolder.Id, internalInformationModelManager, settings, properties, conflictStrategy, out childReference))
				{
					childReferences.Add(childReference);
				}
				// Runs for every child, including those whose TryCreateElementReference returned
				// false.
				extraItemPaths.Remove(child.Path);
			}

			// avoid creating empty information links
			if (conflictStrategy == NameConflictStrategy.Ignore && childReferences.Count == 0)
			{
				// With Ignore, an item whose children yield no reference gets no information link,
				// though the folder created above remains.
				return;
			}

			InformationModelElement informationLinkElement;
			// The lambda receives the name and id that the manager settles on under
			// conflictStrategy. Only the child references, description, properties and parent
			// folder are filled in; the other lists are left empty.
			internalInformationModelManager.TryAddElementWithNameResolution(Name, (name, id) =>
			{
				return new InformationLinkElement(childReferences, new List<Guid>(), new List<Guid>(), new List<Guid>(), null, new List<InformationLinkSql>(), Guid.Empty, new List<Parameter>(), new List<Parameter>(), new Dictionary<string, Parameter>(), id, name,
					settings.Description, properties, saveFolder.Id, null);
			}, false, conflictStrategy, out informationLinkElement);
		}
	}
}
