using LibraryItem = Elteno.Dxp.Framework.Library.LibraryItem;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Automation;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Data.InformationModel
{
	/// <summary>
	/// Manager of Information Models in the Elteno Data Library.
	/// </summary>
	[ApiVersion("3.3.0")]
	public sealed class InformationModelManager
	{
		internal InternalInformationModelManager InternalInformationModelManager
		{
			get { return manager; }
		}

		private readonly InternalInformationModelManager manager;

		internal InformationModelManager(InternalInformationModelManager manager)
		{
			this.manager = manager;
		}

		/// <summary>
		/// Creates a default Information Model based on a data source. The available Information Model elements are inferred
		/// using the provided data source paths.
		/// </summary>
		/// <param name="destinationFolder">The folder in the Library in which to create the information model</param>
		/// <param name="dataSource">The data source to create the Information Model for</param>
		/// <param name="itemPaths">The paths to use when constructing the Information Model. Passing in a set
		/// of paths <c>{[A,B],[A,B,C]}</c> will result in an Information Model containing
		/// A with two nested items B and C where C is a column.</param>
		/// <param name="settings">The settings to use when creating the information link</param>
		/// <param name="nameConflictStrategy">Specifies the strategy for handling file name conflicts</param>
		[ApiVersion("3.3.0")]
		public void CreateDefaultInformationModel(LibraryItem destinationFolder, LibraryItem dataSource, IEnumerable<DataSourceItemPath> itemPaths, LibraryItemMetadataSettings settings, NameConflictStrategy nameConflictStrategy)
		{
			// Every argument is checked before any work, so a bad call fails before anything is
			// created.
			Robustness.ValidateArgumentNotNull("destinationFolder", destinationFolder);
			Robustness.ValidateArgumentNotNull("dataSource", dataSource);
			Robustness.ValidateArgumentNotNull("itemPaths", itemPaths);
			Robustness.ValidateArgumentNotNull("settings", settings);
			Robustness.ValidateEnum("NameConflictStrategy", typeof(NameConflictStrategy), nameConflictStrategy);

			// The item types are checked next; a folder and a data source are required, and any
			// other type is rejected with its actual type in the message.
			if (destinationFolder.ItemType != LibraryItemType.Folder)
			{
				throw ExceptionHelper.Argument("destinationFolder needs to be a folder; it is of type {0}", destinationFolder.ItemType);
			}
			if (dataSource.ItemType != LibraryItemType.DataSource)
			{
				throw ExceptionHelper.Argument("dataSource needs to be a dataSource; it is of type {0}", dataSource.ItemType);
			}

			List<DataSourceItem> paths = new List<DataSourceItem>();
			foreach (DataSourceItemPath current in itemPaths)
			{
				// Each path is checked while it is read, so a null entry throws at that point,
				// after earlier paths have already been turned into items.
				Robustness.ValidateArgumentNotNullAfterContractBlock("itemPath", current);
				// Each path is tied to the chosen data source's id and title.
				paths.Add(DataSourceItem.Create(dataSource.Id, dataSource.Title, current));
			}

			// The count can only be known after going through the enumerable, so an empty set of
			// paths is rejected here rather than with the other argument checks.
			if (paths.Count == 0)
			{
				throw ExceptionHelper.Argument("itemPaths needs to contain at least one path");
			}
			// An empty list of data source elements is passed, so the model is built only from the
			// paths given.
			manager.CreateDefaultModel(destinationFolder, new List<DataSourceInformationElement>(), paths, settings, nameConflictStrategy);
		}
	}
}
