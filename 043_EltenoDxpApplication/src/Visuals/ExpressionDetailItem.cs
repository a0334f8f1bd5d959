/*
 * Defines a detail item that shows the value of one expression for the current row. Its state is a
 * private DetailColumn that holds and parses the expression, an undoable value-renderer setting
 * and image size, and a runtime display name that is recomputed when the column's Expression
 * changes. GetDetailGeneratorsCore yields one DetailsRetriever closure; each time it is called, it
 * reads the row cursor and returns a text detail, a web image detail or an asynchronously rendered
 * image detail, chosen from the renderer and the view context. Persisted major versions below 8
 * carry no renderer or size, so those get the same defaults a new item gets.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Identifier for expression details.
	/// </summary>
	[Serializable]
	[ApiVersion(ApiVersions.V2_0)]
	[PersistenceVersion(8)]
	public sealed class ExpressionDetailItem : DetailItem
	{
		/// <summary>
		/// The display name is the detail column's own DisplayName, recomputed whenever
		/// DisplayNameTrigger fires.
		/// </summary>
		private static readonly StatelessPropertyComputer<string> DisplayNameCompute =
			node => ((ExpressionDetailItem)node).detailColumn.DisplayName;

		/// <summary>
		/// This trigger and ExpressionTrigger both fire on the column's Expression property: one
		/// refreshes the display name, the other relays the change as this item's Expression event.
		/// </summary>
		private static readonly StatelessDependencyDeclarer DisplayNameTrigger
			= DisplayNameTrigger_;

		private static readonly StatelessDependencyDeclarer ExpressionTrigger
			= ExpressionTrigger_;

		[ApiVersion(ApiVersions.V2_0)]
		public abstract class PropertyNames : DetailItem.PropertyNames
		{
			[ApiVersion(ApiVersions.V2_0)]
			public static readonly PropertyName Expression = CreatePropertyName("Expression");

			[ApiVersion(ApiVersions.V3_3_0)]
			public static readonly PropertyName ValueRenderer = CreatePropertyName("ValueRenderer");

			[ApiVersion(ApiVersions.V3_3_0)]
			public static readonly PropertyName ImageSize = CreatePropertyName("ImageSize");
		}

		/// <summary>
		/// The DetailColumn name is used only to register and persist the private column.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName DetailColumn = CreatePropertyName("DetailColumn");
		}

		/// <summary>
		/// An ExpressionColumn whose invalid state does not raise an error, so a bad detail renders
		/// nothing; the messages below explain why instead.
		/// </summary>
		[Serializable]
		[DoNotUseOutsideAssembly]
		[PersistenceVersion(2)]
		internal sealed class DetailColumn : ExpressionColumn
		{
			public DetailColumn(string expression) : base(expression) { }

			internal override bool ErrorIfInvalid
			{
				get
				{
					// Suppress ErrorIfInvalid which enables DetailItems to fail and render nothing.
					return false;
				}
			}

			internal override string ErrorMessage
			{
				get
				{
					var error = base.ErrorMessage;
					// The base message wins; when it is null but the column is invalid, the
					// generic detail configuration error is returned; a valid column with no error
					// gives null.
					if (error == null && !IsValid)
					{
						return Properties.Resources.DetailConfigError;
					}

					return error;
				}
			}

			/// <summary>
			/// Always the same title and text pair, whatever made the column invalid.
			/// </summary>
			internal override Elteno.Dxp.Internal.Utilities.Collections.Pair<string, string> InvalidWarningMessage
			{
				get
				{
					return new Internal.Utilities.Collections.Pair<string, string>(Properties.Resources.DetailConfigErrorPlotIssueTitle, Properties.Resources.DetailConfigErrorPlotIssueText);
				}
			}

			#region	Serialization
			private DetailColumn(SerializationInfo info, StreamingContext context) : base(info, context) { }
			#endregion
		}

		/// <summary>
		/// Assigned once in each constructor and never replaced; the Expression setter changes this
		/// column in place.
		/// </summary>
		private readonly DetailColumn detailColumn;

		private readonly UndoableProperty<ValueRendererSettings> valueRendererSettings;

		private readonly UndoableProperty<float> imageSize;

		/// <summary>
		/// Not serialized; both constructors rebuild it through InitRuntimeProperties.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<string> displayName;

		/// <summary>
		/// For internal use.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal ExpressionDetailItem(string expression)
		{
			// InitRuntimeProperties runs last here and in the deserialization constructor, after
			// detailColumn is assigned, because the triggers it registers read n.detailColumn.
			CreateReadOnlyProperty(PrivatePropertyNames.DetailColumn, new DetailColumn(expression), out detailColumn);
			CreateProperty(PropertyNames.ValueRenderer, out valueRendererSettings, new DefaultValueRendererFactory().CreateRendererSettings());
			// The default of 120 lies inside the 1 to 1600 range that the ImageSize setter checks.
			CreateProperty(PropertyNames.ImageSize, out imageSize, 120.0f);
			InitRuntimeProperties(out displayName);
		}

		#region	Serialization

		private ExpressionDetailItem(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DetailColumn, out detailColumn);

			// Old stuff had no transforms.
			if (GetPersistedVersion(info, context, typeof(ExpressionDetailItem)).MajorVersion < 8)
			{
				CreateProperty(PropertyNames.ValueRenderer, out valueRendererSettings, new DefaultValueRendererFactory().CreateRendererSettings());
				CreateProperty(PropertyNames.ImageSize, out imageSize, 120.0f);
			}
			else
			{
				DeserializeProperty(info, context, PropertyNames.ValueRenderer, out valueRendererSettings);
				DeserializeProperty(info, context, PropertyNames.ImageSize, out imageSize);
			}
			InitRuntimeProperties(out displayName);
		}
		#endregion

		#region IDetailItem toplevel

		/// <summary>
		/// The expression defining the detail.
		/// </summary>
		[ApiVersion(ApiVersions.V2_0)]
		public string Expression 
		{
			get
			{
				// An invalid column reads as an empty string; a valid one is pretty-printed from
				// the parsed expression, so the text can be formatted differently from what was
				// set.
				if (!detailColumn.IsValid) 
				{
					return string.Empty;
				}
				return detailColumn.InternalExpression.PrettyPrint(); 
			}
			set
			{
				// Null is rejected; any other string goes to the column, and the getter then
				// returns its pretty-printed form, or empty if the column is invalid.
				Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("value", value);
				detailColumn.Expression = value;
			}
		}

		/// <summary>
		/// Sets the ValueRender property to the ValueRendererSettings associated 
		/// with the streamed-in value-renderer TypeIdentifier.
		/// </summary>
		[ApiVersion(ApiVersions.V3_3_0)]
		public ValueRendererSettings SetValueRenderer(TypeIdentifier typeId)
		{
			Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("typeId", typeId);
			// The virtual renderer id needs no registry lookup; other ids are resolved through the
			// ValueRendererRegistry service, and an unknown id fails the argument check before
			// anything is assigned.
			if (typeId == ValueRendererTypeIdentifiers.VirtualValueRenderer)
			{
				ValueRenderer = new VirtualValueRendererSettings();
			}
			else
			{
				var registry = Context.GetService<Extension.ValueRendererRegistry>();
				var factory = registry.FindFactory(typeId);
				Dxp.Internal.Utilities.Robustness.ValidateArgumentSatisfiesCondition(factory != null, "typeId", "No registered ValueRendererFactory with type identifier '{0}'.", typeId);
				ValueRenderer = factory.CreateRendererSettings();
			}
			return ValueRenderer;
		}
		#endregion

		#region DetailItem
		/// <summary>
		/// The user defined name of this detail item
		/// </summary>
		public override string DisplayName
		{
			get { return displayName.Value; }
		}

		/// <summary>
		/// Specifies the value renderer used to render this detail item.
		/// </summary>
		[ApiVersion(ApiVersions.V3_3_0)]
		public ValueRendererSettings ValueRenderer
		{
			get { return valueRendererSettings.Value; }
			// The setter is internal, so callers outside the assembly choose a renderer through
			// SetValueRenderer.
			internal set { valueRendererSettings.Value = value; }
		}

		/// <summary>
		/// Specifies the size of rendered detail images (ValueRenderer is other than the default renderer).
		/// </summary>
		[ApiVersion(ApiVersions.V3_3_0)]
		public float ImageSize
		{
			get { return imageSize.Value; }
			set
			{
				// Values outside 1 to 1600 fail the range check before the undoable value changes.
				Dxp.Internal.Utilities.Robustness.ValidateArgumentRange("ImageSize", 1d, 1600d, value);
				imageSize.Value = value;
			}
		}

		#endregion

		/// <summary>
		/// This is the key method for extracting a value from a 
		/// given node. It gets the value generator that will be 
		/// called during the polish process. 
		/// </summary>
		/// <param name="cursorBuilder">cursor builder to create row cursor</param>
		/// <returns>The requested plot detail. May be null.</returns>
		internal override IEnumerable<DetailsRetriever> GetDetailGeneratorsCore(DataRowCursorBuilder cursorBuilder)
		{
			// No generator is yielded when the column is unresolved, when there is no
			// Visualization ancestor, or when a virtual renderer has no VirtualColumnProducer; in
			// those cases the item contributes no detail.
			Data.IDataColumn column = detailColumn.Column;
			if (column == null)
			{
				yield break;
			}

			var v = Context.GetAncestor<Visualization>();
			if (v == null)
			{
				yield break;
			}

			var vcrt = this.ValueRenderer as VirtualValueRendererSettings;
			if (vcrt != null && vcrt.VirtualColumnProducer == null)
			{
				yield break;
			}

			// With a virtual renderer, the wrapped renderer decides image versus text; image
			// labels are used for any renderer other than the default and link renderers.
			var hasTransform = vcrt != null;
			var origSettings = hasTransform ? vcrt.ValueRenderer : this.ValueRenderer;
			var renderImageLabels = !(origSettings is DefaultValueRendererSettings) && !(origSettings is LinkValueRendererSettings);

			// The View getter is read only for its effect and the result is discarded, and this
			// happens before any retriever runs.
			if (v.PlotDataModel.InnerView == null)
			{
				var _ = v.PlotDataModel.View;
			}

			// The row cursor is created once and read inside the closure, so each call reports the
			// row the cursor points at at that time.
			var rowCursor = cursorBuilder.CreateRowIndex();
			yield return new DetailsRetriever(viewContext =>
			{
				var i = rowCursor.CurrentValue;
				// The image path needs a view context and either an image renderer or a transform;
				// for example, an unwrapped DefaultValueRendererSettings always falls through to
				// the text path.
				if (viewContext != null && (renderImageLabels || hasTransform))
				{
					// The image is square, with its side being the rounded ImageSize, so 120.4
					// gives 120 by 120.
					var width = (int)System.Math.Round(ImageSize);
					var height = width;
					var dataValue = column.RowValues.GetValue_POOR_PERFORMANCE(i);
					var formattedValue = column.RowValues.GetFormattedValue_POOR_PERFORMANCE(i);
					var clonedValueProperties = new Data.DataValueProperties(column.Properties);
					var imageFactoryManager = viewContext.TooltipImageFactoryManager;
					// Without an image factory manager, this row gets a null detail.
					if (imageFactoryManager == null)
					{
						return null;
					}

					// In web mode no image is rendered here; a new Guid identifies the image, and
					// the value, properties and current ValueRenderer are handed over for later
					// rendering.
					if (viewContext.CreateWebImagePlotDetailImages)
					{
						var id = Guid.NewGuid();
						return new WebImagePlotDetail(IncludeValueName ? DisplayName : string.Empty, id,
							width, height, clonedValueProperties, dataValue, formattedValue, ValueRenderer);
					}

					ImageFactory imageFactory;
					// If no factory is registered for the renderer, this row gets a null detail.
					if (!imageFactoryManager.TryGetImageFactory(ValueRenderer, out imageFactory))
					{
						return null;
					}

					var asyncResult = imageFactory.CreateRendererResult(width, height,
						clonedValueProperties, dataValue, formattedValue, 1f);
					// The label is empty unless IncludeValueName is set.
					return new AsyncResultPlotDetail(IncludeValueName ? DisplayName : string.Empty, asyncResult, renderImageLabels);
				}

				// The text path uses the formatted row value, with DisplayName as a caption only
				// when IncludeValueName is set.
				var text = column.RowValues.GetFormattedValue_POOR_PERFORMANCE(i);
				return !IncludeValueName
					? new TextPlotDetail(text, 100)
					: new TextPlotDetail(DisplayName, text, 100);
			});
		}

		/// <summary>
		/// Requests for ExpressionColumn get the private detail column; each
		/// IVirtualColumnInputProvider request gets a new provider for this item; all other service
		/// types go to the base.
		/// </summary>
		protected override object GetService(Type serviceType)
		{
			if (serviceType == typeof(ExpressionColumn))
			{
				return detailColumn;
			}
			if (serviceType == typeof(IVirtualColumnInputProvider))
			{
				return new DetailItemVirtualColumnInputProvider(this);
			}
			return base.GetService(serviceType);
		}

		#region Serialization

		/// <summary>
		/// The column, renderer and image size are always written, so data saved here takes the
		/// version 8 branch of the deserialization constructor.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DetailColumn, detailColumn);

			// valueRenderer and transform added in 3.3.
			SerializeProperty(info, context, valueRendererSettings);
			SerializeProperty(info, context, imageSize);
		}
		#endregion

		/// <summary>
		/// Relays the column's Expression changes as this item's Expression event and defines the
		/// DisplayName runtime property with its trigger and computer.
		/// </summary>
		private void InitRuntimeProperties(out RuntimeProperty<string> displayNameRuntimeProperty)
		{
			CreateEventRelay(PropertyNames.Expression, ExpressionTrigger);

			CreateRuntimeProperty(PropertyNames.DisplayName, out displayNameRuntimeProperty, DisplayNameTrigger, DisplayNameCompute);
		}


		private static Trigger DisplayNameTrigger_(DocumentNode node)
		{
			ExpressionDetailItem n = (ExpressionDetailItem)node;
			return Trigger.CreatePropertyTrigger(n.detailColumn, ExpressionColumn.PropertyNames.Expression);
		}

		private static Trigger ExpressionTrigger_(DocumentNode node)
		{
			ExpressionDetailItem n = (ExpressionDetailItem)node;
			return Trigger.CreatePropertyTrigger(n.detailColumn, ExpressionColumn.PropertyNames.Expression);
		}
	}
}
