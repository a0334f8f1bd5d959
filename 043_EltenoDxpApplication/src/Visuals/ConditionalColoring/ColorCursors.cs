/*
 * Builds row cursors that yield one ColorInfo per data row, from validity flags, integer indexes,
 * numeric values, typed values or rule-selected transforms. Each public factory captures its
 * source cursors in a BlockGetter lambda and hands it to DataRowCursorBuilder.Create. When that
 * lambda runs with output arrays and a count, it reads the current block of each source and fills
 * the first count colors and validity flags. Inputs whose element type is known only at runtime go
 * through a ColorCursorCreator visitor passed to DataType.Accept; the matching Visit method casts
 * the untyped cursor to its generic form before a subclass builds the lambda. Transparency is
 * applied per row only when positive; the fixed and column-based default factories premultiply
 * their colors once, and the composite factory applies none itself.
 */
namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.CompilerServices;
    using Elteno.Dxp.Data;
    using Elteno.Dxp.Data.Cursors;
    using Elteno.Dxp.Framework.Styles;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;

    [DoNotUseOutsideAssembly]
    internal static class ColorCursors
    {
        /// <summary>
        /// Called once per row by ColorByCategoriesCursorCreator with the row's category (boxed -1
        /// when there is no categories column), its raw value (null when absent or invalid) and its
        /// numeric value (null when absent or invalid).
        /// </summary>
        internal delegate ColorInfo ColorTransform(object category, object value,
            double? numericValue);

        /// <summary>
        /// Used with object input in TransformedColorCursorCreator, where each valid value is boxed
        /// before being mapped to a color.
        /// </summary>
        internal delegate T2 Transform<in T1, out T2>(T1 value);

        public static IDataRowCompatibleCursor<ColorInfo> CreateFixedColorCursor
        (
            ColorInfo fixedColor,
            DataRowCursorBuilder cursorBuilder,
            double transparency)
        {
            // Transparency is folded into the color once, so every row yields the same color;
            // unlike MultiplyTransparencyIfNeeded, it is applied here whatever the transparency's
            // sign.
            return
                cursorBuilder.CreateValidConstant(
                    fixedColor.MultiplyTransparency(transparency));
        }

        public static IDataRowCompatibleCursor<ColorInfo> CreateDefaultColorCursor
        (
            ExpressionCursorBuilder<double> valueCursorBuilder,
            ColorInfo defaultColor,
            ColorInfo emptyColor,
            DataRowCursorBuilder cursorBuilder,
            double transparency)
        {
            Robustness.ValidateArgumentNotNull("valueCursorBuilder", valueCursorBuilder);
            // Created once here and captured by the lambda, so each block request reads the
            // expression cursor's current block.
            ExpressionCursor<double> valueCursor = cursorBuilder.Create(valueCursorBuilder);
            BlockGetter<ColorInfo> blockGetter =
                (values, valids, count) =>
                    {
                        bool[] blocks;
                        // Only the validity flags are used and the doubles are discarded, so a
                        // valid expression gives defaultColor and an invalid one gives emptyColor.
                        valueCursor.GetCurrentBlock(out blocks);
                        for (int i = 0; i < count; i++)
                        {
                            // Empty rows are still reported valid, so emptyColor is drawn for them
                            // rather than the row being skipped.
                            valids[i] = true;
                            values[i] = blocks[i] ? defaultColor : emptyColor;
                            MultiplyTransparencyIfNeeded(transparency, values, i);
                        }
                    };
            return cursorBuilder.Create(blockGetter);
        }

        public static IDataRowCompatibleCursor<ColorInfo> CreateDefaultColorCursor
        (
            IDataRowCompatibleCursor<int> indexCursor,
            int emptyIndex,
            ColorInfo defaultColor,
            ColorInfo emptyColor,
            DataRowCursorBuilder cursorBuilder,
            double transparency)
        {
            Robustness.ValidateArgumentNotNull("indexCursor", indexCursor);
            BlockGetter<ColorInfo> blockGetter =
                (values, valids, count) =>
                    {
                        bool[] blocks;
                        // The index cursor's validity flags are not consulted; only equality with
                        // emptyIndex decides. With emptyIndex = -1, a row with index -1 gets
                        // emptyColor and a row with index 3 gets defaultColor.
                        int[] intBlock = indexCursor.GetCurrentBlock(out blocks);
                        for (int i = 0; i < count; i++)
                        {
                            valids[i] = true;
                            values[i] = intBlock[i] == emptyIndex ? emptyColor : defaultColor;
                            MultiplyTransparencyIfNeeded(transparency, values, i);
                        }
                    };
            return cursorBuilder.Create(blockGetter);
        }

        public static IDataRowCompatibleCursor<ColorInfo> CreateIndexedColorCursor(
            IDataRowCompatibleCursor<int> indexCursor,
            IList<ColorInfo> colors,
            DataRowCursorBuilder cursorBuilder,
            double transparency)
        {
            Robustness.ValidateArgumentNotNull("indexCursor", indexCursor);
            Robustness.ValidateArgumentNotNull("colors", colors);
            BlockGetter<ColorInfo> blockGetter =
                (values, valids, count) =>
                    {
                        bool[] blocks;
                        int[] intBlock = indexCursor.GetCurrentBlock(out blocks);
                        for (int i = 0; i < count; i++)
                        {
                            // Invalid rows are marked invalid and given Transparent. Every valid
                            // row's index must be a position inside colors, because it is used
                            // directly as the list index.
                            bool valid = blocks[i];
                            valids[i] = valid;
                            values[i] = valid ? colors[intBlock[i]] : ColorInfo.Transparent;
                            MultiplyTransparencyIfNeeded(transparency, values, i);
                        }
                    };
            return cursorBuilder.Create(blockGetter);
        }

        /// <summary>
        /// Shared by the per-row lambdas, which run it after choosing each row's color so both the
        /// chosen and the empty color get scaled.
        /// </summary>
        private static void MultiplyTransparencyIfNeeded(double transparency,
            ColorInfo[] values, int index)
        {
            // Zero or negative transparency leaves the color as chosen; only positive values go
            // through MultiplyTransparency.
            if (transparency > 0)
            {
                values[index] = values[index].MultiplyTransparency(transparency);
            }
        }

        public static IDataRowCompatibleCursor<ColorInfo> CreateContinuousColoringCursor(
            IDataRowCompatibleCursor<double> numericValuesCursor,
            GradientColorMapper gradientMapper,
            ColorInfo emptyColor,
            DataRowCursorBuilder cursorBuilder,
            double transparency)
        {
            Robustness.ValidateArgumentNotNull("numericValuesCursor", numericValuesCursor);
            Robustness.ValidateArgumentNotNull("gradientMapper", gradientMapper);
            BlockGetter<ColorInfo> blockGetter =
                (values, valids, count) =>
                    {
                        bool[] blocks;
                        // Valid rows are mapped through the gradient; invalid rows get emptyColor
                        // and stay flagged invalid, so downstream consumers can still tell them
                        // apart.
                        double[] doubleBlock = numericValuesCursor.GetCurrentBlock(out blocks);
                        for (int i = 0; i < count; i++)
                        {
                            bool valid = blocks[i];
                            valids[i] = valid;
                            values[i] = valid
                                            ? gradientMapper.MapValueToColor(doubleBlock[i])
                                            : emptyColor;
                            MultiplyTransparencyIfNeeded(transparency, values, i);
                        }
                    };
            return cursorBuilder.Create(blockGetter);
        }

        /// <summary>
        /// Selects, row by row, the color produced by one of several color cursors. Transparency is
        /// not applied here, so any the result carries comes from the sub-cursors themselves.
        /// </summary>
        public static IDataRowCompatibleCursor<ColorInfo> CreateCompositeColorCursor(
            IDataRowCompatibleCursor<int> ruleIndexCursor,
            IList<IDataRowCompatibleCursor<ColorInfo>> colorCursors, ColorInfo emptyColor,
            DataRowCursorBuilder cursorBuilder)
        {
            Robustness.ValidateArgumentNotNull("ruleIndexCursor", ruleIndexCursor);
            Robustness.ValidateArgumentNotNull("colorCursors", colorCursors);
            BlockGetter<ColorInfo> blockGetter =
                (values, valids, count) =>
                    {
                        bool[] blocks;
                        int[] intBlock = ruleIndexCursor.GetCurrentBlock(out blocks);
                        // Every sub-cursor's current block is fetched before the row loop,
                        // including cursors no row selects, so each row can index straight into
                        // the block its rule names.
                        ColorInfo[][]
                            colorInfoBlocks = new ColorInfo[colorCursors.Count][];
                        for (int i = 0; i < colorCursors.Count; i++)
                        {
                            bool[] validArr;
                            // The sub-cursors' validity flags are read into validArr and then
                            // dropped; a row's validity comes only from the rule index cursor.
                            colorInfoBlocks[i] = colorCursors[i].GetCurrentBlock(out validArr);
                        }
                        for (int i = 0; i < count; i++)
                        {
                            bool valid = blocks[i];
                            valids[i] = valid;
                            // Row i takes element i of the block chosen by its rule index. With
                            // intBlock = {0, 2}, row 0 takes colorInfoBlocks[0][0] and row 1 takes
                            // colorInfoBlocks[2][1].
                            values[i] = valid ? colorInfoBlocks[intBlock[i]][i] : emptyColor;
                        }
                    };
            return cursorBuilder.Create(blockGetter);
        }

        /// <summary>
        /// Each Visit method casts the stored untyped cursor to the generic cursor matching the
        /// visited type and passes it to Create&lt;T&gt;; Date, DateTime and Time all use DateTime.
        /// The cast requires the cursor's element type to match the visited DataType, otherwise an
        /// InvalidCastException is thrown.
        /// </summary>
        private abstract class ColorCursorCreator :
            IDataTypeVisitor<BlockGetter<ColorInfo>>
        {
            readonly IDataRowCompatibleCursor inputCursor;

            public ColorCursorCreator(IDataRowCompatibleCursor inputCursor)
            {
                this.inputCursor = inputCursor;
            }

            public BlockGetter<ColorInfo> VisitUndefined()
            {
                // No element type exists to cast to for an undefined type, so building a color
                // cursor for it is rejected.
                throw new InvalidOperationException();
            }

            public BlockGetter<ColorInfo> VisitString()
            {
                return Create((IDataRowCompatibleCursor<string>) this.inputCursor);
            }

            public BlockGetter<ColorInfo> VisitInteger()
            {
                return Create((IDataRowCompatibleCursor<int>) this.inputCursor);
            }

            public BlockGetter<ColorInfo> VisitReal()
            {
                return Create((IDataRowCompatibleCursor<double>) this.inputCursor);
            }

            public BlockGetter<ColorInfo> VisitDate()
            {
                return Create((IDataRowCompatibleCursor<DateTime>) this.inputCursor);
            }

            public BlockGetter<ColorInfo> VisitDateTime()
            {
                return Create((IDataRowCompatibleCursor<DateTime>) this.inputCursor);
            }

            public BlockGetter<ColorInfo> VisitTime()
            {
                return Create((IDataRowCompatibleCursor<DateTime>) this.inputCursor);
            }

            public BlockGetter<ColorInfo> VisitCurrency()
            {
                return Create((IDataRowCompatibleCursor<decimal>) this.inputCursor);
            }

            public BlockGetter<ColorInfo> VisitBinary()
            {
                // Binary columns have no color mapping; visiting one throws instead of returning a
                // block getter.
                throw new NotSupportedException();
            }

            public BlockGetter<ColorInfo> VisitBoolean()
            {
                return Create((IDataRowCompatibleCursor<bool>) this.inputCursor);
            }

            public BlockGetter<ColorInfo> VisitLongInteger()
            {
                return Create((IDataRowCompatibleCursor<long>) this.inputCursor);
            }

            public BlockGetter<ColorInfo> VisitTimeSpan()
            {
                return Create((IDataRowCompatibleCursor<TimeSpan>) this.inputCursor);
            }

            public BlockGetter<ColorInfo> VisitSingleReal()
            {
                return Create((IDataRowCompatibleCursor<float>) this.inputCursor);
            }

            /// <summary>
            /// Subclasses build the per-block lambda once the cursor's element type T is fixed by
            /// the visit.
            /// </summary>
            protected abstract BlockGetter<ColorInfo> Create<T>(
                IDataRowCompatibleCursor<T> valueCursor);
        }

        /// <summary>
        /// Colors each row by passing its value through a caller-supplied transform, with
        /// emptyColor for rows whose value is invalid.
        /// </summary>
        private class TransformedColorCursorCreator : ColorCursorCreator
        {
            private readonly Transform<object, ColorInfo> transform;
            private readonly double transparency;
            private readonly ColorInfo emptyColor;

            public TransformedColorCursorCreator(IDataRowCompatibleCursor inputCursor,
                ColorInfo emptyColor, Transform<object, ColorInfo> transform,
                double transparency)
                : base(inputCursor)
            {
                this.emptyColor = emptyColor;
                this.transform = transform;
                this.transparency = transparency;
            }

            protected override BlockGetter<ColorInfo> Create<T>(IDataRowCompatibleCursor<T> valueCursor)
            {
                // The lambda captures valueCursor and reads its current block on every call rather
                // than once at creation.
                return (values, valids, count) =>
                           {
                               bool[] validArr;
                               T[] blocks = valueCursor.GetCurrentBlock(out validArr);
                               for (int i = 0; i < count; i++)
                               {
                                   bool valid = validArr[i];
                                   valids[i] = valid;
                                   // T is boxed to object for the transform; invalid rows skip the
                                   // transform, get emptyColor and keep their invalid flag.
                                   values[i] = valid ? this.transform(blocks[i]) : emptyColor;
                                   MultiplyTransparencyIfNeeded(transparency, values, i);
                               }
               };
            }
        }

        /// <summary>
        /// Colors depend only on whether each value is valid, never on the value itself. No
        /// transparency is applied per row, because the caller passes colors that are already
        /// premultiplied.
        /// </summary>
        private class DefaultColorCursorCreator : ColorCursorCreator
        {
            private readonly ColorInfo defaultColor;
            private readonly ColorInfo emptyColor;

            public DefaultColorCursorCreator(IDataRowCompatibleCursor inputCursor, ColorInfo defaultColor, ColorInfo emptyColor)
                : base(inputCursor)
            {
                this.emptyColor = emptyColor;
                this.defaultColor = defaultColor;
            }

            protected override BlockGetter<ColorInfo> Create<T>(IDataRowCompatibleCursor<T> valueCursor)
            {
                return (values, valids, count) =>
                           {
                               bool[] blocks;
                               valueCursor.GetCurrentBlock(out blocks);
                               for (int i = 0; i < count; i++)
                               {
                                   // The flag read here is the value cursor's validity: true
                                   // selects defaultColor, false selects emptyColor, and every
                                   // output row is reported valid.
                                   bool invalid = blocks[i];
                                   valids[i] = true;
                                   values[i] = invalid ? this.defaultColor : this.emptyColor;
                               }
                           };
            }
        }

        /// <summary>
        /// inputDataType must describe valueCursor's element type, since the visitor casts the
        /// cursor according to it.
        /// </summary>
        public static IDataRowCompatibleCursor<ColorInfo> CreateByValueColorCursor(
            IDataRowCompatibleCursor valueCursor, DataType inputDataType, ColorInfo emptyColor,
            Transform<object, ColorInfo> transform, DataRowCursorBuilder cursorBuilder, double transparency)
        {
            ColorCursorCreator colorCursorCreator = new TransformedColorCursorCreator(valueCursor,
                emptyColor, transform, transparency);
            // Accept calls the Visit method for inputDataType, which yields a lambda typed to the
            // cursor's element type.
            BlockGetter<ColorInfo> blockGetter = inputDataType.Accept(colorCursorCreator);
            return cursorBuilder.Create(blockGetter);
        }

        public static IDataRowCompatibleCursor<ColorInfo> CreateDefaultColorCursor(
            IDataColumn valueColumn, ColorInfo defaultColor, ColorInfo emptyColor,
            DataRowCursorBuilder cursorBuilder, double transparency)
        {
            DataType inputDataType = valueColumn.Properties.DataType;
            IDataRowCompatibleCursor valueCursor = cursorBuilder.Create(valueColumn);
            // Both colors are premultiplied once here, so the per-row lambda only has to pick
            // between them.
            ColorCursorCreator colorCursorCreator = new DefaultColorCursorCreator(valueCursor, defaultColor.MultiplyTransparency(transparency), emptyColor.MultiplyTransparency(transparency));
            BlockGetter<ColorInfo> blockGetter = inputDataType.Accept(colorCursorCreator);
            return cursorBuilder.Create(blockGetter);
        }

        public static IDataRowCompatibleCursor<ColorInfo> CreateColorByCategoriesCursor(
            IDataColumn ruleIndexColumn, IDataColumn categoriesColumn, IDataColumn valueColumn,
            IDataColumn numericValuesColumn, ColorTransform[] colorTransforms, DataRowCursorBuilder cursorBuilder,
            double transparency)
        {
            // Only ruleIndexColumn is required; a null categories, value or numeric column leaves
            // the matching cursor null, and the lambda then skips that input.
            ExpressionCursor<int> ruleIndexCursor = cursorBuilder.Create<int>(ruleIndexColumn);
            IDataRowCompatibleCursor categoriesCursor = categoriesColumn != null
                                                            ? cursorBuilder.Create(categoriesColumn)
                                                            : null;
            IDataRowCompatibleCursor valuesCursor = valueColumn != null
                                                        ? cursorBuilder.Create(valueColumn)
                                                        : null;
            ExpressionCursor<double> valuesNumericCursor = numericValuesColumn != null
                                                               ? cursorBuilder.CreateNumeric(
                                                                   numericValuesColumn)
                                                               : null;
            // Without a value column, Real is visited; the null cursor casts to a null
            // IDataRowCompatibleCursor<double>, and Create<double> treats that as no values.
            DataType inputDataType = valueColumn != null
                                         ? valueColumn.Properties.DataType
                                         : DataType.Real;
            ColorCursorCreator colorCursorCreator = new ColorByCategoriesCursorCreator(
                ruleIndexCursor, categoriesCursor, valuesNumericCursor,
                valuesCursor, colorTransforms, transparency);
            BlockGetter<ColorInfo> blockGetter = inputDataType.Accept(colorCursorCreator);
            return cursorBuilder.Create(blockGetter);
        }

        /// <summary>
        /// Gathers up to four inputs per row and lets the rule index pick which ColorTransform
        /// turns them into a color.
        /// </summary>
        private class ColorByCategoriesCursorCreator : ColorCursorCreator
        {
            private readonly ExpressionCursor<int> ruleIndexCursor;
            private readonly IDataRowCompatibleCursor<double> numericValuesCursor;
            private readonly ColorTransform[] transforms;
            private readonly double transparency;
            private readonly IDataRowCompatibleCursor categoriesCursor;

            public ColorByCategoriesCursorCreator(ExpressionCursor<int> ruleIndexCursor,
                IDataRowCompatibleCursor categoriesCursor, IDataRowCompatibleCursor<double> numericValuesCursor,
                IDataRowCompatibleCursor valuesCursor, ColorTransform[] transforms, double transparency)
                : base(valuesCursor)
            {
                this.ruleIndexCursor = ruleIndexCursor;
                this.numericValuesCursor = numericValuesCursor;
                this.transforms = transforms;
                this.transparency = transparency;
                this.categoriesCursor = categoriesCursor;
            }

            protected override BlockGetter<ColorInfo>
                Create<T>(IDataRowCompatibleCursor<T> valueCursor)
            {
                // All four blocks are fetched once per call, and then the row loop reads element i
                // of each available block.
                BlockGetter<ColorInfo> blockGetter =
                    (values, valids, count) =>
                        {
                            bool[] indValidBlock = null;
                            int[] ruleIndBlock = this.ruleIndexCursor.GetCurrentBlock(out indValidBlock);
                            bool[] valuesValidBlock = null;
                            // A null valueCursor leaves both valueBlock and valuesValidBlock null;
                            // the row loop checks valueBlock before it reads either.
                            T[] valueBlock = (valueCursor != null) ? valueCursor.GetCurrentBlock(out valuesValidBlock) : null;
                            bool[] numericValidArr = null;
                            double[] valuesNumericBlock = (this.numericValuesCursor != null) ? this.numericValuesCursor.GetCurrentBlock(out numericValidArr) : null;
                            bool[] categoriesValidBlock = null;
                            // Categories come back as an object array, so categories of any type
                            // pass to the transform already boxed.
                            var categoriesBlock = (this.categoriesCursor != null) ? (object[])this.categoriesCursor.GetCurrentBlockAsObject(out categoriesValidBlock) : null;

                            for (int i = 0; i < count; i++)
                            {
                                // With no categories column, every row passes the boxed integer -1
                                // as its category; the categories validity flags are not
                                // consulted.
                                var category = categoriesBlock != null ? categoriesBlock[i] : (object)(-1);
                                object value = null;
                                if (valueBlock != null && valuesValidBlock[i])
                                {
                                    value = valueBlock[i];
                                }
                                double? numericValue = null;
                                if (valuesNumericBlock != null && numericValidArr[i])
                                {
                                    numericValue = valuesNumericBlock[i];
                                }
                                valids[i] = true;
                                // The rule index picks the transform for the row without checking
                                // the index cursor's validity, so every row's index must be a
                                // position in transforms. Every row is reported valid whatever the
                                // transform returns.
                                values[i] = transforms[ruleIndBlock[i]].Invoke(category, value, numericValue);
                                MultiplyTransparencyIfNeeded(transparency, values, i);
                            }
                        };
                return blockGetter;
            }
        }
    }
}
