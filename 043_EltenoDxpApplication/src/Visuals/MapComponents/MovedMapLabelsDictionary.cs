using System;
using System.Linq;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.MapComponents.Attributes;
using Elteno.Dxp.Application.Visuals.MapComponents.Geometries;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.MapComponents
{
	/// <summary>
	/// Represents a document node that holds information about all custom placed map labels.
	/// </summary>
	[Serializable]
	[PersistenceVersion(8, 0)]
	internal class MovedMapLabelsDictionary : DocumentNode
	{
		/// <summary>
		/// Maps a category to its moved label position; undoable, so edits take part in document
		/// undo.
		/// </summary>
		private readonly UndoableDictionary<CategoryKey, MovedMapLabelData> labels;
		private readonly UndoableProperty<HashValue> shapesHashValue;

		/// <summary>
		/// Constructs and returns a new instance of MovedMapLabelsDictionary.
		/// </summary>
		public MovedMapLabelsDictionary()
		{
			CreateProperty(PropertyNames.Labels, out labels);
			// Starts with an empty hash, so the first UpdateHashValue with any other hash clears
			// the labels and stores that hash.
			CreateProperty(PropertyNames.ShapesHashValue, out shapesHashValue, new HashValue(Array.Empty<byte>()));
		}

		/// <summary>
		/// Constructs and returns a new instance of MovedMapLabelsDictionary.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
		public MovedMapLabelsDictionary(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Labels, out labels);
			DeserializeProperty(info, context, PropertyNames.ShapesHashValue, out shapesHashValue);
		}

		internal int Count
		{
			get { return labels.Count; }
		}

		private HashValue ShapesHashValue
		{
			get { return shapesHashValue.Value; }
			set { shapesHashValue.Value = value; }
		}

		#region Public Methods

		/// <summary>
		/// Gets the position of a label from a given 4326 point.
		/// </summary>
		/// <param name="key">The category that the label belongs to.</param>
		/// <param name="geoCenterPoint">The point containing the position that the label was moved to.</param>
		/// <returns></returns>
		internal bool TryGetLabelCenterPoint(CategoryKey key, out PointD geoCenterPoint)
		{
			// On a miss the out point is 0,0, so callers must check the return value, not the
			// point.
			if (labels.TryGetValue(key, out var data))
			{
				geoCenterPoint = new PointD(data.X, data.Y);
				return true;
			}

			geoCenterPoint = new PointD(0, 0);
			return false;
		}

		/// <summary>
		/// Gets the position of a label from a given projection point.
		/// </summary>
		/// <param name="key">The category that the label belongs to.</param>
		/// <param name="geoCenterPoint">The point containing the position that the label was moved to.</param>
		/// <returns></returns>
		internal bool TryGetLabelCenterPoint(CategoryKey key, out Point geoCenterPoint)
		{
			if (labels.TryGetValue(key, out var data))
			{
				geoCenterPoint = new Point(data.X, data.Y);
				return true;
			}

			geoCenterPoint = new Point(0, 0);
			return false;
		}

		/// <summary>
		/// Adds or updates the position of a label for a specific category.
		/// </summary>
		/// <param name="key">The category to update the label for.</param>
		/// <param name="geoPoint">The position to update the label to.</param>
		internal void UpdateLabel(CategoryKey key, Point geoPoint)
		{
			// The indexer overwrites any existing entry, so calling this again for the same key
			// moves that label.
			labels[key] = new MovedMapLabelData(geoPoint.X, geoPoint.Y);
		}

		/// <summary>
		/// Resets all the labels in the dictionary.
		/// </summary>
		internal void Reset()
		{
			labels.Clear();
		}

		/// <summary>
		/// Triggers a reset and updates the hash value if the given hashvalue and the dictionarys internal hashvalue is different.
		/// </summary>
		/// <param name="hash">A hashvalue to compare the internal hashvalue to.</param>
		internal void UpdateHashValue(HashValue hash)
		{
			// Stored positions are tied to one shape set; when the hash changes they are all
			// dropped before the new hash is stored.
			if (!hash.Equals(shapesHashValue.Value))
			{
				Reset();
				ShapesHashValue = hash;
			}
		}

		/// <summary>
		/// Clears all existing entries and copies all entries from the given dictionary.
		/// </summary>
		/// <param name="other">The dictionary to copy from.</param>
		[DoNotUseOutsideAssembly]
		internal void InitializeFromPre65(MovedMapLabelsDictionary other)
		{
			// Clears first so that keys present only in this instance do not survive the copy.
			labels.Clear();

			foreach (var kvp in other.labels)
			{
				// Add rather than the indexer is used; this works because the dictionary was just
				// cleared and the source keys are unique.
				labels.Add(kvp.Key, kvp.Value);
			}

			shapesHashValue.Value = other.shapesHashValue.Value;
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);

			// The serialized properties must match those read in the deserialization constructor.
			SerializeProperty(info, context, labels);
			SerializeProperty(info, context, shapesHashValue);
		}

		#endregion

		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames() {}

			public static readonly PropertyName Labels = CreatePropertyName(nameof(Labels));
			public static readonly PropertyName ShapesHashValue = CreatePropertyName(nameof(ShapesHashValue));
		}
	}

}
