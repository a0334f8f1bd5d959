using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Handles the data history entry text generation.
    /// </summary>
    internal static class DataHistoryTextGenerator
    {
        /// <summary>
        /// Indent character.
        /// </summary>
        public const char LevelIndentChar = ' ';
        /// <summary>
        /// Number of indent characters per level.
        /// </summary>
        public const int LevelIndentCharCount = 4;

        /// <summary>
        /// The first level.
        /// </summary>
        private const int FirstLevel = 0;

        /// <summary>
        /// Generates the history text.
        /// </summary>
        /// <param name="startEntry">The start entry.</param>
        /// <returns>System.String.</returns>
        public static string GenerateHistoryText(DataHistoryEntry startEntry)
        {
            if (startEntry == null)
            {
                // A null start gives empty text, not an exception.
                return string.Empty;
            }

            StringBuilder historyStringBuilder = new StringBuilder();

            int historyCount = 0;

            Stack<Tuple<DataHistoryEntry, int>> stack = new Stack<Tuple<DataHistoryEntry, int>>();
            stack.Push(Tuple.Create(startEntry, FirstLevel));

            while (stack.Count > 0)
            {
                Tuple<DataHistoryEntry, int> tuple = stack.Pop();
                if (tuple == null)
                {
                    //We have reached the "exit node" of an indexed list
                    historyStringBuilder.AppendLine();
                    continue;
                }
                DataHistoryEntry entry = tuple.Item1;
                int level = tuple.Item2;

                int levelIncrement = level + 1;
                if (!entry.IsUnnamedItem)
                {
                    // A menu path below the first level prints nothing, and its details stay at
                    // its level instead of nesting deeper.
                    if (level != FirstLevel && entry.IsMenuPath)
                    {
                        levelIncrement = level;
                    }
                    else
                    {
                        string prefixText = string.Empty;
                        if (level == FirstLevel)
                        {
                            // Only first-level entries are numbered, so the numbering counts
                            // top-level steps, for example "1. ", "2. ", not sub-steps.
                            historyCount++;
                            prefixText = historyCount + ". ";
                        }

                        //Prefix text omited for sub-actions
                        AppendFullEntryInformation(historyStringBuilder, entry, level, prefixText, LevelIndentCharCount);
                    }
                }

                //Depth traverse the NextList (This will handle IndexedBlocks)
                if (entry.NextEntry != null)
                {
                    // Pushed before the detail entry so the stack pops details first: children
                    // print before the next sibling at the same level.
                    stack.Push(Tuple.Create(entry.NextEntry, level));
                }
                //We reached the "exit node" of an indexed list
                if (entry.IsUnnamedItem)
                {
                    // Pushed before the detail entry so it pops after the whole detail subtree is
                    // done, adding one blank line after each unnamed item's block and before its
                    // NextEntry.
                    stack.Push(null);
                }

                //Depth traverse the detail list (indent by one level since it's tree)
                if (entry.DetailEntry != null)
                {
                    // Detail entries of an unnamed item stay at the item's own level, since the
                    // item prints no line; other details go one level deeper, except under a
                    // nested menu path, where levelIncrement equals level.
                    stack.Push(Tuple.Create(entry.DetailEntry, entry.IsUnnamedItem ? level : levelIncrement));
                }
            }

            return historyStringBuilder.ToString();
        }

        /// <summary>
        /// Appends the full entry information.
        /// </summary>
        /// <param name="builder">The builder.</param>
        /// <param name="entry">The entry.</param>
        /// <param name="level">The nesting level.</param>
        /// <param name="prefixText">The prefix text.</param>
        /// <param name="levelIndentCharCount">The level indent char count.</param>
        internal static void AppendFullEntryInformation(StringBuilder builder, DataHistoryEntry entry, int level, string prefixText, int levelIndentCharCount)
        {
            builder.Append(LevelIndentChar, level * levelIndentCharCount);
            var includeValueSeparator = string.Empty;
            if (entry.Values != null)
            {
                if (entry.Values.Count == 1)
                {
                    includeValueSeparator = ": " + entry.Values[0];
                }
                else if (entry.Values.Count > 1)
                {
                    // Several values end the line with a bare colon and are listed beneath it, one
                    // level deeper.
                    includeValueSeparator = ":";
                }
                else if (entry.DetailEntry == null && !entry.IsMenuPath)
                {
                    // An empty value list shows the "none" marker only when nothing follows
                    // beneath the step; a null list shows no separator at all.
                    includeValueSeparator = ": " + Resources.None;
                }
            }
            builder.AppendLine(prefixText + entry.MainInformation + includeValueSeparator);
            if (entry.Values?.Count > 1)
            {
                foreach (var value in entry.Values)
                {
                    // Level 1 with 4 spaces per level indents each value by 8 spaces.
                    builder.Append(LevelIndentChar, (level + 1) * levelIndentCharCount);
                    builder.AppendLine(value);
                }
            }
        }
    }
}
