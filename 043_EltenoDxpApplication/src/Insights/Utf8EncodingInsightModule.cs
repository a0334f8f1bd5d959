/*
 * Flags a string column whose values look like UTF-8 bytes that were decoded one byte per
 * character, taking the first such value as the sample for a Utf8EncodingInsight. It runs only for
 * eligible tables with the prototype insights toggle on, and reruns when row values change.
 * ExecuteCore walks the rows in order. A value of plain ASCII lets scanning continue, and a value
 * that breaks the UTF-8 byte rules stops it with no insight. The first value that forms valid
 * multi-byte sequences is returned.
 */
using System;

using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Insights
{
    /// <summary>
    /// This module creates an insight showing that a string column appears to hold text that is encoded as UTF-8
    /// but was read with another encoding.
    /// </summary>
    internal class Utf8EncodingInsightModule : SingleTableInsightModule
    {
        private readonly bool enabled;

        /// <summary>
        /// Creates a <see cref="Utf8EncodingInsightModule"/>.
        /// </summary>
        /// <param name="table">a table</param>
        public Utf8EncodingInsightModule(DataTable table)
            : base(table)
        {
            enabled = !table.IsExternal && !table.IsContinuousStreaming && table.IncludeInAxisControls && !table.IsHiddenGeocodingTable;
        }

        /// <summary>
        /// Creates a new <see cref="Utf8EncodingInsightModule"/>
        /// </summary>
        /// <param name="original"></param>
        public Utf8EncodingInsightModule(Utf8EncodingInsightModule original)
            : base(original)
        {
            enabled = original.enabled;
        }

        /// <inheritdoc />
        public override InsightModuleBase CloneCore()
        {
            return new Utf8EncodingInsightModule(this);
        }

        internal override Trigger GetAbsoluteRestartTrigger()
        {
            return Trigger.CreateSubTreeTrigger(Model, typeof(DataColumn), DataColumn.PropertyNames.RowValues);
        }

        internal override Insight[] ExecuteCore(InsightInput input)
        {
            if (!enabled || !FeatureToggles.EnablePrototypeInsights)
            {
                return null;
            }

            var columns = input.Columns;
            if (columns.Length != 1)
            {
                return null;
            }

            var column = columns[0].Node;
            // Skips columns whose source producer is not the table's own producer.
            if (!ReferenceEquals(column.Source.Producer, column.Context.GetAncestor<DataTable>().Producer))
            {
                return null;
            }

            if (column.DataType == DataType.String)
            {
                foreach (DataValue rowValue in column.RowValues)
                {
                    if (rowValue.HasValidValue)
                    {
                        var stringValue = rowValue.GetBoxedValue() as string;
                        if (IsTextUtf8(stringValue, out var foundNonUtf8Char))
                        {
                            var insight = new Utf8EncodingInsight(column, stringValue);
                            return new Insight[] { insight };
                        }

                        // One value that breaks the byte rules ends the whole scan, even if later
                        // rows would look like UTF-8.
                        if (foundNonUtf8Char)
                        {
                            break;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Tries to detect whether the input buffer is encoded as UTF-8.
        /// </summary>
        /// <param name="buf">The input buffer</param>
        /// <param name="foundNonUtf8Char">whether an non utf8 character was found</param>
        /// <returns>true if there is reasonable belief that the input is UTF-8.</returns>
        private static bool IsTextUtf8(string buf, out bool foundNonUtf8Char)
        {
            bool foundUtf8Char = false;
            int missingContinuationChars = 0;

            for (int i = 0; i < buf.Length; i++)
            {
                // Each char is treated as one byte value; only chars of 0x80 and above take part
                // in multi-byte sequences.
                int decodedValue = buf[i];
                if (decodedValue >= 0x80)
                {
                    foundUtf8Char = true;
                    if (missingContinuationChars == 0)
                    {
                        // A lead byte in the last position cannot be followed by its continuation.
                        if (i == buf.Length - 1)
                        {
                            foundNonUtf8Char = true;
                            return false;
                        }

                        missingContinuationChars = 0;
                        // Counts the 1 bits after the top bit of the lead value, which is how many
                        // continuation bytes follow. Example: 0xC3 (11000011) gives 1, and 0xE2
                        // (11100010) gives 2.
                        for (; ((decodedValue << 1) & 0x80) != 0; decodedValue <<= 1)
                        {
                            missingContinuationChars++;
                        }

                        // A lead from 0x80 to 0xBF has no extra 1 bit, and a count above 3 fits no
                        // UTF-8 lead, so both reject the value.
                        if (missingContinuationChars < 1)
                        {
                            foundNonUtf8Char = true;
                            return false;
                        }

                        if (missingContinuationChars > 3)
                        {
                            foundNonUtf8Char = true;
                            return false;
                        }

                    }
                    else
                    {
                        // Continuation bytes must have the form 10xxxxxx.
                        if ((decodedValue & 0xc0) != 0x80)
                        {
                            foundNonUtf8Char = true;
                            return false;
                        }

                        missingContinuationChars--;
                    }
                }
                else if (missingContinuationChars > 0)
                {
                    // An ASCII char arriving while continuation bytes are still owed breaks the
                    // sequence.
                    foundNonUtf8Char = true;
                    return false;
                }
            }

            // Example: "Ã©" is 0xC3 then 0xA9, a lead needing one continuation followed by one, so
            // the result is true. Pure ASCII returns false with the invalid flag also false.
            foundNonUtf8Char = false;
            return foundUtf8Char;
        }
    }
}
