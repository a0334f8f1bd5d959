/*
 * Lets the user choose how a filter bookmark is applied by picking one of three apply methods with
 * radio buttons. The constructor that takes an argument copies that argument's current method into
 * a private field. OnLoad then checks the matching radio button, and each button's CheckedChanged
 * handler overwrites the field. Ok writes the field back to the argument, and no other code here
 * touches the argument. Closing the prompt without Ok therefore leaves the caller's method
 * unchanged.
 */
namespace Elteno.Dxp.Forms.Application.AnalyticItems
{
    [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
    internal class FilterSettingsBookmarkComponentPromptControl : Elteno.Dxp.Forms.Framework.PromptControl
    {
        /// <summary>
        /// Working copy of the chosen apply method. It is seeded from the argument and changed by
        /// the radio handlers, and it reaches the argument only in Ok.
        /// </summary>
        private Elteno.Dxp.Application.Bookmarks.FilterBookmarkApplyMethod method;
        /// <summary>
        /// The caller's argument object, which Ok writes into. Only the constructor that takes an
        /// argument assigns it.
        /// </summary>
        private Elteno.Dxp.Application.Bookmarks.ApplyFilterBookmarkArgument arguments;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.RadioButton setAllFiltersRadioButton;
        private System.Windows.Forms.RadioButton setOnlyAdjustedFiltersRadioButton;
        private System.Windows.Forms.RadioButton markRowsFromFilteringRadioButton;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Panel panel1;

        /// <summary>
        /// Constructs an instance <see cref="FilterSettingsBookmarkComponentPromptControl"/>.
        /// </summary>
        public FilterSettingsBookmarkComponentPromptControl()
        {
            InitializeComponent();
            this.Title = Elteno.Dxp.Forms.Properties.Resources.FilterSettingsBookmarkPromptTitle;
            this.TopicId = "306005";
        }

        /// <summary>
        /// Constructs an instance <see cref="FilterSettingsBookmarkComponentPromptControl"/>.
        /// </summary>
        /// <param name="arguments">The <see cref="Elteno.Dxp.Application.Bookmarks.ApplyFilterBookmarkArgument"/>
        ///     instance that will receive information from the control.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="arguments"/> is null.</exception>
        public FilterSettingsBookmarkComponentPromptControl(Elteno.Dxp.Application.Bookmarks.ApplyFilterBookmarkArgument arguments)
            : this()
        {
            // The argument is checked before any field is assigned, so a null argument fails here
            // and not later in Ok.
            Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull(nameof(arguments), arguments);

            this.arguments = arguments;
            this.method = arguments.Method;
            // Any of the three choices is acceptable, so the page is marked valid at once and
            // nothing here changes that.
            this.IsValid = true;
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Control.Load"></see> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.EventArgs"></see> that contains the event data.</param>
        protected override void OnLoad(System.EventArgs e)
        {
            base.OnLoad(e);
            // SetAllFilters needs no event, because that button is already checked by the designer
            // and the field already holds that value. A value with no matching case also leaves
            // the set-all button checked, while the field keeps the unmatched value. Choosing
            // SetOnlyAdjustedFilters checks its button and clears set-all, so both handlers run.
            switch (this.method)
            {
                case Elteno.Dxp.Application.Bookmarks.FilterBookmarkApplyMethod.SetAllFilters:
                    this.setAllFiltersRadioButton.Checked = true;
                    break;
                case Elteno.Dxp.Application.Bookmarks.FilterBookmarkApplyMethod.SetOnlyAdjustedFilters:
                    this.setOnlyAdjustedFiltersRadioButton.Checked = true;
                    break;
                case Elteno.Dxp.Application.Bookmarks.FilterBookmarkApplyMethod.MarkRowsFromFiltering:
                    this.markRowsFromFilteringRadioButton.Checked = true;
                    break;
            }
        }

        /// <summary>
        /// Updates the <see cref="Elteno.Dxp.Application.Bookmarks.ApplyFilterBookmarkArgument.Method"/> property
        /// with the control contents.
        /// </summary>
        /// <returns>True to close the Ok button prompt dialog, false to keep it open.</returns>
        public override bool Ok()
        {
            // The selection is copied back only on confirmation. Returning true closes the prompt
            // with no further checks.
            this.arguments.Method = this.method;
            return true;
        }


        /// <summary>
        /// The handler ignores the sender's Checked state, so it also runs when its button is
        /// unchecked. The field follows whichever button raised CheckedChanged last.
        /// </summary>
        private void setAllFiltersRadioButton_CheckedChanged(object sender, System.EventArgs e)
        {
            this.method = Elteno.Dxp.Application.Bookmarks.FilterBookmarkApplyMethod.SetAllFilters;
        }

        private void setOnlyAdjustedFiltersRadioButton_CheckedChanged(object sender, System.EventArgs e)
        {
            this.method = Elteno.Dxp.Application.Bookmarks.FilterBookmarkApplyMethod.SetOnlyAdjustedFilters;
        }

        private void markRowsFromFilteringRadioButton_CheckedChanged(object sender, System.EventArgs e)
        {
            this.method = Elteno.Dxp.Application.Bookmarks.FilterBookmarkApplyMethod.MarkRowsFromFiltering;
        }

        #region Component Designer generated code

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The container is disposed only on an explicit Dispose and only when it was created.
            // Child controls are left to the base call.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FilterSettingsBookmarkComponentPromptControl));
            this.setAllFiltersRadioButton = new System.Windows.Forms.RadioButton();
            this.setOnlyAdjustedFiltersRadioButton = new System.Windows.Forms.RadioButton();
            this.markRowsFromFilteringRadioButton = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // setAllFiltersRadioButton
            // 
            resources.ApplyResources(this.setAllFiltersRadioButton, "setAllFiltersRadioButton");
            this.setAllFiltersRadioButton.Checked = true;
            this.setAllFiltersRadioButton.Name = "setAllFiltersRadioButton";
            this.setAllFiltersRadioButton.TabStop = true;
            this.setAllFiltersRadioButton.UseVisualStyleBackColor = true;
            this.setAllFiltersRadioButton.CheckedChanged += new System.EventHandler(this.setAllFiltersRadioButton_CheckedChanged);
            // 
            // setOnlyAdjustedFiltersRadioButton
            // 
            resources.ApplyResources(this.setOnlyAdjustedFiltersRadioButton, "setOnlyAdjustedFiltersRadioButton");
            this.setOnlyAdjustedFiltersRadioButton.Name = "setOnlyAdjustedFiltersRadioButton";
            this.setOnlyAdjustedFiltersRadioButton.UseVisualStyleBackColor = true;
            this.setOnlyAdjustedFiltersRadioButton.CheckedChanged += new System.EventHandler(this.setOnlyAdjustedFiltersRadioButton_CheckedChanged);
            // 
            // markRowsFromFilteringRadioButton
            // 
            resources.ApplyResources(this.markRowsFromFilteringRadioButton, "markRowsFromFilteringRadioButton");
            this.markRowsFromFilteringRadioButton.Name = "markRowsFromFilteringRadioButton";
            this.markRowsFromFilteringRadioButton.UseVisualStyleBackColor = true;
            this.markRowsFromFilteringRadioButton.CheckedChanged += new System.EventHandler(this.markRowsFromFilteringRadioButton_CheckedChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.setAllFiltersRadioButton);
            this.panel1.Controls.Add(this.setOnlyAdjustedFiltersRadioButton);
            this.panel1.Controls.Add(this.markRowsFromFilteringRadioButton);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // FilterSettingsBookmarkComponentPromptControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.panel1);
            this.MinimumSize = new System.Drawing.Size(192, 115);
            this.Name = "FilterSettingsBookmarkComponentPromptControl";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion


    }
}
