/*
 * Property page that edits a visual's title, its show-title and include-in-bookmark flags and,
 * when built from a Visualization, its description text and show-description flag. Data flows both
 * ways: triggers registered in the constructors call UpdateControls, whose OnUpdateControls
 * override copies model values into the controls, while the control event handlers write edits
 * back to the model and return early while IsUpdating so a refresh is not echoed back. The public
 * constructors chain from three arguments down to the IVisual one, which creates the controls and
 * hides the description section that the Visualization constructor then shows again. Title and
 * description typing share one stickyGuid for their sticky transactions.
 */
namespace Elteno.Dxp.Forms.Visuals.Plots
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using Elteno.Dxp.Application;
    using Elteno.Dxp.Application.Visuals;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Forms.Data;
    using Elteno.Dxp.Framework.ApplicationModel;
    using Elteno.Dxp.Framework.DocumentModel;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;
    using Panel = System.Windows.Forms.Panel;

    [DesignTimeVisible(false)]
    [DoNotUseOutsideAssembly]
    internal class GeneralPropertyPage : PropertyPage
    {
        /// <summary>
        /// Source of the title, show-title flag and node context; it must also implement
        /// ITitledItem, because the title code casts to it without a check.
        /// </summary>
        private readonly IVisual visualContainer;

        /// <summary>
        /// Shared by the title and description edits as the key for ExecuteStickyTransaction; it is
        /// reset when either text box gains focus.
        /// </summary>
        private Guid stickyGuid;
        /// <summary>
        /// Taken from visualContainer.Visualization, replaced by the Visualization constructor and
        /// cleared in Dispose, so every handler checks it for null.
        /// </summary>
        private Visualization visualization;

        private IContainer components;
        private Label descriptionLabel;
        private TextBox titleTextBox;
        private Label titleLabel;
        private CheckBox showTitleCheckBox;
        private Panel panel1;
        private PropertyInfoControl propertyInfoControl;
        private CheckBox includeInBookmarkCheckBox;
        private Elteno.Dxp.Forms.Application.MultilineTextbox descriptionTextBox;
        private CheckBox showDescriptionCheckBox;
        private Button makeDynamicTitleButton;
        private Button makeDynamicDescriptionButton;

        /// <summary>
        /// Builds only the controls; visualContainer stays null and no triggers are registered.
        /// </summary>
        private GeneralPropertyPage()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Adds an information message under the description box. The box is shrunk by the info
        /// control's height plus a 3 px gap, and the show-description check box is moved under it;
        /// for a 40 px info control the box loses 43 px.
        /// </summary>
        public GeneralPropertyPage(Visualization visualization, string topicId, string infoMessage)
            : this(visualization, topicId)
        {
            this.propertyInfoControl.Visible = true;
            this.propertyInfoControl.InformationMessage = infoMessage;
            // Undocked first so the explicit height set next is not overridden by docking layout.
            this.descriptionTextBox.Dock = DockStyle.None;
            this.descriptionTextBox.Height -= this.propertyInfoControl.Height + 3;
            this.showDescriptionCheckBox.Top = this.descriptionTextBox.Bottom + 3;
            // Also refreshes the page when the visualization's own Title property changes.
            this.AddVisualTitleChangedHandler();
        }

        /// <summary>
        /// Re-shows the description section that the chained constructor hid and registers one
        /// trigger covering Description and ShowDescription.
        /// </summary>
        public GeneralPropertyPage(Visualization visualization, string topicId)
            : this(visualization.Visual, topicId)
        {
            Robustness.ValidateArgumentNotNull("visualization", visualization);
            this.visualization = visualization;

            this.descriptionLabel.Visible = true;
            this.descriptionTextBox.Visible = true;
            this.makeDynamicDescriptionButton.Visible = true;
            this.showDescriptionCheckBox.Visible = true;
            // The height is reduced before Top is set because Top is computed from the new Bottom;
            // a 20 px check box makes the box 23 px shorter and the check box sits 3 px below it.
            this.descriptionTextBox.Height -= this.showDescriptionCheckBox.Height + 3;
            this.showDescriptionCheckBox.Top = this.descriptionTextBox.Bottom + 3;
            this.descriptionTextBox.GotFocus += this.DescriptionTextBoxGotFocus;

            Trigger descriptionTrigger = Trigger.CreatePropertyTrigger(this.visualization, Visualization.PropertyNames.Description, Visualization.PropertyNames.ShowDescription);
            EventManager.AddEventHandler(this.UpdateControls, descriptionTrigger);
        }

        /// <summary>
        /// Base constructor for all public overloads: it validates and stores the container,
        /// creates the controls, hides the info and description controls, and registers refresh
        /// triggers for title and show-title.
        /// </summary>
        public GeneralPropertyPage(IVisual visualContainer, string topicId)
            : base(topicId)
        {
            Robustness.ValidateArgumentNotNull("visualContainer", visualContainer);

            this.visualContainer = visualContainer;
            this.visualization = visualContainer.Visualization;

            // Must run before any control field is touched below, since it is what creates them.
            this.InitializeComponent();

            this.propertyInfoControl.Visible = false;
            this.descriptionLabel.Visible = false;
            this.descriptionTextBox.Visible = false;
            this.makeDynamicDescriptionButton.Visible = false;
            this.showDescriptionCheckBox.Visible = false;

            this.titleTextBox.GotFocus += this.TitleTextBoxGotFocus;

            Trigger titleTrigger = Trigger.CreateCompositeTrigger(this.visualContainer.GetTitleTrigger(), this.visualContainer.GetShowTitleTrigger());
            EventManager.AddEventHandler(this.UpdateControls, titleTrigger);

            // Only a Visual exposes InternalContent, so the bookmark trigger is registered only in
            // that case.
            Visual visual = this.visualContainer as Visual;
            if (visual != null)
            {
                Trigger includeInBookmarkTrigger = Trigger.CreatePropertyTrigger(visual.InternalContent, VisualContent.PropertyNames.IncludeInBookmark);
                EventManager.AddEventHandler(this.UpdateControls, includeInBookmarkTrigger);
            }
        }

        /// <summary>
        /// Disables the option to show the title on the plot.
        /// </summary>
        public void DisableTitleCheckBox()
        {
            this.showTitleCheckBox.Enabled = false;
        }

        public void HideTitleCheckBox()
        {
            this.showTitleCheckBox.Visible = false;
        }

        /// <summary>
        /// A 30 px button, for example, widens the title text box by 30 px.
        /// </summary>
        public void HideEditTitleButton()
        {
            this.makeDynamicTitleButton.Visible = false;

            // Let the title text box take over the width of the hidden button
            this.titleTextBox.Width += this.makeDynamicTitleButton.Width;
        }

        public void SetTitleLabelTexts(string titleLabelText, string showTitleLabelText)
        {
            this.titleLabel.Text = titleLabelText;
            this.showTitleCheckBox.Text = showTitleLabelText;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                }

                this.visualization = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Either title property name focuses the title box, Description focuses the description
        /// box, and any other name does nothing.
        /// </summary>
        protected override void NavigateToCore(PropertyContext context)
        {
            if (Visual.PropertyNames.Title.Equals(context.PropertyName) || VisualContent.PropertyNames.Title.Equals(context.PropertyName))
            {
                this.titleTextBox.Focus();
            }
            else if (Visualization.PropertyNames.Description.Equals(context.PropertyName))
            {
                this.descriptionTextBox.Focus();
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Refreshes once on load so the controls show current values before any trigger fires.
            this.UpdateControls();
        }

        protected override void OnUpdateControls()
        {
            base.OnUpdateControls();

            // Compared first so a refresh caused by the user's own typing does not rewrite the
            // text under the cursor.
            string windowTitle = ((ITitledItem)this.visualContainer).TitleExpression;
            if (windowTitle != this.titleTextBox.Text)
            {
                this.titleTextBox.Text = windowTitle;
            }

            this.showTitleCheckBox.Checked = this.visualContainer.ShowTitle;

            Visual visual = this.visualContainer as Visual;

            if (visual != null)
            {
                // The bookmark check box is shown only when the content enables it, and it is
                // checked to match IncludeInBookmark.
                this.includeInBookmarkCheckBox.Visible = visual.InternalContent.EnableIncludeInBookmarkCheckbox;
                this.includeInBookmarkCheckBox.Checked = visual.InternalContent.IncludeInBookmark;
            }

            // Description values are copied whenever a visualization exists, even if the
            // description controls are hidden.
            if (this.visualization != null)
            {
                this.descriptionTextBox.Text = this.visualization.DescriptionExpression;
                this.showDescriptionCheckBox.Checked = this.visualization.ShowDescription;
            }
        }

        private void AddVisualTitleChangedHandler()
        {
            if (this.visualization != null)
            {
                EventManager.AddEventHandler(this.UpdateControls, Trigger.CreatePropertyTrigger(this.visualization, VisualContent.PropertyNames.Title));
            }
        }

        private void DescriptionTextBoxGotFocus(object sender, EventArgs e)
        {
            // Transaction started on focus, so create a new sticky trigger to allow
            // user to change this property without connecting first changes with previous
            this.stickyGuid = default(Guid);
        }

        private void DescriptionTextBoxTextChanged(object sender, EventArgs e)
        {
            this.DescriptionTextChanged();
        }

        /// <summary>
        /// The IsUpdating guard stops text assigned by OnUpdateControls from being written back as
        /// a user edit.
        /// </summary>
        private void DescriptionTextChanged()
        {
            if (this.IsUpdating)
            {
                return;
            }

            if (this.visualization != null)
            {
                // Each keystroke writes the whole box text as DescriptionExpression inside a
                // sticky transaction keyed by stickyGuid.
                this.visualization.Transactions.ExecuteStickyTransaction(this.stickyGuid, () => this.visualization.DescriptionExpression = this.descriptionTextBox.Text);
            }
        }

        /// <summary>
        /// Writes the flag only for a Visual, the same case in which the check box is refreshed.
        /// </summary>
        private void IncludeInBookmarkCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating)
            {
                return;
            }

            Visual visual = this.visualContainer as Visual;

            if (visual != null)
            {
                visual.InternalContent.IncludeInBookmark = this.includeInBookmarkCheckBox.Checked;
            }
        }

        /// <summary>
        /// Opens a modal dialog over MainForm.Current, seeded with the current description and the
        /// container's node context; only an OK result writes back, and the Description trigger
        /// then refreshes the text box.
        /// </summary>
        private void MakeDynamicDescriptionButtonClick(object sender, EventArgs e)
        {
            if (this.visualization == null)
            {
                return;
            }

            DocumentNode context = this.visualContainer.NodeContext;
            DescriptionWithPropertiesDialog dialog = new DescriptionWithPropertiesDialog(this.descriptionTextBox.Text, Properties.Resources.DynamicDescriptionTitle, context);

            using (dialog)
            {
                if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK)
                {
                    this.visualization.DescriptionExpression = dialog.DescriptionText;
                }
            }
        }

        /// <summary>
        /// Same pattern for the title: an OK result sets TitleExpression directly, and the title
        /// trigger updates the text box.
        /// </summary>
        private void MakeDynamicTitleButtonClick(object sender, EventArgs e)
        {
            DocumentNode context = this.visualContainer.NodeContext;
            TextWithPropertiesDialog dialog = new TextWithPropertiesDialog(this.titleTextBox.Text,Properties.Resources.DynamicTitleTitle, context, this.visualization);

            using (dialog)
            {
                if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK)
                {
                    ((ITitledItem)this.visualContainer).TitleExpression = dialog.TitleText;
                }
            }
        }

        /// <summary>
        /// Skipped during refresh; without a visualization the change is dropped.
        /// </summary>
        private void ShowDescriptionCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating)
            {
                return;
            }

            if (this.visualization != null)
            {
                this.visualization.ShowDescription = this.showDescriptionCheckBox.Checked;
            }
        }

        private void ShowTitleCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            if (this.IsUpdating)
            {
                return;
            }

            // Written straight to the container, with no transaction.
            this.visualContainer.ShowTitle = this.showTitleCheckBox.Checked;
        }

        private void TitleTextBoxGotFocus(object sender, EventArgs e)
        {
            // Transaction started on focus, so create a new sticky trigger to allow
            // user to change this property without connecting first changes with previous
            this.stickyGuid = default(Guid);
        }

        private void TitleTextBoxTextChanged(object sender, EventArgs e)
        {
            this.TitleTextChanged();
        }

        /// <summary>
        /// The transaction owner is the visualization when one exists, otherwise the container if
        /// it is a Visual; if neither applies, the typed title is not written.
        /// </summary>
        private void TitleTextChanged()
        {
            if (this.IsUpdating)
            {
                return;
            }

            if (this.visualization != null)
            {
                this.visualization.Transactions.ExecuteStickyTransaction(this.stickyGuid, () => ((ITitledItem)this.visualContainer).TitleExpression = this.titleTextBox.Text);
                return;
            }

            Visual visual = this.visualContainer as Visual;

            if (visual != null)
            {
                visual.Transactions.ExecuteStickyTransaction(this.stickyGuid, () => ((ITitledItem)this.visualContainer).TitleExpression = this.titleTextBox.Text);
            }
        }

        /// <summary>
        /// Positions and texts come from the resource file, and the handlers are wired here. Panel1
        /// holds the show-description check box, info control and description box, so the
        /// constructors' size adjustments act inside that panel; layout stays suspended until all
        /// controls are added.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(GeneralPropertyPage));
            this.descriptionLabel = new Label();
            this.titleTextBox = new TextBox();
            this.titleLabel = new Label();
            this.showTitleCheckBox = new CheckBox();
            this.panel1 = new Panel();
            this.showDescriptionCheckBox = new CheckBox();
            this.propertyInfoControl = new PropertyInfoControl();
            this.descriptionTextBox = new Elteno.Dxp.Forms.Application.MultilineTextbox();
            this.includeInBookmarkCheckBox = new CheckBox();
            this.makeDynamicTitleButton = new Button();
            this.makeDynamicDescriptionButton = new Button();
            this.panel1.SuspendLayout();
            this.SuspendLayout();

            // descriptionLabel
            resources.ApplyResources(this.descriptionLabel, "descriptionLabel");
            this.descriptionLabel.Name = "descriptionLabel";

            // titleTextBox
            resources.ApplyResources(this.titleTextBox, "titleTextBox");
            this.titleTextBox.Name = "titleTextBox";
            this.titleTextBox.TextChanged += this.TitleTextBoxTextChanged;

            // titleLabel
            resources.ApplyResources(this.titleLabel, "titleLabel");
            this.titleLabel.Name = "titleLabel";

            // showTitleCheckBox
            resources.ApplyResources(this.showTitleCheckBox, "showTitleCheckBox");
            this.showTitleCheckBox.Name = "showTitleCheckBox";
            this.showTitleCheckBox.UseVisualStyleBackColor = true;
            this.showTitleCheckBox.CheckedChanged += this.ShowTitleCheckBoxCheckedChanged;

            // panel1
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Controls.Add(this.showDescriptionCheckBox);
            this.panel1.Controls.Add(this.propertyInfoControl);
            this.panel1.Controls.Add(this.descriptionTextBox);
            this.panel1.Name = "panel1";

            // showDescriptionCheckBox
            resources.ApplyResources(this.showDescriptionCheckBox, "showDescriptionCheckBox");
            this.showDescriptionCheckBox.Name = "showDescriptionCheckBox";
            this.showDescriptionCheckBox.UseVisualStyleBackColor = true;
            this.showDescriptionCheckBox.CheckedChanged += this.ShowDescriptionCheckBoxCheckedChanged;

            // propertyInfoControl
            resources.ApplyResources(this.propertyInfoControl, "propertyInfoControl");
            this.propertyInfoControl.InformationMessage = "Information message";
            this.propertyInfoControl.Name = "propertyInfoControl";

            // descriptionTextBox
            this.descriptionTextBox.AcceptsReturn = true;
            resources.ApplyResources(this.descriptionTextBox, "descriptionTextBox");
            this.descriptionTextBox.Name = "descriptionTextBox";
            this.descriptionTextBox.TextChanged += this.DescriptionTextBoxTextChanged;

            // includeInBookmarkCheckBox
            resources.ApplyResources(this.includeInBookmarkCheckBox, "includeInBookmarkCheckBox");
            this.includeInBookmarkCheckBox.Name = "includeInBookmarkCheckBox";
            this.includeInBookmarkCheckBox.UseVisualStyleBackColor = true;
            this.includeInBookmarkCheckBox.CheckedChanged += this.IncludeInBookmarkCheckBoxCheckedChanged;

            // makeDynamicTitleButton
            resources.ApplyResources(this.makeDynamicTitleButton, "makeDynamicTitleButton");
            this.makeDynamicTitleButton.Name = "makeDynamicTitleButton";
            this.makeDynamicTitleButton.UseVisualStyleBackColor = true;
            this.makeDynamicTitleButton.Click += this.MakeDynamicTitleButtonClick;

            // makeDynamicDescriptionButton
            resources.ApplyResources(this.makeDynamicDescriptionButton, "makeDynamicDescriptionButton");
            this.makeDynamicDescriptionButton.Name = "makeDynamicDescriptionButton";
            this.makeDynamicDescriptionButton.UseVisualStyleBackColor = true;
            this.makeDynamicDescriptionButton.Click += this.MakeDynamicDescriptionButtonClick;

            // GeneralPropertyPage
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.makeDynamicDescriptionButton);
            this.Controls.Add(this.makeDynamicTitleButton);
            this.Controls.Add(this.includeInBookmarkCheckBox);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.descriptionLabel);
            this.Controls.Add(this.showTitleCheckBox);
            this.Controls.Add(this.titleTextBox);
            this.Controls.Add(this.titleLabel);
            this.Name = "GeneralPropertyPage";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
