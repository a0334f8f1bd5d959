using System.Collections.Generic;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using InformationModelManager = Elteno.Dxp.Data.InformationModel.InternalInformationModelManager;

namespace Elteno.Dxp.Forms.Application.Library.LibraryOpenSave
{
	/// <summary>
	/// The prompt for opening an item from the library: what the <see cref="LibraryOpenDialog"/>
	/// lists and searches first, and, once it closes, the entry chosen and the help topic it showed.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class LibraryOpenDialogPromptModel
	{
		public LibraryOpenDialogPromptModel(IList<InternalLibraryItemType> visibleFileTypes, SearchParameters initialSearch, InternalLibraryManager libraryManager, InformationModelManager informationModelManager, PreferenceManager preferenceManager)
		{
			VisibleFileTypes = visibleFileTypes;
			InitialSearch = initialSearch;
			LibraryManager = libraryManager;
			InformationModelManager = informationModelManager;
			PreferenceManager = preferenceManager;
		}

		/// <summary>The item types the dialog lists.</summary>
		public IList<InternalLibraryItemType> VisibleFileTypes { get; }

		/// <summary>The search run when the dialog opens, or null.</summary>
		public SearchParameters InitialSearch { get; }

		public InternalLibraryManager LibraryManager { get; }

		public InformationModelManager InformationModelManager { get; }

		public PreferenceManager PreferenceManager { get; }

		/// <summary>The entry the user chose; null until the dialog sets it.</summary>
		public LibraryEntry NotLoadedDocumentEntry { get; set; }

		/// <summary>The help namespace of the dialog, set when the dialog is made.</summary>
		public string HelpNamespace { get; set; }

		/// <summary>The help keyword of the dialog, set when the dialog is made.</summary>
		public string HelpKeyword { get; set; }
	}
}
