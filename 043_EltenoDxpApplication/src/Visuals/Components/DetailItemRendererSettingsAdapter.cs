/*
 * Adapts an ExpressionDetailItem to the ValueRendererSettingsAdapter base by forwarding renderer,
 * image size and transactions to the item, and by reading label column properties from the
 * ExpressionColumn service in the item's context. CreateRendererSettingsChangedTrigger combines a
 * subtree trigger over sibling detail items with a mutable property trigger that also follows
 * settings nested inside a virtual renderer.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components
{
	class DetailItemRendererSettingsAdapter : ValueRendererSettingsAdapter
	{
		readonly ExpressionDetailItem expressionDetailItem;
		/// <summary>
		/// Given to the mutable property trigger so that each time ValueRenderer is replaced, the
		/// new settings object is passed to EmbeddedRendererTrigger_ and its nested properties are
		/// watched too.
		/// </summary>
		static readonly ReferenceTriggerDeclarer<ValueRenderers.ValueRendererSettings> EmbeddedRendererTrigger =
			new ReferenceTriggerDeclarer<ValueRenderers.ValueRendererSettings>(EmbeddedRendererTrigger_);

		public DetailItemRendererSettingsAdapter(ExpressionDetailItem expressionDetailItem)
		{
			Robustness.ValidateArgumentNotNull("expressionDetailItem", expressionDetailItem);
			this.expressionDetailItem = expressionDetailItem;
		}

		public override ValueRenderers.ValueRendererSettings ValueRenderer
		{
			get
			{
				return expressionDetailItem.ValueRenderer;
			}
		}

		public override DataValueProperties LabelColumnProperties
		{
			get
			{
				var expressionColumn = expressionDetailItem.Context.GetService<ExpressionColumn>();
				// With no column there is no content or data type to report, so callers get null
				// instead of DataValueProperties.
				if (!expressionColumn.HasColumn)
					return null;
				return new DataValueProperties(expressionColumn.ContentType, expressionColumn.DataType);
			}
		}

		public override float LabelImageSize
		{
			get { return expressionDetailItem.ImageSize; }
			set { expressionDetailItem.ImageSize = value; }
		}

		public override ITransactions Transactions
		{
			get { return expressionDetailItem != null ? expressionDetailItem.Transactions : null; }
		}

		public override int LabelImageSizeMinimum
		{
			get
			{
				return 1;
			}
		}

		public override int LabelImageSizeMaximum
		{
			get
			{
				return 1600;
			}
		}

		public override bool IsLabelImageSizeRelative
		{
			get
			{
				return false;
			}
		}

        protected override bool HideLinkRenderer => true;

        public override ValueRenderers.ValueRendererSettings SetValueRenderer(TypeIdentifier rendererTypeIdentifier)
		{
			return expressionDetailItem.SetValueRenderer(rendererTypeIdentifier);
		}


		public override Trigger CreateRendererSettingsChangedTrigger()
		{
			// Fires when ValueRenderer or Expression changes on any ExpressionDetailItem under the
			// ancestor DetailItemCollection, or when this item's renderer, or the settings inside
			// it, change.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreateSubTreeTrigger(expressionDetailItem.Context.GetAncestor<DetailItemCollection>(), typeof(ExpressionDetailItem),
											 ExpressionDetailItem.PropertyNames.ValueRenderer, ExpressionDetailItem.PropertyNames.Expression),
				Trigger.CreateMutablePropertyTrigger(expressionDetailItem, ExpressionDetailItem.PropertyNames.ValueRenderer, EmbeddedRendererTrigger));
		}

		static Trigger EmbeddedRendererTrigger_(ValueRenderers.ValueRendererSettings valueRendererSettings)
		{
			var virtualValueRendererSettings = valueRendererSettings as ValueRenderers.VirtualValueRendererSettings;
			// Only virtual renderer settings have nested state watched here: their inner renderer,
			// their producer and the items of their virtual column collection.
			if (virtualValueRendererSettings != null)
			{
				return
					Trigger.CreateCompositeTrigger(
						Trigger.CreatePropertyTrigger(virtualValueRendererSettings, ValueRenderers.VirtualValueRendererSettings.PropertyNames.ValueRenderer, ValueRenderers.VirtualValueRendererSettings.PropertyNames.VirtualColumnProducer),
						Trigger.CreateSubTreeTrigger(virtualValueRendererSettings, typeof(VirtualColumnCollection), VirtualColumnCollection.PropertyNames.Items));
			}

			// Any other renderer type adds nothing, so only replacing the renderer itself is
			// observed.
			return Trigger.NeverTrigger;
		}
	}
}
