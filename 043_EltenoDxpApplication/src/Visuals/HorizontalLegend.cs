using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Application.Visuals.Components;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Horizontal legend.
	/// </summary>
	[Serializable]
	[ApiVersion("12.0.0")]
	[PersistenceVersion(56, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	public sealed class HorizontalLegend : DocumentNode
	{
		private readonly UndoableProperty<HorizontalLegendDock> dock;
		private readonly UndoableProperty<HorizontalAlignment> contentAlignment;
		private readonly UndoableProperty<int> rowCount;
		[DoNotUseOutsideAssembly]
		internal HorizontalLegend()
		{
			// Defaults for a new legend: docked at the top, left-aligned, at most two rows.
			CreateProperty(PropertyNames.Dock, out dock, HorizontalLegendDock.Top);
			CreateProperty(PropertyNames.ContentAlignment, out contentAlignment, HorizontalAlignment.Left);
			CreateProperty(PropertyNames.RowCount, out rowCount, 2);
		}

		#region nested types

		/// <summary>
		/// Defines the names of the properties in <see cref="HorizontalLegend"/>.
		/// </summary>
		[ApiVersion("12.0.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames()
			{
			}

			/// <summary>
			/// Defines the name of the property <see cref="HorizontalLegend.Dock"/>.
			/// </summary>
			[ApiVersion("12.0.0")]
			public static readonly PropertyName Dock = CreatePropertyName("Dock");

			/// <summary>
			/// Defines the name of the property <see cref="HorizontalLegend.ContentAlignment"/>.
			/// </summary>
			[ApiVersion("12.0.0")]
			public static readonly PropertyName ContentAlignment = CreatePropertyName("ContentAlignment");

			/// <summary>
			/// Defines the name of the property <see cref="HorizontalLegend.RowCount"/>.
			/// </summary>
			[ApiVersion("12.0.0")]
			public static readonly PropertyName RowCount = CreatePropertyName("RowCount");
		}

		#endregion nested types

		#region properties

		/// <summary>
		/// Gets and sets the horizontal legend content alignment.
		/// </summary>
		public HorizontalAlignment ContentAlignment
		{
			[ApiVersion("12.0.0")]
			get { return contentAlignment.Value; }
			[ApiVersion("12.0.0")]
			set { contentAlignment.Value = value; }
		}

		/// <summary>
		/// Gets and sets the maximum horizontal legend row count.
		/// </summary>
		public int RowCount
		{
			[ApiVersion("12.0.0")]
			get { return rowCount.Value; }
			[ApiVersion("12.0.0")]
			set
			{
				// Zero passes this check; only negative counts are rejected, before the undoable
				// value changes.
				Robustness.ValidateArgumentNotNegative("value", value);
				rowCount.Value = value;
			}
		}

		/// <summary>
		/// Gets and sets the horizontal legend dock.
		/// </summary>
		public HorizontalLegendDock Dock
		{
			[ApiVersion("12.0.0")]
			get { return dock.Value; }
			[ApiVersion("12.0.0")]
			set { dock.Value = value; }
		}

		#endregion properties

		/// <summary>
		/// True as soon as one legend item can be horizontal, shows its sub-items in the horizontal
		/// legend and is itself visible; with no items, or none meeting all three, the legend stays
		/// hidden.
		/// </summary>
		internal bool Visible
		{
			get
			{
				// Assumes this legend sits under a Visualization in the document tree.
				Visualization visual = this.Context.GetAncestor<Visualization>();
				foreach (LegendItem item in visual.GetLegendItems(MarkerSizeState.Empty))
				{
					if (item.CanBeHorizontal &&
						item.ShowSubItemsInHorizontalLegend &&
						item.Visible)
					{
						return true;
					}
				}
				return false;
			}
		}

		private HorizontalLegend(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Properties are read by name, so the order here need not match GetObjectData, but
			// every name written there must be read here.
			DeserializeProperty(info, context, PropertyNames.Dock, out dock);
			DeserializeProperty(info, context, PropertyNames.ContentAlignment, out contentAlignment);
			DeserializeProperty(info, context, PropertyNames.RowCount, out rowCount);
		}

		/// <summary>
		/// Populates the serialization info with the data of this object.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, dock);
			SerializeProperty(info, context, contentAlignment);
			SerializeProperty(info, context, rowCount);
		}

		/// <summary>
		/// A null source leaves the current settings unchanged. Copying goes through the public
		/// setters, so each value is recorded as an undoable change and RowCount is checked again.
		/// </summary>
		internal void InitFrom(HorizontalLegend sourceLegend)
		{
			if (sourceLegend == null)
			{
				return;
			}

			this.Dock = sourceLegend.Dock;
			this.ContentAlignment = sourceLegend.ContentAlignment;
			this.RowCount = sourceLegend.RowCount;
		}
	}
}
