/*
 * Lets the user choose where a cached model element is saved and under what name and description,
 * then saves it there. The tree shows folders and elements of the element's own type. The
 * constructor picks a starting folder and expands the tree to it: the element's parent when the
 * element is new and has one, otherwise the last folder recorded in SavePreferences if the tree
 * can find it, then the parent, then the cache root. Validation messages from the name box and
 * from the tree selection go into one dictionary, and Save is enabled only while that dictionary
 * is empty. SaveButtonClick works out the target folder and any element to replace, then saves in
 * place, overwrites after confirmation, or adds the element to the folder, and finally records
 * that folder as the last one used.
 */
using Elteno.Dxp.Application.Extension;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Framework.Utilities;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	/// <summary>
	/// Dialog for choosing save location for an information model element
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class SaveElementDialog : Form
	{
		/// <summary>
		/// Wraps the element so that ItemChanged reaches this dialog; ElementToSave reads its
		/// current Value, and ElementToSaveItemChanged closes the dialog once that Value is null.
		/// </summary>
		private readonly CachedItemReference<CachedModelElement> elementToSave;
		/// <summary>
		/// Set only for save faults other than a name conflict or an authorization fault, which
		/// also close the dialog with Abort; callers read it through SaveException.
		/// </summary>
		private InformationModelException _saveException = null;
		/// <summary>
		/// Current validation message for each control; Save is enabled only while no control has
		/// an entry.
		/// </summary>
		private readonly Dictionary<Control, string> errors;
		/// <summary>
		/// The element that ends up holding the saved data: the element itself, the element it
		/// overwrote, or the element SaveTo added.
		/// </summary>
		private CachedModelElement resultingElement;
		private readonly DesignerForm _controller;
		private IContainer components;
		private InfoTreeControl infoTree;
		private Button helpButton;
		private Button saveButton;
		private Button cancelButton;
		private TextBox nameTextBox;
		private TextBox descriptionTextBox;
		private DxpHelpProvider helpProvider;

		/// <summary>
		/// Runs first through this() so that the controls exist before the public constructor uses
		/// infoTree and the text boxes.
		/// </summary>
		private SaveElementDialog()
		{
			InitializeComponent();

			errors = new Dictionary<Control, string>();
			resultingElement = null;
		}

		/// <summary>
		/// Constuctor
		/// </summary>
		public SaveElementDialog(CachedModelElement elementToSave, DesignerForm controller) : this()
		{
			_controller = controller;
			this.FormClosing += SaveElementDialogFormClosing;

			this.elementToSave = new CachedItemReference<CachedModelElement>(elementToSave);
			this.elementToSave.ItemChanged += ElementToSaveItemChanged;
			// Restricts the tree to folders and to elements of the saved element's type, the only
			// kinds SaveButtonClick handles.
			var view = new SearchView(controller.Cache, new[] {ElementType.Folder, elementToSave.ElementType});
			infoTree.Initiate(controller, view, true);
			infoTree.ShowInfoTreeBorder = true;
			CachedFolderElement selectFolder = null;
			// A new element that already has a parent starts in that parent, and preferences are
			// not consulted.
			if (elementToSave.IsNew && elementToSave.Parent != null)
			{
				selectFolder = (CachedFolderElement)elementToSave.Parent;
			}
			else
			{
                SavePreferences savePreference = controller.Manager.GetService<PreferenceManager>().GetPreference<SavePreferences>();
				// Guid.Empty means no folder has been recorded yet.
				if (savePreference.LastSavedToFolderId != Guid.Empty)
				{
					var folders = controller.Cache.GetCachedElements(new[] { savePreference.LastSavedToFolderId });
					// The recorded folder is used only when the cache returns exactly one element
					// for the id and the tree can locate it; otherwise selectFolder stays null and
					// the parent is tried next.
					if (folders.Count == 1)
                        selectFolder = infoTree.FindItem((CachedFolderElement) folders[0]) ? (CachedFolderElement)folders[0] : null;
				}
				if (selectFolder == null)
				{
					selectFolder = (CachedFolderElement)elementToSave.Parent;
				}
			}
            if (selectFolder == null)
			{
				selectFolder = controller.Cache.Root;
			}

			infoTree.ExpandTo(selectFolder);
			// Runs once by hand so that the Save button and the tree error reflect the starting
			// selection before any selection event is raised.
			UpdateFromSelectedNodeChanges();

			infoTree.SelectedNodesChanged += InfoTreeSelectedNodeChanged;
			// TextChanged is already wired in InitializeComponent, so assigning the initial name
			// also validates it.
			nameTextBox.Text = elementToSave.Name;
			nameTextBox.TextChanged += NameTextBoxTextChanged;
			descriptionTextBox.Text = elementToSave.Description;
		}

		void ElementToSaveItemChanged(object sender, CachedItemChangedEventArgs e)
		{
			// A null Value means the wrapped element no longer exists, so the user is told and the
			// dialog closes with Abort.
			if (ElementToSave == null)
			{
				MessageBoxUtilities.ShowLocalizedInformation(this, Elteno.Dxp.Forms.Properties.Resources.SaveElementRemoved);
				this.DialogResult = DialogResult.Abort;
				Close();
			}
		}

        private CachedModelElement ElementToSave
		{
			get { return elementToSave.Value; }
		}

		private void NameTextBoxTextChanged(object sender, EventArgs e)
		{
			// Checks in order: an empty name, then an illegal character, which the message names,
			// then clears the error. With a valid name and a non-folder selection, the tree is
			// expanded to that element's parent.
			if (string.IsNullOrEmpty(nameTextBox.Text))
			{
				SetError(nameTextBox, Elteno.Dxp.Forms.Properties.Resources.ToolTipNameMustBeSpecified);
			}
			else
			{
				char illegal;
				if (!CachedModelElement.ValidateName(nameTextBox.Text, out illegal))
				{
					SetError(nameTextBox, Elteno.Dxp.Internal.Utilities.Localization.Format(Elteno.Dxp.Forms.Properties.Resources.ToolTipIllegalCharacterInName, illegal));
				}
				else
				{
					SetError(nameTextBox, string.Empty);
					if (SelectedNode != null && SelectedNode.ElementType != ElementType.Folder)
					{
						infoTree.ExpandTo(SelectedNode.Parent);
					}
				}
			}
		}

		private void SetError(Control control, string error)
		{
			// A null or empty message removes the entry. For example, with a name error and a tree
			// error the count is 2; clearing the name error leaves 1, so Save stays disabled.
			if (string.IsNullOrEmpty(error))
			{
				errors.Remove(control);
			}
			else
			{
				errors[control] = error;
			}

			saveButton.Enabled = (errors.Count == 0);
		}

		private CachedModelElement SelectedNode
		{
			// The first selected node that is a model element, or null when there is none.
			get { return infoTree.SelectedNodes.OfType<CachedModelElement>().FirstOrDefault(); }
		}

		private void UpdateFromSelectedNodeChanges()
		{
			// With no selection, the tree error is set. A folder that rejects the element as a
			// child keeps its error and returns early. An element of the same type copies its name
			// and description into the boxes, so saving overwrites it under that name. In every
			// other case the tree error is cleared.
			if (SelectedNode == null)
			{
				SetError(infoTree, Elteno.Dxp.Forms.Properties.Resources.ToolTipLocationMustBeSpecified);
			}
			else
			{
				var selectedNode = SelectedNode;
				if (selectedNode != null)
				{
					if (selectedNode.ElementType == ElementType.Folder)
					{
						if (!selectedNode.IsApplicableParent(new CachedItem[] { ElementToSave }))
						{
							SetError(infoTree, "This is not a good parent folder");
							return;
						}
					}
					else if (selectedNode.ElementType == ElementToSave.ElementType)
					{
						// Changing the name text raises NameTextBoxTextChanged, which revalidates
						// the name.
						nameTextBox.Text = selectedNode.Name;
						descriptionTextBox.Text = selectedNode.Description;
					}
				}
				else
				{
					SetError(infoTree, "You can't overwrite a readonly item.");
				}
				SetError(infoTree, string.Empty);
			}
		}

		private void InfoTreeSelectedNodeChanged(object sender, EventArgs e)
		{
			UpdateFromSelectedNodeChanges();
		}

		private void SaveButtonClick(object sender, EventArgs e)
		{
			CachedFolderElement targetFolder;
			CachedModelElement existingElement = null;
			// The trimmed name is used both for matching and for saving, while the text box keeps
			// any surrounding spaces.
			string elementName =  nameTextBox.Text.Trim();
			// When a folder is selected it becomes the target and is searched for a child with the
			// same name and type. When an element is selected, that element is the one to replace
			// and its parent is the target.
			if (SelectedNode.ElementType == ElementType.Folder)
			{
				targetFolder = (CachedFolderElement)SelectedNode;
				foreach (CachedModelElement item in targetFolder.Children)
				{
					if (elementName.Equals(item.Name) && ElementToSave.ElementType == item.ElementType)
					{
						existingElement = item;
						break;
					}
				}
                
            }
            else
			{
				targetFolder = (CachedFolderElement)SelectedNode.Parent;
				existingElement = SelectedNode;
			}

			if (existingElement != null)
			{
                
                // Choosing the element itself renames it and saves it in place without asking.
                if (existingElement.Equals(ElementToSave))
				{
					ElementToSave.SetName(elementName);
                    ElementToSave.Description = descriptionTextBox.Text;
					try
					{
						ElementToSave.Save(false);
					}
					catch (InformationModelException ex)
					{
						SaveExceptionHandling(ex, targetFolder);
						return;
					}
					resultingElement = existingElement;
				}
				else if (MessageBoxUtilities.ShowLocalizedQuestionYesNo(this, Elteno.Dxp.Forms.Properties.Resources.ReplaceQuestion, existingElement.Path) == DialogResult.Yes)
				{
					ElementToSave.SetName(elementName);
                    ElementToSave.Description = descriptionTextBox.Text;
					if (_controller.TryGetPanel(existingElement, out var panel))
					{
						panel.Close();
					}
					try
					{
						ElementToSave.SaveAs(existingElement);
					}
					catch (InformationModelException ex)
					{
						SaveExceptionHandling(ex, targetFolder);
						return;
					}
					resultingElement = existingElement;
				}
				else
				{
					// The Save button's DialogResult is OK, and WinForms assigns it to the form
					// before this handler runs. Resetting it to None keeps the dialog open so the
					// user can choose again.
					DialogResult = DialogResult.None;
					return;
				}
			}
			else
			{
				ElementToSave.SetName(elementName);
                ElementToSave.Description = descriptionTextBox.Text;
				CachedModelElement addedElement;
				try
				{
					// SaveTo returns the newly added element, which becomes the result.
					ElementToSave.SaveTo(targetFolder, out addedElement);
				}
				catch (InformationModelException ex)
				{
					SaveExceptionHandling(ex, targetFolder);
					return;
				}
				resultingElement = addedElement;
			}

			{
                // Recorded only after a successful save, so the next dialog opens at this folder.
                SavePreferences prefs = _controller.Manager.GetService<PreferenceManager>().GetPreference<SavePreferences>();
				prefs.LastSavedToFolderId = targetFolder.Id;
				prefs.Save();
			}

			DialogResult = DialogResult.OK;
			Close();
		}

        private void SaveExceptionHandling(InformationModelException ex, CachedFolderElement targetFolder)
        {
            // Name conflicts and authorization faults are reported with the element or folder name
            // and keep the dialog open with DialogResult None. Any other fault is stored in
            // SaveException, and the dialog closes with Abort.
            if (ex.FaultCode == InformationModelExceptionFaultCode.ConflictingName)
            {
                StringBuilder message = new StringBuilder(Elteno.Dxp.Internal.Utilities.Localization.Format(Dxp.Forms.Properties.Resources.IsSaveFailure, ElementToSave.Name));
                message.AppendLine();
                message.AppendLine();
                message.AppendLine(Elteno.Dxp.Internal.Utilities.Localization.Format(Dxp.Forms.Properties.Resources.IsExConflictingNameError, ElementToSave.Name));
                MessageBoxUtilities.ShowLocalizedError(this, message.ToString());
                this.DialogResult = DialogResult.None;
                return;
            }
            if (ex.FaultCode == InformationModelExceptionFaultCode.Unauthorized)
            {
                StringBuilder message = new StringBuilder(Elteno.Dxp.Internal.Utilities.Localization.Format(Dxp.Forms.Properties.Resources.IsSaveFailure, ElementToSave.Name));
                message.AppendLine();
                message.AppendLine();
                message.AppendLine(Elteno.Dxp.Internal.Utilities.Localization.Format(Dxp.Forms.Properties.Resources.IsExUnauthorizedErrorNode, targetFolder.Name, ResourceMapperService.GetDisplayName(ElementType.Folder, true)));
                MessageBoxUtilities.ShowLocalizedError(this, message.ToString());
                this.DialogResult = DialogResult.None;
                return;
            }
            _saveException = ex;
            this.DialogResult = DialogResult.Abort;
            Close();
        }

		private void HelpButtonClick(object sender, EventArgs e)
		{
			// Opens help using the keyword and navigator that InitializeComponent loaded from
			// resources.
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		/// <summary>
		/// Element that was saved after the user has completed the dialog. Null if operation is canceled.
		/// </summary>
		public CachedModelElement ResultingElement
		{
			get { return resultingElement; }
		}

        /// <summary>
		/// Exception that made the save fail and closed the dialog. Null if no such failure occurred.
        /// </summary>
        public InformationModelException SaveException
        {
            get { return _saveException; }
        }

        private void SaveElementDialogFormClosing(object sender, FormClosingEventArgs e)
		{
			_controller.SelectedNodesChanged -= InfoTreeSelectedNodeChanged;
		}

		protected override void Dispose(bool disposing)
		{
			// Also disposes the element reference created in the public constructor.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			if (disposing && elementToSave != null)
			{
				elementToSave.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			Label label1;
			ComponentResourceManager resources = new ComponentResourceManager(typeof(SaveElementDialog));
			this.helpButton = new Button();
			this.saveButton = new Button();
			this.cancelButton = new Button();
			this.nameTextBox = new TextBox();
			this.descriptionTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
			this.helpProvider = new DxpHelpProvider();
			this.infoTree = new InfoTreeControl();
			label1 = new Label();
			Label label2 = new Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(label2, "label2");
			label2.Name = "label2";
			// 
			// helpButton
			// 
			resources.ApplyResources(this.helpButton, "helpButton");
			this.helpButton.Name = "helpButton";
			this.helpButton.UseVisualStyleBackColor = true;
			this.helpButton.Click += new EventHandler(this.HelpButtonClick);
			// 
			// saveButton
			// 
			resources.ApplyResources(this.saveButton, "saveButton");
			this.saveButton.DialogResult = DialogResult.OK;
			this.saveButton.Name = "saveButton";
			this.saveButton.UseVisualStyleBackColor = true;
			this.saveButton.Click += new EventHandler(this.SaveButtonClick);
			// 
			// cancelButton
			// 
			resources.ApplyResources(this.cancelButton, "cancelButton");
			this.cancelButton.DialogResult = DialogResult.Cancel;
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.UseVisualStyleBackColor = true;
			// 
			// nameTextBox
			// 
			resources.ApplyResources(this.nameTextBox, "nameTextBox");
			this.nameTextBox.Name = "nameTextBox";
			this.nameTextBox.TextChanged += new EventHandler(this.NameTextBoxTextChanged);
			// 
			// descriptionTextBox
			// 
			this.descriptionTextBox.AcceptsReturn = true;
			resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
			this.descriptionTextBox.Name = "descriptionTextBox";
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// infoTree
			// 
			resources.ApplyResources(this.infoTree, "infoTree");
			this.infoTree.Name = "infoTree";
			this.infoTree.IsInSaveDialog = true;
			this.infoTree.SelectedNodesChanged += new EventHandler(this.InfoTreeSelectedNodeChanged);
			// 
			// SaveElementDialog
			// 
			this.AcceptButton = this.saveButton;
			this.CancelButton = this.cancelButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(label1);
			this.Controls.Add(label2);
			this.Controls.Add(this.nameTextBox);
			this.Controls.Add(this.descriptionTextBox);
			this.Controls.Add(this.infoTree);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.saveButton);
			this.Controls.Add(this.helpButton);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SaveElementDialog";
			this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
