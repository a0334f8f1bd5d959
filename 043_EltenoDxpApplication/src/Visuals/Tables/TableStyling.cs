/*
 * Keeps the style rules for one table cell, identified by row and column, and lets callers set,
 * toggle or remove single style properties on its header or its value part. Individual scope
 * writes rules into a per-cell StyleBundle taken from the layout, while Level scope edits the
 * shared override JSON held in StyleOverridesJson. Both scopes build a CSS-like selector from the
 * header cell's CellClassFlag. Each property name and value is validated against a small fixed set
 * before it is written. Each write also passes the default values of a locked Box, which is built
 * with the same classes the rendered cell would carry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Json;
namespace Elteno.Dxp.Application.Visuals.Tables
{
    [Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
    internal sealed class TableStyling
    {
        /// <summary>
        /// Turns an override bundle into a StyleSheet. It is used only when building the default
        /// box for level scope, after the rule being edited has been taken out.
        /// </summary>
        public delegate StyleSheet GetOverrideStyleSheet(JsonBundle styleOverrideBundle);
        private readonly int rowIndex;
        private readonly int columnIndex;

        /// <summary>
        /// The header cell whose CellClassFlag drives every selector, level pseudo-class and class
        /// assignment in this type, even when the target is the value part.
        /// </summary>
        private readonly TableCell header;
        /// <summary>
        /// Parent box for individual-scope defaults and for GetValueStyleBox. It is taken from the
        /// layout, so it reflects whatever overrides the layout was built with.
        /// </summary>
        private readonly Box containerBox;
        /// <summary>
        /// Parent box used when computing level-scope defaults. Level overrides are applied on top
        /// of it from StyleOverridesJson rather than being inherited.
        /// </summary>
        private readonly Box containerBoxWithoutOverrides;
        private readonly GetOverrideStyleSheet getOverrideStyleSheet;
        public TableStyling(int rowIndex, int columnIndex, string styleOverridesJson, GetOverrideStyleSheet getOverrideStyleSheet,
            TableLayoutInternal layout, TableCell headerCell, Box containerBoxWithoutOverrides)
        {
            header = headerCell;
            StyleOverridesJson = styleOverridesJson;
            this.rowIndex = rowIndex;
            this.columnIndex = columnIndex;
            // Wraps the layout's stored individual style for this exact row and column. Later
            // Update/Remove calls mutate this wrapper, not the layout.
            IndividualStyleBundle = new StyleBundle(layout.GetIndividualStyleBundle(this.rowIndex, this.columnIndex));
            containerBox = layout.ContainerBox;
            this.containerBoxWithoutOverrides = containerBoxWithoutOverrides;
            this.getOverrideStyleSheet = getOverrideStyleSheet;
        }

        /// <summary>
        /// Header addresses the row or column header class of the cell; Value addresses the
        /// value-cell class.
        /// </summary>
        public enum Target
        {
            Header,
            Value,
        }

        /// <summary>
        /// Individual edits only this cell's bundle; Level edits the shared override JSON, keyed by
        /// a selector that every cell with the same classes and level matches.
        /// </summary>
        public enum Scope
        {
            Individual,
            Level,
        }

        public StyleBundle IndividualStyleBundle { get; }
        /// <summary>
        /// Level-scope overrides serialized as JSON. Each level set or remove deserializes it,
        /// edits it and re-serializes it into this property, so callers must read it back after
        /// edits.
        /// </summary>
        public string StyleOverridesJson { get; private set; }

        /// <summary>
        /// Drops the whole containment node for the target's individual selector, not just one
        /// property; for example every rule under "&lt;TableCell&gt;.row-header" goes away.
        /// </summary>
        public void RemoveIndividualStyling(Target target)
        {
            RemoveIndividualStyling(GetSelector(header.CellClassFlag, target, Scope.Individual));
        }

        private void RemoveIndividualStyling(string containmentNode)
        {
            IndividualStyleBundle.RemoveContainmentNode(containmentNode);
        }

        /// <summary>
        /// Mirrors the selectors built in SetLevelStyle and SetIndividualStyle; if either
        /// construction changes, this one must change with it or removals will miss the stored
        /// rule.
        /// </summary>
        public void RemoveStyleProperty(Target target, string propertyName, Scope scope)
        {
            var selector = GetSelector(header.CellClassFlag, target, scope);
            switch (scope)
            {
                case Scope.Individual:
                    IndividualStyleBundle.RemoveProperty(selector, propertyName);
                    break;
                case Scope.Level:
                    // Stays empty if target is neither enum member, in which case
                    // RemoveLevelProperty gets an empty selector.
                    var selectorWithLevels = string.Empty;
                    if (target == Target.Value)
                    {
                        // Value selectors get no level pseudo-class, so a level removal on values
                        // affects every cell with the same class chain inside the visual content.
                        selectorWithLevels = ContainmentModel.VisualContent.Name + " " + selector;
                    }
                    else if (target == Target.Header)
                    {
                        // For a level-2 row header this yields "<VisualContent>
                        // <TableCell>.row-header:level-2"; subtotal headers get no pseudo-class,
                        // so the colon is omitted.
                        var pseudoclass = GetPseudoClass(GetLevelFlag(header.CellClassFlag));
                        selectorWithLevels = ContainmentModel.VisualContent.Name + " " + selector +
                                             (pseudoclass.Length == 0 ? string.Empty : ":" + pseudoclass);
                    }

                    RemoveLevelProperty(selectorWithLevels, propertyName);
                    break;
            }
        }
        
        /// <summary>
        /// Picks a single level flag out of a header's combined flags, so only one level
        /// pseudo-class ends up in a selector.
        /// </summary>
        private static CellClassFlag GetLevelFlag(CellClassFlag flag)
        {
            var levelFlag = CellClassFlag.None;

            // Subtotal cells are styled by the "sub-total" class instead, so they get no level.
            if ((flag & CellClassFlag.Subtotal) != 0)
            {
                return levelFlag;
            }
            // Value cells (no row or column header flag) never carry a level pseudo-class.
            if ((flag & CellClassFlag.RowHeader) == 0 &&
                (flag & CellClassFlag.ColumnHeader) == 0)
            {
                return levelFlag;
            }
            else if ((flag & CellClassFlag.LevelLast) != 0)
            {
                // LevelLast is checked before Level1..Level9, so a header flagged Level2|LevelLast
                // resolves to LevelLast and all last-level headers share one rule regardless of
                // depth.
                levelFlag = CellClassFlag.LevelLast;
            }
            else if ((flag & CellClassFlag.Level1) != 0)
            {
                levelFlag = CellClassFlag.Level1;
            }
            else if ((flag & CellClassFlag.Level2) != 0)
            {
                levelFlag = CellClassFlag.Level2;
            }
            else if ((flag & CellClassFlag.Level3) != 0)
            {
                levelFlag = CellClassFlag.Level3;
            }
            else if ((flag & CellClassFlag.Level4) != 0)
            {
                levelFlag = CellClassFlag.Level4;
            }
            else if ((flag & CellClassFlag.Level5) != 0)
            {
                levelFlag = CellClassFlag.Level5;
            }
            else if ((flag & CellClassFlag.Level6) != 0)
            {
                levelFlag = CellClassFlag.Level6;
            }
            else if ((flag & CellClassFlag.Level7) != 0)
            {
                levelFlag = CellClassFlag.Level7;
            }
            else if ((flag & CellClassFlag.Level8) != 0)
            {
                levelFlag = CellClassFlag.Level8;
            }
            else if ((flag & CellClassFlag.Level9) != 0)
            {
                levelFlag = CellClassFlag.Level9;
            }

            return levelFlag;
        }

        /// <summary>
        /// Maps the flag from GetLevelFlag to its pseudo-class text with the same LevelLast-first
        /// priority; None gives an empty string.
        /// </summary>
        private static string GetPseudoClass(CellClassFlag flag)
        {
            var pseudoclass = string.Empty;
            if ((flag & CellClassFlag.LevelLast) != 0)
            {
                pseudoclass = "level-last";
            }
            else if ((flag & CellClassFlag.Level1) != 0)
            {
                pseudoclass = "level-1";
            }
            else if ((flag & CellClassFlag.Level2) != 0)
            {
                pseudoclass = "level-2";
            }
            else if ((flag & CellClassFlag.Level3) != 0)
            {
                pseudoclass = "level-3";
            }
            else if ((flag & CellClassFlag.Level4) != 0)
            {
                pseudoclass = "level-4";
            }
            else if ((flag & CellClassFlag.Level5) != 0)
            {
                pseudoclass = "level-5";
            }
            else if ((flag & CellClassFlag.Level6) != 0)
            {
                pseudoclass = "level-6";
            }
            else if ((flag & CellClassFlag.Level7) != 0)
            {
                pseudoclass = "level-7";
            }
            else if ((flag & CellClassFlag.Level8) != 0)
            {
                pseudoclass = "level-8";
            }
            else if ((flag & CellClassFlag.Level9) != 0)
            {
                pseudoclass = "level-9";
            }

            return pseudoclass;
        }

        /// <summary>
        /// Level is zero-based: level 0 maps to Level1 and level 8 to Level9, and no numbered flag
        /// is set for level 9 or above. LevelLast is added independently, so level 2 of 3 gives
        /// Level3|LevelLast and a single-level table gives Level1|LevelLast.
        /// </summary>
        public static CellClassFlag GetClassFlagsForLevel(int level, int levelCount)
        {
            var flag = CellClassFlag.None;

            if (level == 0)
            {
                flag |= CellClassFlag.Level1;
            }

            if (level == 1)
            {
                flag |= CellClassFlag.Level2;
            }

            if (level == 2)
            {
                flag |= CellClassFlag.Level3;
            }

            if (level == 3)
            {
                flag |= CellClassFlag.Level4;
            }

            if (level == 4)
            {
                flag |= CellClassFlag.Level5;
            }

            if (level == 5)
            {
                flag |= CellClassFlag.Level6;
            }

            if (level == 6)
            {
                flag |= CellClassFlag.Level7;
            }

            if (level == 7)
            {
                flag |= CellClassFlag.Level8;
            }

            if (level == 8)
            {
                flag |= CellClassFlag.Level9;
            }

            // With levelCount 0 this compares against -1, so LevelLast is never set for a
            // non-negative level.
            if (level == levelCount - 1)
            {
                flag |= CellClassFlag.LevelLast;
            }

            return flag;
        }

        /// <summary>
        /// Derives the flags of the value part from its header: header-role bits are cleared while
        /// level, total and parity bits are kept. Total rows, columns and subtotals get TotalCell,
        /// and every other cell gets PseudoValueCell.
        /// </summary>
        private static CellClassFlag ConvertToValueFlag(CellClassFlag headerFlag)
        {
            // ANDing with the complement keeps every bit of headerFlag except the four header
            // roles; for RowHeader|Level1|OddRow the result is Level1|OddRow.
            var valueFlag = ~(CellClassFlag.RowHeader |
                              CellClassFlag.ColumnHeader |
                              CellClassFlag.TopLeftHeader |
                              CellClassFlag.SectionHeader
                ) & headerFlag;

            if ((headerFlag & (CellClassFlag.GrandTotalRow | CellClassFlag.GrandTotalColumn | CellClassFlag.Subtotal)) != 0)
            {
                valueFlag |= CellClassFlag.TotalCell;
            }
            else
            {
                valueFlag |= CellClassFlag.PseudoValueCell;
            }

            // ValueCell is always set, so AssignClassesToBox always adds the "value-cell"
            // pseudo-class to a converted flag, while the "value-cell" class is added only for
            // non-total cells via PseudoValueCell.
            valueFlag |= CellClassFlag.ValueCell;
            return valueFlag;
        }

        /// <summary>
        /// Applies one class or pseudo-class per set bit, independently, so combined flags produce
        /// combined classes; the set of names must match those GetClasses and GetPseudoClass put
        /// into selectors for rules to hit.
        /// </summary>
        internal static void AssignClassesToBox(CellClassFlag type, Box styleBox)
        {
            // A cell with no flags at all is treated as a plain value cell.
            if (type == CellClassFlag.None)
            {
                styleBox.AddClass("value-cell");
                return;
            }

            if ((type & CellClassFlag.PseudoValueCell) > 0)
            {
                styleBox.AddClass("value-cell");
            }

            if ((type & CellClassFlag.ColumnHeader) > 0)
            {
                styleBox.AddClass("column-header");
            }

            if ((type & CellClassFlag.GrandTotalColumn) > 0)
            {
                styleBox.AddClass("grand-total-column");
            }

            if ((type & CellClassFlag.GrandTotalRow) > 0)
            {
                styleBox.AddClass("grand-total-row");
            }

            if ((type & CellClassFlag.RowHeader) > 0)
            {
                styleBox.AddClass("row-header");
            }

            if ((type & CellClassFlag.TopLeftHeader) > 0)
            {
                styleBox.AddClass("top-left-header");
            }

            // Total, section-header, level and parity flags become pseudo-classes, while role
            // flags become classes, matching the ".class:pseudo" shape of the level selectors.
            if ((type & CellClassFlag.TotalCell) > 0)
            {
                styleBox.AddPseudoClass("total-value");
            }

            if ((type & CellClassFlag.SectionHeader) > 0)
            {
                styleBox.AddPseudoClass("section-header");
            }

            if ((type & CellClassFlag.Subtotal) > 0)
            {
                styleBox.AddClass("sub-total");
            }

            if ((type & CellClassFlag.Level1) > 0)
            {
                styleBox.AddPseudoClass("level-1");
            }

            if ((type & CellClassFlag.Level2) > 0)
            {
                styleBox.AddPseudoClass("level-2");
            }

            if ((type & CellClassFlag.Level3) > 0)
            {
                styleBox.AddPseudoClass("level-3");
            }

            if ((type & CellClassFlag.Level4) > 0)
            {
                styleBox.AddPseudoClass("level-4");
            }

            if ((type & CellClassFlag.Level5) > 0)
            {
                styleBox.AddPseudoClass("level-5");
            }

            if ((type & CellClassFlag.Level6) > 0)
            {
                styleBox.AddPseudoClass("level-6");
            }

            if ((type & CellClassFlag.Level7) > 0)
            {
                styleBox.AddPseudoClass("level-7");
            }

            if ((type & CellClassFlag.Level8) > 0)
            {
                styleBox.AddPseudoClass("level-8");
            }

            if ((type & CellClassFlag.Level9) > 0)
            {
                styleBox.AddPseudoClass("level-9");
            }

            if ((type & CellClassFlag.LevelLast) > 0)
            {
                styleBox.AddPseudoClass("level-last");
            }

            if ((type & CellClassFlag.OddColumn) > 0)
            {
                styleBox.AddPseudoClass("odd-column");
            }

            if ((type & CellClassFlag.EvenColumn) > 0)
            {
                styleBox.AddPseudoClass("even-column");
            }

            if ((type & CellClassFlag.EvenRow) > 0)
            {
                styleBox.AddPseudoClass("even-row");
            }

            if ((type & CellClassFlag.OddRow) > 0)
            {
                styleBox.AddPseudoClass("odd-row");
            }

            if ((type & CellClassFlag.SectionContent) > 0)
            {
                styleBox.AddPseudoClass("section-content");
            }

            if ((type & CellClassFlag.Selected) > 0)
            {
                styleBox.AddPseudoClass("selected");
            }

            if ((type & CellClassFlag.ValueCell) > 0)
            {
                styleBox.AddPseudoClass("value-cell");
            }
        }

        /// <summary>
        /// True only when the individual bundle has rules under this cell's exact header selector;
        /// rules stored under the other header class are not seen.
        /// </summary>
        public bool HasIndividualHeaderStyle => IndividualStyleBundle.HasRules(GetSelector(header.CellClassFlag, Target.Header, Scope.Individual));

        public bool HasIndividualValueStyle => IndividualStyleBundle.HasRules(GetSelector(header.CellClassFlag, Target.Value, Scope.Individual));

        /// <summary>
        /// Level styling needs something shared to key on: a level flag, a total or subtotal flag,
        /// or the top-left header flag. Plain cells without any of these are rejected by
        /// SetLevelStyle.
        /// </summary>
        public bool CanApplyLevelStyle
        {
            get
            {
                return (header.CellClassFlag & CellClassFlag.Level1) != 0 || (header.CellClassFlag & CellClassFlag.Level2) != 0 ||
                       (header.CellClassFlag & CellClassFlag.Level3) != 0 || (header.CellClassFlag & CellClassFlag.Level4) != 0 ||
                       (header.CellClassFlag & CellClassFlag.Level5) != 0 || (header.CellClassFlag & CellClassFlag.Level6) != 0 ||
                       (header.CellClassFlag & CellClassFlag.Level7) != 0 || (header.CellClassFlag & CellClassFlag.Level8) != 0 ||
                       (header.CellClassFlag & CellClassFlag.Level9) != 0 || (header.CellClassFlag & CellClassFlag.LevelLast) != 0 ||
                       (header.CellClassFlag & CellClassFlag.Subtotal) != 0 || (header.CellClassFlag & CellClassFlag.GrandTotalColumn) != 0 ||
                       (header.CellClassFlag & CellClassFlag.GrandTotalRow) != 0 || (header.CellClassFlag & CellClassFlag.TopLeftHeader) != 0;
            }
        }

        /// <summary>
        /// Comparisons are ordinal and case-sensitive against the enum names, so "horizontal" is
        /// rejected while "Horizontal" passes.
        /// </summary>
        private static void ValidateTextOrientation(string propertyValue)
        {
            if (propertyValue != Textorientation.OrientationEnum.Horizontal.ToString() &&
                propertyValue != Textorientation.OrientationEnum.Vertical.ToString())
            {
                throw new ArgumentException("Parameter propertyValue has invalid value: " + propertyValue);
            }
        }

        private static void ValidateVerticalTextAlign(string propertyValue)
        {
            if (propertyValue != VerticalTextAlign.Bottom.ToString() &&
                propertyValue != VerticalTextAlign.Middle.ToString() &&
                propertyValue != VerticalTextAlign.Top.ToString())
            {
                throw new ArgumentException("Parameter propertyValue has invalid value: " + propertyValue);
            }
        }

        private static void ValidateTextAlign(string propertyValue)
        {
            if (propertyValue != TableTextAlign.Left.ToString() &&
                propertyValue != TableTextAlign.Center.ToString() &&
                propertyValue != TableTextAlign.Right.ToString() &&
                propertyValue != TableTextAlign.DataType.ToString())
            {
                throw new ArgumentException("Parameter propertyValue has invalid value: " + propertyValue);
            }
        }

        /// <summary>
        /// Any parse failure from FromCssColor is rethrown as ArgumentException with the original
        /// exception kept as the inner exception.
        /// </summary>
        private static void ValidateColor(string propertyValue)
        {
            try
            {
                ColorInfo.FromCssColor(propertyValue);
            }
            catch (Exception e)
            {
                throw new ArgumentException("Parameter propertyValue has invalid value: " + propertyValue, e);
            }
        }

        private static void ValidateFontWeight(string propertyValue)
        {
            // Only the two literal names are accepted, which are the values ToggleBold produces
            // via FontWeight.ToString().
            if (propertyValue != "Bold" && propertyValue != "Normal")
            {
                throw new ArgumentException("Parameter propertyValue has invalid value: " + propertyValue);
            }
        }

        private static void ValidateFontStyle(string propertyValue)
        {
            if (propertyValue != "Italic" && propertyValue != "Normal")
            {
                throw new ArgumentException("Parameter propertyValue has invalid value: " + propertyValue);
            }
        }

        /// <summary>
        /// Acts as a whitelist: any property outside these seven names throws, so supporting a new
        /// property means adding a case here and a default in GetDefaultValues.
        /// </summary>
        internal static void ValidatePropertyNameAndValue(string propertyName, string propertyValue)
        {
            switch (propertyName)
            {
                case "text-orientation":
                    ValidateTextOrientation(propertyValue);
                    break;
                case "vertical-text-align":
                    ValidateVerticalTextAlign(propertyValue);
                    break;
                case "table-text-align":
                    ValidateTextAlign(propertyValue);
                    break;
                case "background-color":
                    ValidateColor(propertyValue);
                    break;
                case "color":
                    ValidateColor(propertyValue);
                    break;
                case "font-weight":
                    ValidateFontWeight(propertyValue);
                    break;
                case "font-style":
                    ValidateFontStyle(propertyValue);
                    break;
                default:
                    throw new ArgumentException("Parameter propertyName has invalid value: " + propertyName);
            }
        }
        /// <summary>
        /// Validation runs before any state changes, so an invalid name or value leaves both
        /// bundles untouched.
        /// </summary>
        public void SetStyleProperty(Target target, string propertyName, string propertyValue, Scope scope)
        {
            ValidatePropertyNameAndValue(propertyName, propertyValue);
            switch (scope)
            {
                case Scope.Individual:
                    SetIndividualStyle(target, propertyName, propertyValue);
                    break;
                case Scope.Level:
                    SetLevelStyle(target, propertyName, propertyValue);
                    break;
            }
        }

        /// <summary>
        /// Reads the currently effective weight, individual rules included, and writes the
        /// opposite; a cell that resolves to Bold becomes Normal and anything else becomes Bold.
        /// </summary>
        public void ToggleBold(Target target, Scope scope)
        {
            // Value styling is not stored on the header, so a fresh value box is built to read the
            // current state.
            var styleBox = target == Target.Value ? GetValueStyleBox() : header.StyleBox;
            SetStyleProperty(target, "font-weight", styleBox.FontWeight == FontWeight.Bold ? FontWeight.Normal.ToString() : FontWeight.Bold.ToString(), scope);
        }

        public void ToggleItalic(Target target, Scope scope)
        {
            var styleBox = target == Target.Value ? GetValueStyleBox() : header.StyleBox;
            SetStyleProperty(target, "font-style", styleBox.FontStyle == FontStyle.Italic ? FontStyle.Normal.ToString() : FontStyle.Italic.ToString(), scope);
        }
        /// <summary>
        /// Builds the value-part box each time it is called, parented to containerBox with this
        /// cell's individual rules applied when any exist for the value selector.
        /// </summary>
        public Box GetValueStyleBox()
        {
            Box styleBox;
            if (HasIndividualValueStyle)
            {
                // The bundle is round-tripped through JSON into a new JsonBundle so the stylesheet
                // is built from a snapshot of the current rules.
                var customStyleSheet = GetCustomStyleSheet(JsonBundle.Deserialize(IndividualStyleBundle.ToJson()));
                styleBox = new Box(ContainmentModel.TableCell, containerBox, customStyleSheet);
            }
            else
            {
                styleBox = new Box(ContainmentModel.TableCell, containerBox, null);
            }
            AssignClassesToBox(ConvertToValueFlag(header.CellClassFlag), styleBox);
            return styleBox;
        }
        /// <summary>
        /// Converts the bundle to CSS text via Document.GetCustomStylesAsStyleSheet, then parses
        /// that text back into a StyleSheet.
        /// </summary>
        public static StyleSheet GetCustomStyleSheet(JsonBundle jsonStyleBundle)
        {
            var customStylesAsCss = new StringBuilder();
            Document.GetCustomStylesAsStyleSheet(jsonStyleBundle, customStylesAsCss);
            return StyleSheet.Parse(customStylesAsCss.ToString());
        }
        /// <summary>
        /// Individual selectors are "&lt;TableCell&gt;.&lt;target class&gt;"; level selectors chain
        /// every class from GetClasses, for example "&lt;TableCell&gt;.row-header.grand-total-row".
        /// </summary>
        private static string GetSelector(CellClassFlag classFlag, Target target, Scope scope)
        {
            var selector = ContainmentModel.TableCell.Name;
            switch (scope)
            {
                case Scope.Individual:
                    selector += "." + GetTargetClass(classFlag, target);
                    break;
                case Scope.Level:
                    foreach (string className in GetClasses(classFlag, target))
                    {
                        selector += "." + className;
                    }
                    break;
            }

            return selector;
        }

        /// <summary>
        /// Header target picks "row-header" when RowHeader is set and "column-header" otherwise, so
        /// the top-left header and column headers share the same class here.
        /// </summary>
        private static string GetTargetClass(CellClassFlag classFlag, Target target)
        {
            if (target == Target.Value)
            {
                return "value-cell";
            }

            if (target == Target.Header)
            {
                return (classFlag & CellClassFlag.RowHeader) > 0 ? "row-header" : "column-header";
            }

            throw new ArgumentException("Invalid value", nameof(target));
        }

        /// <summary>
        /// Yields the target class and then at most one more class, chosen in priority order
        /// top-left, grand-total column, grand-total row, subtotal; a cell that is both a
        /// grand-total column and a row keeps only the column class.
        /// </summary>
        private static IEnumerable<string> GetClasses(CellClassFlag classFlag, Target target)
        {
            yield return GetTargetClass(classFlag, target);

            if ((classFlag & CellClassFlag.TopLeftHeader) > 0)
            {
                yield return "top-left-header";
            }
            else if ((classFlag & CellClassFlag.GrandTotalColumn) > 0)
            {
                yield return "grand-total-column";
            }
            else if ((classFlag & CellClassFlag.GrandTotalRow) > 0)
            {
                yield return "grand-total-row";
            }
            else if ((classFlag & CellClassFlag.Subtotal) > 0)
            {
                yield return "sub-total";
            }
        }

        /// <summary>
        /// Writes into the shared override JSON and then removes this cell's individual rules for
        /// the target, so the level value is not shadowed by older per-cell rules.
        /// </summary>
        private void SetLevelStyle(Target target, string propertyName, string propertyValue)
        {
            // The row and column indexes appear in the message only to identify the cell.
            if (!CanApplyLevelStyle)
            {
                throw new ArgumentException("Can not apply style to level for rowIndex, colIndex: " + rowIndex + ", " + columnIndex);
            }

            ValidatePropertyNameAndValue(propertyName, propertyValue);

            var selector = GetSelector(header.CellClassFlag, target, Scope.Level);
            var selectorWithLevels = string.Empty;
            if (target == Target.Value)
            {
                selectorWithLevels = ContainmentModel.VisualContent.Name + " " + selector;
            }
            else if (target == Target.Header)
            {
                // Same selector construction as in RemoveStyleProperty; both must produce
                // identical strings for set and remove to address one rule.
                var pseudoclass = GetPseudoClass(GetLevelFlag(header.CellClassFlag));
                selectorWithLevels = ContainmentModel.VisualContent.Name + " " + selector +
                                     (pseudoclass.Length == 0 ? string.Empty : ":" + pseudoclass);
            }

            // The default box is built from the overrides minus this selector's own rule, so
            // defaults reflect what the cell would look like without the level rule being edited.
            var defaultStyle = GetDefaultBox(target, Scope.Level, selectorWithLevels);

            UpdateLevelProperty(propertyName, propertyValue, selectorWithLevels, GetDefaultValues(defaultStyle));
            // Runs after the level update, so a failure while updating the overrides leaves the
            // individual rules in place.
            RemoveIndividualStyling(target);
        }
        /// <summary>
        /// Returns a box carrying the same classes as the real header or value part. Only its
        /// values are read afterward, through GetDefaultValues.
        /// </summary>
        private Box GetDefaultBox(Target target, Scope scope, string selector)
        {
            Box result;
            switch (scope)
            {
                case Scope.Individual:
                    result = new Box(ContainmentModel.TableCell, containerBox, null);
                    break;
                case Scope.Level:
                    // The selector is used only for level scope, to exclude the rule being edited
                    // from the defaults.
                    result = GetDefaultHeaderLevelBox(selector, StyleOverridesJson, containerBoxWithoutOverrides);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(scope), scope, null);
            }
            switch (target)
            {
                case Target.Header:
                    AssignClassesToBox(header.CellClassFlag, result);
                    break;
                case Target.Value:
                    AssignClassesToBox(ConvertToValueFlag(header.CellClassFlag), result);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(target), target, null);
            }
            // Locked once its classes are assigned; its values are then read through
            // GetDefaultValues.
            result.Lock();

            return result;
        }

        /// <summary>
        /// The parameter shadows the field of the same name; the only caller passes the field, so
        /// both branches parent to the same box.
        /// </summary>
        private Box GetDefaultHeaderLevelBox(string selector, string styleOverridesJson, Box containerBoxWithoutOverrides)
        {
            // With no overrides there is nothing to exclude, so the defaults come from the plain
            // container.
            if (string.IsNullOrEmpty(styleOverridesJson))
            {
                return new Box(ContainmentModel.TableCell, this.containerBoxWithoutOverrides, null);
            }

           
            var styleOverrideBundle = JsonBundle.Deserialize(styleOverridesJson);
            // Rules are sorted before the search, so when several rules share the selector, the
            // first one in sorted order is the one removed.
            RuleOrder.Sort(styleOverrideBundle);
            var rules = styleOverrideBundle.GetBundles("rules").ToList();
            JsonBundle containerRule = null;

            foreach (var rule in rules)
            {
                // The match is exact and ordinal, so a selector differing only in spacing or case
                // is not excluded.
                if (rule.GetString("containmentNode", null).Equals(selector, StringComparison.Ordinal))
                {
                    containerRule = rule;
                    break;
                }
            }

            if (containerRule != null)
            {
                // Only the local list is changed; StyleOverridesJson itself keeps the rule.
                rules.Remove(containerRule);
            }

            styleOverrideBundle["rules"] = rules.ToArray();
            // The trimmed bundle goes through the injected delegate, so how overrides become CSS
            // is decided by the caller of the constructor.
            return new Box(ContainmentModel.TableCell, containerBoxWithoutOverrides, getOverrideStyleSheet(styleOverrideBundle));
        }

        /// <summary>
        /// Hands the defaults to StyleBundle.UpdateProperty together with the new value, then
        /// stores the re-serialized bundle.
        /// </summary>
        private void UpdateLevelProperty(string propertyName, string propertyValue, string selector, IReadOnlyDictionary<string, string> defaultCellStyle)
        {
            var styleBundle = new StyleBundle(StyleOverridesJson);
            styleBundle.UpdateProperty(selector, propertyName, propertyValue, defaultCellStyle);
            StyleOverridesJson = styleBundle.ToJson();
        }

        /// <summary>
        /// Rebuilds the bundle from the current JSON and stores the result even when the selector
        /// or property was not present.
        /// </summary>
        private void RemoveLevelProperty(string selector, string propertyName)
        {
            var styleBundle = new StyleBundle(StyleOverridesJson);
            styleBundle.RemoveProperty(selector, propertyName);
            StyleOverridesJson = styleBundle.ToJson();
        }

        /// <summary>
        /// Produces the default for each of the seven validated properties; a null box yields an
        /// empty map.
        /// </summary>
        private static IReadOnlyDictionary<string, string> GetDefaultValues(Box defaultStyle)
        {
            if (defaultStyle == null)
            {
                return new Dictionary<string, string>();
            }
            // if the style of header is set via theme there is no guarantees that all properties are set, 
            // so we must add fallbacks
            var textOrientation = defaultStyle.TextOrientation == null ? Textorientation.OrientationEnum.Horizontal.ToString() : defaultStyle.TextOrientation.Orientation.ToString();
            // Both colors default to transparent rather than the box's own colors, while the other
            // entries come from the box.
            return new Dictionary<string, string>
            {
                {"table-text-align", defaultStyle.TableTextAlign.ToString()},
                {"vertical-text-align", defaultStyle.VerticalTextAlign.ToString()},
                {"text-orientation", textOrientation},
                {"color", ColorInfo.Transparent.ToCssColor()},
                {"background-color", ColorInfo.Transparent.ToCssColor()},
                {"font-weight", defaultStyle.FontWeight.ToString()},
                {"font-style", defaultStyle.FontStyle.ToString()},
            };
        }

        /// <summary>
        /// Individual defaults come from a plain box under containerBox with the target's classes,
        /// not from the level overrides.
        /// </summary>
        private void SetIndividualStyle(Target target, string propertyName, string propertyValue)
        {
            var selector = GetSelector(header.CellClassFlag, target, Scope.Individual);
            var defaultBox = GetDefaultBox(target, Scope.Individual, selector);
            IndividualStyleBundle.UpdateProperty(selector, propertyName, propertyValue, GetDefaultValues(defaultBox));
        }
    }
}
