/*
 * Lets the user build a list of e-mail addresses by searching the directory and moving hits from
 * an available list to a selected list. The constructor seeds the selected list from trimmed,
 * non-blank strings. Search results arrive as EmailAddress objects, but only their Email string is
 * copied into the selected list, so SelectedAddresses returns plain strings. Each handler that
 * changes a list or the search text ends in UpdateGui, which recomputes button states and the
 * result-count label from the current list contents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Text.RegularExpressions;
using Elteno.Dxp.Automation.Tasks.Tasks.Implementation;
using Elteno.Dxp.Automation.Tasks.Views.Properties;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Automation.Tasks.Views.Dialogs
{
	[DoNotUseOutsideAssembly]
	internal partial class SelectEmailAddressDialog : Form 
	{
		private readonly SendEmailControlPrefrences preferences;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Builds only the controls; preferences stays unset on this path.
		/// </summary>
		private SelectEmailAddressDialog() 
		{
			InitializeComponent();
		}

		/// <summary>
		/// Create a new select email address dialog.
		/// </summary>
		public SelectEmailAddressDialog(SendEmailControlPrefrences preferences, string[] selectedAddresses)
		{
			this.preferences = preferences;
			InitializeComponent();

			foreach (string selected in selectedAddresses)
			{
				if (!string.IsNullOrEmpty(selected) && !string.IsNullOrEmpty(selected.Trim()))
					selectedListBox.Items.Add(selected.Trim());
			}
		}

		/// <summary>
		/// The selected addresses.
		/// </summary>
		public string[] SelectedAddresses
		{
			// Items are only ever added as strings (here and in AddButtonOnClick), so the cast
			// holds; the order is the list box's sorted order.
			get { return selectedListBox.Items.Cast<String>().ToArray(); }
		}

		private bool IsSelected(string email)
		{
			return selectedListBox.Items.Cast<string>().Any(selected => string.Equals(email, selected, StringComparison.OrdinalIgnoreCase));
		}

		private void UpdateGui()
		{
			// Search is allowed only when something besides leading or trailing asterisks remains
			// and the text has no parentheses, e.g. "**" disables it while "sm*" enables it.
			searchButton.Enabled = (!string.IsNullOrEmpty(searchTextTextBox.Text.Trim('*')) && 
				!searchTextTextBox.Text.ContainsOrdinal("(") && 
				!searchTextTextBox.Text.ContainsOrdinal(")"));
 
			okButton.Enabled = (selectedListBox.Items.Count > 0);
			addButton.Enabled = (availableListBox.SelectedIndices.Count > 0);
			removeButton.Enabled = (selectedListBox.SelectedIndices.Count > 0);
			// The searcher asks for one hit more than the maximum, so overflow is visible: with a
			// maximum of 50 and 51 hits the label shows 50 followed by "+".
			searchResultCountLabel.Text = Localization.Format(Resources.SendEmailSearchResultCount, 
				Math.Min(availableListBox.Items.Count, preferences.SearchMaxResultCount), 
				(availableListBox.Items.Count > preferences.SearchMaxResultCount) ? "+" : string.Empty);
		}

		private void SelectEmailAddressDialogOnLoad(object sender, EventArgs e)
		{
			UpdateGui();
		}

		private void SearchButtonOnClick(object sender, EventArgs e)
		{
			Cursor = Cursors.WaitCursor;
			availableListBox.Items.Clear();

			// Whatever list comes back is shown even when the search reports failure; the error
			// dialog appears only after the label and cursor are restored.
			bool result = EmailAddress.TrySearchDirectory(searchTextTextBox.Text, preferences, out var addresses, out var exceptionMessage);
			foreach (EmailAddress address in addresses)
				availableListBox.Items.Add(address);

			UpdateGui();
			Cursor = Cursors.Default;
			if (!result && exceptionMessage != null)
				ErrorDialog.ShowDialog(Elteno.Dxp.Automation.Tasks.Properties.Resources.SendEmailTitle, Resources.SendEmailSearchForEmailAddressesFailed, exceptionMessage);
		}

		/// <summary>
		/// Also wired to double-click on the available list. Addresses already present, ignoring
		/// case, are skipped, so adding the same hit twice keeps one entry.
		/// </summary>
		private void AddButtonOnClick(object sender, EventArgs e)
		{
			foreach (EmailAddress address in availableListBox.SelectedItems)
			{
				if (!IsSelected(address.Email))
					selectedListBox.Items.Add(address.Email);
			}
			UpdateGui();
		}

		private void RemoveButtonOnClick(object sender, EventArgs e)
		{
			// SelectedItems is copied first because removing items changes that live collection
			// during the loop.
			foreach (string selection in new ArrayList(selectedListBox.SelectedItems))
				selectedListBox.Items.Remove(selection);
			UpdateGui();
		}

		private void OnUpdateGui(object sender, EventArgs e)
		{
			UpdateGui();
		}
	
		/// <summary>
		/// While the search box has focus, Enter runs the search instead of accepting the dialog;
		/// leaving the box restores OK as the accept button.
		/// </summary>
		private void SearchTextTextBoxOnEnter(object sender, EventArgs e)
		{
			AcceptButton = searchButton;
		}

		private void SearchTextTextBoxOnLeave(object sender, EventArgs e)
		{
			AcceptButton = okButton;
		}

		/// <summary>
		/// One directory hit; ToString gives the list box text "Name (Email)".
		/// </summary>
		private class EmailAddress
		{
			private EmailAddress(string name, string email)
			{
				Name = name;
				Email = email;
			}

			public string Email { get; }

			private string Name { get; }

			/// <summary>
			/// Fails with an ArgumentException when either field list is empty. Otherwise searches
			/// the current forest's global catalog when SearchAllDomains is set, or the default
			/// directory entry; exceptions while locating the forest or catalog are caught and
			/// returned with an empty list.
			/// </summary>
			public static bool TrySearchDirectory(string searchExpr, SendEmailControlPrefrences preferences, out List<EmailAddress> addresses, out Exception exception)
			{
				try
				{
					if (preferences.SearchDisplayNameFields.Length == 0 || preferences.SearchMailFields.Length == 0)
					{
						exception = new ArgumentException("Automation Services email preferences SearchDisplayNameFields or SearchMailFields is not set.");
						addresses = new List<EmailAddress>();
						return false;
					}

					exception = null;
					if (preferences.SearchAllDomains)
					{
						using Forest forest = Forest.GetCurrentForest();
						using GlobalCatalog globalCatalog = forest.FindGlobalCatalog();
						using DirectorySearcher searcher = globalCatalog.GetDirectorySearcher();
						return TrySearchWithSearcher(searcher, out addresses, out exception);
					}

					using var entry = new DirectoryEntry();
					using DirectorySearcher searcher2 = new DirectorySearcher(entry);
					return TrySearchWithSearcher(searcher2, out addresses, out exception);
				}
				catch (Exception ex)
				{
					exception = ex;
					addresses = new List<EmailAddress>();
					return false;
				}

				bool TrySearchWithSearcher(DirectorySearcher searcher, out List<EmailAddress> addressList, out Exception exceptionInner)
				{
					addressList = new List<EmailAddress>();
					try
					{
						// One over the maximum lets UpdateGui tell that the limit was exceeded.
						searcher.SizeLimit = preferences.SearchMaxResultCount + 1;
						searcher.CacheResults = false;
						searcher.PropertiesToLoad.AddRange(preferences.SearchDisplayNameFields);
						searcher.PropertiesToLoad.AddRange(preferences.SearchMailFields);
						// Backslashes, parentheses and NUL in the user text are escaped so they
						// cannot alter the filter structure; asterisks are left as-is and still
						// act as wildcards.
						searcher.Filter = Localization.Format(preferences.SearchExpression, EscapeLdapFilterValue(searchExpr));

						using (SearchResultCollection result = searcher.FindAll())
						{
							// The display name takes the first non-empty value from the listed
							// fields; the mail takes the first value that passes IsEmail, else an
							// empty string.
							foreach (SearchResult searchResult in result)
								addressList.Add(new EmailAddress(GetProperty(searchResult, preferences.SearchDisplayNameFields, (string s) => true), GetProperty(searchResult, preferences.SearchMailFields, IsEmail)));
						}

						addressList.Sort((adr1, adr2) => string.Compare(adr1?.Name, adr2?.Name, StringComparison.OrdinalIgnoreCase));
						exceptionInner = null;
						return true;
					}
					catch (Exception ex)
					{
						exceptionInner = ex;
						return false;
					}
				}
			}

			public override string ToString()
			{
				return Localization.Format("{0} ({1})", Name, Email);
			}

			/// <summary>
			/// Tries fields in the given order and returns the first field's first value that
			/// passes isOk; further values of the same field are not examined.
			/// </summary>
			private static string GetProperty(SearchResult entry, string[] names, IsOk isOk)
			{
				foreach (string name in names)
				{
					ResultPropertyValueCollection values = entry.Properties[name];
					if (values.Count > 0 && isOk(values[0].ToString()))
						return values[0].ToString();
				}
				return string.Empty;
			}

			private static bool IsEmail(string mail)
			{
				if (string.IsNullOrEmpty(mail))
					return false;

				Regex regex = new Regex(@"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*");
				return regex.IsMatch(mail);
			}

			/// <summary>
			/// Maps \ to \5c, ( to \28, ) to \29 and NUL to \00, e.g. "a(b" becomes "a\28b"; null
			/// or empty input is returned unchanged.
			/// </summary>
			private static string EscapeLdapFilterValue(string value)
			{
				if (string.IsNullOrEmpty(value))
					return value;

				StringBuilder builder = new StringBuilder(value.Length);
				foreach (char ch in value)
				{
					switch (ch)
					{
						case '\\': builder.Append(@"\5c"); break;
						case '(': builder.Append(@"\28"); break;
						case ')': builder.Append(@"\29"); break;
						case '\0': builder.Append(@"\00"); break;
						default: builder.Append(ch); break;
					}
				}
				return builder.ToString();
			}

			private delegate bool IsOk(string text);
		}
	}
}
