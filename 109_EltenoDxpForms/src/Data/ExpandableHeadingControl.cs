/*
 * A heading bar with a label and an image button that toggles an Expanded flag. The flag shows or
 * hides one associated control and switches the button image. Label clicks, label double-clicks
 * and button clicks all toggle the flag, unless Disabled is set or a non-left mouse button was
 * used. UpdateExpanded is the one place that syncs the image and the target's visibility. It runs
 * on Load and whenever ControlToExpand, Expanded or DesignExperience is set. At design time,
 * DesignExperience can keep the target visible so it stays editable. The background panel paints a
 * vertical gradient with a border when ShowGradientBackground is true.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data
{    
    /// <summary>
    /// Similar to the expanding and collapsing nodes in a tree view, 
    /// but without all the additional functionality that comes with a tree view.
    /// </summary>
    /// <remarks>
    /// Typically used on forms with a number of hidable controls
    /// </remarks>
    [DoNotUseOutsideAssembly]
    [System.ComponentModel.DefaultEvent("ExpandedChanged")]
    class ExpandableHeadingControl : UserControl
    {
        /// <summary>
        /// The single control whose Visible follows Expanded. When it is null, only the button
        /// image changes.
        /// </summary>
        private Control controlToExpand;
        /// <summary>
        /// The backing field for Expanded. It starts false, so the control begins collapsed.
        /// </summary>
        bool expanded;
        /// <summary>
        /// The backing field for Disabled, checked by each click handler before toggling.
        /// </summary>
        bool disabled;

        public ExpandableHeadingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Running UpdateExpanded on Load applies the initial state before first display. With the
        /// defaults, the target is hidden and image 0 is shown.
        /// </summary>
        private void ExpandableViewHeader_Load(object sender, EventArgs e)
        {
            UpdateExpanded();
        }

        /// <summary>
        /// The tool tip that shows up when the mouse hovers over 
        /// the header.
        /// </summary>
        public string ToolTip
        {
            get
            {
                // Read from the label only. The setter writes the label and the button together,
                // so both always show the same tip.
                return generalToolTip.GetToolTip(this.headingLabel);
            }
            set
            {
                generalToolTip.SetToolTip(this.headingLabel, value);
                generalToolTip.SetToolTip(this.expandButton, value);
            }
        }

        /// <summary>
        /// Determines if the expandable heading can be clicked to toggle 
        /// the expansion.
        /// </summary>
        [System.ComponentModel.Category("Behavior")]
        [System.ComponentModel.DefaultValue(false)]
        public bool Disabled
        {
            get
            {
                return disabled;
            }
            set
            {
                disabled = value;

                // The button's Enabled is kept as the inverse of Disabled. The label stays
                // clickable, but its handlers check the flag.
                if (disabled)
                {
                    this.expandButton.Enabled = false;
                }
                else
                {
                    this.expandButton.Enabled = true;
                }
            }
        }

        /// <summary>
        /// The font of the base user control
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public override Font Font
        {
            get
            {
                // Hidden from the property grid by Browsable(false). HeadingFont is the property
                // that styles the visible heading text.
                return base.Font;
            }
            set
            {
                base.Font = value;
            }
        }

        /// <summary>
        /// The font of the heading label
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        public Font HeadingFont
        {
            get
            {
                return this.headingLabel.Font;
            }
            set
            {
                // This changes only the label's font, not the font of the control itself.
                this.headingLabel.Font = value;
            }
        }

        bool showGradientBackground = true;
        /// <summary>
        /// Show the default two tone gradient background or not
        /// </summary>
        [System.ComponentModel.Category("Appearance")]
        [System.ComponentModel.DefaultValue(true)]
        public bool ShowGradientBackground
        {
            get
            {
                return showGradientBackground;
            }
            set
            {
                // This value is read only by the background panel's Paint handler.
                showGradientBackground = value;

                this.Invalidate();
            }
        }

        /// <summary>
        /// The text of the heading label
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Always)] 
        [System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Visible)]         
        public override string Text 
        {
            get
            {
                // The control's own Text is redirected to the heading label. The attributes keep
                // it visible in the designer and serialized by it.
                return this.headingLabel.Text;
            }
            set
            {
                this.headingLabel.Text = value;
            }
        }

        [System.ComponentModel.DefaultValue(true)]
        public override bool AutoSize
        {
            get
            {
                return base.AutoSize;
            }
            set
            {
                // AutoSize is forwarded to the label as well, so the label sizes to its text
                // whenever the control does.
                base.AutoSize = value;

                this.headingLabel.AutoSize = value;
            }
        }

        /// <summary>
        /// The control that should be shown and hidden when the header is shown and hidden
        /// </summary>
        [System.ComponentModel.Category("Behavior")]
        public Control ControlToExpand
        {
            get
            {
                return controlToExpand;
            }
            set 
            {
                // At design time the previous target is made visible again before it is replaced.
                // Otherwise a control hidden by the designer would stay invisible after being
                // detached.
                if (this.DesignMode)
                {
                    if (controlToExpand != null)
                    {
                        this.controlToExpand.Visible = true;
                    }
                }

                controlToExpand = value;

                // This applies the current expanded state to the new target immediately.
                UpdateExpanded();
            }
        }

        /// <summary>
        /// Expanded changed, fired from the user clicking the heading 
        /// or the expanded value changed by setting the expanded property
        /// </summary>
        public event EventHandler ExpandedChanged;

        /// <summary>
        /// Is this ExpandableViewHeader expanded, if so the ControlsToExpand are shown
        /// </summary>
        [System.ComponentModel.Category("Layout")]
        [System.ComponentModel.DefaultValue(false)]
        public bool Expanded
        {
            get
            {
                return expanded;
            }
            set 
            {
                // Only a real change does anything. Setting the current value again neither
                // updates the visuals nor raises ExpandedChanged.
                if (value != expanded)
                {
                    expanded = value;

                    UpdateExpanded();

                    // The event fires after UpdateExpanded, so handlers already see the target's
                    // new visibility. It fires for both user clicks and code that sets the
                    // property.
                    if (ExpandedChanged != null)
                    {
                        ExpandedChanged.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// The default makes the designer mirror runtime behaviour, hiding the target while
        /// collapsed.
        /// </summary>
        ExpandableHeadingControlDesignExperience designExperience = ExpandableHeadingControlDesignExperience.HideCollapsedControls;

        /// <summary>
        /// Changes how the expandable header control behaves at design time.
        /// </summary>
        [System.ComponentModel.Category("Design")]
        [System.ComponentModel.DefaultValue(ExpandableHeadingControlDesignExperience.HideCollapsedControls)]
        public ExpandableHeadingControlDesignExperience DesignExperience
        {
            get
            {
                return designExperience;
            }
            set
            {
                designExperience = value;

                UpdateExpanded();
            }
        }

        /// <summary>
        /// Syncs the button image and the target's visibility with the expanded flag. It is safe to
        /// call repeatedly, because it only assigns values derived from the current fields.
        /// </summary>
        private void UpdateExpanded()
        {
            if (expanded)
            {
                // Index 1 is the image keyed FilterPanelTableCollapse.png and index 0 is
                // FilterPanelTableExpand.png. So a collapsed heading shows the expand image and an
                // expanded one shows the collapse image.
                this.expandButton.ImageIndex = 1;
            }
            else
            {
                this.expandButton.ImageIndex = 0;
            }

            if (controlToExpand != null)
            {
                if (this.DesignMode)
                {
                    // Only HideCollapsedControls makes the designer follow the flag. Any other
                    // DesignExperience value keeps the target visible for editing.
                    if (designExperience == ExpandableHeadingControlDesignExperience.HideCollapsedControls)
                    {
                        controlToExpand.Visible = expanded;
                    }
                    else
                    {
                        controlToExpand.Visible = true;
                    }
                }
                else
                {
                    // At run time visibility always equals the flag, whatever DesignExperience is
                    // set to.
                    controlToExpand.Visible = expanded;
                }
            }
        }    

        private void expandButton_Click(object sender, EventArgs e)
        {
            // Mouse clicks arrive as MouseEventArgs, so a right or middle click is ignored.
            // Keyboard activation passes plain EventArgs and still toggles.
            if (IsMouseEventAndNotLeftMouseButton(e)) { return; }
            if (!disabled)
            {
                // Going through the property, not the field, so the visuals update and
                // ExpandedChanged is raised.
                Expanded = !Expanded;
            }
        }

        private void headingLabel_Click(object sender, EventArgs e)
        {
            // Same rule as the button: only left-button or non-mouse clicks toggle, and never
            // while disabled.
            if (IsMouseEventAndNotLeftMouseButton(e)) { return; }
            if (!disabled)
            {
                Expanded = !Expanded;
            }
        }

        /// <summary>
        /// A double-click on the label toggles by the same rules as a single click.
        /// </summary>
        private void headingLabel_DoubleClick(object sender, EventArgs e)
        {
            if (IsMouseEventAndNotLeftMouseButton(e)) { return; }
            if (!disabled)
            {
                Expanded = !Expanded;
            }
        }


        //Function to check if the Mouse Event is Done on the Left Button of Mouse or not
        private bool IsMouseEventAndNotLeftMouseButton(EventArgs e)
        {
            MouseEventArgs mouseEvent = e as MouseEventArgs;
            if (mouseEvent != null && mouseEvent.Button != MouseButtons.Left)
                return true;
            return false;
        }

        private void bakgroundPanel_Paint(object sender, PaintEventArgs e)
        {
            if (showGradientBackground)
            {
                // Empty clip rectangles are skipped, because LinearGradientBrush throws when given
                // a zero width or height.
                if (e.ClipRectangle.Width > 0)
                {
                    if (e.ClipRectangle.Height > 0)
                    {
                        Color lightest = SystemColors.ControlLightLight;
                        Color lighter = SystemColors.ControlLight;
                        // darker starts with the same colour as lighter. It is swapped out below
                        // only when that colour matches the plain Control colour.
                        Color darker = SystemColors.ControlLight;

                        // When ControlLight and Control have the same ARGB value, a border in that
                        // colour would not stand out, so ControlDark is used for it instead.
                        if (darker.ToArgb() == SystemColors.Control.ToArgb())
                        {
                            darker = SystemColors.ControlDark;
                        }

                        // The fill and the border are positioned from the panel's full client
                        // area, not from the clip rectangle.
                        Rectangle clientRect = backgroundPanel.ClientRectangle;

                        // The gradient runs top to bottom from ControlLightLight to ControlLight.
                        // The brush's extent is taken from the area being repainted.
                        using (LinearGradientBrush brush = new LinearGradientBrush(e.ClipRectangle, lightest, lighter, LinearGradientMode.Vertical))
                        {
                            using (Pen pen = new Pen(darker))
                            {
                                // Width and height are reduced by one because DrawRectangle draws
                                // one pixel past its size. This keeps the right and bottom border
                                // lines inside the panel. For example, a 100x20 client area gives
                                // a 99x19 rectangle.
                                Rectangle rect = new Rectangle(clientRect.X, clientRect.Y, clientRect.Width - 1, clientRect.Height - 1);

                                e.Graphics.FillRectangle(brush, rect);

                                e.Graphics.DrawRectangle(pen, rect);                               
                            }
                        }
                    }
                }
            }
        }

        #region Component Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label headingLabel;
        private System.Windows.Forms.Button expandButton;
        /// <summary>
        /// Holds two images, index 0 and index 1, chosen by UpdateExpanded through
        /// expandButton.ImageIndex.
        /// </summary>
        private System.Windows.Forms.ImageList images;
        /// <summary>
        /// Shared by the label and the button through the ToolTip property.
        /// </summary>
        private System.Windows.Forms.ToolTip generalToolTip;
        /// <summary>
        /// The panel hosts the label and the button, and its Paint handler draws the gradient.
        /// </summary>
        private System.Windows.Forms.Panel backgroundPanel;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            // components owns the image list and the tooltip, so both are disposed together with
            // the control.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExpandableHeadingControl));
            this.headingLabel = new System.Windows.Forms.Label();
            this.expandButton = new System.Windows.Forms.Button();
            this.images = new System.Windows.Forms.ImageList(this.components);
            this.generalToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.backgroundPanel = new System.Windows.Forms.Panel();
            this.backgroundPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // headingLabel
            // 
            resources.ApplyResources(this.headingLabel, "headingLabel");
            this.headingLabel.AutoEllipsis = true;
            this.headingLabel.BackColor = System.Drawing.Color.Transparent;
            this.headingLabel.Name = "headingLabel";
            this.headingLabel.DoubleClick += new System.EventHandler(this.headingLabel_DoubleClick);
            this.headingLabel.Click += new System.EventHandler(this.headingLabel_Click);
            // 
            // expandButton
            // 
            this.expandButton.BackColor = System.Drawing.Color.Transparent;
            this.expandButton.FlatAppearance.BorderSize = 0;
            this.expandButton.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
            this.expandButton.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.expandButton, "expandButton");
            this.expandButton.ImageList = this.images;
            this.expandButton.Name = "expandButton";
            this.expandButton.UseVisualStyleBackColor = false;
            this.expandButton.Click += new System.EventHandler(this.expandButton_Click);
            // 
            // images
            // 
            this.images.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("images.ImageStream")));
            this.images.TransparentColor = System.Drawing.Color.Fuchsia;
            this.images.Images.SetKeyName(0, "FilterPanelTableExpand.png");
            this.images.Images.SetKeyName(1, "FilterPanelTableCollapse.png");
            // 
            // backgroundPanel
            // 
            this.backgroundPanel.Controls.Add(this.headingLabel);
            this.backgroundPanel.Controls.Add(this.expandButton);
            resources.ApplyResources(this.backgroundPanel, "backgroundPanel");
            this.backgroundPanel.Name = "backgroundPanel";
            this.backgroundPanel.Paint += new System.Windows.Forms.PaintEventHandler(this.bakgroundPanel_Paint);
            // 
            // ExpandableHeadingControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.backgroundPanel);
            this.Name = "ExpandableHeadingControl";
            this.Load += new System.EventHandler(this.ExpandableViewHeader_Load);
            this.backgroundPanel.ResumeLayout(false);
            this.backgroundPanel.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion

    }
}
