/*
 * Formatting node for an axis's dual-scale formatting. Apply, reset and the formatting dialog
 * delegate to the shared FormattingNode helpers, using the axis given at construction. Settings
 * are built only when dual scales are enabled on the axis passed in; otherwise an empty settings
 * object is returned.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.FormattingControl;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes
{
    internal sealed class DualScalesFormattingNode : FormattingNode
    {
        private readonly ScaleAxisBase scaleAxis;

        public DualScalesFormattingNode(ScaleAxis scaleAxis)
        {
            this.scaleAxis = scaleAxis;
        }

        /// <inheritdoc />
        public override void ApplyFormattingOption(FormatterKey formatOption, Action<DataFormatterBase, FormattingTypes, Elteno.Dxp.Data.DataType> setFormatter, Func<DataFormatterBase> getFormatter, CategoryKey key)
        {
            // The stored axis is used as the formatting axis for the shared helper.
            ApplyFormattingOption(formatOption, this.scaleAxis, key, setFormatter, getFormatter);
        }

        /// <inheritdoc />
        public override void ResetFormatting(CategoryKey key)
        {
            ResetFormatting(this.scaleAxis, key);
        }

        /// <inheritdoc />
        public override AxisFormattingSettings CreateBaseSettings(ScaleAxisBase axis, CategoryKey key)
        {
            // The passed axis, not the stored one, decides the outcome. It must be a ScaleAxis, or
            // the cast throws InvalidCastException.
            return ((ScaleAxis)axis).IsDualScalesEnabled == false
                ? CreateEmptySettings()
                : this.CreateSettings(axis, key);
        }

        /// <inheritdoc />
        public override void ShowFormattingDialog(
            Action<DocumentNode, EventHandler, DataFormatterBase, FormattingTypes, Elteno.Dxp.Data.DataType, List<FormatterKey>> createFormattingWebView,
            Func<DataFormatterBase> getFormatter,
            CategoryKey key,
            ScaleAxisBase[] axes)
        {
            ShowFormattingDialog(createFormattingWebView, this.scaleAxis, key, getFormatter, axes);
        }
    }
}
