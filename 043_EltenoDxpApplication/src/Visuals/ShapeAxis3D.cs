/*
 * Maps the categories of a 3D scatter plot axis to 3D shapes. An undoable dictionary from category
 * keys to shapes is the one store: ShapeMap3D wraps that same instance, so edits made through
 * ShapeMap land in the undoable property. An invariant keeper fills in shapes for categories that
 * have none whenever the expression, data configuration or categories change, and a change of
 * expression first clears the dictionary. CreateShapeMapper hands the dictionary and default shape
 * to ShapeMapper3D for drawing, and serialization writes and reads the same four properties by
 * name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.Utilities;

namespace Elteno.Dxp.Application.Visuals {
	/// <summary>
	/// An axis that controls shapes in a <see cref="ScatterPlot3D"/>.
	/// </summary>
	[Serializable]
	[ApiVersion("2.2.0")]
	[PersistenceVersion(4, 0)]
	public sealed partial class ShapeAxis3D : Axis {
		/// <summary>
		/// Contains the names of all properties of the <see cref="ShapeAxis3D"/> class.
		/// </summary>
		[ApiVersion("2.2.0")]
		public new abstract class PropertyNames : Axis.PropertyNames {
			/// <summary>
			/// Protected default constructor to allow inheritance. 
			/// </summary>
			/// <exclude/>
			protected PropertyNames() {}

			/// <summary>
			/// A property representing <see cref="DefaultShape"/>.
			/// </summary>
			[ApiVersion("2.2.0")]
			public static readonly PropertyName DefaultShape = CreatePropertyName("DefaultShape");

			/// <summary>
			/// A property representing <see cref="ShapeMap"/>.
			/// </summary>
			[ApiVersion("2.2.0")]
			public static readonly PropertyName ShapeMap = CreatePropertyName("ShapeMap");
		}

		/// <summary>
		/// Names for the read-only sub-nodes, kept out of the public PropertyNames so they are not
		/// exposed as part of the API.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {
			protected PrivatePropertyNames() { }

			public static readonly PropertyName CategoricalAxis = CreatePropertyName("CategoricalAxis");
			public static readonly PropertyName LegendItem = CreatePropertyName("LegendItem");
		}

		private readonly ShapeAxis3DCategorical categoricalAxis;
		private readonly LegendShape3DItem legendItem;
		private readonly UndoableProperty<Shape3D> defaultShape;
		/// <summary>
		/// Holds only explicit or auto-assigned mappings; categories missing here are drawn with
		/// the default shape by ShapeMapper3D.
		/// </summary>
		private readonly UndoableDictionary<CategoryKey, Shape3D> shapeDictionary;
		private readonly ShapeMap3D shapeMap;

		[DoNotUseOutsideAssembly]
		internal ShapeAxis3D(string name)
			: this(name, AxisConfiguration.CategoricalAxis()) {
		}

		/// <summary>
		/// The dictionary must be created by CreateProperty before ShapeMap3D wraps it, since the
		/// map keeps that instance rather than a copy of its contents.
		/// </summary>
		private ShapeAxis3D(string name, AxisConfiguration configuration)
			: base(name, configuration) {
			CreateReadOnlyProperty(PrivatePropertyNames.CategoricalAxis, new ShapeAxis3DCategorical(configuration), out categoricalAxis);
			CreateProperty(PropertyNames.DefaultShape, out defaultShape, Shapes3D.Cube);
			CreateProperty(PropertyNames.ShapeMap, out shapeDictionary);
			shapeMap = new ShapeMap3D(shapeDictionary);
			CreateReadOnlyProperty(PrivatePropertyNames.LegendItem, new LegendShape3DItem(), out legendItem);
		}

		/// <summary>
		/// Gets the legend item for this object.
		/// </summary>
		[ApiVersion("2.2.0")]
		public LegendShape3DItem LegendItem {
			get { return legendItem; }
		}

		#region DefaultShape
		/// <summary>
		/// Gets or sets the default shape used when no shape has been set for a category.
		/// </summary>
		[ApiVersion("2.2.0")]
		public Shape3D DefaultShape {
			get { return defaultShape.Value; }
			set {
				// Null is rejected because ShapeMapper3D returns this value for every unmapped
				// category.
				Robustness.ValidateArgumentNotNull("DefaultShape", value);
				defaultShape.Value = value;
			}
		}
		#endregion

		#region Shapes methods

		/// <summary>
		/// Gets the map that defines the association between categories and shapes.
		/// </summary>
		[ApiVersion("2.2.0")]
		public ShapeMap3D ShapeMap {
			get {
				// Runs the invariant keeper first, so the returned map already has an entry for
				// each current category of the column.
				UpdateSchemeEntries();
				return shapeMap;
			}
		}

		#endregion

		#region IAxisComponent implementation

		/// <summary>
		/// Shapes are only driven by categories, so there is no continuous axis to expose.
		/// </summary>
		internal override IContinuousAxis GetContinuousAxis() {
			return null;
		}

		internal override ICategoricalAxis GetCategoricalAxis() {
			return categoricalAxis;
		}

		#endregion

		/// <summary>
		/// Returns null when the row mapper is not a CategoryMapper or has no categories, so
		/// callers must handle a missing mapper.
		/// </summary>
		internal ShapeMapper3D CreateShapeMapper() {
			if (RowMapper is CategoryMapper) {
				CategoryMapper rowMapper = (CategoryMapper)RowMapper;
				if (!rowMapper.IsEmpty) {
					return new ShapeMapper3D(shapeDictionary, DefaultShape, rowMapper);
				}
			}
			return null;
		}

		#region Implementation

		/// <inheritdoc/>
		protected override void DeclareInternalEventHandlers(InternalEventManager eventManager) {
			base.DeclareInternalEventHandlers(eventManager);

			// Mappings keyed on the old expression's categories would not match the new ones, so
			// they are dropped when the expression changes.
			eventManager.AddEventHandler(
				InternalEventExecutionMode.ExecuteInCurrentView,
				(DocumentNode source, PropertyName name) => { shapeDictionary.Clear(); },
				Trigger.CreatePropertyTrigger(this, Axis.PropertyNames.Expression));

			// Registers UpdateShapes as the keeper of the ShapeMap invariant;
			// EnsureInvariantHolds(ShapeMap) in UpdateSchemeEntries forces it to run on demand.
			eventManager.AddInvariantKeeper(
				UpdateShapes,
				PropertyNames.ShapeMap,
				Trigger.CreatePropertyTrigger(this, Axis.PropertyNames.Expression),
				DataConfigurationTrigger,
				CategoriesTrigger);
		}

		#region Shape handling

		private void UpdateSchemeEntries() {
			EnsureInvariantHolds(PropertyNames.ShapeMap);
		}

		private void UpdateShapes() {
			using ( new DataViewEvaluationOnApplicationThreadSuppression() ) {
				// Without a column or view there are no categories to read, and the dictionary is
				// left as it is.
				if ( HasColumn && Column != null && View != null ) {
					var values = View.GetHierarchyKeySet(Column.Properties.Name);
					UpdateShapes(GetValueKeys(values));
				}
			}
		}

		private static IEnumerable<CategoryKey> GetValueKeys(IEnumerable<object[]> valueSet) {
			foreach ( var values in valueSet ) {
				yield return new CategoryKey(values);
			}
		}

		/// <summary>
		/// Existing keys keep their shapes. Each new key takes the first palette shape no mapping
		/// uses yet, in palette order; once those run out, shapes are reused by cycling the palette
		/// from its start. Example: with the eight-shape palette, an empty dictionary and ten new
		/// keys, the first eight get Cube through Dodecahedron, the ninth gets Cube (index 0 % 8)
		/// and the tenth gets Sphere. nextPaletteIndex counts only these reused picks.
		/// </summary>
		private void UpdateShapes(IEnumerable<CategoryKey> values) {
			int nextPaletteIndex = 0;
			var palette = Shapes3D.CreateListOfAllShapes();
			var unusedShapes = GetUnusedShapes(shapeDictionary, palette);
			foreach ( var value in values ) {
				if ( shapeDictionary.ContainsKey(value) == false ) {
					Shape3D shape;
					if ( unusedShapes.Count > 0 ) {
						shape = unusedShapes[0];
						unusedShapes.RemoveAt(0);
					} else {
						shape = palette[nextPaletteIndex % palette.Count];
						nextPaletteIndex++;
					}
					shapeDictionary.Add(value, shape);
				}
			}
		}

		/// <summary>
		/// A shape used by several categories is counted once through the set, and the result keeps
		/// palette order so that assignment is predictable.
		/// </summary>
		private static List<Shape3D> GetUnusedShapes(IDictionary<CategoryKey, Shape3D> shapes, IList<Shape3D> palette) {
			var unusedShapes = new List<Shape3D>(palette.Count);
			var usedShapes = new Set<Shape3D>();
			foreach ( var shape in shapes.Values ) {
				usedShapes.Add(shape);
			}
			foreach ( var shape in palette ) {
				if ( !usedShapes.Contains(shape) ) {
					unusedShapes.Add(shape);
				}
			}
			return unusedShapes;
		}


		#endregion

		#endregion

		#region Serialization

		/// <inheritdoc/>
		private ShapeAxis3D(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			DeserializeProperty(info, context, PropertyNames.DefaultShape, out defaultShape);
			DeserializeProperty(info, context, PropertyNames.ShapeMap, out shapeDictionary);
			// Rebuilt around the deserialized dictionary, just as the normal constructor does, so
			// that ShapeMap edits the restored property.
			shapeMap=new ShapeMap3D(shapeDictionary);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, out legendItem);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.CategoricalAxis, out categoricalAxis);
		}

		/// <inheritdoc/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			SerializeProperty(info, context, defaultShape);
			// Each property is written under its property name, which the deserialization
			// constructor uses to read it back.
			SerializeProperty(info, context, shapeDictionary);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.LegendItem, legendItem);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.CategoricalAxis, categoricalAxis);
		}

		#endregion
	}
}
