using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Forms.Application.Administration
{
	/// <summary>
	/// A dialog containing a list of the group members.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
	internal class ViewGroupMembersDialog : Form
	{
		/// <summary>
		/// Creates an instance of the dialog.
		/// </summary>
		public ViewGroupMembersDialog()
		{
			InitializeComponent();
			// Set after InitializeComponent, because the list view exists only from then on.
			principalListView.HeaderText = Properties.Resources.AdminListViewNameHeader;
		}

		/// <summary>
		/// Creates an instance of the dialog with content.
		/// </summary>
		/// <param name="group">The group to show members of.</param>
		public ViewGroupMembersDialog(Group group)
			: this()
		{
			// group must not be null. It is dereferenced for the title and then loaded into the
			// list.
			Text = Localization.Format(Properties.Resources.ViewGroupMembersDialogTitle, group.UserAndDisplayName);
			principalListView.Load(group);
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ViewGroupMembersDialog));
			closeButton = new System.Windows.Forms.Button();
			principalListView = new PrincipalListView();
			this.SuspendLayout();
			// 
			// closeButton
			// 
			resources.ApplyResources(closeButton, "closeButton");
			closeButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			closeButton.Name = "closeButton";
			closeButton.UseVisualStyleBackColor = true;
			// 
			// principalListView
			// 
			principalListView.AdministrationHandler = null;
			resources.ApplyResources(principalListView, "principalListView");
			principalListView.FullRowSelect = true;
			principalListView.HideSelection = false;
			principalListView.Name = "principalListView";
			principalListView.UseCompatibleStateImageBehavior = false;
			principalListView.UseContextMenu = false;
			principalListView.View = System.Windows.Forms.View.Details;
			// 
			// ViewGroupMembersDialog
			// 
			AcceptButton = closeButton;
			resources.ApplyResources(this, "$this");
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			CancelButton = closeButton;
			Controls.Add(principalListView);
			Controls.Add(closeButton);
			MaximizeBox = false;
			MinimizeBox = false;
			Name = "ViewGroupMembersDialog";
			ShowIcon = false;
			ShowInTaskbar = false;
			SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.ResumeLayout(false);
		}

		#endregion

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Button closeButton;
		/// <summary>
		/// The designer gives this list no administration handler and no context menu, so it only
		/// displays members.
		/// </summary>
		private PrincipalListView principalListView;
	}
}
