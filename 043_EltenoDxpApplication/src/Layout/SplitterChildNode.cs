using System;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Layout
{
	/// <summary>
	/// Provides common base functionality for splitters and visualizations.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	internal abstract class SplitterChildNode : DocumentNode, ISerializable
	{
		private readonly UndoableProperty<Rectangle> relativeBounds;

		/// <summary>
		///  Initializes a new instance.
		/// </summary>
		protected SplitterChildNode()
		{
			// A new node starts with all-zero bounds, with location (0,0) and size (0,0), until a
			// layout or caller assigns real ones.
			CreateProperty(PropertyNames.RelativeBounds, out relativeBounds, Rectangle.Empty);
		}


		/// <summary>
		/// The relative bottom bound of the bounding rectangle.
		/// </summary>
		public int RelativeBottom
		{
			// This is derived as Y + Height, so it has no setter. For example, Y=10 and Height=30
			// give 40. To move the bottom edge, change RelativeTop or RelativeHeight.
			get { return RelativeBounds.Bottom; }
		}

		/// <summary>
		/// The relative left edge of the bounding rectangle. 
		/// </summary>
		public int RelativeLeft
		{
			get { return RelativeBounds.X; }
			set
			{
				// A field cannot be changed through the property's returned value. The setter
				// therefore copies, edits one field, and writes the whole rectangle back, so the
				// undoable property sees one assignment and records one change.
				var copy = CopyRelativeBounds();
				copy.X = value;
				RelativeBounds = copy;
			}
		}

		/// <summary>
		/// The relative top edge of the bounding rectangle. 
		/// </summary>
		public int RelativeTop
		{
			get { return RelativeBounds.Y; }
			set
			{
				var copy = CopyRelativeBounds();
				copy.Y = value;
				RelativeBounds = copy;
			}
		}

		/// <summary>
		/// The relative right bound of the bounding rectangle.
		/// </summary>
		public int RelativeRight
		{
			// This is derived as X + Width. For example, X=5 and Width=20 give 25.
			get { return RelativeBounds.Right; }
		}

		/// <summary>
		/// The relative width of the bounding rectangle.
		/// </summary>
		public int RelativeWidth
		{
			get { return RelativeBounds.Width; }
			set
			{
				var copy = CopyRelativeBounds();
				// Only Width changes and X stays, so the right edge moves. For example, X=10 with
				// Width changed from 30 to 50 moves RelativeRight from 40 to 60.
				copy.Width = value;
				RelativeBounds = copy;
			}
		}

		/// <summary>
		/// The relative height of the bounding rectangle. 
		/// </summary>
		public int RelativeHeight
		{
			get { return RelativeBounds.Height; }
			set
			{
				var copy = CopyRelativeBounds();
				copy.Height = value;
				RelativeBounds = copy;
			}
		}

		/// <summary>
		/// The relative size of the bounding rectangle. 
		/// </summary>
		public Size RelativeSize
		{
			get { return RelativeBounds.Size; }
			set
			{
				var copy = CopyRelativeBounds();
				copy.Size = value;
				RelativeBounds = copy;
			}
		}

		/// <summary>
		/// The relative location of the bounding rectangle. 
		/// </summary>
		public Point RelativeLocation
		{
			get { return RelativeBounds.Location; }
			set
			{
				var copy = CopyRelativeBounds();
				copy.Location = value;
				RelativeBounds = copy;
			}
		}

		/// <summary>
		/// The relative bounding rectangle.
		/// </summary>
		public Rectangle RelativeBounds
		{
			get
			{
				return relativeBounds.Value;
			}
			set
			{
				// Every relative setter ends here, so each change to any part of the bounds is
				// recorded on the undoable property.
				relativeBounds.Value = value;
			}
		}

		/// <summary>
		/// Sets the absolute bounding rectangle.
		/// </summary>
		/// <param name="visualizationAreaLayout">The visualization area layout.</param>
		/// <param name="value">The new absolute bounding rectangle.</param>
		public void SetAbsoluteBounds(VisualizationAreaLayout visualizationAreaLayout, Rectangle value)
		{
			// Absolute bounds are not stored on this node. The layout converts and stores them, so
			// the result depends on the layout passed in.
			visualizationAreaLayout.SetBounds(this, value);
		}

		/// <summary>
		/// Returns the absolute bounding rectangle.
		/// </summary>
		/// <param name="visualizationAreaLayout">The visualization area layout.</param>
		/// <returns>The absolute bounding rectangle.</returns>
		public Rectangle GetAbsoluteBounds(VisualizationAreaLayout visualizationAreaLayout)
		{
			// The absolute rectangle is computed by the given layout on each call, so the same
			// node can report different absolute bounds under different layouts.
			return visualizationAreaLayout.GetBounds(this);
		}

		/// <summary>
		/// Sets the absolute height of the bounding rectangle.
		/// </summary>
		/// <param name="visualizationAreaLayout">The visualization area layout.</param>
		/// <param name="value">The new absolute height of the bounding rectangle.</param>
		public void SetAbsoluteHeight(VisualizationAreaLayout visualizationAreaLayout, int value)
		{
			// The change goes through SetAbsoluteBounds, so the layout, not this node, decides how
			// the new absolute rectangle maps back to the stored relative bounds.
			var copy = CopyAbsoluteBounds(visualizationAreaLayout);
			copy.Height = value;
			SetAbsoluteBounds(visualizationAreaLayout, copy);
		}

		/// <summary>
		/// Returns the absolute height of the bounding rectangle.
		/// </summary>
		/// <param name="visualizationAreaLayout">The visualization area layout.</param>
		/// <returns>The absolute height of the bounding rectangle.</returns>
		public int GetAbsoluteHeight(VisualizationAreaLayout visualizationAreaLayout)
		{
			return GetAbsoluteBounds(visualizationAreaLayout).Height;
		}

		/// <summary>
		/// Sets the absolute width of the bounding rectangle.
		/// </summary>
		/// <param name="visualizationAreaLayout">The visualization area layout.</param>
		/// <param name="value">The new absolute width of the bounding rectangle.</param>
		public void SetAbsoluteWidth(VisualizationAreaLayout visualizationAreaLayout, int value)
		{
			var copy = CopyAbsoluteBounds(visualizationAreaLayout);
			copy.Width = value;
			SetAbsoluteBounds(visualizationAreaLayout, copy);
		}

		/// <summary>
		/// Returns the absolute width of the bounding rectangle.
		/// </summary>
		/// <param name="visualizationAreaLayout">The visualization area layout.</param>
		/// <returns>The absolute width of the bounding rectangle.</returns>
		public int GetAbsoluteWidth(VisualizationAreaLayout visualizationAreaLayout)
		{
			return GetAbsoluteBounds(visualizationAreaLayout).Width;
		}

		/// <summary>
		/// Sets the absolute left edge of the bounding rectangle.
		/// </summary>
		/// <param name="visualizationAreaLayout">The visualization area layout.</param>
		/// <param name="value">The new absolute left edge of the bounding rectangle.</param>
		public void SetAbsoluteLeft(VisualizationAreaLayout visualizationAreaLayout, int value)
		{
			var copy = CopyAbsoluteBounds(visualizationAreaLayout);
			copy.X = value;
			SetAbsoluteBounds(visualizationAreaLayout, copy);
		}

		/// <summary>
		/// Returns the absolute left edge of the bounding rectangle.
		/// </summary>
		/// <param name="visualizationAreaLayout">The visualization area layout.</param>
		/// <returns>The absolute left edge of the bounding rectangle.</returns>
		public int GetAbsoluteLeft(VisualizationAreaLayout visualizationAreaLayout)
		{
			return GetAbsoluteBounds(visualizationAreaLayout).X;
		}

		/// <summary>
		/// Sets the absolute top edge of the bounding rectangle.
		/// </summary>
		/// <param name="visualizationAreaLayout">The visualization area layout.</param>
		/// <param name="value">The new absolute top edge of the bounding rectangle.</param>
		public void SetAbsoluteTop(VisualizationAreaLayout visualizationAreaLayout, int value)
		{
			var copy = CopyAbsoluteBounds(visualizationAreaLayout);
			copy.Y = value;
			SetAbsoluteBounds(visualizationAreaLayout, copy);
		}

		/// <summary>
		/// Returns the absolute top edge of the bounding rectangle.
		/// </summary>
		/// <param name="visualizationAreaLayout">The visualization area layout.</param>
		/// <returns>The absolute top edge of the bounding rectangle.</returns>
		public int GetAbsoluteTop(VisualizationAreaLayout visualizationAreaLayout)
		{
			return GetAbsoluteBounds(visualizationAreaLayout).Y;
		}


		/// <summary>
		/// Rectangle is a struct, so the getter already yields a copy. Building a new one from
		/// location and size gives the same value, and the caller edits it without touching the
		/// stored bounds.
		/// </summary>
		private Rectangle CopyRelativeBounds()
		{
			return new Rectangle(RelativeBounds.Location, RelativeBounds.Size);
		}

		/// <summary>
		/// This reads the current absolute bounds from the layout, so each absolute setter changes
		/// only one field and keeps the other three as the layout reports them.
		/// </summary>
		private Rectangle CopyAbsoluteBounds(VisualizationAreaLayout visualizationAreaLayout)
		{
			var bounds = GetAbsoluteBounds(visualizationAreaLayout);
			return new Rectangle(bounds.Location, bounds.Size);
		}


		/// <summary>
		/// Contains the property names for the SplitterChildNode class.
		/// </summary>
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance.
			/// </summary>
			protected PropertyNames() { }

			/// <summary>
			/// The RelativeBounds property.
			/// </summary>
			public static readonly PropertyName RelativeBounds = CreatePropertyName("RelativeBounds");
		}


		/// <summary>
		/// Initializes a new instance.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		protected SplitterChildNode(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The base state is read first, matching the order GetObjectData writes it. The
			// property name must match the one written by SerializeProperty, or saved bounds will
			// not be found.
			DeserializeProperty(info, context, PropertyNames.RelativeBounds, out relativeBounds);
		}

		/// <summary>
		/// Populates the serialization info.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base data is written before this node's bounds, the same order the deserializing
			// constructor reads them.
			base.GetObjectData(info, context);

			SerializeProperty(info, context, relativeBounds);
		}
	}
}
