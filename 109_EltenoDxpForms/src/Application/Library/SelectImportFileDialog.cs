using System;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services.ZalviniaSoapServices;

namespace Elteno.Dxp.Forms.Application.Library
{
	/// <summary>
	/// Picks a library export file in the server's import and export area: folders open on double
	/// click, and OK takes the selected file. Written from its callers, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SelectImportFileDialog : TemplateDialog
	{
		private const string ParentFolderItem = "..";

		private readonly InternalLibraryManager libraryManager;
		private readonly ListBox itemsListBox;
		private string currentPath = string.Empty;

		/// <param name="libraryManager">Lists the server's import and export area.</param>
		public SelectImportFileDialog(InternalLibraryManager libraryManager)
		{
			Robustness.ValidateArgumentNotNull("libraryManager", libraryManager);
			this.libraryManager = libraryManager;

			ClientSize = new Size(400, 320);
			itemsListBox = new ListBox
			{
				Location = new Point(12, 12),
				Size = new Size(ClientSize.Width - 24, ClientSize.Height - 64),
				Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right
			};
			itemsListBox.DoubleClick += ItemsListBoxDoubleClick;
			itemsListBox.SelectedIndexChanged += (sender, args) => okButton.Enabled = SelectedFile != null;
			Controls.Add(itemsListBox);
			okButton.Click += OkButtonClick;
			ShowDirectory(currentPath);
		}

		/// <summary>
		/// The path of the file picked, relative to the server's import and export area.
		/// </summary>
		public string SelectedPath { get; private set; }

		private string SelectedFile => itemsListBox.SelectedItem as string;

		private void ShowDirectory(string path)
		{
			ListDirectoryResponse listing = null;
			LibraryUtilities.ExecuteLibraryOperation(() => listing = libraryManager.ListServerDirectory(path));
			if (listing == null)
			{
				return;
			}

			currentPath = path;
			Text = string.IsNullOrEmpty(path) ? "/" : path;
			itemsListBox.Items.Clear();
			if (!string.IsNullOrEmpty(path))
			{
				itemsListBox.Items.Add(new DirectoryItem(ParentFolderItem));
			}
			foreach (string directory in listing.directories ?? Array.Empty<string>())
			{
				itemsListBox.Items.Add(new DirectoryItem(directory));
			}
			foreach (string file in listing.files ?? Array.Empty<string>())
			{
				itemsListBox.Items.Add(file);
			}
			okButton.Enabled = false;
		}

		private void ItemsListBoxDoubleClick(object sender, EventArgs e)
		{
			var directory = itemsListBox.SelectedItem as DirectoryItem;
			if (directory == null)
			{
				return;
			}

			if (directory.Name == ParentFolderItem)
			{
				int separator = currentPath.LastIndexOf('/');
				ShowDirectory(separator < 0 ? string.Empty : currentPath.Substring(0, separator));
			}
			else
			{
				ShowDirectory(Combine(currentPath, directory.Name));
			}
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			SelectedPath = Combine(currentPath, SelectedFile);
		}

		private static string Combine(string path, string name)
		{
			return string.IsNullOrEmpty(path) ? name : path + "/" + name;
		}

		/// <summary>
		/// A folder in the list, shown with a trailing slash.
		/// </summary>
		private sealed class DirectoryItem
		{
			public DirectoryItem(string name)
			{
				Name = name;
			}

			public string Name { get; }

			public override string ToString() => Name + "/";
		}
	}
}
