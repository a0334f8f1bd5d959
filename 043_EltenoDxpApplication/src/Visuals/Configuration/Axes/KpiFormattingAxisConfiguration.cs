/*
 * Exposes a KPI visualization's formatting axis as a configurable property. Get builds a settings
 * snapshot from the axis id, the id of the owning visual, the base formatting settings produced by
 * a FormattingAxisFormattingNode and the axis expression. Set writes the expression, then either
 * resets formatting or applies the checked option, and then copies a formatter from another axis
 * named by the settings' ids unless the operation is flagged as a formatting change. GetFormatter
 * and SetFormatter are set from outside and passed unchanged to the node when an option is
 * applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes
{
	internal abstract class KpiFormattingAxisConfiguration<TAxis> : ConfigurableProperty<KpiVisualization, KpiFormattingAxisSettings>
		where TAxis : Axis, IFormattingAxis, IFormattingHost
	{
		/// <summary>
		/// The axis is reached through this handle, and Axis reads the node from it on every
		/// access.
		/// </summary>
		private readonly DocumentNodeHandle<TAxis> axisHandle;
		private readonly FormattingAxisFormattingNode formattingNode;

		protected KpiFormattingAxisConfiguration(KpiVisualization visualization, TAxis axis)
			: base(visualization)
		{
			axisHandle = new DocumentNodeHandle<TAxis>(axis);
			formattingNode = new FormattingAxisFormattingNode(axis);
		}

		public TAxis Axis => axisHandle.Node;

		public Func<DataFormatterBase> GetFormatter { get; set; }

		public Action<DataFormatterBase, FormattingTypes, DataType> SetFormatter { get; set; }

		public override KpiFormattingAxisSettings Get(KpiVisualization visualizationSnapshot)
		{
			var visualization = visualizationSnapshot.Context.GetAncestor<Visualization>();

			var settings = new KpiFormattingAxisSettings(
				new IgnoreObjectValueType<Guid>(Axis.DocumentNodeId),
				new IgnoreObjectValueType<Guid>(visualization?.Visual?.Id),
				formattingNode.CreateBaseSettings(Axis),
				Axis.Expression);

			return settings;
		}

		public override Dictionary<AxisTrayKey, Axis> GetAxes()
		{
			// Only the card header tray key is mapped, so callers always see this single axis.
			var dictionary = new Dictionary<AxisTrayKey, Axis>
			{
				[AxisTrayKey.CardHeader] = Axis
			};

			return dictionary;
		}

		public FormattingAxisFormattingNode GetFormattingNode() => formattingNode;

		public override (KpiFormattingAxisSettings, bool) Set(KpiFormattingAxisSettings settings)
		{
			if (settings.Expression != null)
			{
				Axis.Expression = settings.Expression;
			}

			SetFormatting(settings.Formatting);

			// A null flag counts as false here, so the copy also runs when the flag is unset.
			if (settings.OperationIsSetFormatting != true)
			{
				CopyFormatter(settings);
			}

			return (settings, false);
		}

		private void SetFormatting(AxisFormattingSettings formattingSettings)
		{
			if (formattingSettings == null)
			{
				return;
			}

			// IsDefault true resets and skips the items. False or null falls through to the
			// checked item.
			if (formattingSettings.IsDefault.HasValue)
			{
				if (formattingSettings.IsDefault.Value)
				{
					formattingNode?.ResetFormatting(CategoryKey.Empty);
					return;
				}
			}

			// Only the first checked item is applied. If no item is checked, formatting is left
			// unchanged.
			FormattingItem checkedTypeOption = formattingSettings.Items.FirstOrDefault(i => i.IsChecked.HasValue && i.IsChecked.Value);

			if (checkedTypeOption == null)
			{
				return;
			}
			formattingNode?.ApplyFormattingOption(checkedTypeOption.Value, SetFormatter, GetFormatter, CategoryKey.Empty);
		}

		public override Trigger GetOnChangeTrigger() => Axis.Formatting.CreateFormattingTrigger();

		protected void CopyFormatter(KpiFormattingAxisSettings settings)
		{
			// Both ids must be present because each is needed to find the source axis.
			if (settings.VisualId.Value == null || settings.AxisId.Value == null)
			{
				return;
			}

			var page = Axis.GetAncestor<Document>().ActivePageReference;

			// First throws InvalidOperationException if no visual on the active page has the given
			// id.
			var visualization = page?.Visuals.First(vis => vis.Id == settings.VisualId.Value.Value).As<Visualization>();

			var sourceVisualization = visualization?.GetInteractiveVisualization();

			var sourceAxis = sourceVisualization?.GetAxes().OfType<TAxis>().FirstOrDefault(a => a.DocumentNodeId == settings.AxisId.Value.Value);

			// The copy needs a source axis of the same TAxis type and a target data type that
			// resolves and equals the source's data type.
			if (sourceAxis is null || !Axis.TryGetFormattingDataType(out DataType dataType) || !dataType.Equals(sourceAxis.DataType))
			{
				return;
			}

			FormattingWebAdapter.CopyFormatter(sourceAxis, Axis, CategoryKey.Empty);
		}
	}
}
