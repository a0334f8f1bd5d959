/*
 * Turns the categories of a row mapper into 3D shapes for drawing. Each category is looked up in
 * the shape dictionary, and the default shape is used when it has no entry. GetShapes yields one
 * Shape3DInfo per leaf node with its formatted text. BuildShapeMap lazily collapses the shapes
 * into a table of distinct shapes, which CreateShapeIndexCursor uses to give each row a shape
 * index.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals {
	internal class ShapeMapper3D {
		private readonly IDictionary<CategoryKey, Shape3D> shapeDictionary;
		private readonly Shape3D defaultShape;
		private readonly CategoryMapper indexMapper;

		/// <summary>
		/// Filled once by BuildShapeMap; a non-null uniqueShapes marks the table as built, so later
		/// dictionary changes are not seen by this instance.
		/// </summary>
		private int[] categoryToShapeIndex;
		private Shape3D[] uniqueShapes;

		public ShapeMapper3D(IDictionary<CategoryKey, Shape3D> shapeDictionary, Shape3D defaultShape, CategoryMapper rowMapper) {
			this.shapeDictionary = shapeDictionary;
			this.defaultShape = defaultShape;
			this.indexMapper = rowMapper;
		}

		public Shape3D[] UniqueShapes {
			get {
				BuildShapeMap();
				return uniqueShapes;
			}
		}

		public IEnumerable<Shape3DInfo> GetVisibleShapes() {
			return GetShapes(true);
		}

		public IEnumerable<Shape3DInfo> GetAllShapes() {
			return GetShapes(false);
		}

		private IEnumerable<Shape3DInfo> GetShapes(bool filteredOnly) {
			if (indexMapper != null) {
				if (indexMapper.IsEmpty)
					yield break;

				Shape3DInfo shapeInfo = new Shape3DInfo();
				// Visible shapes walk only the filtered leaf nodes; all shapes walk every leaf
				// node.
				IndexSet indexSet = filteredOnly ? indexMapper.FilteredLeafNodes : indexMapper.LeafNodes;
				foreach (KeyValuePair<object[], string> pair in indexMapper.Hierarchy.GetNodePathKeysFormatted(indexSet)) {
					CategoryKey key = CategoryKey.Create(pair.Key);
					shapeInfo.shape = GetShape(key);
					shapeInfo.text = pair.Value;
					shapeInfo.key = key;
					yield return shapeInfo;
				}
			}
		}

		private Shape3D GetShape(CategoryKey key) {
			Shape3D shape;
			if (!shapeDictionary.TryGetValue(key, out shape)) {
				shape = defaultShape;
			}
			return shape;
		}

		/// <summary>
		/// Position i in catToShapeIndex follows the order of GetCategoriesKeySet. Example:
		/// categories A, B, C mapped to Cube, Sphere, Cube give catToShapeIndex [0, 1, 0] and
		/// uniqueShapes [Cube, Sphere], because a shape keeps the index it got when first seen.
		/// </summary>
		private void BuildShapeMap() {
			if (uniqueShapes != null)
				return;

			using (Timing.BeginBlock("ShapeMapper3D.BuildShapeMap")) {
				int[] catToShapeIndex = new int[indexMapper.CategoryCount];
				Dictionary<Shape3D, int> shapeMap = new Dictionary<Shape3D, int>();
				int nextShapeIndex = 0;
				int shapeIndex = 0;
				int currIndex = 0;
				foreach (object[] categories in indexMapper.GetCategoriesKeySet()) {
					CategoryKey category = new CategoryKey(categories);
					Shape3D shape = GetShape(category);
					if (shapeMap.TryGetValue(shape, out shapeIndex)) {
						catToShapeIndex[currIndex] = shapeIndex;
					} else {
						shapeMap.Add(shape, nextShapeIndex);
						catToShapeIndex[currIndex] = nextShapeIndex;
						nextShapeIndex++;
					}
					currIndex++;
				}
				Shape3D[] unqShapes = new Shape3D[nextShapeIndex];
				foreach (KeyValuePair<Shape3D, int> pair in shapeMap) {
					unqShapes[pair.Value] = pair.Key;
				}

				categoryToShapeIndex = catToShapeIndex;
				uniqueShapes = unqShapes;
			}
		}

		public IDataRowCompatibleCursor<int> CreateShapeIndexCursor(DataRowCursorBuilder cursorBuilder) {
			IDataRowCompatibleCursor<int> categoryCursor = indexMapper.CreateCategoryIndicesCursor(cursorBuilder);
			BuildShapeMap();
			// For each row in the block, takes the category index from the category cursor,
			// reduces it modulo the table length and stores that category's shape index, marking
			// every value valid.
			BlockGetter<int> shapeGetter = delegate (int[] values, bool[] valids, int count) {
				bool[] valids2;
				int[] cats = categoryCursor.GetCurrentBlock(out valids2);
				var length = categoryToShapeIndex.Length;
				for (int i = 0; i < count; i++) {
					valids[i] = true;
					values[i] = categoryToShapeIndex[cats[i] % length];
				}
			};

			return cursorBuilder.Create(shapeGetter);
		}
	}
}
