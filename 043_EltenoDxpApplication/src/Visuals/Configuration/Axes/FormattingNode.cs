/*
 * Shared base for axis formatting nodes: subclasses pick the axis, and the static helpers here do
 * the work through FormattingWebAdapter. Apply and reset first check that the axis reports a data
 * type that can be formatted. They then wrap the axis's formatting host in a single adapter for
 * the given category. Settings creation returns the item list, an isDefault flag and a JSON form
 * of the custom formatting settings. Those custom settings use short-symbol scheme preferences
 * loaded when the node is constructed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.FormatterSettings;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.FormattingControl;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes
{
    internal abstract class FormattingNode
    {
        /// <summary>
        /// Captured once in the constructor, so each node keeps the preference schemes returned at
        /// its creation.
        /// </summary>
        private readonly ImmutableList<ShortFormattingSymbolScheme> shortFormattingSymbolSchemePreferences;

        public abstract void ApplyFormattingOption(FormatterKey formatOption, Action<DataFormatterBase, FormattingTypes, Elteno.Dxp.Data.DataType> setFormatter,
            Func<DataFormatterBase> getFormatter, CategoryKey key);

        public abstract void ResetFormatting(CategoryKey key);

        public abstract AxisFormattingSettings CreateBaseSettings(ScaleAxisBase axis, CategoryKey key);

        public abstract void ShowFormattingDialog(Action<DocumentNode, EventHandler, DataFormatterBase, FormattingTypes, DataType, List<FormatterKey>> createFormattingWebView, Func<DataFormatterBase> getFormatter, CategoryKey key, ScaleAxisBase[] axes);

        protected FormattingNode()
        {
            this.shortFormattingSymbolSchemePreferences = new ImmutableList<ShortFormattingSymbolScheme>(FormattingPreferenceHelper.GetPreferenceSchemes());
        }

        protected static void ApplyFormattingOption(
            FormatterKey formatOption,
            IFormattingAxis formattingAxis,
            CategoryKey categoryKey,
            Action<DataFormatterBase, FormattingTypes, Elteno.Dxp.Data.DataType> setFormatter,
            Func<DataFormatterBase> getFormatter)
        {
            if (!CanFormatDataType(formattingAxis, out var dataType))
            {
                return;
            }

            var host = formattingAxis.GetFormattingHost();
            // Only one adapter, built for the given category key, goes into the adapter list
            // passed below.
            var adapter = new FormattingWebAdapter(host, dataType, categoryKey, null);

            FormattingWebAdapter.ApplyFormattingOption(host.Formatting, formatOption, setFormatter, new List<FormattingWebAdapter> { adapter }, dataType, getFormatter);
        }

        private static bool CanFormatDataType(IFormattingAxis formattingAxis, out DataType dataType)
        {
            if (!formattingAxis.TryGetFormattingDataType(out dataType))
            {
                return false;
            }
            // Accepted types are any numeric type, String, any time type, TimeSpan and Boolean.
            // Any other type makes apply and reset return without changes.
            if (!dataType.IsNumeric && dataType != DataType.String && (!dataType.IsTime) && dataType != DataType.TimeSpan && dataType != DataType.Boolean)
            {
                return false;
            }
            return true;
        }

        protected static void ResetFormatting(IFormattingAxis formattingAxis, CategoryKey categoryKey)
        {
            if (!CanFormatDataType(formattingAxis, out var dataType))
            {
                return;
            }

            var host = formattingAxis.GetFormattingHost();
            var adapter = new FormattingWebAdapter(host, dataType, categoryKey, null);

            FormattingWebAdapter.ResetFormatting(host.Formatting, new List<FormattingWebAdapter> { adapter });
        }

        protected static AxisFormattingSettings CreateEmptySettings()
        {
            // Holds no items and is not checked via states, with null for both the default flag
            // and the custom settings JSON.
            return new AxisFormattingSettings(Array.Empty<FormattingItem>(), false, null, null);
        }

        protected AxisFormattingSettings CreateSettings(
            IFormattingAxis formattingAxis,
            CategoryKey categoryKey)
        {
            var adapters = new List<FormattingWebAdapter>();

            // If no data type is available, the adapter list stays empty. Whatever value the
            // failed call assigned to dataType is still passed on.
            if (formattingAxis.TryGetFormattingDataType(out var dataType))
            {
                adapters.Add(new FormattingWebAdapter(formattingAxis.GetFormattingHost(), dataType, categoryKey, null));
            }

            var customSettings = this.CreateFormattingSettings(formattingAxis, categoryKey);

            return CreateSettings(dataType, adapters, customSettings);
        }

        internal FormattingSettings CreateFormattingSettings(
            IFormattingAxis formattingAxis,
            CategoryKey categoryKey)
        {
            // A single-key list, matching the key-list signature of
            // FormattingWebAdapter.GetFormattingSettings.
            var keys = new List<CategoryKey> { categoryKey };

            return FormattingWebAdapter.GetFormattingSettings(
                formattingAxis, keys, this.shortFormattingSymbolSchemePreferences);
        }

        protected static AxisFormattingSettings CreateSettings(
            DataType dataType,
            List<FormattingWebAdapter> adapters,
            FormattingSettings customSettings)
        {

            var items = FormattingWebAdapter.CreateSettings(dataType, adapters, out var isCheckedViaStates);
            // All over an empty list is true, so an axis with no data type reports isDefault as
            // true. Otherwise the flag is true only when every adapter has a null formatter.
            bool isDefault = adapters.All((adapter) => adapter.Formatter == null);

            return new AxisFormattingSettings(items.ToArray(), isCheckedViaStates, isDefault, customSettings.ToJson());
        }

        protected static void ShowFormattingDialog(
            Action<DocumentNode, EventHandler, DataFormatterBase, FormattingTypes, DataType, List<FormatterKey>> createFormattingWebView,
            IFormattingAxis formattingAxis,
            CategoryKey categoryKey,
            Func<DataFormatterBase> getFormatter,
            ScaleAxisBase[] axes)
        {
            // The dialog is opened for just this one category key.
            var keys = new List<CategoryKey> { categoryKey };

            FormattingWebAdapter.ShowFormattingDialog(createFormattingWebView, formattingAxis, keys, getFormatter, axes);
        }
    }
}
