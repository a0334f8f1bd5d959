using Elteno.Dxp.Application.Layout;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Elteno.Dxp.Application.Visuals.Styles
{
    /// <summary>
    /// Constants used for style pseudo classes names.
    /// This is a private class for the Elteno Platform. Use at own risk!
    /// </summary>
    internal static class PseudoClasses
    {
        /// <summary>
        /// The active state of an element
        /// </summary>
        public const string Active = "active";

        /// <summary>
        /// The bottom of container.
        /// </summary>
        public const string Bottom = "bottom";

        /// <summary>
        /// The CSS prefix for CSS pseudo classes.
        /// </summary>
        public const string CssPrefix = "sfpc-";

        /// <summary>
        /// Whether the box is disabled. A box is disabled if it contains no legal marks.
        /// </summary>
        public const string Disabled = "disabled";

        /// <summary>
        /// The box is dimmed, that is drawn with less contrast.
        /// </summary>
        public const string Dimmed = "dimmed";

        /// <summary>
        /// The box is dragged over by a drag element.
        /// </summary>
        public const string DragOver = "dragover";

        /// <summary>
        /// The box is drawn as an error, for instance because of an error in an expression.
        /// </summary>
        public const string Error = "error";

        /// <summary>
        /// The ribbon trays are highlighted
        /// </summary>
        public const string HighlightAxisTrays = "highlight-axis-trays";

        /// <summary>
        /// The tick associated with the tick-container is not included in the visualization.
        /// </summary>
        public const string TickNotIncluded = "tick-not-included";

        /// <summary>
        /// A container has an even number of children.
        /// </summary>
        public const string Even = "even";

        /// <summary>
        /// The visual panel is the in an even column in the visualization area.
        /// </summary>
        public const string EvenColumn = "even-column";

        /// <summary>
        /// The visual panel is the in an even row in the visualization area.
        /// </summary>
        public const string EvenRow = "even-row";

        /// <summary>
        /// The first element in a container.
        /// </summary>
        public const string First = "first";

        /// <summary>
        /// The visual panel is the in the first column of the visualization area.
        /// </summary>
        public const string FirstColumn = "first-column";


        /// <summary>
        /// The visual panel is the in the first row of the visualization area.
        /// </summary>
        public const string FirstRow = "first-row";

        /// <summary>
        /// A mouse cursor is hovering on the element.
        /// </summary>
        public const string Hover = "hover";

        /// <summary>
        /// The CSS Active state that is active when a user is actively interacting with an element.
        /// </summary>
        public const string CssActive = "cssactive";
        /// <summary>
        /// An element has keyboard focus.
        /// </summary>
        public const string Focus = "focus";

        /// <summary>
        /// The box is a secondary box.
        /// </summary>
        public const string Secondary = "secondary";

        /// <summary>
        /// The last element in a container.
        /// </summary>
        public const string Last = "last";

        /// <summary>
        /// The visual panel is the in the last column of the visualization area.
        /// </summary>
        public const string LastColumn = "last-column";

        /// <summary>
        /// The visual panel is the in the last row of the visualization area.
        /// </summary>
        public const string LastRow = "last-row";

        /// <summary>
        /// The left side of a container.
        /// </summary>
        public const string Left = "left";

        /// <summary>
        /// A container has an odd number of children.
        /// </summary>
        public const string Odd = "odd";

        /// <summary>
        /// The visual panel is the in an odd column in the visualization area.
        /// </summary>
        public const string OddColumn = "odd-column";

        /// <summary>
        /// The visual panel is the in an odd row in the visualization area.
        /// </summary>
        public const string OddRow = "odd-row";

        /// <summary>
        /// The right side of a container.
        /// </summary>
        public const string Right = "right";

        /// <summary>
        /// The visual panel is the selected visual panel.
        /// </summary>
        public const string Selected = "selected";

        /// <summary>
        /// A container has only one child.
        /// </summary>
        public const string Single = "single";

        /// <summary>
        /// The element is unchecked.
        /// </summary>
        public const string Unchecked = "unchecked";

        /// <summary>
        /// The element is checked.
        /// </summary>
        public const string Checked = "checked";

        /// <summary>
        /// The top of a container.
        /// </summary>
        public const string Top = "top";

        /// <summary>
        /// A hierarchical tree of boxes, level 1.
        /// </summary>
        public const string Level1 = "level-1";

        /// <summary>
        /// A hierarchical tree of boxes, level 2.
        /// </summary>
        public const string Level2 = "level-2";

        /// <summary>
        /// A hierarchical tree of boxes, level 3.
        /// </summary>
        public const string Level3 = "level-3";

        /// <summary>
        /// A hierarchical tree of boxes, level 4.
        /// </summary>
        public const string Level4 = "level-4";

        /// <summary>
        /// A hierarchical tree of boxes, level 5.
        /// </summary>
        public const string Level5 = "level-5";

        /// <summary>
        /// A hierarchical tree of boxes, level 6.
        /// </summary>
        public const string Level6 = "level-6";

        /// <summary>
        /// A hierarchical tree of boxes, level 7.
        /// </summary>
        public const string Level7 = "level-7";

        /// <summary>
        /// A hierarchical tree of boxes, level 8.
        /// </summary>
        public const string Level8 = "level-8";

        /// <summary>
        /// A hierarchical tree of boxes, level 9.
        /// </summary>
        public const string Level9 = "level-9";

        /// <summary>
        /// A hierarchical tree of boxes, lasted level.
        /// </summary>
        public const string LevelLast = "level-last";

        /// <summary>
        /// The section header row(s).
        /// </summary>
        public const string SectionHeader = "section-header";

        /// <summary>
        /// The section content row.
        /// </summary>
        public const string SectionContent = "section-content";

        /// <summary>
        /// The box is the total column
        /// </summary>
        public const string TotalValue = "total-value";

        /// <summary>
        /// The row is a value cell
        /// </summary>
        public const string ValueCell = "value-cell";

        /// <summary>
        /// The layout is compact, without square boxes, etc.
        /// It usually means that space is limited.
        /// </summary>
        public const string Compact = "compact";

        /// <summary>
        /// The text is wrapped to fit the column width
        /// </summary>
        public const string Wrapped = "wrapped";

        /// <summary>
        /// The element is maximized
        /// </summary>
        public const string Maximized = "maximized";

        /// <summary>
        /// The element is highlighted
        /// </summary>
        public const string Highlight = "highlight";

        /// <summary>
        /// Returns the pseudo class for the specified level.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <returns>The pseudo class.</returns>
        public static string RowLevelPrefix(int level)
        {
            // Builds a prefix rather than a full class name; level 3 gives "row-level3-", with no
            // dash between "level" and the number.
            return "row-level" + level + "-";
        }

        /// <summary>
        /// Returns all combinations of pseudo classes that can occur in a sequence
        /// </summary>
        internal static IEnumerable<string[]> CombinationsOccurringInSequences()
        {
            // These six sets match every output of ForSequenceElement: index 0 gives first and
            // odd, and a single child gives first, odd and last.
            yield return new[] { First, Odd };
            yield return new[] { Even };
            yield return new[] { Odd };
            yield return new[] { Even, Last };
            yield return new[] { Odd, Last };
            yield return new[] { First, Odd, Last };
        }

        /// <summary>
        /// Returns all pseudo classes
        /// </summary>
        internal static IEnumerable<string> EnumerateAll()
        {
            // Finds the constants by reflection, so a new public or private string constant is
            // included with no change here.
            var type = typeof(PseudoClasses);
            foreach (var member in type.GetMembers(BindingFlags.Public | BindingFlags.Static | BindingFlags.NonPublic))
            {
                var field = member as FieldInfo;
                // CssPrefix is a prefix and not a pseudo class name, so it is left out; the method
                // and its results are never matched, since only fields are kept.
                if (field != null && !field.Name.Equals("CssPrefix", StringComparison.Ordinal))
                {
                    // GetRawConstantValue works only on const fields; a static readonly field
                    // added to this class would make it throw.
                    var s = field.GetRawConstantValue() as string;
                    if (!string.IsNullOrEmpty(s))
                    {
                        yield return s;
                    }
                }
            }
        }

        /// <summary>
        /// Enumerates the pseudo classes for a box at the specified index.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="count">The number of child elements.</param>
        /// <returns>The pseudo classes.</returns>
        internal static IEnumerable<string> ForSequenceElement(int index, int count)
        {
            // First and last are separate checks, so one child (index 0, count 1) gets both.
            if (index == 0)
            {
                yield return First;
            }
            if (index == count - 1)
            {
                yield return Last;
            }
            // Parity counts from one, so index 0 is "odd" and index 1 is "even", as with CSS
            // nth-child.
            yield return (index & 1) == 0 ? Odd : Even;
        }

        /// <summary>
        /// Enumerates the pseudo classes for a visual panel.
        /// </summary>
        /// <param name="visualPanel">The visual panel.</param>
        /// <param name="visualizationAreaLayout">The visualization area layout.</param>
        /// <returns>The pseudo classes.</returns>
        internal static IEnumerable<string> ForVisualPanel(VisualPanel visualPanel, VisualizationAreaLayout visualizationAreaLayout)
        {
            var bounds = visualizationAreaLayout.GetBounds(visualPanel);

            // An empty bounds means the panel has no place in the layout, so it gets no pseudo
            // classes at all, not even active.
            if (bounds.IsEmpty)
            {
                yield break;
            }

            if (bounds.Top == 0)
            {
                yield return FirstRow;
            }
            if (bounds.Left == 0)
            {
                yield return FirstColumn;
            }
            // Bottom and Right are exclusive edges, so a panel at the far edge ends exactly at the
            // layout size.
            if (bounds.Bottom == visualizationAreaLayout.Size.Height)
            {
                yield return LastRow;
            }
            if (bounds.Right == visualizationAreaLayout.Size.Width)
            {
                yield return LastColumn;
            }

            if (visualPanel.IsActive)
            {
                yield return Active;
            }
        }
    }
}
