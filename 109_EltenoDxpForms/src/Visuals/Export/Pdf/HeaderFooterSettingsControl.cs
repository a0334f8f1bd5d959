/*
 * Connects the three header or footer section editors (left, center and right) to a
 * PdfHeaderFooter. Each section pairs a combo box of section types with a text box that is enabled
 * only for the Text type. Initialize fills the combos, LoadSettings pushes a PdfHeaderFooter into
 * the controls, and the Settings property reads them back. Edits to the combos, text boxes or font
 * raise SettingsChanged. A 500 ms timer and click counter let a quick run of presses in a text box
 * select all of its text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Application.Export.Pdf;
using Elteno.Dxp.Application.Export.Pdf.Settings;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using System.Timers;


namespace Elteno.Dxp.Forms.Visuals.Export.Pdf
{
    [DoNotUseOutsideAssembly]
    internal partial class HeaderFooterSettingsControl : UserControl
    {
        private int controlIndex = 0;

        /// <summary>
        /// Runs for 500 ms after the first press in a text box; when it elapses, the press sequence
        /// counted in clickNumber is abandoned.
        /// </summary>
        private System.Timers.Timer clickTimer;
        /// <summary>
        /// Running total of e.Clicks for the press sequence in clickedTextBox; it is reset when a
        /// new sequence starts.
        /// </summary>
        private int clickNumber = 0;
        /// <summary>
        /// Text box where the current press sequence began, or null when no sequence is open.
        /// </summary>
        private TextBox clickedTextBox;

        /// <summary>
        /// Wraps a section type so the combo boxes show localized text, while SectionType still
        /// gives the enum value back.
        /// </summary>
        private class HeaderFooterSectionTypePresentation
        {
            private readonly string sectionTypeLocalText;
            private readonly HeaderFooterSectionType sectionType;

            public HeaderFooterSectionTypePresentation(HeaderFooterSectionType sectionType)
            {
                this.sectionType = sectionType;
                sectionTypeLocalText = LocalizationManager.GetLocalizedTextForHeaderFooterSectionType(sectionType);
            }

            public HeaderFooterSectionType SectionType
            {
                get { return sectionType; }
            }

            public override string ToString()
            {
                return sectionTypeLocalText;
            }

            /// <summary>
            /// Equality depends only on SectionType, so two separately built wrappers for the same
            /// type compare equal.
            /// </summary>
            public override bool Equals(object obj)
            {
                var check = obj as HeaderFooterSectionTypePresentation;
                return check != null && check.SectionType == SectionType;
            }

            public override int GetHashCode()
            {
                const int seed = 13;
                const int val = 7;

                unchecked
                {
                    // 13 * 7 = 91 plus the enum's own hash code; unchecked lets the sum wrap
                    // instead of throwing on overflow.
                    return seed * val + sectionType.GetHashCode();
                }
            }
        }

        /// <summary>
        /// Used for the label and the Settings getter until LoadSettings or the font dialog
        /// replaces it.
        /// </summary>
        private Font selectedFont = SystemFonts.DefaultFont;

        public HeaderFooterSettingsControl()
        {
            InitializeComponent();

            // The interval is in milliseconds, so it gives the length of the press-counting window
            // in TextBoxSection_MouseDown.
            clickTimer = new System.Timers.Timer(500);
            clickTimer.Elapsed += ClickTimer_Elapsed;
        }

        public event EventHandler SettingsChanged;

        public PdfHeaderFooter Settings
        {
            get
            {
                var headerFooter = new PdfHeaderFooter();

                // A disabled box means its combo holds a non-Text type. If all three boxes are
                // enabled and empty, a default PdfHeaderFooter is returned without a font or
                // sections.
                if (!string.IsNullOrEmpty(textBoxLeft.Text) || !textBoxLeft.Enabled || !string.IsNullOrEmpty(textBoxCenter.Text) || !textBoxCenter.Enabled || !string.IsNullOrEmpty(textBoxRight.Text) || !textBoxRight.Enabled)
                {
                    headerFooter.Font = selectedFont.ConvertToSfFont();
                    // The label's ForeColor stores the chosen font color, which LoadSettings and
                    // the font dialog set.
                    headerFooter.FontColor = labelFont.ForeColor;

                    headerFooter.Left = GetHeaderFooterSectionFromGui(comboBoxLeft, textBoxLeft);
                    headerFooter.Middle = GetHeaderFooterSectionFromGui(comboBoxCenter, textBoxCenter);
                    headerFooter.Right = GetHeaderFooterSectionFromGui(comboBoxRight, textBoxRight);
                }

                return headerFooter;
            }
        }

        public int ControlIndex
        {
            get
            {
                return controlIndex;
            }
            set
            {
                controlIndex = value;
            }
        }

        public void Initialize()
        {
            // LoadSettings and the Settings getter rely on the combo items added here, so this
            // call must come first.
            PopulateComboBoxes();
            PopulateTooltips();

            labelFont.Text = string.Format(CultureInfo.CurrentCulture, "{0} ({1})", selectedFont.Name, selectedFont.Size.ToString(CultureInfo.CurrentCulture));
        }

        public void LoadSettings(PdfHeaderFooter settings)
        {
            if (settings != null)
            {
                // Setting SelectedIndex and Text below fires SelectedIndexChanged and TextChanged,
                // so loading settings also raises SettingsChanged and updates which text boxes are
                // enabled.
                selectedFont = settings.Font.ConvertToSystemDrawing();
                labelFont.ForeColor = settings.FontColor;

                LoadHeaderFooterSection(settings.Left, comboBoxLeft, textBoxLeft);
                LoadHeaderFooterSection(settings.Middle, comboBoxCenter, textBoxCenter);
                LoadHeaderFooterSection(settings.Right, comboBoxRight, textBoxRight);
            }

            // The label is refreshed even when settings is null, so it still shows the current
            // font.
            labelFont.Text = string.Format(CultureInfo.CurrentCulture, "{0} ({1})", selectedFont.Name, selectedFont.Size.ToString(CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// The hard-coded indices 0 to 3 assume the combo items are in Enum.GetValues order, as
        /// PopulateComboBoxes adds them. Only the Text case writes the text box. For other types
        /// the old text stays, and unlisted types leave the combo unchanged.
        /// </summary>
        private static void LoadHeaderFooterSection(HeaderFooterSection section, ComboBox sectionCombo, TextBox customTextTextBox)
        {
            switch (section.SectionType)
            {
                case HeaderFooterSectionType.Text:
                    sectionCombo.SelectedIndex = 0;
                    customTextTextBox.Text = section.Text;
                    break;
                case HeaderFooterSectionType.Title:
                    sectionCombo.SelectedIndex = 1;
                    break;
                case HeaderFooterSectionType.PageNumber:
                    sectionCombo.SelectedIndex = 2;
                    break;
                case HeaderFooterSectionType.TotalPages:
                    sectionCombo.SelectedIndex = 3;
                    break;
                default:
                    break;
            }
        }

        private static List<HeaderFooterSectionTypePresentation> GenerateHeaderFooterSectionTypes()
        {
            var sectionTypes = new List<HeaderFooterSectionTypePresentation>();
            foreach (HeaderFooterSectionType sectionType in Enum.GetValues(typeof(HeaderFooterSectionType)))
            {
                sectionTypes.Add(new HeaderFooterSectionTypePresentation(sectionType));
            }
            return sectionTypes;
        }

        private static HeaderFooterSection GetHeaderFooterSectionFromGui(ComboBox sectionTypeCombo, TextBox customTextTextBox)
        {
            // Reads the wrapper from the combo's selected item; the text box is used only for the
            // Text type.
            var sectionType = (sectionTypeCombo.SelectedItem as HeaderFooterSectionTypePresentation).SectionType;
            switch (sectionType)
            {
                case HeaderFooterSectionType.Text:
                    return new HeaderFooterSection(customTextTextBox.Text);
                case HeaderFooterSectionType.Title:
                    return new HeaderFooterSection(HeaderFooterSectionType.Title);
                case HeaderFooterSectionType.PageNumber:
                    return new HeaderFooterSection(HeaderFooterSectionType.PageNumber);
                case HeaderFooterSectionType.TotalPages:
                    return new HeaderFooterSection(HeaderFooterSectionType.TotalPages);
                default:
                    throw new ArgumentException("Unexpected HeaderFooterSectionType");
            }
        }

        private void PopulateTooltips()
        {
            toolTip.SetToolTip(comboBoxLeft, Resources.PdfExportLeftTooltip);
            toolTip.SetToolTip(textBoxLeft, Resources.PdfExportLeftTooltip);
            toolTip.SetToolTip(comboBoxCenter, Resources.PdfExportCenterTooltip);
            toolTip.SetToolTip(textBoxCenter, Resources.PdfExportCenterTooltip);
            toolTip.SetToolTip(comboBoxRight, Resources.PdfExportRightTooltip);
            toolTip.SetToolTip(textBoxRight, Resources.PdfExportRightTooltip);
        }

        private void PopulateComboBoxes()
        {
            comboBoxLeft.Items.Clear();
            comboBoxCenter.Items.Clear();
            comboBoxRight.Items.Clear();

            // A new wrapper list is built for each call, and each wrapper instance is shared by
            // all three combos.
            foreach (var presentation in GenerateHeaderFooterSectionTypes())
            {
                comboBoxLeft.Items.Add(presentation);
                comboBoxCenter.Items.Add(presentation);
                comboBoxRight.Items.Add(presentation);
            }

            // Index 0 is the first enum value, and each assignment fires
            // ComboBox_SelectedIndexChanged.
            comboBoxLeft.SelectedIndex = 0;
            comboBoxCenter.SelectedIndex = 0;
            comboBoxRight.SelectedIndex = 0;
        }

        private void ComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedItem is null when no item is selected, for example at index -1. In that case
            // nothing is changed or raised.
            var value = (sender as ComboBox).SelectedItem as HeaderFooterSectionTypePresentation;

            if (value == null)
            {
                return;
            }

            if (sender == comboBoxLeft)
            {
                textBoxLeft.Enabled = (value.SectionType == HeaderFooterSectionType.Text);
            }
            else if (sender == comboBoxCenter)
            {
                textBoxCenter.Enabled = (value.SectionType == HeaderFooterSectionType.Text);
            }
            else if (sender == comboBoxRight)
            {
                textBoxRight.Enabled = (value.SectionType == HeaderFooterSectionType.Text);
            }

            if (SettingsChanged != null)
            {
                SettingsChanged.Invoke(this, null);
            }
        }

        private void ButtonChangeFont_Click(object sender, EventArgs e)
        {
            // ShowColor lets the same dialog choose the color, which is kept in
            // labelFont.ForeColor.
            FontDialog dialog = new FontDialog();
            dialog.ShowColor = true;

            dialog.Font = selectedFont;
            dialog.Color = labelFont.ForeColor;

            // Nothing changes and no event is raised unless the dialog returns OK.
            if (dialog.ShowDialog(MainForm.Current) == DialogResult.OK)
            {
                selectedFont = dialog.Font;
                labelFont.Text = string.Format(CultureInfo.CurrentCulture, "{0} ({1})", dialog.Font.Name, dialog.Font.Size.ToString(CultureInfo.CurrentCulture));
                labelFont.ForeColor = dialog.Color;

                if (SettingsChanged != null)
                {
                    SettingsChanged.Invoke(this, null);
                }
            }
        }

        private void TextBox_Enter(object sender, EventArgs e)
        {
            TextBox textBox = sender as TextBox;
            textBox.SelectAll();
            // Sets a flag so the next Click selects all the text again, and a box entered by mouse
            // then ends up fully selected.
            textBox.Tag = true;
        }

        private void ClickTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Stops the timer so it fires only once per sequence; clearing clickedTextBox makes
            // the next press start a new count.
            clickTimer.Stop();

            clickedTextBox = null;
        }

        private void TextBoxSection_MouseDown(object sender, MouseEventArgs e)
        {
            if (clickedTextBox != null)
            {
                // Presses add their e.Clicks to the total. For example, presses reporting 1, 2 and
                // 1 reach 4 and select all. A total that passes 4 without equalling it selects
                // nothing, and the timer then ends the sequence.
                clickNumber += e.Clicks;
                if (clickNumber == 4)
                {
                    clickTimer.Stop();
                    clickedTextBox.SelectAll();
                    clickNumber = 0;
                    clickedTextBox = null;
                    return;
                }
            }
            else
            {
                // Opens a sequence on this box, starts the count with this press and starts the
                // 500 ms window.
                clickedTextBox = sender as TextBox;
                clickNumber = e.Clicks;
                clickTimer.Start();
            }
        }

        private void TextBox_Click(object sender, EventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // The flag is true only after TextBox_Enter. It is cleared here, so later clicks
            // inside the box place the caret normally.
            if ((bool)textBox.Tag)
            {
                textBox.SelectAll();
                textBox.Tag = false;
            }

        }

        /// <summary>
        /// Fires on every text change, including the changes made by LoadSettings.
        /// </summary>
        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            if (SettingsChanged != null)
            {
                SettingsChanged.Invoke(this, null);
            }
        }
    }
}
