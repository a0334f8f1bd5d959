/*
 * Parses and formats color values as text, with formatting keyed on the obsolete
 * ColorSchemeMethod, and exposes a representation Type and a numeric Range.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Application.Visuals
{
    [DoNotUseOutsideAssembly]
    internal interface IColorValueFormatter_OBSOLETE
    {
        Type GetRepresentationType();
        bool TryParseValue(string text, out object value);
        bool TryFormatValue(ColorSchemeMethod method, object value, out string text);
        Range NumericRange { get; }
    }
}
