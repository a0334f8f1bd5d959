/*
 * Shows page navigation for a list split into pages of 100 items and raises PageNavigationChanged
 * whenever the current page is set. Callers supply the total item count through SetNumberOfItems.
 * The four buttons and a page number typed and confirmed in the page box then move currentPage.
 * Every move goes through SetCurrentPage, which updates the text and button states and fires the
 * event. The control registers itself as an application-wide message filter on construction and
 * removes it on dispose.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application.Administration
{
	[DoNotUseOutsideAssembly]
	internal class PaginationControl : UserControl, IMessageFilter
	{
		internal const int ItemsPerPage = 100;

		private int currentPage;

		private int numberOfItems;

		private IContainer components;

		private Button moveFirstButton;

		private Button movePreviousButton;

		private TextBox currentPageText;

		private Label totalPagesLabel;

		private Button moveNextButton;

		private Button moveLastButton;

		private ToolTip toolTip;

		internal event PageNavigationChangedHandler PageNavigationChanged;

		/// <summary>
		/// Rounds up so a partial page counts: 250 items give 3 pages, 100 give 1, and 0 gives 0.
		/// </summary>
		private int NumberOfPages
		{
			get
			{
				if (numberOfItems != 0)
				{
					return (int)Math.Ceiling((double)numberOfItems / 100.0);
				}
				return 0;
			}
		}

		public PaginationControl()
		{
			InitializeComponent();
			Initialize();
		}

		bool IMessageFilter.PreFilterMessage(ref Message m)
		{
			// The filter sees messages for the whole application. It acts only while this control
			// is alive, its page box has focus, and the message and key code match the tested
			// values.
			if (IsHandleCreated && !IsDisposed && m.Msg == 256 && currentPageText.Focused && ((int)m.WParam & 0xFFFF) == 13)
			{
				try
				{
					int pageNumber = int.Parse(currentPageText.Text, Localization.InvariantCulture);
					if (pageNumber >= 1 && pageNumber <= NumberOfPages)
					{
						SetCurrentPage(pageNumber);
					}
				}
				catch (FormatException)
				{
				}
				catch (OverflowException)
				{
				}
				// Returning true swallows the key even when the text is not a number or is out of
				// range. In that case the page stays as it was and the typed text is left in the
				// box.
				return true;
			}
			return false;
		}

		internal void SetNumberOfItems(int count)
		{
			SetNumberOfItems(count, 1);
		}

		internal void SetNumberOfItems(int count, int pageIndex)
		{
			numberOfItems = count;
			totalPagesLabel.Text = Resources.PaginationControl_TotalPagesLabel.Format(NumberOfPages);
			// An empty list goes to page 0, which disables all navigation in UpdateUiState.
			// Otherwise the requested page is set, and the event fires even if it equals the
			// current page.
			SetCurrentPage(count == 0 ? 0 : pageIndex);
		}

		internal void OnPageNavigationChanged(PageNavigationChangedArgs e)
		{
			this.PageNavigationChanged(this, e);
		}

		private void Initialize()
		{
			currentPage = 0;
			numberOfItems = 0;
			moveFirstButton.Click += MoveFirstButton_Click;
			moveLastButton.Click += MoveLastButton_Click;
			moveNextButton.Click += MoveNextButton_Click;
			movePreviousButton.Click += MovePreviousButton_Click;
			currentPageText.Text = currentPage.ToString(Localization.InvariantCulture);
			totalPagesLabel.Text = Resources.PaginationControl_TotalPagesLabel.Format(NumberOfPages);
			UpdateUiState();
			global::System.Windows.Forms.Application.AddMessageFilter(this);
		}

		private void SetCurrentPage(int pageIndex)
		{
			currentPage = pageIndex;
			currentPageText.Text = pageIndex.ToString(Localization.InvariantCulture);
			UpdateUiState();
			PageNavigationChangedArgs e = new PageNavigationChangedArgs(pageIndex);
			OnPageNavigationChanged(e);
		}

		private void UpdateUiState()
		{
			currentPageText.Enabled = true;
			// Page 0 or a single page leaves nothing to navigate, so every button and the page box
			// are disabled.
			if (currentPage == 0 || NumberOfPages == 1)
			{
				moveFirstButton.Enabled = false;
				moveLastButton.Enabled = false;
				moveNextButton.Enabled = false;
				movePreviousButton.Enabled = false;
				currentPageText.Enabled = false;
			}
			else if (currentPage == 1)
			{
				moveFirstButton.Enabled = false;
				moveLastButton.Enabled = true;
				moveNextButton.Enabled = true;
				movePreviousButton.Enabled = false;
			}
			else if (currentPage == NumberOfPages)
			{
				moveFirstButton.Enabled = true;
				moveLastButton.Enabled = false;
				moveNextButton.Enabled = false;
				movePreviousButton.Enabled = true;
			}
			else
			{
				moveFirstButton.Enabled = true;
				moveLastButton.Enabled = true;
				moveNextButton.Enabled = true;
				movePreviousButton.Enabled = true;
			}
		}

		private void MoveFirstButton_Click(object sender, EventArgs e)
		{
			SetCurrentPage(1);
		}

		private void MoveLastButton_Click(object sender, EventArgs e)
		{
			SetCurrentPage(NumberOfPages);
		}

		private void MoveNextButton_Click(object sender, EventArgs e)
		{
			if (currentPage < NumberOfPages)
			{
				int pageIndex = currentPage + 1;
				SetCurrentPage(pageIndex);
			}
		}

		private void MovePreviousButton_Click(object sender, EventArgs e)
		{
			if (currentPage > 1)
			{
				int pageIndex = currentPage - 1;
				SetCurrentPage(pageIndex);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				// The filter was added in Initialize; removing it stops the application from
				// calling into this disposed control.
				global::System.Windows.Forms.Application.RemoveMessageFilter(this);
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			components = new global::System.ComponentModel.Container();
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(PaginationControl));
			moveFirstButton = new Button();
			movePreviousButton = new Button();
			currentPageText = new TextBox();
			totalPagesLabel = new Label();
			moveNextButton = new Button();
			moveLastButton = new Button();
			toolTip = new ToolTip(components);
			SuspendLayout();
			componentResourceManager.ApplyResources(moveFirstButton, "moveFirstButton");
			moveFirstButton.Name = "moveFirstButton";
			toolTip.SetToolTip(moveFirstButton, componentResourceManager.GetString("moveFirstButton.ToolTip"));
			moveFirstButton.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(movePreviousButton, "movePreviousButton");
			movePreviousButton.Name = "movePreviousButton";
			toolTip.SetToolTip(movePreviousButton, componentResourceManager.GetString("movePreviousButton.ToolTip"));
			movePreviousButton.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(currentPageText, "currentPageText");
			currentPageText.Name = "currentPageText";
			componentResourceManager.ApplyResources(totalPagesLabel, "totalPagesLabel");
			totalPagesLabel.Name = "totalPagesLabel";
			componentResourceManager.ApplyResources(moveNextButton, "moveNextButton");
			moveNextButton.Name = "moveNextButton";
			toolTip.SetToolTip(moveNextButton, componentResourceManager.GetString("moveNextButton.ToolTip"));
			moveNextButton.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(moveLastButton, "moveLastButton");
			moveLastButton.Name = "moveLastButton";
			toolTip.SetToolTip(moveLastButton, componentResourceManager.GetString("moveLastButton.ToolTip"));
			moveLastButton.UseVisualStyleBackColor = true;
			componentResourceManager.ApplyResources(this, "$this");
			base.AutoScaleMode = AutoScaleMode.Font;
			base.Controls.Add(moveLastButton);
			base.Controls.Add(moveNextButton);
			base.Controls.Add(totalPagesLabel);
			base.Controls.Add(currentPageText);
			base.Controls.Add(movePreviousButton);
			base.Controls.Add(moveFirstButton);
			base.Name = "PaginationControl";
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
