/*
 * Maps the categories of a shape axis to marker shapes, both for the legend and for drawing each
 * row. The constructor takes the axis and its categorical row mapper. GetVisibleShapes yields one
 * legend entry per filtered leaf category, or a single default entry when there are no categories.
 * MarkerShapes and CreateCursor share a shape array that is built from the axis shape map on first
 * use and then kept, so a mapper does not pick up later changes to that map.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.Drawing;

namespace Elteno.Dxp.Application.Visuals
{
    [DoNotUseOutsideAssembly]
    class MarkerShapeMapper
    {
        private ShapeAxis axis;
        /// <summary>
        /// Taken from the axis when the mapper is built and never replaced; it may be null, which
        /// GetVisibleShapes checks.
        /// </summary>
        private CategoryMapper indexMapper;
        private MarkerShape[] shapes;

        public MarkerShapeMapper(ShapeAxis axis)
        {
            this.axis = axis;
            this.indexMapper = axis.Categorical.RowMapper;
        }

        public IEnumerable<ShapeInfo> GetVisibleShapes()
        {
            // With no categories there is exactly one entry: the axis default shape, the
            // all-values legend text, the neutral color and an empty key.
            if (indexMapper == null || indexMapper.IsEmpty)
            {
                yield return new ShapeInfo(
                        axis.DefaultShape,
                        Elteno.Dxp.Application.Properties.Resources.LegendAllValuesText,
                        ColorPalette.NeutralMarkerColor,
                        CategoryKey.Empty);
            }
            else
            {
                // Each filtered leaf node gives a path key and its formatted text; the shape is
                // looked up by the key built from that path.
                foreach (var item in indexMapper.Hierarchy.GetNodePathKeysFormatted(indexMapper.FilteredLeafNodes))
                {
                    CategoryKey key = CategoryKey.Create(item.Key);
                    MarkerShape shape = axis.ShapeScheme[key];
                    yield return new ShapeInfo(shape, item.Value, ColorPalette.NeutralMarkerColor, key);
                }
            }
        }

		internal IList<MarkerShape> MarkerShapes
		{
			get
			{
				// Built on first access and reused; callers get a read-only wrapper over the same
				// array.
				if (shapes == null)
				{
					BuildShapeArray();
				}
				return Array.AsReadOnly(shapes);
			}
		}

        #region creating cursor

        void BuildShapeArray()
        {
            shapes = axis.ShapeMap.BuildShapeArray(indexMapper);
        }

        internal IDataRowCompatibleCursor<Pair<MarkerShape, int>> CreateCursor(DataRowCursorBuilder cursorBuilder)
        {
            // The indices cursor is made before the delegate, which reads its current block each
            // time a block of mapped values is requested.
            IDataRowCompatibleCursor<int> indicesCursor = indexMapper.CreateCategoryIndicesCursor(cursorBuilder);

            if (shapes == null)
                BuildShapeArray();

            BlockGetter<Pair<MarkerShape, int>> getMapped =
                delegate(Pair<MarkerShape, int>[] values, bool[] valid, int count)
                {
                    bool[] _;
                    int[] inds = indicesCursor.GetCurrentBlock(out _);

                    for (int i = 0; i < count; i++)
                    {
                        // The modulo wraps category indices onto the available shapes, for example
                        // index 7 with 5 shapes gives shape 2. The pair stores the wrapped index,
                        // not the original one, and every value is marked valid.
                        int ind = inds[i] % shapes.Length;
                        values[i] = new Pair<MarkerShape, int>(shapes[ind], ind);
                        valid[i] = true;
                    }
                };

            return cursorBuilder.Create<Pair<MarkerShape, int>>(getMapped);
        }
        #endregion creating cursor
    }
}
