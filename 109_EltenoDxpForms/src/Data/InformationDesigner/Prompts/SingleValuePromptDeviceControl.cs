/*
 * Edits a prompt device's single value through one text box. The text is parsed with the device's
 * localized formatter, and the parsed object, or null for empty text, is stored on the device. For
 * time-based data types other than plain Time, a button opens a drop-down calendar; its choice is
 * written into the text box, which runs the same parsing. Invalid text shows an error icon and
 * leaves the device's previous value untouched.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.InformationModel;

using Elteno.Dxp.Data.InformationModel.Prompts;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities;

using Elteno.Dxp.Forms.Framework;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Prompts {
	/// <summary>
	/// New control for working with prompts
	/// </summary>
	[DesignTimeVisible(false)]
	internal class SingleValuePromptDeviceControl : UserControl {
		private SingleValuePromptDevice promptDevice;
        /// <summary>
        /// The device's localized formatter, read once in the constructor and used for the initial
        /// display and for the calendar.
        /// </summary>
        private IDataFormatter formatter;
        private IContainer components;
        private Label label1;
        private ErrorProvider errorProvider1;
        private TextBox dateTextBox;
        private Button datePickerButton;

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        private SingleValuePromptDeviceControl()
            : base() {
            this.InitializeComponent();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="promptDevice"></param>
        public SingleValuePromptDeviceControl (SingleValuePromptDevice promptDevice)
            :this() {
            Robustness.ValidateArgumentNotNull("promptDevice", promptDevice);

            this.promptDevice = promptDevice;

            formatter = promptDevice.LocalizedFormatter;

            // Time-based types other than Time get the calendar button; a plain Time value has no
            // date part to pick.
            if (this.promptDevice.DataType.IsTime) {
                this.datePickerButton.Visible = this.promptDevice.DataType != DataType.Time;

                // A stored value is shown formatted. A missing value on a non-nullable definition
                // is replaced by the current time, written to both the device and the box; a
                // nullable one stays empty.
                if (this.promptDevice.Value != null) {
                    this.dateTextBox.Text = formatter.Format(this.promptDevice.Value);
                }
                else if (!this.promptDevice.Definition.Nullable) {
                    // If we have no value and the prompt is defined as nonNullable, we change the prompt value to the current time 
                    // and update the text field to display that value.
                    DateTime now = DateTime.Now;
                    this.promptDevice.Value = now;
                    this.dateTextBox.Text = formatter.Format(now);
                    
                }
            }
            else {
                this.datePickerButton.Visible = false;
                
                if (this.promptDevice.Value != null) {
                    this.dateTextBox.Text = promptDevice.LocalizedFormatter.Format(this.promptDevice.Value);
                }
            }
            // The handlers are attached after the initial text is set, so filling the box does not
            // parse it. From then on, both leaving the box and each text change parse it.
            this.dateTextBox.Leave +=new EventHandler(dateTextBox_Leave);
            this.dateTextBox.TextChanged += new EventHandler(dateTextBox_Leave);
        }
        #endregion

        #region Event Handlers


        private void datePickerButton_Click(object sender, EventArgs e) {
            Control control = sender as Control;
            if (control != null)
                ShowCalendar(control, dateTextBox.Text, new DateRangeEventHandler(calender_DateSelected));
        }

        private void ShowCalendar(Control control, string dateValue, 
                                   DateRangeEventHandler target) {
            MonthCalendar calendar = new MonthCalendar();
            object tempDate;
            DateTime selectedDate = System.DateTime.Now;
            if (formatter.TryParse(dateValue, out tempDate))
                selectedDate = (DateTime)tempDate;

            // Clamps into the calendar's allowed span: a parsed date after MaxDate opens at
            // MaxDate and one before MinDate opens at MinDate; unparsable text opens at today.
            DateTime preferedDate = calendar.MaxDate.Ticks < selectedDate.Ticks ? calendar.MaxDate : selectedDate;
            preferedDate = calendar.MinDate.Ticks > preferedDate.Ticks ? calendar.MinDate : preferedDate;
            calendar.SetDate(preferedDate);
            calendar.DateSelected += new DateRangeEventHandler(target);
            
            ToolStripControlHost cck = new ToolStripControlHost(calendar);
            ToolStripDropDown cd = new ToolStripDropDown();
            cd.Items.Add(cck);
            Point location = control.Location;
            location.Y += control.Height;
            cd.Show(this.PointToScreen(location));
        }

        private void calender_DateSelected(object sender, DateRangeEventArgs e) {
            MonthCalendar calendar = sender as MonthCalendar;
            if (calendar != null) {
                DateTime selectedDate = calendar.SelectionStart;
                // The chosen day is stored as its last second, e.g. 5 March becomes 5 March
                // 23:59:59. Setting Text then fires TextChanged, which parses the text into the
                // device. Parent is the hosting drop-down, hidden to close the pop-up.
                selectedDate = new DateTime(selectedDate.Year, selectedDate.Month, selectedDate.Day, 23, 59, 59);
                this.dateTextBox.Text = formatter.Format(selectedDate);
                calendar.Parent.Hide();
            }
        }

        private void dateTextBox_Leave(object sender, EventArgs e) {
            object dateTimeObj = null;
            // Empty text counts as valid and sets the value to null, because dateTimeObj keeps its
            // null initial value.
            if (this.dateTextBox.Text.Length == 0 || promptDevice.LocalizedFormatter.TryParse(this.dateTextBox.Text, out dateTimeObj)) {
                this.errorProvider1.Clear();
                this.promptDevice.Value = dateTimeObj;
            }
            else {
				// Unparsable text leaves the device value as it was; the icon is moved to the left
				// of the box only for the date types that show the picker.
				if (promptDevice.DataType.IsTime && promptDevice.DataType != DataType.Time) {
					errorProvider1.SetIconAlignment(this.dateTextBox, ErrorIconAlignment.MiddleLeft);
				}
                this.errorProvider1.SetError(this.dateTextBox, Localization.Format(Resources.PromptWizard_InvalidValue));
            }
        }
        #endregion

        #region Component Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SingleValuePromptDeviceControl));
            this.label1 = new Label();
            this.errorProvider1 = new ErrorProvider(this.components);
            this.dateTextBox = new TextBox();
            this.datePickerButton = new Button();
            ((ISupportInitialize)(this.errorProvider1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // errorProvider1
            // 
            this.errorProvider1.BlinkStyle = ErrorBlinkStyle.NeverBlink;
            this.errorProvider1.ContainerControl = this;
            // 
            // dateTextBox
            // 
            resources.ApplyResources(this.dateTextBox, "dateTextBox");
            this.dateTextBox.Name = "dateTextBox";
            // 
            // datePickerButton
            // 
            this.datePickerButton.Image = Resources.Calendar;
            resources.ApplyResources(this.datePickerButton, "datePickerButton");
            this.datePickerButton.Name = "datePickerButton";
            this.datePickerButton.UseVisualStyleBackColor = true;
            this.datePickerButton.Click += new EventHandler(this.datePickerButton_Click);
            // 
            // SingleValuePromptDeviceControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.datePickerButton);
            this.Controls.Add(this.dateTextBox);
            this.Controls.Add(this.label1);
            this.Name = "SingleValuePromptDeviceControl";
            ((ISupportInitialize)(this.errorProvider1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
