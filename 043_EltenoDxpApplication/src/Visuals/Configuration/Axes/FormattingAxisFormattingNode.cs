/*
 * Formatting node for any IFormattingAxis. It forwards apply, reset, settings creation and the
 * formatting dialog to the shared FormattingNode helpers, using the axis stored at construction.
 * Unlike the dual-scale node, it builds settings with no enabled check. Two extra overloads serve
 * callers that hold IFormattingAxis values rather than ScaleAxisBase ones.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Configuration.Axes;
using Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.FormattingControl;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes
{
    internal sealed class FormattingAxisFormattingNode : FormattingNode
    {
        private readonly IFormattingAxis formattingAxis;

        public FormattingAxisFormattingNode(IFormattingAxis formattingAxis)
        {
            this.formattingAxis = formattingAxis;
        }

        /// <inheritdoc />
        public override void ApplyFormattingOption(FormatterKey formatOption, Action<DataFormatterBase, FormattingTypes, Elteno.Dxp.Data.DataType> setFormatter, Func<DataFormatterBase> getFormatter, CategoryKey key)
        {
            ApplyFormattingOption(formatOption, this.formattingAxis, key, setFormatter, getFormatter);
        }

        /// <inheritdoc />
        public override void ResetFormatting(CategoryKey key)
        {
            ResetFormatting(this.formattingAxis, key);
        }

        /// <inheritdoc />
        public override AxisFormattingSettings CreateBaseSettings(ScaleAxisBase axis, CategoryKey key)
        {
            // Uses the passed axis rather than the stored one, with no precondition checked on it.
            return this.CreateSettings(axis, key);
        }

        public AxisFormattingSettings CreateBaseSettings(IFormattingAxis axis)
        {
            // Settings are built for CategoryKey.Empty, for callers that have no category key to
            // supply.
            return this.CreateSettings(axis, CategoryKey.Empty);
        }

        /// <inheritdoc />
        public override void ShowFormattingDialog(
            Action<DocumentNode, EventHandler, DataFormatterBase, FormattingTypes, Elteno.Dxp.Data.DataType, List<FormatterKey>> createFormattingWebView,
            Func<DataFormatterBase> getFormatter,
            CategoryKey key,
            ScaleAxisBase[] axes)
        {
            ShowFormattingDialog(createFormattingWebView, this.formattingAxis, key, getFormatter, axes);
        }

        public void ShowFormattingDialog(
            Action<DocumentNode, EventHandler, DataFormatterBase, FormattingTypes, Elteno.Dxp.Data.DataType, List<FormatterKey>> createFormattingWebView,
            Func<DataFormatterBase> getFormatter,
            CategoryKey key,
            IFormattingAxis[] axes)
        {
            // The single key is wrapped in a list to match the key-list parameter.
            // FormattingWebAdapter is called directly because the base helper only accepts
            // ScaleAxisBase arrays.
            var keys = new List<CategoryKey> { key };

            FormattingWebAdapter.ShowFormattingDialog(createFormattingWebView, this.formattingAxis, keys, getFormatter, axes);
        }
    }
}
