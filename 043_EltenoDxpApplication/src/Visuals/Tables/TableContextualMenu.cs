/*
 * Turns table contextual-menu selections into changes on a TableStyling, and fills a JsonBundle
 * with the current header and value styles for the menu to show. HandleStyleMenuOptions reads the
 * chosen item id from "method" and an optional "value". It picks the header or value target and a
 * scope from the matching individual-style flag, then sets, removes or toggles a style property.
 * The setter methods write keys named like the handled item ids, so a flag or value written into
 * the bundle comes back under the same name when that item is chosen.
 */
using System;
using System.Text;

using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

using Box = Elteno.Dxp.Application.Visuals.Styles.Box;

namespace Elteno.Dxp.Application.Visuals.Tables
{
    /// <summary>
    /// Provides support methods for contextual menus in the Table visualization
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class TableContextualMenu
    {
        #region Styling

        /// <summary>
        /// A true flag gives Scope.Individual and false gives Scope.Level; because callers read the
        /// flag with a default of false, an absent flag means Level.
        /// </summary>
        private static TableStyling.Scope GetScope(bool individual)
        {
            return individual ? TableStyling.Scope.Individual : TableStyling.Scope.Level;
        }

        /// <summary>
        /// Handles the style menu options.
        /// </summary>
        /// <param name="args">The item select args.</param>
        /// <param name="tableStyling">A reference to the table style being modified.</param>
        /// <returns>True if the options matches the style item select context.</returns>
        public static bool HandleStyleMenuOptions(JsonBundle args, TableStyling tableStyling)
        {
            // A missing "method" gives null, which matches no case, so the method returns false
            // without touching tableStyling.
            var itemId = args.GetString("method", null);
            // Only the SetStyleProperty branches use this value, passing it on as given; toggle,
            // reset and flag items ignore it.
            var value = args.GetString("value", null);
            bool handled = false;
            switch (itemId)
            {
                // Reset items remove the property instead of setting it, passing the base item id
                // so the name lookup finds it, e.g. "headerBackgroundColor" gives
                // "background-color", removed at the scope picked by individualHeaderStyle.
                case "headerBackgroundColorReset":
                    tableStyling.RemoveStyleProperty(TableStyling.Target.Header, ConvertToStylePropertyName("headerBackgroundColor"), GetScope(args.GetBool("individualHeaderStyle", false)));
                    handled = true;
                    break;
                case "headerTextColorReset":
                    tableStyling.RemoveStyleProperty(TableStyling.Target.Header, ConvertToStylePropertyName("headerTextColor"), GetScope(args.GetBool("individualHeaderStyle", false)));
                    handled = true;
                    break;
                // These ids share one branch because ConvertToStylePropertyName derives the
                // property from the id, e.g. "headerHorizontalAlign" becomes "table-text-align"
                // and is set to value on the header target.
                case "headerOrientation":
                case "headerVerticalAlign":
                case "headerHorizontalAlign":
                case "headerBackgroundColor":
                case "headerTextColor":
                    VerifyParameterProvided("individualHeaderStyle", args);
                    tableStyling.SetStyleProperty(TableStyling.Target.Header, ConvertToStylePropertyName(itemId), value, GetScope(args.GetBool("individualHeaderStyle", false)));
                    handled = true;
                    break;
                // Bold and italic are toggled rather than set from value, so choosing the same
                // item twice returns to the starting state at that scope.
                case "headerTextBold":
                    VerifyParameterProvided("individualHeaderStyle", args);
                    tableStyling.ToggleBold(TableStyling.Target.Header, GetScope(args.GetBool("individualHeaderStyle", false)));
                    handled = true;
                    break;
                case "valueTextBold":
                    VerifyParameterProvided("individualValueStyle", args);
                    tableStyling.ToggleBold(TableStyling.Target.Value, GetScope(args.GetBool("individualValueStyle", false)));
                    handled = true;
                    break;
                case "headerTextItalic":
                    VerifyParameterProvided("individualHeaderStyle", args);
                    tableStyling.ToggleItalic(TableStyling.Target.Header, GetScope(args.GetBool("individualHeaderStyle", false)));
                    handled = true;
                    break;
                case "valueTextItalic":
                    VerifyParameterProvided("individualValueStyle", args);
                    tableStyling.ToggleItalic(TableStyling.Target.Value, GetScope(args.GetBool("individualValueStyle", false)));
                    handled = true;
                    break;
                // Value items map to the same property names as their header twins, e.g.
                // "valueTextColor" becomes "color"; only the Target argument tells header and
                // value apart.
                case "valueHorizontalAlign":
                case "valueBackgroundColor":
                case "valueTextColor":
                    VerifyParameterProvided("individualValueStyle", args);
                    tableStyling.SetStyleProperty(TableStyling.Target.Value, ConvertToStylePropertyName(itemId), value, GetScope(args.GetBool("individualValueStyle", false)));
                    handled = true;
                    break;
                case "valueBackgroundColorReset":
                    tableStyling.RemoveStyleProperty(TableStyling.Target.Value, ConvertToStylePropertyName("valueBackgroundColor"), GetScope(args.GetBool("individualValueStyle", false)));
                    handled = true;
                    break;
                case "valueTextColorReset":
                    tableStyling.RemoveStyleProperty(TableStyling.Target.Value, ConvertToStylePropertyName("valueTextColor"), GetScope(args.GetBool("individualValueStyle", false)));
                    handled = true;
                    break;
                // Turning the flag off clears the header's individual styling, so the level style
                // shows again; turning it on changes nothing here and only makes later header
                // edits use Individual scope.
                case "individualHeaderStyle":
                    VerifyParameterProvided("individualHeaderStyle", args);
                    if (!args.GetBool("individualHeaderStyle", false))
                    {
                        tableStyling.RemoveIndividualStyling(TableStyling.Target.Header);
                    }
                    handled = true;
                    break;
                case "individualValueStyle":
                    VerifyParameterProvided("individualValueStyle", args);
                    if (!args.GetBool("individualValueStyle", false))
                    {
                        tableStyling.RemoveIndividualStyling(TableStyling.Target.Value);
                    }
                    handled = true;
                    break;
            }
            // False means the item id is not a style item, leaving the caller to handle it some
            // other way.
            return handled;
        }

        /// <summary>
        /// Maps a menu item id to the style property name it edits, and throws for any other id,
        /// including the "...Reset" ids, which is why the reset branches pass the base id.
        /// </summary>
        private static String ConvertToStylePropertyName(String method)
        {
            switch (method)
            {
                case "headerOrientation":
                    return "text-orientation";
                case "headerVerticalAlign":
                    return "vertical-text-align";
                case "headerHorizontalAlign":
                case "valueHorizontalAlign":
                    return "table-text-align";
                case "headerBackgroundColor":
                case "valueBackgroundColor":
                    return "background-color";
                case "headerTextColor":
                case "valueTextColor":
                    return "color";
                case "headerTextBold":
                case "valueTextBold":
                    return "font-weight";
                case "valueTextItalic":
                case "headerTextItalic":
                    return "font-style";
            }
            throw new ArgumentException("Parameter method has invalid value: " + method);
        }

        /// <summary>
        /// Sets the style parameters for the table header
        /// </summary>
        /// <param name="bundle">The JSON bundle to update.</param>
        /// <param name="headerBox">A <see cref="Box"/> object that describes the column header style</param>
        public static void SetHeaderStyleParameters(JsonBundle bundle, Box headerBox)
        {
            //Set the color to transparent if the color resolves to the same as the parent
            ColorInfo color = headerBox.Color.Equals(headerBox.Parent.Color) ? ColorInfo.Transparent : headerBox.Color;

            // A null TextOrientation is reported as "Horizontal" rather than left out, so the key
            // is always present.
            bundle["headerOrientation"] = headerBox.TextOrientation != null ? headerBox.TextOrientation.GetValueAsString() : "Horizontal";
            // Alignment enums are written by their ToString names, so the menu gets the enum
            // member name, not a CSS value.
            bundle["headerHorizontalAlign"] = headerBox.TableTextAlign.ToString();
            bundle["headerVerticalAlign"] = headerBox.VerticalTextAlign.ToString();
            // Unlike the text colour, the background colour is written as resolved, with no
            // comparison against the parent.
            bundle["headerBackgroundColor"] = headerBox.BackgroundColor.ToCssColor();
            bundle["headerTextColor"] = color.ToCssColor();
            // Only an exact Bold weight or Italic style gives true; any other weight or style is
            // written as false.
            bundle["headerTextBold"] = headerBox.FontWeight == FontWeight.Bold;
            bundle["headerTextItalic"] = headerBox.FontStyle == FontStyle.Italic;
        }

        /// <summary>
        /// Sets the style parameters for the column values
        /// </summary>
        /// <param name="bundle">The JSON bundle to update.</param>
        /// <param name="tableStyling">A <see cref="TableStyling"/> object</param>
        public static void SetColumnValueStyleParameters(JsonBundle bundle, TableStyling tableStyling)
        {
            // Only the column path writes valueHorizontalAlign; the row path below omits it, so a
            // row menu gets no horizontal alignment value.
            var valueBox = tableStyling.GetValueStyleBox();
            bundle["valueHorizontalAlign"] = valueBox.TableTextAlign.ToString();

            // The shared helper writes the colour, font and individual-style keys for both column
            // and row values.
            SetValueStyleParameters(bundle, tableStyling, valueBox);
        }

        /// <summary>
        /// Sets the style parameters for the row values
        /// </summary>
        /// <param name="bundle">The JSON bundle to update.</param>
        /// <param name="tableStyling">A <see cref="TableStyling"/> object</param>
        public static void SetRowValueStyleParameters(JsonBundle bundle, TableStyling tableStyling)
        {
            // Uses the same value box as the column path; the only difference is the missing
            // alignment key.
            var valueBox = tableStyling.GetValueStyleBox();
            SetValueStyleParameters(bundle, tableStyling, valueBox);
        }

        /// <summary>
        /// columnBox must have a non-null Parent, because its colour is compared with the parent's.
        /// </summary>
        private static void SetValueStyleParameters(JsonBundle bundle, TableStyling tableStyling, Box columnBox)
        {
            //Set the color to transparent if the color resolves to the same as the parent
            ColorInfo color = columnBox.Color.Equals(columnBox.Parent.Color) ? ColorInfo.Transparent : columnBox.Color;

            // True when level styling cannot apply or when individual value styling already
            // exists; e.g. CanApplyLevelStyle false gives true here and false for the enabled key
            // below.
            bundle["individualValueStyle"] = !tableStyling.CanApplyLevelStyle || tableStyling.HasIndividualValueStyle;
            bundle["individualValueStyleEnabled"] = tableStyling.CanApplyLevelStyle;
            // The value background is written as resolved; only the text colour goes through the
            // transparent check above.
            bundle["valueBackgroundColor"] = columnBox.BackgroundColor.ToCssColor();
            bundle["valueTextColor"] = color.ToCssColor();
            // As with the header, only an exact Bold weight or Italic style is reported as true.
            bundle["valueTextBold"] = columnBox.FontWeight == FontWeight.Bold;
            bundle["valueTextItalic"] = columnBox.FontStyle == FontStyle.Italic;
        }

        /// <summary>
        /// Hook for verifying that a parameter is provided; currently performs no check.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="bundle">The bundle.</param>
        public static void VerifyParameterProvided(string parameterName, JsonBundle bundle)
        {
        }
        #endregion
    }
}
