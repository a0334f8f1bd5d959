using System;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Application;
using Elteno.Dxp.Automation.Framework;
using Elteno.Dxp.Automation.Tasks.Tasks;
using Elteno.Dxp.Automation.Tasks.Views.Properties;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Dialogs;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Automation.Tasks.Views
{
	/// <summary>
	/// Common utility functions used in UI classes.
	/// </summary>
	[DoNotUseOutsideAssembly]
    static class CommonView
	{
		/// <summary>
		/// The characters used to separate items in a string list, according to the current culture.
		/// </summary>
		internal static string ListSeparator
		{
			get { return System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator; }
		}

		/// <summary>
		/// A name for the <see cref="ListSeparator"/>, to be used in message texts.
		/// </summary>
		internal static string ListSeparatorDisplayName
		{
			get
			{
				var separator = ListSeparator;

				// Only the semicolon and the comma have localized names; any other separator is
				// shown quoted, so "|" becomes "\"|\"".
				switch (separator)
				{
					case ";":
						return Resources.SemicolonName;
					case ",":
						return Resources.CommaName;
				}

				return Localization.FormatInvariant("\"{0}\"", separator);
			}
		}

		/// <summary>
		/// Gets value indicating if the application is connected to the system and the current analysis is saved in the
		/// library, or if the application is not connected and the analysis is saved locally. Otherwise returns false.
		/// </summary>
		public static bool IsOnline(AnalysisApplication application)
		{
			var connectivityService = application.GetService<ConnectivityService>();
			return connectivityService != null && connectivityService.IsOnline;
		}

		/// <summary>
		/// Converts any line breaks to operating system version line breaks.
		/// </summary>
		public static string NormalizeLineBreaks(string s)
		{
			// The order matters: "\r\n" is collapsed first so it does not turn into two breaks,
			// then lone "\r" is collapsed, and only then is every "\n" expanded. For example,
			// "a\r\nb\rc" ends up with exactly two Environment.NewLine breaks.
			var b = new StringBuilder(s);
			b.Replace("\r\n", "\n");
			b.Replace("\r", "\n");
			b.Replace("\n", Environment.NewLine);
			return b.ToString();
		}

		/// <summary>
		/// Opens a Library Browser dialog where the user can select a library item.
		/// </summary>
		/// <param name="owner"> The owner of the Library Browser dialog. </param>
		/// <param name="libraryItemType"> The type of library items to be shown. </param>
		/// <param name="preselectedItem">Item to be preselected</param>
		/// <param name="application">The current application.</param>
		/// <returns> The selected library item; null if the user clicked Cancel. </returns>
        internal static LibraryItem BrowseForLibraryItem(System.Windows.Forms.IWin32Window owner, LibraryItemType libraryItemType,
                                                         LibraryItem preselectedItem,
		                                                 AnalysisApplication application)
		{
			var dialog = new LibraryBrowserDialog();
			dialog.SetItemTypeFilter(libraryItemType);
			if (preselectedItem != null)
				dialog.SelectedItem = preselectedItem;
			LibraryItem selectedItem = null;
			if (dialog.ShowDialog(owner) == System.Windows.Forms.DialogResult.OK)
			{
				selectedItem = dialog.SelectedItem;
				// An item with no Path is fetched again by id so that callers always get an item
				// with its path filled in.
				if (selectedItem.Path == null)
					selectedItem = Common.GetLibraryItemFromId(application, selectedItem.Id, libraryItemType);
			}

			return selectedItem;
		}

		/// <summary>
		/// Convert a collection of the specified data type into a list of strings.
		/// </summary>
		/// <param name="dataType">The data type of the values.</param>
		/// <param name="values">The values to convert.</param>
		/// <returns>The formatted values.</returns>
		internal static List<string> ConvertValueArrayToStringList(ExternalDataType dataType, List<object> values)
		{
			var eltenoDataType = DataTypes.ToDataType(dataType);
			IDataFormatter formatter = eltenoDataType.Formatter;
			// A value that the type's formatter rejects falls back to ToString, so one bad value
			// does not fail the whole list.
			return values.ConvertAll(o => {
			                         	try
			                         	{
											return formatter.Format(o);
			                         	}
			                         	catch (Exception)
			                         	{
											return o.ToString();
			                         	}
			                         	});
		}

		/// <summary>
		/// Gets the path and filename to the library item where the current document is saved in the library.
		/// If the document is not opened from the library, null is returned.
		/// </summary>
		internal static string GetOpenDocumentLibraryPath(AnalysisApplication application)
		{
			string result = null;
			// Null means the document was not saved from the library, or it has no metadata.
			if(application.DocumentMetadata != null)
			{
				var libraryItem = application.DocumentMetadata.LibraryItemUsedBySave;
				if (libraryItem != null)
					result = libraryItem.Path;
			}
			return result;
		}

		/// <summary>
		/// Performs the supplied action while changing the cursor to a wait-cursor. Exceptions that are thrown while 
		/// calling the action are caught and displayed to the user in an error dialog.
		/// </summary>
		/// <remarks>
		/// If the action will throw functional exceptions, e.g. ConnectionNotAvailableException, those exceptions
		/// should be handled in an internal try-catch clause.
		/// </remarks>
		/// <returns>True if no unexpected exception occurred.</returns>
		internal static bool PerformLengthyTask(Action worker)
		{
			bool success = true;
			var oldCursor = System.Windows.Forms.Cursor.Current;
			System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
			try
			{
				worker();
			}
			catch (Exception e)
			{
				// The cursor is restored before the error dialog so that the dialog is not shown
				// under a wait cursor; finally then sets it again on every path.
				System.Windows.Forms.Cursor.Current = oldCursor;
				Elteno.Dxp.Forms.Framework.ErrorDialog.ShowDialog("PerformLengthyTask", e.Message, e);
				success = false;
			}
			finally
			{
				System.Windows.Forms.Cursor.Current = oldCursor;
			}
			return success;
		}
	}
}
