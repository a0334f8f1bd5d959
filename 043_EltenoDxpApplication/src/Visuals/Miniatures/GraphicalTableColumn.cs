using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Miniatures
{
	/// <summary>
	/// Column family for the GraphicalTable.
	/// </summary>
	[Serializable, ApiVersion("4.0.0"), PersistenceVersion(9, 0)]
	public sealed class GraphicalTableColumn : DocumentNode, IMiniatureVisualizationLayoutElement, IVisual, ITitledItem
	{
		/// <summary>
		/// Title, visibility and width are undoable so edits made through the public setters can be
		/// rolled back; the embedded chart is fixed for the column's lifetime.
		/// </summary>
		private readonly UndoableProperty<string> title;
		private readonly UndoableProperty<bool> showTitle;
		private readonly UndoableProperty<int> width;
		private readonly MiniatureVisualization miniatureVisualization;

		/// <summary>
		/// Represents the property names of the <see cref="GraphicalTableColumn"/> class.
		/// </summary>
		[ApiVersion("4.0.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames() { }

			/// <summary>
			/// Specifies the name of the <see cref="GraphicalTableColumn.Width"/> property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName Width = CreatePropertyName("Width");

			/// <summary>
			/// Specifies the name of the <see cref="GraphicalTableColumn.Title"/> property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName Title = CreatePropertyName("Title");

			/// <summary>
			/// Specifies the name of the <see cref="GraphicalTableColumn.ShowTitle"/> property.
			/// </summary>
			[ApiVersion("4.0.0")]
			public static readonly PropertyName ShowTitle = CreatePropertyName("ShowTitle");
		}

		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
			protected PrivatePropertyNames() { }
			
			/// <summary>
			/// Specifies the name of the <see cref="GraphicalTableColumn.MiniatureVisualization"/> property.
			/// </summary>
			public static readonly PropertyName MiniatureVisualization = CreatePropertyName("MiniatureVisualization");
        }

        [DoNotUseOutsideAssembly]
		internal GraphicalTableColumn(MiniatureVisualization miniatureVisualization)
		{
			// Defaults for a new column are width 150, an empty title and a visible title; AddNew
			// overwrites the width right after creation.
			CreateProperty(PropertyNames.Width, out this.width, 150);
			CreateProperty(PropertyNames.Title, out title, string.Empty);
			CreateProperty(PropertyNames.ShowTitle, out showTitle, true);
			// The chart is read-only, so changing a column's chart type means building a new
			// column, as SwitchVisualization does.
			CreateReadOnlyProperty(PrivatePropertyNames.MiniatureVisualization, miniatureVisualization, out this.miniatureVisualization);
		}

		/// <summary>
		/// Deserializes the same four properties that GetObjectData writes, under the same property
		/// names.
		/// </summary>
		private GraphicalTableColumn(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Width, out width);
			DeserializeProperty(info, context, PropertyNames.Title, out title);
            DeserializeProperty(info, context, PropertyNames.ShowTitle, out showTitle);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.MiniatureVisualization, out miniatureVisualization);
		}

		/// <summary>
		/// Gets/sets the Title. 
		/// </summary>
		[ApiVersion("4.0.0")]
		public string Title
		{
			get { return title.Value; }
			set
			{
				title.Value = value;
			}
		}

		/// <summary>
		/// The titled-item expression maps straight onto Title, so both interfaces read and write
		/// one value.
		/// </summary>
		string ITitledItem.TitleExpression
		{
			get { return Title; }
			set { Title = value; }
		}

		/// <summary>
		/// Gets/sets the ShowTitle
		/// </summary>
		[ApiVersion("4.0.0")]
		public bool ShowTitle
		{
			get { return showTitle.Value; }
			set
			{
				showTitle.Value = value;
			}
		}

		/// <summary>
		/// Gets the miniatureVisualization
		/// </summary>
		[ApiVersion("4.0.0")]
		public MiniatureVisualization Visualization
		{
			get { return miniatureVisualization; }
		}

		/// <summary>
		/// Gets the width of the column.
		/// </summary>
		[ApiVersion("4.0.0")]
		public int Width
		{
			get { return width.Value; }
			set
			{
				width.Value = value;
			}
		}

		/// <summary>
		/// Gets the size trigger.
		/// </summary>
		Trigger IMiniatureVisualizationLayoutElement.SizeTrigger
		{
			get
			{
				// The cell size depends on the table's font and extra row height as well as on
				// this column's width, so a change to any of them fires this trigger.
				Trigger t1 = Trigger.CreatePropertyTrigger(Context.GetAncestor<GraphicalTable>(),
					GraphicalTable.PropertyNames.TableFont,
					GraphicalTable.PropertyNames.AdditionalValueRowHeight);
				Trigger t2 = Trigger.CreatePropertyTrigger(this, GraphicalTableColumn.PropertyNames.Width);
				return Trigger.CreateCompositeTrigger(new Trigger[] { t1, t2 });
			}
		}

		Visualization IVisual.Visualization
		{
			get { return Visualization; }
		}

		DocumentNode IVisual.NodeContext
		{
			get { return this; }
		}

		Trigger IVisual.GetTitleTrigger()
		{
			return Trigger.CreatePropertyTrigger(this, PropertyNames.Title);
		}

		Trigger IVisual.GetShowTitleTrigger()
		{
			return Trigger.CreatePropertyTrigger(this, PropertyNames.ShowTitle);
		}

		[DoNotUseOutsideAssembly]
		internal GraphicalTableColumn InternalDuplicate()
		{
			// The duplicate copies the whole subtree, including the chart, and is not yet inserted
			// anywhere; the caller must add it to a collection.
			return DuplicateSubtree<GraphicalTableColumn>();
		}

		/// <summary>
		/// This member is for publish/internal use only.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, width);
			SerializeProperty(info, context, title);
			SerializeProperty(info, context, showTitle);
            // Every property read in the deserializing constructor must be written here, or it
            // will be missing when the document is loaded.
            SerializeReadOnlyProperty(info, context, GraphicalTableColumn.PrivatePropertyNames.MiniatureVisualization, miniatureVisualization);
        }

		/// <summary>
		/// Gets a service object of the specified type.
		/// </summary>
		/// <returns>An object that is a service for the System.ComponentModel.Design.IServiceContainer.</returns>
		/// <param name="serviceType">The type of service to retrieve. </param>
		protected override object GetService(Type serviceType)
		{
			// Lets layout and visual lookups through the service chain resolve to this column
			// instead of to an ancestor.
			if (serviceType == typeof(IMiniatureVisualizationLayoutElement))
				return this;

			if (serviceType == typeof(IVisual))
				return this;

			return base.GetService(serviceType);
		}
	}
}
