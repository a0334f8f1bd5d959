using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Adapts the label renderer settings of an image axis, giving access to the
	/// default label renderer and the level specific label renderers.
	/// </summary>
	/// <remarks>
	/// When a level specific renderer exists for the currently selected axis expression
	/// it overrides the default label renderer.
	/// </remarks>
	internal class ScaleLabelsRendererSettingsAdapter : ValueRendererSettingsAdapter
	{
		private readonly IImageAxis imageAxis;
		private int axisExpressionIndex;
		private string currentDisplayName;

		public ScaleLabelsRendererSettingsAdapter(IImageAxis imageAxis)
		{
			Robustness.ValidateArgumentNotNull("imageAxis", imageAxis);
			// At least one axis expression is required because the constructor selects index 0.
			Robustness.Validate(imageAxis.PlotExpression.AxisExpressions.Count > 0, "Need more than 0 axis expressions.");
			this.imageAxis = imageAxis;
			// Set through the property so currentDisplayName is computed as well.
			this.AxisExpressionIndex = 0;
		}

		public override ValueRendererSettings ValueRenderer
		{
			get
			{
				// A level entry for the selected display name overrides the default renderer.
				if (this.imageAxis.Labels.ContainsLevelSettings(this.currentDisplayName))
				{
					return this.imageAxis.Labels[this.currentDisplayName].RendererSettings;
				}
				else
				{
					return this.imageAxis.Labels.DefaultValue.RendererSettings;
				}
			}
		}

		/// <summary>
		/// Gets value indicating the current level columns' DataValueProperites.
		/// </summary>
		public override DataValueProperties LabelColumnProperties
		{
			get
			{
				return this.imageAxis.Labels.DataValueProperties(this.axisExpressionIndex);
			}
		}

		/// <summary>
		/// Gets or sets the size of the label images.
		/// </summary>
		public override float LabelImageSize
		{
			get
			{
				if (this.imageAxis.Labels.ContainsLevelSettings(this.currentDisplayName))
				{
					return this.imageAxis.Labels[this.currentDisplayName].Size;
				}
				else
				{
					return this.imageAxis.Labels.DefaultValue.Size;
				}
			}

			set
			{
				if (this.imageAxis.Labels.ContainsLevelSettings(this.currentDisplayName))
				{
					// The size is written to the level entry when one exists, otherwise to the
					// default.
					this.imageAxis.Labels[this.currentDisplayName].Size = value;
				}
				else
				{
					this.imageAxis.Labels.DefaultValue.Size = value;
				}
			}
		}

		/// <summary>
		/// Gets the transactions for the underlying object.
		/// Needed when implementing ICumulativePropertyChanger.
		/// </summary>
		public override ITransactions Transactions
		{
			get
			{
				if (this.imageAxis == null)
				{
					return null;
				}

				return this.imageAxis.Transactions;
			}
		}

		public override int LabelImageSizeMinimum
		{
			get { return 1; }
		}

		public override int LabelImageSizeMaximum
		{
			get { return 1600; }
		}

		public override bool IsLabelImageSizeRelative
		{
			get { return false; }
		}

		/// <summary>
		/// Gets or sets the index of the currently selected axis expression.
		/// </summary>
		public int AxisExpressionIndex
		{
			get
			{
				return this.axisExpressionIndex;
			}

			set
			{
				// The display name is resolved first, so an index out of range throws before the
				// stored index changes.
				this.currentDisplayName = this.imageAxis.PlotExpression.AxisExpressions[value].GetDisplayName(null, false);
				this.axisExpressionIndex = value;
			}
		}

		protected override bool HideLinkRenderer
		{
			get { return true; }
		}

		public static Trigger RendererSettingsChangedTrigger(IImageAxis imageAxis)
		{
			Axis axis = imageAxis as Axis;
			// Only an Axis exposes the property names needed for triggers; any other IImageAxis
			// gets a trigger that never fires.
			if (axis != null)
			{
				Trigger axisLabelsTrigger = Trigger.CreatePropertyTrigger(imageAxis.Labels, ScaleLabels.PropertyNames.Items);
				Trigger axisTrigger = Trigger.CreatePropertyTrigger(axis, Axis.PropertyNames.Expression);
				Trigger levelSettingsTrigger = Trigger.CreateSubTreeTrigger(axis, typeof(ScaleLabelsLevelSettings), ScaleLabelsLevelSettings.PropertyNames.RendererSettings);
				Trigger rendererSettingsTrigger = Trigger.CreateSubTreeTrigger(axis, typeof(VirtualValueRendererSettings), VirtualValueRendererSettings.PropertyNames.ValueRenderer, VirtualValueRendererSettings.PropertyNames.VirtualColumnProducer);

				// Changing things in the virtual columns can also affect the rendering.
				Trigger vcTrigger = Trigger.CreateSubTreeTrigger(axis, typeof(Data.VirtualColumns.VirtualColumnCollection), Data.VirtualColumns.VirtualColumnCollection.PropertyNames.Items);

				return Trigger.CreateCompositeTrigger(axisTrigger, axisLabelsTrigger, levelSettingsTrigger, rendererSettingsTrigger, vcTrigger);
			}

			return Trigger.NeverTrigger;
		}

		/// <summary>
		/// Sets the <see cref="TypeIdentifier"/> of the currently selected category level's value renderer.
		/// </summary>
		/// <param name="typeId">The <see cref="TypeIdentifier"/> of the new value renderer.</param>
		/// <returns>The new settings object.</returns>
		public override ValueRendererSettings SetValueRenderer(TypeIdentifier typeId)
		{
			// The new level entry keeps the size currently shown, so switching renderer does not
			// change the label size.
			return this.imageAxis.Labels.SetLevelSettings(this.currentDisplayName, typeId, this.LabelImageSize);
		}

		public override Trigger CreateRendererSettingsChangedTrigger()
		{
			return RendererSettingsChangedTrigger(this.imageAxis);
		}
	}
}
