/*
 * Lets the user edit the font, text color and size of an HtmlTextAreaControl in a modal form.
 * OnLoad copies the control's current font, color and size into the editors, and enables each
 * editor only when the matching CapabilitesFlags bit is set. Color choices made through a lazily
 * created ColorPicker are kept in colorSetting, while the font and size stay in their editors.
 * OkButtonClick then writes all of them to the control in one transaction. OnClosing refuses to
 * close while DialogResult is None.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Application.HtmlTextAreaControls;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;


namespace Elteno.Dxp.Forms.Visuals
{
    // Dialog to specify control layout.
    [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
    internal class HtmlTextAreaControlLayoutDialog : Form
    {
        /// <summary>
        /// The control being edited; read in OnLoad and SizeRadioButtonCheckedChanged, and written
        /// only in OkButtonClick.
        /// </summary>
        private readonly Elteno.Dxp.Application.HtmlTextAreaControls.HtmlTextAreaControl control;
        /// <summary>
        /// Created on first use by the ColorPicker property, so the popup and its event wiring
        /// exist at most once per dialog.
        /// </summary>
        private ColorPicker colorPicker;
        /// <summary>
        /// Pending color. Null means no explicit color: the panel's back color is reset, and null
        /// is written on OK.
        /// </summary>
        private Color? colorSetting;
        /// <summary>
        /// Font copied from the control in OnLoad and passed to fontControl; OK reads the font back
        /// from fontControl.FontInfo, not from this field.
        /// </summary>
        private FontInfo? fontSetting;

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlTextAreaControlLayoutDialog" /> class.
        /// </summary>
        /// <param name="control">The control whose layout is edited.</param>
        public HtmlTextAreaControlLayoutDialog(Elteno.Dxp.Application.HtmlTextAreaControls.HtmlTextAreaControl control) : this()
        {
            // The chained parameterless constructor has already built the controls; reading the
            // control's values is left to OnLoad.
            this.control = control;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="HtmlTextAreaControlLayoutDialog" /> class.
        /// </summary>
        private HtmlTextAreaControlLayoutDialog()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Internal properties

        /// <summary>
        /// Gets the color picker for this font control.
        /// </summary>
        private ColorPicker ColorPicker
        {
            get
            {
                // Creating and wiring the picker only once keeps ItemChanged and ColorReset from
                // being subscribed twice, which would run each handler twice per event.
                if (this.colorPicker == null)
                {
                    this.colorPicker = new ColorPicker();
                    this.colorPicker.Colors = ColorPalette.PaletteColors;
                    this.colorPicker.ShowResetButton = true;
                    this.colorPicker.ItemChanged += this.ColorPickerItemChanged;
                    this.colorPicker.ColorReset += this.ColorPickerColorReset;
                    this.colorPicker.Initialize();
                }

                return this.colorPicker;
            }
        }

        #endregion Properties

        #region Overrides

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Form.Closing"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.ComponentModel.CancelEventArgs"/> that contains the event data.</param>
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            base.OnClosing(e);

            // The OK and Cancel buttons assign a DialogResult; a close attempt with no result set
            // is cancelled, so the form stays open.
            if (this.DialogResult == DialogResult.None)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.Form.Load"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Flag test that is true only when the MutableColor bit is set in Capabilites.
            bool colorEnabled = (this.control.Capabilites & Elteno.Dxp.Application.HtmlTextAreaControls.HtmlTextAreaControl.CapabilitesFlags.MutableColor) == Elteno.Dxp.Application.HtmlTextAreaControls.HtmlTextAreaControl.CapabilitesFlags.MutableColor;

            // Color editing follows the MutableColor bit computed above; the panel and its label
            // are enabled or disabled together.
            this.colorPanel.Enabled = colorEnabled;
            this.colorLabel.Enabled = colorEnabled;

            // Checking one radio button clears the other, and when Checked changes it raises
            // CheckedChanged, so SizeRadioButtonCheckedChanged sets the enabled state of the size
            // editors here.
            this.autoSizeRadioButton.Checked = !this.control.HasSizeSet;
            this.specificSizeRadioButton.Checked = this.control.HasSizeSet;

            // Minimum and Maximum are set before Value because NumericUpDown rejects a Value
            // outside its range.
            this.widthUpDown.Minimum = this.control.MinSize.Width;
            this.widthUpDown.Maximum = this.control.MaxSize.Width;
            // Clamps the current width into range. Example: MinSize.Width 20, MaxSize.Width 500
            // and Size.Width 800 give Math.Max(20, 800) = 800, then Math.Min(500, 800) = 500.
            this.widthUpDown.Value = Math.Min(this.control.MaxSize.Width, Math.Max(this.control.MinSize.Width, this.control.Size.Width));

            this.heightUpDown.Minimum = this.control.MinSize.Height;
            this.heightUpDown.Maximum = this.control.MaxSize.Height;
            // Same clamp for height. A stored size outside the limits shows as the nearest limit
            // and is saved that way on OK if specific size stays selected.
            this.heightUpDown.Value = Math.Min(this.control.MaxSize.Height, Math.Max(this.control.MinSize.Height, this.control.Size.Height));

            // Working copy of the color; the picker handlers change it, and only OK writes it
            // back.
            this.colorSetting = control.ColorSetting;

            this.fontSetting = control.Font;
            this.fontControl.SetFont(this.fontSetting);

            // Applies the font capability to the font editor and paints the panel with the loaded
            // color.
            this.UpdateFontControls();
            this.UpdateColorPanel();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handles the <see cref="ColorPanel.Click" /> event.
        /// </summary>
        /// <param name="sender">The <see cref="ColorPanel" /> that raised the event.</param>
        /// <param name="e">A <see cref="EventArgs" /> that contains the event data.</param>
        private void ColorPanelClick(object sender, EventArgs e)
        {
            // The panel's Bounds are in the form's client coordinates, and the popup point is the
            // panel's bottom-left corner. Example: a panel at (12, 40) with height 20 gives (12,
            // 60), which PointToScreen converts to screen coordinates.
            int popupHorizontalScreenLocation = this.colorPanel.Bounds.Location.X;
            int popupVerticalScreenLocation =
                this.colorPanel.Bounds.Location.Y + this.colorPanel.Bounds.Height;
            this.ColorPicker.Show(this.PointToScreen(new Point(popupHorizontalScreenLocation, popupVerticalScreenLocation)));
        }

        /// <summary>
        /// Handles the <see cref="ColorPicker.ColorReset" /> event
        /// </summary>
        /// <param name="sender">The <see cref="sender" /> that raised the event.</param>
        /// <param name="e">A <see cref="EventArgs" /> that contains the event data.</param>
        private void ColorPickerColorReset(object sender, EventArgs e)
        {
            // Reset means no explicit color: colorSetting becomes null, so OK clears the control's
            // color setting.
            this.colorSetting = null;
            this.UpdateColorPanel();
        }

        /// <summary>
        /// Handles the <see cref="ColorPicker.ItemChanged" /> event
        /// </summary>
        /// <param name="sender">The <see cref="sender" /> that raised the event.</param>
        /// <param name="e">A <see cref="EventArgs" /> that contains the event data.</param>
        private void ColorPickerItemChanged(object sender, EventArgs e)
        {
            // Reading the ColorPicker property here finds the existing instance, since this
            // handler is wired only when that instance is created.
            this.colorSetting = this.ColorPicker.Color;
            this.UpdateColorPanel();
        }

        private void HelpButtonClick(object sender, EventArgs e)
        {
            Help.ShowHelp(this, this.helpProvider.HelpNamespace, this.helpProvider.GetHelpNavigator(this), this.helpProvider.GetHelpKeyword(this));
        }

        private void OkButtonClick(object sender, EventArgs e)
        {
            // Read before the transaction, so the lambda writes the font shown when OK was
            // clicked; a null FontInfo clears the control's font instead of storing an empty
            // value.
            FontInfo font = this.fontControl.FontInfo;

            this.control.Transactions.ExecuteTransaction(() =>
                {
                    if (font.IsNull)
                    {
                        this.control.Font = null;
                    }
                    else
                    {
                        this.control.Font = font;
                    }

                    this.control.ColorSetting = this.colorSetting;

                    // Auto size is passed as Size.Empty; otherwise the up-down values, already
                    // within MinSize and MaxSize, are truncated from decimal to int.
                    Size defaultSize = this.autoSizeRadioButton.Checked ? Size.Empty : new Size((int)this.widthUpDown.Value, (int)this.heightUpDown.Value);
                    this.control.SetSize(defaultSize, false);
                });

            //only OK if ther has not been a exception
            this.DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Handles the <see cref="RadioButton.CheckedChanged" /> event.
        /// </summary>
        /// <param name="sender">The <see cref="sender" /> that raised the event.</param>
        /// <param name="e">A <see cref="EventArgs" /> that contains the event data.</param>
        private void SizeRadioButtonCheckedChanged(object sender, EventArgs e)
        {
            // Both radio buttons share this handler. It recomputes everything from the capability
            // flags and specificSizeRadioButton, so the result is the same whichever of the two
            // events comes last.
            bool widthEnabled = (this.control.Capabilites & Elteno.Dxp.Application.HtmlTextAreaControls.HtmlTextAreaControl.CapabilitesFlags.MutableWidth) == Elteno.Dxp.Application.HtmlTextAreaControls.HtmlTextAreaControl.CapabilitesFlags.MutableWidth;
            bool heigthEnabled = (this.control.Capabilites & Elteno.Dxp.Application.HtmlTextAreaControls.HtmlTextAreaControl.CapabilitesFlags.MutableHeight) == Elteno.Dxp.Application.HtmlTextAreaControls.HtmlTextAreaControl.CapabilitesFlags.MutableHeight;
            bool sizeEnabled = widthEnabled || heigthEnabled;

            this.controlSizeLabel.Enabled = sizeEnabled;
            this.autoSizeRadioButton.Enabled = sizeEnabled;
            this.specificSizeRadioButton.Enabled = sizeEnabled;
            // Each up-down is enabled only in specific-size mode and only for a mutable axis.
            // Example: MutableWidth set, MutableHeight not, specific size checked gives width
            // enabled, height disabled and both radio buttons enabled.
            this.widthUpDown.Enabled = this.specificSizeRadioButton.Checked && widthEnabled;
            this.heightUpDown.Enabled = this.specificSizeRadioButton.Checked && heigthEnabled;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates the color panel.
        /// </summary>
        private void UpdateColorPanel()
        {
            Color? color = this.colorSetting;
            if (color != null)
            {
                // A set color paints the panel directly; null resets BackColor so the panel shows
                // its default color.
                this.colorPanel.BackColor = color.Value;
            }
            else
            {
                this.colorPanel.ResetBackColor();
            }

            // Forces a repaint so the new color appears at once.
            this.colorPanel.Invalidate();
        }

        /// <summary>
        /// Updates the font controls.
        /// </summary>
        private void UpdateFontControls()
        {
            // Without the MutableFont bit the font editor is disabled, but OK still writes
            // fontControl.FontInfo back to the control.
            bool fontEnabled = (this.control.Capabilites & Elteno.Dxp.Application.HtmlTextAreaControls.HtmlTextAreaControl.CapabilitesFlags.MutableFont) == Elteno.Dxp.Application.HtmlTextAreaControls.HtmlTextAreaControl.CapabilitesFlags.MutableFont;
            this.fontControl.Enabled = fontEnabled;
        }

        #endregion

        #region Dispose / Initialize Components

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">Resource.</param>
        protected override void Dispose(bool disposing)
        {
            // The component container is released only on explicit disposal; the base call then
            // disposes the form and its child controls.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(HtmlTextAreaControlLayoutDialog));
            this.helpButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.colorPanel = new System.Windows.Forms.Panel();
            this.colorLabel = new System.Windows.Forms.Label();
            this.controlSizeLabel = new System.Windows.Forms.Label();
            this.heightUpDown = new System.Windows.Forms.NumericUpDown();
            this.specificSizeRadioButton = new System.Windows.Forms.RadioButton();
            this.widthUpDown = new System.Windows.Forms.NumericUpDown();
            this.autoSizeRadioButton = new System.Windows.Forms.RadioButton();
            this.fontControl = new Elteno.Dxp.Forms.Components.FontControl();
            this.helpProvider = new DxpHelpProvider();
            ((System.ComponentModel.ISupportInitialize)(this.heightUpDown)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.widthUpDown)).BeginInit();
            this.SuspendLayout();
            // 
            // helpButton
            // 
            resources.ApplyResources(this.helpButton, "helpButton");
            this.helpButton.Name = "helpButton";
            this.helpButton.UseVisualStyleBackColor = true;
            this.helpButton.Click += new System.EventHandler(this.HelpButtonClick);
            // 
            // cancelButton
            // 
            resources.ApplyResources(this.cancelButton, "cancelButton");
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // okButton
            // 
            resources.ApplyResources(this.okButton, "okButton");
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Name = "okButton";
            this.okButton.UseVisualStyleBackColor = true;
            this.okButton.Click += new System.EventHandler(this.OkButtonClick);
            // 
            // colorPanel
            // 
            this.colorPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.colorPanel, "colorPanel");
            this.colorPanel.Name = "colorPanel";
            this.colorPanel.Click += new System.EventHandler(this.ColorPanelClick);
            // 
            // colorLabel
            // 
            resources.ApplyResources(this.colorLabel, "colorLabel");
            this.colorLabel.Name = "colorLabel";
            // 
            // controlSizeLabel
            // 
            resources.ApplyResources(this.controlSizeLabel, "controlSizeLabel");
            this.controlSizeLabel.Name = "controlSizeLabel";
            // 
            // heightUpDown
            // 
            this.heightUpDown.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            resources.ApplyResources(this.heightUpDown, "heightUpDown");
            this.heightUpDown.Name = "heightUpDown";
            // 
            // specificSizeRadioButton
            // 
            resources.ApplyResources(this.specificSizeRadioButton, "specificSizeRadioButton");
            this.specificSizeRadioButton.Name = "specificSizeRadioButton";
            this.specificSizeRadioButton.TabStop = true;
            this.specificSizeRadioButton.UseVisualStyleBackColor = true;
            this.specificSizeRadioButton.CheckedChanged += new System.EventHandler(this.SizeRadioButtonCheckedChanged);
            // 
            // widthUpDown
            // 
            this.widthUpDown.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            resources.ApplyResources(this.widthUpDown, "widthUpDown");
            this.widthUpDown.Name = "widthUpDown";
            // 
            // autoSizeRadioButton
            // 
            resources.ApplyResources(this.autoSizeRadioButton, "autoSizeRadioButton");
            this.autoSizeRadioButton.Name = "autoSizeRadioButton";
            this.autoSizeRadioButton.TabStop = true;
            this.autoSizeRadioButton.UseVisualStyleBackColor = true;
            this.autoSizeRadioButton.CheckedChanged += new System.EventHandler(this.SizeRadioButtonCheckedChanged);
            // 
            // fontControl
            // 
            resources.ApplyResources(this.fontControl, "fontControl");
            this.fontControl.Name = "fontControl";
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // HtmlTextAreaControlLayoutDialog
            // 
            this.AcceptButton = this.okButton;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.Controls.Add(this.fontControl);
            this.Controls.Add(this.specificSizeRadioButton);
            this.Controls.Add(this.autoSizeRadioButton);
            this.Controls.Add(this.heightUpDown);
            this.Controls.Add(this.widthUpDown);
            this.Controls.Add(this.controlSizeLabel);
            this.Controls.Add(this.colorLabel);
            this.Controls.Add(this.colorPanel);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.helpButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HtmlTextAreaControlLayoutDialog";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            ((System.ComponentModel.ISupportInitialize)(this.heightUpDown)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.widthUpDown)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        // Required designer variable.
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button helpButton;
        private System.Windows.Forms.Button cancelButton;
        private System.Windows.Forms.Button okButton;
        /// <summary>
        /// Clickable swatch showing colorSetting; clicking it opens the ColorPicker just below it.
        /// </summary>
        private System.Windows.Forms.Panel colorPanel;
        private System.Windows.Forms.Label colorLabel;
        private System.Windows.Forms.Label controlSizeLabel;
        private System.Windows.Forms.NumericUpDown widthUpDown;
        private System.Windows.Forms.NumericUpDown heightUpDown;
        private System.Windows.Forms.RadioButton autoSizeRadioButton;
        private System.Windows.Forms.RadioButton specificSizeRadioButton;
        private Elteno.Dxp.Forms.Components.FontControl fontControl;
        private DxpHelpProvider helpProvider;

        #endregion

    }
}
