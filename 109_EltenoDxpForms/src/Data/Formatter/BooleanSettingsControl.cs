/*
 * Shows one sample string per boolean display style in a list box and keeps the chosen style in a
 * BooleanSettings object held in the control's Tag. The constructor stores a new settings object
 * in Tag before filling the list, because UpdateDisplayValues reads Settings. Choosing an entry
 * writes the matching DisplayValue back and raises SettingsChanged. Refresh moves the selection to
 * match the current settings.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.Formatter
{
    [SuppressMessage("Microsoft.Usage", "CA2240:ImplementISerializableCorrectly", Justification = "Base type ISerializable is never used for serialization.")]
    internal partial class BooleanSettingsControl : UserControl, IFormatterSettingsControl
    {
        /// <summary>
        /// EventHandler for settings changed in the presentation.
        /// See <see cref="SettingsChanged"/>.
        /// </summary>
        public event EventHandler SettingsChanged;

        public BooleanSettingsControl()
        {
            InitializeComponent();

            // Settings reads and writes Tag, so Tag must hold a BooleanSettings before
            // UpdateDisplayValues runs. The Settings getter casts Tag to BooleanSettings, so
            // assigning any other IFormatterSettings makes later reads throw InvalidCastException.
            BooleanSettings settings = new BooleanSettings();
            Tag = settings;
            
            UpdateDisplayValues();
        }

        public string DisplayName
        {
            get { return Localization.Format(Properties.Resources.FormatterSettings_BooleanCategory); }
        }

        public FormattingTypes Type
        {
            get { return FormattingTypes.Boolean; }
        }

        public IFormatterSettings Settings
        {
            get
            {
                return (BooleanSettings)Tag;
            }
            set
            {
                Tag = value;
            }
        }

        public DataFormatterBase GetFormatter()
        {
            return Settings.GetFormatter();
        }

        public void SetFormatter(DataFormatterBase formatter)
        {
            Settings.SetFormatter(formatter);
        }

        public override void Refresh()
        {
            base.Refresh();
            BooleanSettings settings = (BooleanSettings)Settings;

            // If DisplayValue is not in DisplayValues, IndexOf gives -1 and the selection is
            // cleared. Setting a different index raises SelectedIndexChanged, so Refresh itself
            // can raise SettingsChanged.
            ListBoxTypes.SelectedIndex = settings.DisplayValues.IndexOf(settings.DisplayValue);
        }

        private void UpdateDisplayValues()
        {
            // The loop below changes DisplayValue on the object returned by Clone rather than on
            // the object held in Tag while it builds each sample.
            BooleanSettings settings =
                (BooleanSettings)(((BooleanSettings)Settings)).Clone();

            ListBoxTypes.Items.Clear();
            // Items are added in DisplayValues order, so list index i matches DisplayValues[i].
            // The selection handler and Refresh both depend on this.
            foreach (BooleanFormatter.TrueFalseDisplayValues displayValue in settings.DisplayValues)
            {
                settings.DisplayValue = displayValue;
                ListBoxTypes.Items.Add(settings.GetSampleString(false));
            }
        }

        private void ListBoxTypes_SelectedIndexChanged(object sender, EventArgs e)
        {
            // -1 means no selection, for example after Items.Clear or an unmatched Refresh. No
            // setting changes and no event is raised then.
            if (ListBoxTypes.SelectedIndex == -1)
            {
                return;
            }

            BooleanSettings settings = (BooleanSettings) Settings;
            settings.DisplayValue = settings.DisplayValues[ListBoxTypes.SelectedIndex];
            
            OnSettingsChanged(e);
        }

        private void OnSettingsChanged(EventArgs e)
        {
            if (SettingsChanged != null)
            {
                SettingsChanged(this, e);
            }
        }
    }
}
