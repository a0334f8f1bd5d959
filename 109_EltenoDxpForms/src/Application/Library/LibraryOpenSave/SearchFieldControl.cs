/*
 * A search box with a button and an optional clear link that raises PerformSearch with the typed
 * text. Gray default text acts as a placeholder: it is set on Load and whenever focus leaves an
 * empty box, and it is removed when the box is entered. The button stays disabled while the text
 * is empty or equals the placeholder. Pressing Enter and clicking the button share one path, and
 * ClearSearch raises the same event with an empty string.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.Library;

namespace Elteno.Dxp.Forms.Application.Library.LibraryOpenSave
{
    [DoNotUseOutsideAssembly]
    internal class SearchFieldControl : UserControl
    {
        /// <summary>
        /// The placeholder is compared by value, so a search for exactly this text cannot be
        /// started from the box.
        /// </summary>
        private string defaultSearchText;
        private bool showClearLink;

        private IContainer components;
        private Button searchButton;
        private TextBox searchTextBox;
        private LinkLabel clearLinkLabel;
        private ToolTip toolTip;

        /// <summary>
        /// Raised when the user starts a search
        /// </summary>
        public event EventHandler<PerformSearchEventArgs> PerformSearch;

        public SearchFieldControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets or sets whether or not to show the Clear search link.
        /// </summary>
        public bool ShowClearLink
        {
            get { return showClearLink; }
            set { showClearLink = value; }
        }

        /// <summary>
        /// The default value for the Search field
        /// </summary>
        public string DefaultSearchString
        {
            get { return defaultSearchText; }
            set { defaultSearchText = value; }
        }

        /// <summary>
        /// Specify a search text to use when performing a search.
        /// </summary>
        public void SetSearchText(string searchText)
        {
            this.searchTextBox.Text = searchText;
        }

        /// <summary>
        /// Setting Text fires TextChanged, which disables the button because the text now equals
        /// the default.
        /// </summary>
        private void SetDefaultSearchField()
        {
            searchTextBox.Text = defaultSearchText;
            searchTextBox.ForeColor = Color.Gray;
        }

        /// <summary>
        /// The button is disabled while handlers run and enabled again afterwards, even when no
        /// handler is attached. The clear link appears only when a handler exists and ShowClearLink
        /// is true.
        /// </summary>
        private void OnClickSearchButton(object sender, EventArgs e)
        {
            this.searchButton.Enabled = false;
            if (PerformSearch != null)
            {
                PerformSearch(this, new PerformSearchEventArgs(searchTextBox.Text));
                if (ShowClearLink)
                {
                    clearLinkLabel.Visible = true;
                }
            }
            this.searchButton.Enabled = true;
        }

        private void OnLoadSearchFieldControl(object sender, EventArgs e)
        {
            SetDefaultSearchField();
        }

        private void OnLeaveSearchFieldControl(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(searchTextBox.Text))
            {
                SetDefaultSearchField();
            }
        }

        private void OnTextChangedInSearchTextBox(object sender, EventArgs e)
        {
            // Example: with default text "Search", typing "sales" enables the button, while "" or
            // "Search" disables it.
            if (string.IsNullOrEmpty(searchTextBox.Text) || searchTextBox.Text == defaultSearchText)
            {
                this.searchButton.Enabled = false;
            }
            else
            {
                this.searchButton.Enabled = true;
            }
        }

        private void OnKeyDownInSearchFieldControl(object sender, PreviewKeyDownEventArgs e)
        {
            // Enter only acts when the button is enabled, so empty or placeholder text never
            // starts a search from the keyboard.
            if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
            {
                if (this.searchButton.Enabled)
                {
                    this.OnClickSearchButton(sender, e);
                }
            }
        }

        private void OnEnterSearchTextBox(object sender, EventArgs e)
        {
            // On entry, clears the placeholder and switches to black text; text the user typed is
            // left as it is.
            if (this.searchTextBox.Text == defaultSearchText)
            {
                this.searchTextBox.Text = String.Empty;
                this.searchTextBox.ForeColor = Color.Black;
            }
        }

        private void clearLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ClearSearch();
        }

        /// <summary>
        /// Clears the search.
        /// </summary>
        public void ClearSearch()
        {
            // Emptying the text fires TextChanged, which disables the button before listeners
            // receive the empty search string; the link is hidden even when there are no
            // listeners.
            this.searchTextBox.Text = String.Empty;
            if (PerformSearch != null)
            {
                PerformSearch(this, new PerformSearchEventArgs(searchTextBox.Text));
            }
            this.clearLinkLabel.Visible = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SearchFieldControl));
            this.searchButton = new Button();
            this.searchTextBox = new TextBox();
            this.clearLinkLabel = new LinkLabel();
            this.toolTip = new ToolTip(this.components);
            this.SuspendLayout();
            // 
            // searchButton
            // 
            resources.ApplyResources(this.searchButton, "searchButton");
            this.searchButton.Image = Resources.Search;
            this.searchButton.MaximumSize = new Size(23, 22);
            this.searchButton.MinimumSize = new Size(23, 22);
            this.searchButton.Name = "searchButton";
            this.toolTip.SetToolTip(this.searchButton, resources.GetString("searchButton.ToolTip"));
            this.searchButton.UseVisualStyleBackColor = true;
            this.searchButton.Click += new EventHandler(this.OnClickSearchButton);
            // 
            // searchTextBox
            // 
            this.searchTextBox.AcceptsReturn = true;
            resources.ApplyResources(this.searchTextBox, "searchTextBox");
            this.searchTextBox.ForeColor = Color.Gray;
            this.searchTextBox.Name = "searchTextBox";
            this.searchTextBox.TextChanged += new EventHandler(this.OnTextChangedInSearchTextBox);
            this.searchTextBox.PreviewKeyDown += new PreviewKeyDownEventHandler(this.OnKeyDownInSearchFieldControl);
            this.searchTextBox.Enter += new EventHandler(this.OnEnterSearchTextBox);
            // 
            // clearLinkLabel
            // 
            resources.ApplyResources(this.clearLinkLabel, "clearLinkLabel");
            this.clearLinkLabel.Name = "clearLinkLabel";
            this.clearLinkLabel.TabStop = true;
            this.clearLinkLabel.LinkClicked += new LinkLabelLinkClickedEventHandler(this.clearLinkLabel_LinkClicked);
            // 
            // SearchFieldControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.clearLinkLabel);
            this.Controls.Add(this.searchButton);
            this.Controls.Add(this.searchTextBox);
            this.Name = "SearchFieldControl";
            this.Load += new EventHandler(this.OnLoadSearchFieldControl);
            this.Leave += new EventHandler(this.OnLeaveSearchFieldControl);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    /// <summary>
    /// Carries the search text from SearchFieldControl to PerformSearch handlers; a handler can
    /// also overwrite it through the setter.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class PerformSearchEventArgs : EventArgs
    {
        private string searchString;

        /// <summary>
        /// The search string.
        /// </summary>
        public string SearchString
        {
            get { return searchString; }
            set { searchString = value; }
        }
        internal PerformSearchEventArgs(string searchString)
        {
            this.searchString = searchString;
        }
    }
}
