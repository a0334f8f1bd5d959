/*
 * Lets the user view and edit font family, size, bold and italic for one or several fonts at once,
 * as a WinForms user control. SetFonts condenses the input fonts into a FontSettings, whose flags
 * mark which properties all inputs share, and loads the combo boxes from it, showing an empty
 * entry where values differ. User selections update that same FontSettings, set or clear flags,
 * and raise FontInfoChanged; a caller can then use ApplySettings to write only the flagged values
 * onto each font. All handlers share the isUpdating field, so selection changes made by code are
 * not taken as user edits. Installed font families are enumerated on the first drop-down of the
 * family box.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.Styles;
using FontStyle = System.Drawing.FontStyle;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Components
{
    /// <summary>
    /// Composite editor of four combo boxes; in each box an empty first item means the values
    /// differ, and the family box also holds a default-font label and FontInfo items.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class FontControl : UserControl
    {
        /// <summary>
        /// One bit per font property; in FontSettings a set bit means the property has one value to
        /// show and apply, and a cleared bit means the inputs disagree or the user blanked the
        /// field.
        /// </summary>
        [Flags]
        public enum PropertyFlags
        {
            None = 0,
            Family = 1,
            Size = 2,
            Bold = 4,
            Italic = 8,
            Underline = 16,
            Strikeout = 32,
        }

        /// <summary>
        /// Pairs a representative FontInfo with the flags that say which of its values count;
        /// ApplySettings copies only the flagged values.
        /// </summary>
        public class FontSettings
        {
            /// <summary>
            /// Enumerates the input once into a list, then compares every font with the first:
            /// Family case-insensitively, the other five properties with ==. Example: {family A,
            /// size 10, bold} and {family a, size 12, bold}, otherwise equal, give every flag
            /// except Size. FontInfo keeps the first font's values, including the ones that are not
            /// shared.
            /// </summary>
            public FontSettings(IEnumerable<global::Elteno.Dxp.Framework.Styles.FontInfo> fontInfos)
            {
                PropertyFlags = PropertyFlags.None;

                List<global::Elteno.Dxp.Framework.Styles.FontInfo> fonts = fontInfos.ToList();

                // With no fonts nothing is shared, so the flags stay None and the new FontInfo is
                // only a placeholder.
                if (fonts.Count == 0)
                {
                    FontInfo = new global::Elteno.Dxp.Framework.Styles.FontInfo();
                    return;
                }

                var firstFont = fonts.First();
                PropertyFlags |= fonts.All(f => string.Equals(f.Family, firstFont.Family, StringComparison.OrdinalIgnoreCase)) ? PropertyFlags.Family : PropertyFlags.None;
                PropertyFlags |= fonts.All(f => f.Bold == firstFont.Bold) ? PropertyFlags.Bold : PropertyFlags.None;
                PropertyFlags |= fonts.All(f => f.Size == firstFont.Size) ? PropertyFlags.Size : PropertyFlags.None;
                PropertyFlags |= fonts.All(f => f.Italic == firstFont.Italic) ? PropertyFlags.Italic : PropertyFlags.None;
                PropertyFlags |= fonts.All(f => f.Underline == firstFont.Underline) ? PropertyFlags.Underline : PropertyFlags.None;
                PropertyFlags |= fonts.All(f => f.Strikeout == firstFont.Strikeout) ? PropertyFlags.Strikeout : PropertyFlags.None;

                FontInfo = firstFont;
            }

            /// <summary>
            /// Passes a one-element array holding a default FontInfo, so each comparison is against
            /// itself and all six flags end up set.
            /// </summary>
            public FontSettings() : this(new global::Elteno.Dxp.Framework.Styles.FontInfo[1])
            {
            }


            public global::Elteno.Dxp.Framework.Styles.FontInfo FontInfo { get; set; }
            public PropertyFlags PropertyFlags { get; set; }

            /// <summary>
            /// True if any bit of flag is set, so a combined argument such as Bold|Italic passes
            /// when only one of them is present.
            /// </summary>
            public bool HasProperty(PropertyFlags flag)
            {
                return (PropertyFlags & flag) != PropertyFlags.None;
            }

            /// <summary>
            /// Multiline text of the flags and the current values.
            /// </summary>
            public override string ToString()
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                builder.AppendLine("Flags: " + PropertyFlags.ToString());
                builder.AppendLine("Family: " + FontInfo.Family);
                builder.AppendLine("Size: " + FontInfo.Size.ToString());
                builder.AppendLine("Bold: " + FontInfo.Bold.ToString());
                builder.AppendLine("Italic: " + FontInfo.Italic.ToString());
                builder.AppendLine("Underline: " + FontInfo.Underline.ToString());
                return builder.ToString();
            }

            /// <summary>
            /// Builds a new FontInfo that takes each flagged property from these settings and every
            /// other property from font. Example: flags Family|Bold with FontInfo {family A, bold
            /// true}, applied to {family B, size 12, italic true}, give {family A, size 12, bold
            /// true, italic true}.
            /// </summary>
            public global::Elteno.Dxp.Framework.Styles.FontInfo ApplySettings(global::Elteno.Dxp.Framework.Styles.FontInfo font)
            {
                return new global::Elteno.Dxp.Framework.Styles.FontInfo(
                        HasProperty(PropertyFlags.Family) ? FontInfo.Family : font.Family,
                        HasProperty(PropertyFlags.Size) ? FontInfo.Size : font.Size,
                        HasProperty(PropertyFlags.Bold) ? FontInfo.Bold : font.Bold,
                        HasProperty(PropertyFlags.Italic) ? FontInfo.Italic : font.Italic,
                        HasProperty(PropertyFlags.Strikeout) ? FontInfo.Strikeout : font.Strikeout,
                        HasProperty(PropertyFlags.Underline) ? FontInfo.Underline : font.Underline
                    );
            }
        }
        /// <summary>
        /// Current shared and edited settings; SetFonts replaces the whole object, and the
        /// selection handlers change it in place.
        /// </summary>
        private FontSettings fontSettings;
        /// <summary>
        /// Set while code changes combo box items or selections, so the SelectedIndexChanged
        /// handlers return early instead of recording a user edit.
        /// </summary>
        private bool isUpdating;
        /// <summary>
        /// Installed families collected on the first family drop-down; afterwards it is set to
        /// null, which the DropDown handler treats as "already populated".
        /// </summary>
        IList<FontInfo> availableFonts = new List<FontInfo>();

        /// <summary>
        /// Raised once per SetFonts call and after each accepted user edit; the argument is the
        /// control's own FontSettings instance, so later edits change the object a subscriber
        /// already holds.
        /// </summary>
        public event EventHandler<FontSettings> FontInfoChanged;

        /// <summary>
        /// Representative font of the current settings, including user edits; values whose flag is
        /// cleared are simply those of the first input font.
        /// </summary>
        public FontInfo FontInfo
        {
            get { return fontSettings.FontInfo; }
        }

        /// <summary>
        /// Each box starts with the empty entry on top. Only the size box selects it, and its
        /// handler ignores the empty entry, so construction raises no FontInfoChanged.
        /// </summary>
        public FontControl()
        {
            InitializeComponent();
            fontSettings = new FontSettings();
            
            InitFontComboBox();
            InitSizeComboBox();
            InitBooleanComboBox(boldComboBox);
            InitBooleanComboBox(italicComboBox);
        }

        /// <summary>
        /// Empty entry first, then the default-font label; the drop-down handler adds the installed
        /// families later.
        /// </summary>
        private void InitFontComboBox()
        {
            AddEmptyItemFirst(fontNameComboBox);
            fontNameComboBox.Items.Add(Resources.FontControlDefaultFont);
        }

        private void InitSizeComboBox()
        {
            AddEmptyItemFirst(sizeComboBox);
            sizeComboBox.Items.Add(Resources.FontControlValueDefault);
            // Sizes are boxed ints in points; UpdateSizeComboBox selects them by passing an int of
            // the same value.
            sizeComboBox.Items.AddRange(new object[] { 6, 7, 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 28, 36, 48, 72 });
            sizeComboBox.SelectedIndex = 0;
        }

        /// <summary>
        /// Items are empty (values differ), Default (null value), Yes (true) and No (false);
        /// HandleBooleanSelectionChanged maps them back.
        /// </summary>
        private static void InitBooleanComboBox(ComboBox comboBox)
        {
            AddEmptyItemFirst(comboBox);
            comboBox.Items.Add(Resources.FontControlValueDefault);
            comboBox.Items.Add(Resources.FontControlValueYes);
            comboBox.Items.Add(Resources.FontControlValueNo);
        }

        /// <summary>
        /// A null font is replaced by a default FontInfo, and on this path the bold and italic
        /// boxes are always enabled.
        /// </summary>
        public void SetFont(FontInfo? fontInfo)
        {
            SetFonts(new[] { fontInfo ?? new FontInfo() }, true);
        }

        /// <summary>
        /// The update methods run under isUpdating, so their selection changes neither set flags
        /// nor raise events; one FontInfoChanged is raised at the end instead. Enabling happens
        /// after the values are loaded, so a disabled box still shows the shared value.
        /// </summary>
        public void SetFonts(IEnumerable<FontInfo> fontInfos, bool enableBoldAndItalicComboboxes)
        {
            fontSettings = new FontSettings(fontInfos);
            isUpdating = true;
            UpdateFontFamily();
            UpdateSizeComboBox();
            UpdateBooleanComboBox(PropertyFlags.Bold, boldComboBox);
            UpdateBooleanComboBox(PropertyFlags.Italic, italicComboBox);
            boldComboBox.Enabled = enableBoldAndItalicComboboxes;
            italicComboBox.Enabled = enableBoldAndItalicComboboxes;
            isUpdating = false;
            OnFontInfoChanged();
        }

        /// <summary>
        /// Picks the family selection. A shared family whose value is null selects index 0. A
        /// shared named family selects the matching FontInfo item, compared case-insensitively, or
        /// appends one if none matches. Mixed families put the empty entry on top and select it.
        /// </summary>
        private void UpdateFontFamily()
        {
            int selectedIndex = -1;

            string family;
            FontInfo fontInfo = fontSettings.FontInfo;
            family = fontInfo.Family;

            if (fontSettings.HasProperty(PropertyFlags.Family))
            {
                RemoveEmptyFirstItem(fontNameComboBox);
                fontInfo = fontSettings.FontInfo;
                if (fontInfo.Family == null)
                {
                    // Index 0 is the default-font label here, because the empty entry was just
                    // removed and both initialization and repopulation put the label first.
                    selectedIndex = 0;
                }
                else
                {
                    for (int i = 0; i < fontNameComboBox.Items.Count; i++)
                    {
                        object item = fontNameComboBox.Items[i];
                        if (item is FontInfo)
                        {
                            if (string.Equals(((FontInfo)item).Family, family, StringComparison.OrdinalIgnoreCase))
                            {
                                selectedIndex = i;
                                break;
                            }
                        }
                    }

                    // if we didn't find the font in the combobox, add it
                    if (selectedIndex == -1)
                    {
                        // Before the first drop-down the box holds no FontInfo items, so installed
                        // families are appended here too; repopulation clears these items.
                        fontNameComboBox.Items.Add(fontSettings.FontInfo);

                        // the selected index will be the last element in the list
                        selectedIndex = fontNameComboBox.Items.Count - 1;
                    }
                }
            }
            else
            {
                AddEmptyItemFirst(fontNameComboBox);
                selectedIndex = 0;
            }

            fontNameComboBox.SelectedIndex = selectedIndex;
        }

        /// <summary>
        /// Owner-draw renderer: the empty entry gets only a background, the default-font label is
        /// drawn in the control's font, and each FontInfo is drawn as its family name in that
        /// family at the control's size.
        /// </summary>
        private void FontNameComboBox_DrawItem(object sender, DrawItemEventArgs e)
        {
            //if e.index = -1 most likely the drop-down is empty so just skip
            if (e.Index == -1 || e.Index >= fontNameComboBox.Items.Count)
            {
                return;
            }

            e.Graphics.ConfigureTextRenderingHint();

            e.DrawBackground();

            if ((e.State & DrawItemState.Focus) != 0)
            {
                e.DrawFocusRectangle();
            }

            object item = fontNameComboBox.Items[e.Index];
            if (!item.Equals(string.Empty))
            {
                if (item.Equals(Resources.FontControlDefaultFont))
                {
                    using (Brush brush = new SolidBrush(e.ForeColor))
                    {
                        e.Graphics.DrawString(Resources.FontControlDefaultFont, Font, brush, e.Bounds);
                    }
                }
                else
                {
                    FontInfo fontInfo = (FontInfo)item;
                    using (Brush brush = new SolidBrush(e.ForeColor))
                    {
                        // CreateFont returns null when the family cannot be loaded, and then the
                        // item shows only its background.
                        using (Font font = CreateFont(fontInfo.Family))
                        {
                            if ((null != font))
                            {
                                e.Graphics.DrawString(font.Name, font, brush, e.Bounds);
                            }
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns a font of the named family at the control's size, in the first style the family
        /// supports, testing Regular, Bold, Italic, Underline and Strikeout in that order. A family
        /// with none of these yields a copy of the control's font. The caller owns and disposes the
        /// result.
        /// </summary>
        private Font CreateFont(string name)
        {
            FontFamily family;
            try
            {
                family = new FontFamily(name);
            }
            catch (ArgumentException)
            {
                return null;
            }

            float size = Font.Size;
            if (family.IsStyleAvailable(FontStyle.Regular))
            {
                return new Font(family, size, FontStyle.Regular);
            }
            if (family.IsStyleAvailable(FontStyle.Bold))
            {
                return new Font(family.Name, size, FontStyle.Bold);
            }
            if (family.IsStyleAvailable(FontStyle.Italic))
            {
                return new Font(family.Name, size, FontStyle.Italic);
            }
            if (family.IsStyleAvailable(FontStyle.Underline))
            {
                return new Font(family.Name, size, FontStyle.Underline);
            }
            if (family.IsStyleAvailable(FontStyle.Strikeout))
            {
                return new Font(family.Name, size, FontStyle.Strikeout);
            }
            return (Font)Font.Clone();
        }

        /// <summary>
        /// Fills the family list on first open, under a wait cursor and with isUpdating set, so
        /// clearing and refilling the items does not count as a user choice. The finally block
        /// restores the cursor and the flag even if enumeration throws.
        /// </summary>
        private void FontNameComboBox_DropDown(object sender, EventArgs e)
        {
            //Only populate if availableFonts have not been added, prevents this to being called twice
            if (null != availableFonts)
            {
                Cursor previousCursur = Cursor.Current;
                fontNameComboBox.SuspendLayout();
                try
                {
                    Cursor.Current = Cursors.WaitCursor;
                    fontNameComboBox.UseWaitCursor = true;
                    isUpdating = true;

                    PopulateFontInfos();
                    PopulateFontFamilyComboBox();
                }
                finally
                {
                    fontNameComboBox.UseWaitCursor = false;
                    fontNameComboBox.ResumeLayout();
                    Cursor.Current = previousCursur;
                    isUpdating = false;
                }
            }
        }

        /// <summary>
        /// Rebuilds the list as the default-font label followed by one FontInfo per installed
        /// family. It then reapplies the current settings, so the earlier selection or empty entry
        /// is restored against the new items.
        /// </summary>
        private void PopulateFontFamilyComboBox()
        {
            fontNameComboBox.SuspendLayout();
            try
            {
                fontNameComboBox.Items.Clear();
                fontNameComboBox.Update();
                fontNameComboBox.Items.Add(Resources.FontControlDefaultFont);
                foreach (FontInfo fontInfo in availableFonts)
                {
                    fontNameComboBox.Items.Add(fontInfo);
                }
                availableFonts = null; //Not needed anymore
                UpdateFontFamily();
            }
            finally
            {
                fontNameComboBox.ResumeLayout();
            }
        }

        /// <summary>
        /// Builds one FontInfo per installed family at the combo box's font size, marking the first
        /// supported style in the order Regular, Bold, Italic, Strikeout, Underline; for Regular
        /// all style values stay null. Families that support none of these are skipped.
        /// </summary>
        private void PopulateFontInfos()
        {
            float size = fontNameComboBox.Font.Size;
            foreach (FontFamily fontFamily in FontFamily.Families)
            {
                FontInfo? candidateInfo = null;
                if (fontFamily.IsStyleAvailable(FontStyle.Regular))
                {
                    candidateInfo = new FontInfo(fontFamily.Name, size, null, null, null, null);
                }
                else if (fontFamily.IsStyleAvailable(FontStyle.Bold))
                {
                    candidateInfo = new FontInfo(fontFamily.Name, size, true, null, null, null);
                }
                else if (fontFamily.IsStyleAvailable(FontStyle.Italic))
                {
                    candidateInfo = new FontInfo(fontFamily.Name, size, null, true, null, null);
                }
                else if (fontFamily.IsStyleAvailable(FontStyle.Strikeout))
                {
                    candidateInfo = new FontInfo(fontFamily.Name, size, null, null, true, null);
                }
                else if (fontFamily.IsStyleAvailable(FontStyle.Underline))
                {
                    candidateInfo = new FontInfo(fontFamily.Name, size, null, null, null, true);
                }
                if (candidateInfo != null)
                {
                    availableFonts.Add(candidateInfo.Value);
                }
            }
        }

        /// <summary>
        /// Records a user's family pick. The empty entry is ignored, the default-font label sets
        /// the family to null, and a FontInfo item copies its family; in both of the last two cases
        /// the family flag is set and the event raised.
        /// </summary>
        private void FontNameComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }

            object item = fontNameComboBox.SelectedItem;

            if (string.Empty.Equals(item))
            {
                return;
            }

            fontSettings.PropertyFlags |= PropertyFlags.Family;

            if (item is FontInfo)
            {
                fontSettings.FontInfo = fontSettings.FontInfo.SetFamily(((FontInfo)item).Family);
            }
            else
            {
                fontSettings.FontInfo = fontSettings.FontInfo.SetFamily(null);
            }

            OnFontInfoChanged();
        }

        /// <summary>
        /// Shows the shared size in points: FontInfo.Size is converted with PixelsToPoints and
        /// rounded to an int. A null size selects Default, and a size that is not shared selects
        /// the empty entry.
        /// </summary>
        private void UpdateSizeComboBox()
        {
            UpdateEmptyItem(PropertyFlags.Size, sizeComboBox);

            if (fontSettings.HasProperty(PropertyFlags.Size))
            {
                RemoveEmptyFirstItem(sizeComboBox);
                float? size = fontSettings.FontInfo.Size;
                if (size != null)
                {
                    float pointSize = FontInfo.PixelsToPoints(size.Value);
                    // The int cast matters: a boxed float would not match any of the boxed int
                    // items.
                    sizeComboBox.SelectedItem = (int)Math.Round(pointSize);
                }
                else
                {
                    sizeComboBox.SelectedItem = Resources.FontControlValueDefault;
                }
            }
            else
            {
                AddEmptyItemFirst(sizeComboBox);
                sizeComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Keeps the empty "values differ" entry present exactly when the flag is cleared.
        /// </summary>
        private void UpdateEmptyItem(PropertyFlags propertyFlag, ComboBox comboBox)
        {
            if (fontSettings.HasProperty(propertyFlag))
            {
                RemoveEmptyFirstItem(comboBox);
            }
            else
            {
                AddEmptyItemFirst(comboBox);
            }
        }

        /// <summary>
        /// Inserts the empty entry at index 0 unless it is already there, so repeated calls leave a
        /// single one.
        /// </summary>
        private static void AddEmptyItemFirst(ComboBox comboBox)
        {
            if (comboBox.Items.Count == 0 || !comboBox.Items[0].Equals(string.Empty))
            {
                comboBox.Items.Insert(0, string.Empty);
            }
        }

        /// <summary>
        /// Removes index 0 only if it is the empty entry; otherwise the box is left as it is.
        /// </summary>
        private static void RemoveEmptyFirstItem(ComboBox comboBox)
        {
            if (comboBox.Items.Count > 0 && comboBox.Items[0].Equals(string.Empty))
            {
                comboBox.Items.RemoveAt(0);
            }
        }

        private void BoldComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            HandleBooleanSelectionChanged(PropertyFlags.Bold, boldComboBox);
        }

        private void ItalicComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            HandleBooleanSelectionChanged(PropertyFlags.Italic, italicComboBox);
        }

        /// <summary>
        /// Shared by the bold and italic boxes. Picking the empty entry clears the flag, so
        /// ApplySettings keeps each font's own value, and returns without raising the event.
        /// Default, Yes and No set the flag and store null, true or false.
        /// </summary>
        private void HandleBooleanSelectionChanged(PropertyFlags propertyFlag, ComboBox box)
        {
            if (isUpdating)
            {
                return;
            }

            object item = box.SelectedItem;

            if (string.Empty.Equals(item))
            {
                fontSettings.PropertyFlags &= ~propertyFlag;
                return;
            }

            fontSettings.PropertyFlags |= propertyFlag;

            bool? result = null;
            if (Resources.FontControlValueYes.Equals(item))
            {
                result = true;
            }
            else if (Resources.FontControlValueNo.Equals(item))
            {
                result = false;
            }

            var currentFontSettings = fontSettings.FontInfo;

            switch (propertyFlag)
            {
                case PropertyFlags.Bold:
                    fontSettings.FontInfo = currentFontSettings.SetBold(result);
                    break;
                case PropertyFlags.Italic:
                    fontSettings.FontInfo = currentFontSettings.SetItalic(result);
                    break;
                case PropertyFlags.Underline:
                    fontSettings.FontInfo = currentFontSettings.SetUnderline(result);
                    break;
                case PropertyFlags.Strikeout:
                    fontSettings.FontInfo = currentFontSettings.SetStrikeout(result);
                    break;
            }
            OnFontInfoChanged();
        }

        /// <summary>
        /// Reverse of HandleBooleanSelectionChanged: a cleared flag selects the empty entry;
        /// otherwise null, true and false select Default, Yes and No.
        /// </summary>
        private void UpdateBooleanComboBox(PropertyFlags propertyFlag, ComboBox comboBox)
        {
            UpdateEmptyItem(propertyFlag, comboBox);

            if (!fontSettings.HasProperty(propertyFlag))
            {
                comboBox.SelectedItem = string.Empty;
                return;
            }

            bool? value = null;
            FontInfo fontInfo = fontSettings.FontInfo;

            switch (propertyFlag)
            {
                case PropertyFlags.None:
                    comboBox.SelectedItem = string.Empty;
                    return;
                case PropertyFlags.Bold:
                    value = fontInfo.Bold;
                    break;
                case PropertyFlags.Italic:
                    value = fontInfo.Italic;
                    break;
                case PropertyFlags.Underline:
                    value = fontInfo.Underline;
                    break;
                case PropertyFlags.Strikeout:
                    value = fontInfo.Strikeout;
                    break;
            }

            if (value == null)
            {
                comboBox.SelectedItem = Resources.FontControlValueDefault;
            }
            else if (value.Value)
            {
                comboBox.SelectedItem = Resources.FontControlValueYes;
            }
            else
            {
                comboBox.SelectedItem = Resources.FontControlValueNo;
            }
        }

        /// <summary>
        /// Records a size pick. The empty entry is ignored and leaves the flag as it is. Default
        /// stores a null size. A number is taken as points, converted with PointsToPixels and
        /// rounded to a whole pixel count before it is stored.
        /// </summary>
        private void SizeComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (isUpdating)
            {
                return;
            }

            object item = sizeComboBox.SelectedItem;

            if (string.Empty.Equals(item))
            {
                return;
            }

            if (Resources.FontControlValueDefault.Equals(item))
            {
                fontSettings.PropertyFlags |= PropertyFlags.Size;
                fontSettings.FontInfo = fontSettings.FontInfo.SetSize(null);
            }
            else
            {
                int value;
                // The items are ints, so parsing their text gives back the point value; an item
                // that fails to parse changes nothing but still raises the event.
                if (Int32.TryParse(sizeComboBox.SelectedItem.ToString(), out value))
                {
                    fontSettings.PropertyFlags |= PropertyFlags.Size;
                    double rounded = Math.Round(FontInfo.PointsToPixels(value));
                    fontSettings.FontInfo = fontSettings.FontInfo.SetSize((float)rounded);
                }
            }
            OnFontInfoChanged();
        }

        /// <summary>
        /// Raises FontInfoChanged with the live settings object when there is a subscriber.
        /// </summary>
        private void OnFontInfoChanged()
        {
            if (FontInfoChanged != null)
            {
                FontInfoChanged.Invoke(this, fontSettings);
            }
        }

        /// <summary>
        /// Designer component container, released in Dispose when set.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private ComboBox sizeComboBox;
        private Label sizeLabel;
        private ComboBox italicComboBox;
        private Label italicLabel;
        private ComboBox fontNameComboBox;
        private Label fontLabel;
        private ComboBox boldComboBox;
        private Label boldLabel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: every box is a DropDownList, so only listed items can be chosen. The
        /// family box is OwnerDrawFixed, so FontNameComboBox_DrawItem paints its items, and its
        /// DropDown event starts the family load. Texts and positions come from the resource
        /// manager.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FontControl));
            this.sizeComboBox = new ComboBox();
            this.sizeLabel = new Label();
            this.italicComboBox = new ComboBox();
            this.italicLabel = new Label();
            this.fontNameComboBox = new ComboBox();
            this.fontLabel = new Label();
            this.boldComboBox = new ComboBox();
            this.boldLabel = new Label();
            this.SuspendLayout();
            // 
            // sizeComboBox
            // 
            this.sizeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.sizeComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.sizeComboBox, "sizeComboBox");
            this.sizeComboBox.Name = "sizeComboBox";
            this.sizeComboBox.SelectedIndexChanged += new EventHandler(this.SizeComboBox_SelectedIndexChanged);
            // 
            // sizeLabel
            // 
            resources.ApplyResources(this.sizeLabel, "sizeLabel");
            this.sizeLabel.Name = "sizeLabel";
            // 
            // italicComboBox
            // 
            this.italicComboBox.DisplayMember = "Family";
            this.italicComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.italicComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.italicComboBox, "italicComboBox");
            this.italicComboBox.Name = "italicComboBox";
            this.italicComboBox.SelectedIndexChanged += new EventHandler(this.ItalicComboBox_SelectedIndexChanged);
            // 
            // italicLabel
            // 
            resources.ApplyResources(this.italicLabel, "italicLabel");
            this.italicLabel.Name = "italicLabel";
            // 
            // fontNameComboBox
            // 
            this.fontNameComboBox.DisplayMember = "FamilyName";
            this.fontNameComboBox.DrawMode = DrawMode.OwnerDrawFixed;
            this.fontNameComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.fontNameComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.fontNameComboBox, "fontNameComboBox");
            this.fontNameComboBox.Name = "fontNameComboBox";
            this.fontNameComboBox.DrawItem += new DrawItemEventHandler(this.FontNameComboBox_DrawItem);
            this.fontNameComboBox.DropDown += new EventHandler(this.FontNameComboBox_DropDown);
            this.fontNameComboBox.SelectedIndexChanged += new EventHandler(this.FontNameComboBox_SelectedIndexChanged);
            // 
            // fontLabel
            // 
            resources.ApplyResources(this.fontLabel, "fontLabel");
            this.fontLabel.Name = "fontLabel";
            // 
            // boldComboBox
            // 
            this.boldComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            this.boldComboBox.FormattingEnabled = true;
            resources.ApplyResources(this.boldComboBox, "boldComboBox");
            this.boldComboBox.Name = "boldComboBox";
            this.boldComboBox.SelectedIndexChanged += new EventHandler(this.BoldComboBox_SelectedIndexChanged);
            // 
            // boldLabel
            // 
            resources.ApplyResources(this.boldLabel, "boldLabel");
            this.boldLabel.Name = "boldLabel";
            // 
            // FontControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.boldComboBox);
            this.Controls.Add(this.boldLabel);
            this.Controls.Add(this.sizeComboBox);
            this.Controls.Add(this.sizeLabel);
            this.Controls.Add(this.italicComboBox);
            this.Controls.Add(this.italicLabel);
            this.Controls.Add(this.fontNameComboBox);
            this.Controls.Add(this.fontLabel);
            this.Name = "FontControl";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
