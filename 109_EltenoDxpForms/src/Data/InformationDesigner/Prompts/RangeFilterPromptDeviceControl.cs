/*
 * Edits a low and a high bound for a range prompt device. Each text box is written straight into
 * the device, and per-box error icons follow the device's validity checks. Typing, leaving a box
 * and choosing a date all run ValidateLowValue or ValidateHighValue. These store the text, flag an
 * invalid value and then check the range as a whole. For Date and DateTime types, calendar buttons
 * open a drop-down MonthCalendar; the chosen date is formatted with the device's localized
 * formatter and fed back through the text box.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;

using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Data.InformationModel.Prompts;

using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Prompts {

	/// <summary>
	/// New prompt device control for making custom range prompts.
	/// </summary>
	[DesignTimeVisible(false)]
	internal class RangeFilterPromptDeviceControl : UserControl {

		/// <summary>
		/// The device receives every edit; its IsLowValueValid, IsHighValueValid and IsValidRange
		/// drive the error icons.
		/// </summary>
		RangeFilterPromptDevice promptDevice;
		/// <summary>
		/// The device's localized formatter, used both to parse box text for the calendar and to
		/// format the chosen date.
		/// </summary>
		IDataFormatter dataFormatter;

		/// <summary>
		/// True only for Date and DateTime data types; decides whether the calendar buttons are
		/// visible.
		/// </summary>
		bool dateEnabled;

		private IContainer components;
		private TextBox lowValueTextBox;
		private TextBox highValueTextBox;
		private ErrorProvider errorProvider1;
		private Label label2;
		private Label label1;
		private Button highValueCalendarButton;
		private Button lowValueCalendarButton;

		#region Constructors
		/// <summary>
		/// Hide the default constructor 
		/// </summary>
		private RangeFilterPromptDeviceControl() {
			InitializeComponent();
		}

		/// <summary>
		/// Create a new control based on the promptDevice passed.
		/// </summary>
		/// <param name="promptDevice"></param>
		public RangeFilterPromptDeviceControl(RangeFilterPromptDevice promptDevice)
			: this() {
			Robustness.ValidateArgumentNotNull("promptDevice", promptDevice);

			// Must be assigned before the text boxes are filled: setting Text fires TextChanged,
			// which is wired in InitializeComponent and writes into this device.
			this.promptDevice = promptDevice;

			if ( DataTypes.ToDataType(promptDevice.Definition.DataType) == DataType.Date ||
				DataTypes.ToDataType(promptDevice.Definition.DataType) == DataType.DateTime)
				dateEnabled = true;
			
			lowValueCalendarButton.Visible = dateEnabled;
			highValueCalendarButton.Visible = dateEnabled;

			dataFormatter = promptDevice.LocalizedFormatter;

			lowValueTextBox.Text = promptDevice.LowValue;
			highValueTextBox.Text = promptDevice.HighValue;
			// Validating runs in addition to TextChanged, so a value is checked both while typing
			// and when focus leaves the box.
			lowValueTextBox.Validating += new CancelEventHandler(lowValueTextBox_Validating);
			highValueTextBox.Validating += new CancelEventHandler(highValueTextBox_Validating);
		}
		#endregion

		#region Event Handlers

		private void lowValueTextBox_Validating(object sender, CancelEventArgs e) {
			ValidateLowValue();
		}

		private void ValidateLowValue() {
			// The text is stored even when invalid; validity is then read back from the device.
			promptDevice.LowValue = lowValueTextBox.Text;
			Control control = lowValueTextBox;

			if (!promptDevice.IsLowValueValid) {
				SetError(control, Localization.Format(Resources.PromptWizard_InvalidValue));
			} else {
				SetError(control, string.Empty);
			}

			ValidateTextRange(control);
		}

		private void highValueTextBox_Validating(object sender, CancelEventArgs e) {
			ValidateHighValue();
		}

		private void ValidateHighValue() {
			promptDevice.HighValue = highValueTextBox.Text;
			Control control = highValueTextBox;

			if (!promptDevice.IsHighValueValid) {
				SetError(control, Localization.Format(Resources.PromptWizard_InvalidValue));
			} else {
				SetError(control, string.Empty);
			}

			ValidateTextRange(control);
		}

		private void ValidateTextRange(Control control) {
			// The range is judged only when both ends are valid, so a single bad value keeps its
			// own message.
			if (!promptDevice.IsLowValueValid || !promptDevice.IsHighValueValid)
				return;
			// Clear removes the icons from both boxes, so a range error shows only on the box
			// whose change triggered this check.
			errorProvider1.Clear();
			if (!promptDevice.IsValidRange) {
				SetError(control, Resources.PromptWizard_InvalidRange);
			}
		}

		private void SetError(Control control, string errorMessage) {
			// Icons sit to the left of the box; an empty message removes the icon.
			errorProvider1.SetIconAlignment(control, ErrorIconAlignment.MiddleLeft);
			errorProvider1.SetError(control, errorMessage);
		}

		private void lowValueCalendarButton_Click(object sender, EventArgs e) {
			Control control = sender as Control;
			if (control != null)
				ShowCalendar(control, lowValueTextBox.Text, new DateRangeEventHandler(lowValueCalender_DateSelected));
		}

		private void highValueCalendarButton_Click(object sender, EventArgs e) {
			Control control = sender as Control;
			if (control != null)
				ShowCalendar(control, highValueTextBox.Text, new DateRangeEventHandler(highValueCalender_DateSelected));
		}

		/// <summary>
		/// Opens the calendar on the date parsed from the box, or on today if parsing fails. The
		/// date is clamped into the calendar's MinDate to MaxDate span before SetDate.
		/// </summary>
		private void ShowCalendar(Control control, string dateValue, DateRangeEventHandler target) {

			MonthCalendar calendar = new MonthCalendar();
			object tempDate;
			DateTime selectedDate = DateTime.Now;
			if (dataFormatter.TryParse(dateValue, out tempDate))
				selectedDate = (DateTime)tempDate;

			DateTime preferedDate = calendar.MaxDate.Ticks < selectedDate.Ticks ? calendar.MaxDate : selectedDate;
			preferedDate = calendar.MinDate.Ticks > preferedDate.Ticks ? calendar.MinDate : preferedDate;
			calendar.SetDate(preferedDate);
			calendar.DateSelected += new DateRangeEventHandler(target);

			// Hosting the calendar in a ToolStripDropDown shows it as a pop-up just below the
			// clicked button, converted to screen coordinates.
			ToolStripControlHost cck = new ToolStripControlHost(calendar);
			ToolStripDropDown cd = new ToolStripDropDown();
			cd.Items.Add(cck);
			Point location = control.Location;
			location.Y += control.Height;
			cd.Show(this.PointToScreen(location));
		}

		private void lowValueCalender_DateSelected(object sender, DateRangeEventArgs e) {
			MonthCalendar calendar = sender as MonthCalendar;
			if (calendar != null) {
				// Setting Text already runs ValidateLowValue through TextChanged. The calendar's
				// Parent is the hosting drop-down, and hiding it closes the pop-up.
				lowValueTextBox.Text = dataFormatter.Format(calendar.SelectionStart);
				calendar.Parent.Hide();
				ValidateLowValue();
			}
		}

		private void highValueCalender_DateSelected(object sender, DateRangeEventArgs e) {
			MonthCalendar calendar = sender as MonthCalendar;
			if (calendar != null) {
				DateTime selectedDate = calendar.SelectionStart;
				// The high bound becomes the last second of the picked day, e.g. 5 March turns
				// into 5 March 23:59:59, so that day falls inside the range.
				selectedDate = new DateTime(selectedDate.Year, selectedDate.Month, selectedDate.Day, 23, 59,59);
				highValueTextBox.Text = dataFormatter.Format(selectedDate);
				calendar.Parent.Hide();
				ValidateHighValue();
			}
		}

		private void lowValueTextBox_TextChanged(object sender, EventArgs e) {
			ValidateLowValue();
		}

		private void highValueTextBox_TextChanged(object sender, EventArgs e) {
			ValidateHighValue();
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
			ComponentResourceManager resources = new ComponentResourceManager(typeof(RangeFilterPromptDeviceControl));
			this.lowValueTextBox = new TextBox();
			this.highValueTextBox = new TextBox();
			this.errorProvider1 = new ErrorProvider(this.components);
			this.label1 = new Label();
			this.label2 = new Label();
			this.lowValueCalendarButton = new Button();
			this.highValueCalendarButton = new Button();
			((ISupportInitialize)(this.errorProvider1)).BeginInit();
			this.SuspendLayout();
			// 
			// lowValueTextBox
			// 
			resources.ApplyResources(this.lowValueTextBox, "lowValueTextBox");
			this.lowValueTextBox.Name = "lowValueTextBox";
			this.lowValueTextBox.TextChanged += new EventHandler(this.lowValueTextBox_TextChanged);
			// 
			// highValueTextBox
			// 
			resources.ApplyResources(this.highValueTextBox, "highValueTextBox");
			this.highValueTextBox.Name = "highValueTextBox";
			this.highValueTextBox.TextChanged += new EventHandler(this.highValueTextBox_TextChanged);
			// 
			// errorProvider1
			// 
			this.errorProvider1.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			this.errorProvider1.ContainerControl = this;
			// 
			// label1
			// 
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			// 
			// label2
			// 
			resources.ApplyResources(this.label2, "label2");
			this.label2.Name = "label2";
			// 
			// lowValueCalendarButton
			// 
			resources.ApplyResources(this.lowValueCalendarButton, "lowValueCalendarButton");
			this.lowValueCalendarButton.Image = Resources.Calendar;
			this.lowValueCalendarButton.Name = "lowValueCalendarButton";
			this.lowValueCalendarButton.UseVisualStyleBackColor = true;
			this.lowValueCalendarButton.Click += new EventHandler(this.lowValueCalendarButton_Click);
			// 
			// highValueCalendarButton
			// 
			resources.ApplyResources(this.highValueCalendarButton, "highValueCalendarButton");
			this.highValueCalendarButton.Image = Resources.Calendar;
			this.highValueCalendarButton.Name = "highValueCalendarButton";
			this.highValueCalendarButton.UseVisualStyleBackColor = true;
			this.highValueCalendarButton.Click += new EventHandler(this.highValueCalendarButton_Click);
			// 
			// RangeFilterPromptDeviceControl
			// 
			this.Controls.Add(this.highValueCalendarButton);
			this.Controls.Add(this.lowValueCalendarButton);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.highValueTextBox);
			this.Controls.Add(this.lowValueTextBox);
			this.Name = "RangeFilterPromptDeviceControl";
			resources.ApplyResources(this, "$this");
			((ISupportInitialize)(this.errorProvider1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}

}
