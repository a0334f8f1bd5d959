/*
 * Runs a modal wizard dialog whose pages are the WizardPageBase controls inside PagePanel, shown
 * one at a time by index. Shown hides every page and opens the first with DataForFirstPage. Next
 * and Back ask the current page to validate, then pass a WizardPageDataDictionary forward or
 * return to the previous page, and a false Continue entry keeps the wizard where it is. Pages
 * report button states through the ButtonEnable handler, and Finish stores the last page's data in
 * Result. Subclasses react through Canceled, Finished and UseOnDemandButtonClicked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Framework
{
    internal class WizardBase : System.Windows.Forms.Form
    {
		/// <summary>
		/// Set only by a successful Finish, with the Continue key removed, so it holds just the
		/// page data.
		/// </summary>
		protected WizardPageDataDictionary Result;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel ButtonPanel;
		private System.Windows.Forms.Button buttonHelp;
		private System.Windows.Forms.Button buttonBack;
		private System.Windows.Forms.Button buttonNext;
		private System.Windows.Forms.Button buttonFinish;
		private System.Windows.Forms.Button buttonCancel;
		private System.Windows.Forms.Panel pagePanel;
		protected System.Windows.Forms.Panel extraPanel;
		protected DxpHelpProvider helpProvider;
		protected System.Windows.Forms.Panel mainPanel;
		private System.Windows.Forms.Button buttonUseOnDemand;

		/// <summary>
		/// -1 means no page is shown yet; ShowNextPage uses it to choose DataForFirstPage.
		/// </summary>
		private int currentPage = -1;
		private bool autoEnableAcceptButton = true;
		/// <summary>
		/// Set by the Cancel button so FormClosing does not call Canceled a second time for the
		/// same close.
		/// </summary>
		private bool cancelHandled;

		/// <summary>
		/// Initializes a new instance of <see cref="WizardBase"/>.
		/// </summary>
		public WizardBase()
		{
			InitializeComponent();

		}

		private void buttonHelp_Click(object sender, System.EventArgs e)
		{
			// The keyword comes from the page on screen, since each page change copies that page's
			// HelpKeyword onto the form.
			Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
		}

		private void buttonNext_Click(object sender, System.EventArgs e)
		{
			// First validate this page
			if (!((WizardPageBase)PagePanel.Controls[currentPage]).ValidatePage(WizardValidationButton.Next))
			{
				// A false from ValidatePage leaves the current page and the buttons as they are.
				return;
			}

			ShowNextPage();
		}

		private void buttonBack_Click(object sender, System.EventArgs e)
		{
			if (!((WizardPageBase)PagePanel.Controls[currentPage]).ValidatePage(WizardValidationButton.Back))
			{
				return;
			}
			ShowPreviousPage();
		}

        private void buttonUseOnDemand_Click(object sender, EventArgs e)
        {
            // Setting DialogResult closes the modal form only after this handler returns, so the
            // hook still runs while the form is open.
            DialogResult = DialogResult.OK;
            UseOnDemandButtonClicked();
        }

        private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			// Marks this close as handled so FormClosing skips its own Canceled call; since this
			// is the form's CancelButton, Escape also comes through here.
			cancelHandled = true;
			Canceled();
		}

		private void buttonFinish_Click(object sender, System.EventArgs e)
		{
			// First validate this page
			if (!((WizardPageBase)PagePanel.Controls[currentPage]).ValidatePage(WizardValidationButton.Finish))
			{
				return;
			}
			WizardPageDataDictionary dic = ((WizardPageBase)PagePanel.Controls[currentPage]).Finish();
			// When the page's Finish sets Continue to false the dialog stays open, yet Finished is
			// still called below.
			if ((bool)dic["Continue"])
			{
				dic.Remove("Continue");
				Result = dic;
				DialogResult = DialogResult.OK;
			}
            Finished();
		}

		private void WizardBase_Shown(object sender, System.EventArgs e)
		{
			// With no pages nothing is shown and currentPage stays -1.
			if (PagePanel.Controls.Count > 0)
			{
				// Make shure that all pages are hidden
				foreach (Object o in PagePanel.Controls)
				{
				  ((WizardPageBase)o).Hide();
				}
				ShowNextPage();
			}
		}

		/// <summary>
		/// Tell the base wizard class if you want a button enabled or disabled.
		/// </summary>
		/// <remarks>
		/// Will throw an exception if e - or e.Button are null.
		/// </remarks>
		/// <param name="sender">ignored.</param>
		/// <param name="e">contains the button you want to affect and whether to enable or disable it.</param>
		protected void ButtonEnable(Object sender, ButtonEnableEventArgs e)
		{
            Robustness.ValidateArgumentNotNull("e", e);
            Robustness.ValidateArgumentNotNull("e.Button", e.Button);

			switch (e.Button)
			{
				case WizardButton.Back:
					buttonBack.Enabled = e.Enabled;
					break;
				case WizardButton.Cancel:
					buttonCancel.Enabled = e.Enabled;
					break;
				case WizardButton.Finish:
					buttonFinish.Enabled = e.Enabled;
                    // Enabling Finish makes Enter press it; disabling it does not move
                    // AcceptButton back to Next.
                    if (e.Enabled && AutoEnableAcceptButton)
                    {
                        AcceptButton = buttonFinish;
                    }
					break;
				case WizardButton.Help:
					buttonHelp.Enabled = e.Enabled;
					// Keeps the help provider's show-help flag for the form in step with the Help
					// button.
					helpProvider.SetShowHelp(this, e.Enabled);
					break;
				case WizardButton.Next:
					buttonNext.Enabled = e.Enabled;
					if (e.Enabled && AutoEnableAcceptButton)
					{
						AcceptButton = buttonNext;
					}
					break;
			}
		}

		/// <summary>
		/// Enables or disables the automatic behavior to enable the default button for the Next and Finish buttons.
		/// </summary>
		protected bool AutoEnableAcceptButton
		{
			get
			{
				return this.autoEnableAcceptButton;
			}
			set
			{
				this.autoEnableAcceptButton = value;
			}
		}

		protected virtual void ShowNextPage()
		{
			var newPageData = new WizardPageDataDictionary(true);
			if (currentPage == -1)
			{
				newPageData = DataForFirstPage;
			}
			else
			{
				// The page's own data decides whether to move on; on false, currentPage and the
				// visible page stay the same.
				newPageData = ((WizardPageBase)PagePanel.Controls[currentPage]).DataForNextPage();
				if ((bool)newPageData["Continue"])
					((WizardPageBase)PagePanel.Controls[currentPage]).HidePage();
			}
			if ((bool)newPageData["Continue"])
			{
				// Example: on page 0, a Continue of true hides page 0, sets currentPage to 1,
				// gives page 1 the dictionary and shows it. The index is not checked against the
				// page count, so Next needs to be disabled on the last page.
				currentPage++;
				((WizardPageBase)PagePanel.Controls[currentPage]).DataFromPreviousPage(newPageData);
				((WizardPageBase)PagePanel.Controls[currentPage]).ShowPage();
			}
			// Runs whether or not the page changed.
			helpProvider.SetHelpKeyword(this, ((WizardPageBase)PagePanel.Controls[currentPage]).HelpKeyword);
		}

		protected virtual void ShowPreviousPage()
		{
			((WizardPageBase)PagePanel.Controls[currentPage]).HidePage();
			// Nothing stops currentPage from going below 0, so the first page needs Back disabled.
			// ShowPageBack gets no dictionary, so the earlier page keeps the state it had.
			currentPage--;
			((WizardPageBase)PagePanel.Controls[currentPage]).ShowPageBack();
			helpProvider.SetHelpKeyword(this, ((WizardPageBase)PagePanel.Controls[currentPage]).HelpKeyword);
		}

		protected void ResizeAllPages(Size newSize)
		{
            // foreach casts every child of PagePanel, so all of them must be WizardPageBase
            // controls.
            foreach (WizardPageBase page in PagePanel.Controls)
            {
                page.Size = newSize;
            }
		}

        protected int CurrentPage
        {
            get { return currentPage; }
        }

		protected virtual void Canceled()
		{}

        protected virtual void Finished()
        {}

        protected virtual void UseOnDemandButtonClicked()
        {}

		protected virtual WizardPageDataDictionary DataForFirstPage
		{
			get
			{
				return new WizardPageDataDictionary();
			}
		}

		protected Panel PagePanel 
		{
			get
			{
				return pagePanel;
			}
		}

        /// <summary>
        /// Write-only; it hides the button as well as disabling it.
        /// </summary>
        protected bool EnableUseOnDemandButton 
        {
            set
            {
                buttonUseOnDemand.Enabled = value;
                buttonUseOnDemand.Visible = value;
            }
        }

        private void pagePanel_Resize(object sender, EventArgs e)
        {
            ResizeAllPages(pagePanel.Size);
        }

        private void pagePanel_Paint(object sender, PaintEventArgs e)
        {}

        private void WizardBase_FormClosing(object sender, FormClosingEventArgs e)
        {
            // When the user click X, Cancel is automatically set as the dialog result.
            if (DialogResult == DialogResult.Cancel && !cancelHandled)
            {
                Canceled();
            }
            // Reset so that if the same form is shown again, a later close by the title bar is
            // checked afresh.
            cancelHandled = false;
        }

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Designer layout: sizes and texts come from resources, Next is the initial AcceptButton
		/// and Cancel is the CancelButton, so Enter and Escape map to those buttons.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WizardBase));
			this.ButtonPanel = new System.Windows.Forms.Panel();
			this.buttonUseOnDemand = new System.Windows.Forms.Button();
			this.buttonHelp = new System.Windows.Forms.Button();
			this.buttonBack = new System.Windows.Forms.Button();
			this.buttonNext = new System.Windows.Forms.Button();
			this.buttonFinish = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.pagePanel = new System.Windows.Forms.Panel();
			this.helpProvider = new DxpHelpProvider();
			this.mainPanel = new System.Windows.Forms.Panel();
			this.extraPanel = new System.Windows.Forms.Panel();
			this.ButtonPanel.SuspendLayout();
			this.mainPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// ButtonPanel
			// 
			this.ButtonPanel.Controls.Add(this.buttonUseOnDemand);
			this.ButtonPanel.Controls.Add(this.buttonHelp);
			this.ButtonPanel.Controls.Add(this.buttonBack);
			this.ButtonPanel.Controls.Add(this.buttonNext);
			this.ButtonPanel.Controls.Add(this.buttonFinish);
			this.ButtonPanel.Controls.Add(this.buttonCancel);
			resources.ApplyResources(this.ButtonPanel, "ButtonPanel");
			this.ButtonPanel.Name = "ButtonPanel";
			// 
			// buttonUseOnDemand
			// 
			resources.ApplyResources(this.buttonUseOnDemand, "buttonUseOnDemand");
			this.buttonUseOnDemand.Name = "buttonUseOnDemand";
			this.helpProvider.SetShowHelp(this.buttonUseOnDemand, ((bool)(resources.GetObject("buttonUseOnDemand.ShowHelp"))));
			this.buttonUseOnDemand.UseVisualStyleBackColor = true;
			this.buttonUseOnDemand.Click += new System.EventHandler(this.buttonUseOnDemand_Click);
			// 
			// buttonHelp
			// 
			resources.ApplyResources(this.buttonHelp, "buttonHelp");
			this.buttonHelp.Name = "buttonHelp";
			this.buttonHelp.UseVisualStyleBackColor = true;
			this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
			// 
			// buttonBack
			// 
			resources.ApplyResources(this.buttonBack, "buttonBack");
			this.buttonBack.Name = "buttonBack";
			this.buttonBack.UseVisualStyleBackColor = true;
			this.buttonBack.Click += new System.EventHandler(this.buttonBack_Click);
			// 
			// buttonNext
			// 
			resources.ApplyResources(this.buttonNext, "buttonNext");
			this.buttonNext.Name = "buttonNext";
			this.buttonNext.UseVisualStyleBackColor = true;
			this.buttonNext.Click += new System.EventHandler(this.buttonNext_Click);
			// 
			// buttonFinish
			// 
			resources.ApplyResources(this.buttonFinish, "buttonFinish");
			this.buttonFinish.Name = "buttonFinish";
			this.buttonFinish.UseVisualStyleBackColor = true;
			this.buttonFinish.Click += new System.EventHandler(this.buttonFinish_Click);
			// 
			// buttonCancel
			// 
			resources.ApplyResources(this.buttonCancel, "buttonCancel");
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.UseVisualStyleBackColor = true;
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// pagePanel
			// 
			resources.ApplyResources(this.pagePanel, "pagePanel");
			this.pagePanel.Name = "pagePanel";
			this.pagePanel.Paint += new System.Windows.Forms.PaintEventHandler(this.pagePanel_Paint);
			this.pagePanel.Resize += new System.EventHandler(this.pagePanel_Resize);
			// 
			// helpProvider
			// 
			resources.ApplyResources(this.helpProvider, "helpProvider");
			// 
			// mainPanel
			// 
			this.mainPanel.Controls.Add(this.pagePanel);
			this.mainPanel.Controls.Add(this.extraPanel);
			resources.ApplyResources(this.mainPanel, "mainPanel");
			this.mainPanel.Name = "mainPanel";
			// 
			// extraPanel
			// 
			resources.ApplyResources(this.extraPanel, "extraPanel");
			this.extraPanel.Name = "extraPanel";
			// 
			// WizardBase
			// 
			this.AcceptButton = this.buttonNext;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.Controls.Add(this.mainPanel);
			this.Controls.Add(this.ButtonPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "WizardBase";
			this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.WizardBase_FormClosing);
			this.Shown += new System.EventHandler(this.WizardBase_Shown);
			this.ButtonPanel.ResumeLayout(false);
			this.mainPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
    }
}
