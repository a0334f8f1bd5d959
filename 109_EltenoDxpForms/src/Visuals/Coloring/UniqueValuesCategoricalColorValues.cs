using System;
using System.Collections.Generic;

using Elteno.Dxp.Application.Visuals.ColorBy;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;

namespace Elteno.Dxp.Forms.Visuals.Coloring {
    /// <summary>
    /// This class is not indended for use outside this assembly, this API can change without notice.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class UniqueValuesCategoricalColorValues : CategoricalColorValues {
        readonly StreamingSnapshotResult<DocumentNode, ColoringComputerResult> streamingSnapshotResult;

        /// <summary>
        /// Initializes a new instance of the <see cref="UniqueValuesCategoricalColorValues" /> class.
        /// </summary>
        /// <param name="streamingSnapshotResult"></param>
        public UniqueValuesCategoricalColorValues(StreamingSnapshotResult<DocumentNode, ColoringComputerResult> streamingSnapshotResult) {
            this.streamingSnapshotResult = streamingSnapshotResult;
        }

        /// <summary>
        /// Gets the number of values
        /// </summary>
        public override int? Count {
            get {
                // Count is null while the unique values have not been computed; callers must treat
                // null as unknown rather than empty.
                CachedUniqueValuesColoring categoricalUniqueValues = streamingSnapshotResult.Value.CategoricalUniqueValues; 
                if (categoricalUniqueValues == null) {
                    return null;
                } else {
                    return categoricalUniqueValues.Count;
                }
            }
        }

        /// <summary>
        /// Gets the categorical color rule
        /// </summary>
        public override CategoricalColorRule Rule {
            // The rule is read from the live node, not the snapshot, so edits made through
            // SetAttribute are seen by later reads.
            get { return ColoringComputerResult.GetCategoricalColorRule(streamingSnapshotResult.LiveNode); }
        }

        /// <summary>
        /// Disposes the resources
        /// </summary>
        public override void Dispose() {
            // Disposing this wrapper disposes the shared snapshot result it was given, so the
            // caller must not use that result afterwards.
            streamingSnapshotResult.Dispose();
        }

        /// <summary>
        /// Returns the index of the category key, -1 if not found
        /// </summary>
        /// <param name="categoryKey"></param>
        /// <returns></returns>
        public override int GetIndexOfCategoryKey(CategoryKey categoryKey) {
            // Unlike Count, this does not check CategoricalUniqueValues for null, so it must only
            // be called after Count has a value.
            return streamingSnapshotResult.Value.CategoricalUniqueValues.GetIndexOfCategoryKey(categoryKey);
        }

        /// <summary>
        /// Sets the attribute for a category
        /// </summary>
        /// <param name="categoryKey"></param>
        /// <param name="color"></param>
        public override void SetAttribute(CategoryKey categoryKey, Color color) {
            // The color is written to the live rule by category key, not by row, so the row order
            // of the snapshot is unaffected.
            Rule[categoryKey] = color;
        }

        /// <summary>
        /// Gets the entry at row index
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public override CategoryKey GetEntry(int rowIndex) {
            CategoryKey categoryKey;
            DataType typ;
            streamingSnapshotResult.Value.CategoricalUniqueValues.GetCategoryAndDataType(rowIndex, out categoryKey, out typ );
            return categoryKey;
        }

        /// <summary>
        /// Gets the entry at row index
        /// </summary>
        /// <param name="rowIndex"></param>
        /// <returns></returns>
        public override KeyValuePair<string, Color> GetDisplayEntry(int rowIndex) {
            CategoryKey categoryKey;
            DataType typ;
            string formattedCategoryKey = string.Empty;
            Color color = Color.Empty;

            streamingSnapshotResult.Value.CategoricalUniqueValues.GetCategoryAndDataType(rowIndex, out categoryKey, out typ);
            // The rule and its context are read inside Read so that the document node is accessed
            // under the snapshot's access rules.
            streamingSnapshotResult.Read(delegate (DocumentNode node) {
                var rule = ColoringComputerResult.GetCategoricalColorRule(node);
                color = rule[categoryKey];
                // An empty key leaves the label as an empty string, but the color is still looked
                // up.
                if (categoryKey.Length > 0) {
                    object value = categoryKey.GetPart(0);
                    bool formattedSuccessfully = false;
                    var ruleFormatter = ((DocumentNode)rule).Context.GetService<IRuleFormatter>();
                    if (ruleFormatter != null && ruleFormatter.Formatter != null) {
                        try {
                            // A null part is formatted with FormatInvalid rather than Format.
                            formattedCategoryKey = value == null ? ruleFormatter.Formatter.FormatInvalid(null) : ruleFormatter.Formatter.Format(value);
                            formattedSuccessfully = true;
                        } catch (InvalidCastException) {         // If IRuleFormatter.Formatter.Format() throws a given InvalidCastException
                                                                 // or FormatException we catch it and use the default formatter instead.
                        } catch (FormatException) {
                        }
                    }
                    // This fallback is used when there is no rule formatter or when it threw, so
                    // the column's data type formatter always produces the label.
                    if (!formattedSuccessfully) {
                        formattedCategoryKey = value == null ? typ.Formatter.FormatInvalid(null) : typ.Formatter.Format(value);
                    }
                }
            });
            return new KeyValuePair<string, Color>(formattedCategoryKey, color);
        }
    }
}
