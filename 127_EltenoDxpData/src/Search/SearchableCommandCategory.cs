
namespace Elteno.Dxp.Data.Search
{
	/// <summary>
	/// Contains constants for all supported search categories.
	/// This must also be added to any searchable provider that provides a new category.
	/// </summary>
	internal static class SearchableCommandCategory
	{
		/// <summary>
		/// The command category used for search results representing actions
		/// </summary>
	    public static string Actions
	    {
	        get
	        {
				// All categories come from localized resources, so the text depends on the current
				// UI culture and should not be used as a stable key.
				return Properties.Resources.SearchableCommandCategoryActions;
	        }
	    }

		/// <summary>
		/// The command category used for search results representing goto page
		/// </summary>
		public static string Pages
		{
			get
			{
				return Properties.Resources.SearchableCommandCategoryPages;
			}
		}

		/// <summary>
		/// The command category used for search results representing files
		/// </summary>
		public static string Files
		{
			get
			{
				return Properties.Resources.SearchableCommandCategoryFiles;
			}
		}

		/// <summary>
		/// The command category used for search results representing values
		/// </summary>
		public static string Values
		{
			get
			{
				return Properties.Resources.SearchableCommandCategoryValues;
			}
		}

		/// <summary>
		/// The command category used for search results representing visualizations
		/// </summary>
		public static string Visualization
		{
			get
			{
				return Properties.Resources.SearchableCommandCategoryVisualizations;
			}
		}

		/// <summary>
		/// The command category used for search results representing tags
		/// </summary>
		public static string Tags
		{
			get
			{
				return Properties.Resources.SearchableCommandCategoryTags;
			}
		}

		/// <summary>
		/// The command category used for search results representing open library file
		/// </summary>
		public static string LibraryFile
		{
			get
			{
				return Properties.Resources.SearchableCommandCategoryOpenLibraryFile;
			}
		}

		/// <summary>
		/// The command category used for search results representing add visualization
		/// </summary>
		public static string AddVisualization
		{
			get
			{
				return Properties.Resources.SearchableCommandCategoryAddVisualization;
			}
		}

		/// <summary>
		/// The command category used for search results representing open information link
		/// </summary>
		public static string InformationLink
		{
			get
			{
				return Properties.Resources.SearchableCommandCategoryOpenInformationLink;
			}
		}

		/// <summary>
		/// The command category used for search results representing open data connection
		/// </summary>
		public static string DataConnection
		{
			get
			{
				return Properties.Resources.SearchableCommandCategoryOpenDataConnection;
			}
		}

		/// <summary>
		/// The command category used for search results representing open Elteno Binary Data
		/// </summary>
		public static string EltenoBinaryDataFormat
		{
			get
			{
				return Properties.Resources.SearchableCommandCategoryOpenDataFile;
			}
		}

		/// <summary>
		/// The command category used for search results representing open Connection Data Source
		/// </summary>
		public static string ConnectionDataSource
		{
			get
			{
				return Properties.Resources.SearchableCommandCategoryOpenConnectionDataSource;
			}
		}

		/// <summary>
		/// The command category used for search results representing open Data Function
		/// </summary>
		public static string DataFunction
		{
			get
			{
				return Properties.Resources.SearchableCommandCategoryOpenDataFunction;
			}
		}
	}
}
