/*
 * Supplies the formatting pane with the measures, triggers and selections for a visualization's
 * axes. The constructor wraps each given axis in a document node handle. The overrides then walk
 * those handles in argument order and skip any whose node is null or is not a formatting axis.
 * AddMeasures gives each axis with a formatting data type one default measure. An individually
 * scaled ScaleAxis also gets per-scale or per-feature measures. CreateSelection turns category
 * keys into list entries for the axis whose formatting host is the target.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	internal class AxisFormattingContext<T> : FormattingContext<T> where T : Visualization
	{
		/// <summary>
		/// One handle per axis passed to the constructor, in argument order; every loop in this
		/// class reads Node again and checks it before use.
		/// </summary>
		private readonly List<DocumentNodeHandle<Axis>> formattingAxesHandles;

		public AxisFormattingContext(T visualization, params IFormattingAxis[] configurableAxes) : base(visualization)
		{
			this.formattingAxesHandles = new List<DocumentNodeHandle<Axis>>();
			foreach (IFormattingAxis formattingAxis in configurableAxes)
			{
				// The as-cast yields null for an argument that is not an Axis, and that null is
				// still wrapped and added.
				Axis node = formattingAxis as Axis;
				this.formattingAxesHandles.Add(new DocumentNodeHandle<Axis>(node));
			}
		}

		public override string MeausureTitle
		{
			get
			{
				return Resources.FormattingPropertyMeasuresTitle;
			}
		}

		/// <summary>
		/// Adds one formatting trigger for each axis whose node is still present, taken from that
		/// axis's formatting host.
		/// </summary>
		protected override void AddFormattingTriggers(List<Trigger> triggers)
		{
			foreach (DocumentNodeHandle<Axis> documentNodeHandle in this.formattingAxesHandles)
			{
				if (documentNodeHandle.Node == null)
				{
					continue;
				}
				IFormattingHost formattingHost = ((IFormattingAxis)documentNodeHandle.AttachedLiveNode).GetFormattingHost();
				Trigger item = formattingHost.Formatting.CreateFormattingTrigger();
				triggers.Add(item);
			}
		}

		/// <summary>
		/// For each axis whose formatting data type can be found, adds a default measure with an
		/// empty category key. An individually scaled ScaleAxis then adds two measures for the near
		/// and far scale in Dual mode, or one per feature otherwise. Example: a dual-scaled
		/// horizontal axis yields three measures: default, top (Near) and bottom (Far).
		/// </summary>
		protected override void AddMeasures(T plot, List<FormattingMeasure> measureList)
		{
			foreach (DocumentNodeHandle<Axis> documentNodeHandle in this.formattingAxesHandles)
			{
				IFormattingAxis formattingAxis = documentNodeHandle.Node as IFormattingAxis;
				if (formattingAxis != null)
				{
					IFormattingHost formattingHost = formattingAxis.GetFormattingHost();
					ScaleBase scaleBase = formattingHost as ScaleBase;
					// Axes whose scale uses the density model get no measures at all; hosts that
					// are not a ScaleBase always pass this check.
					if (scaleBase == null || scaleBase.Model != ScaleModel.Density)
					{
						DataType dataType = null;
						if (formattingAxis.TryGetFormattingDataType(out dataType))
						{
							CategoryKey empty = CategoryKey.Empty;
							string name = formattingHost.GetName(null);
							FormattingMeasure item = FormattingMeasure.Create(formattingHost, empty, dataType, name, false);
							measureList.Add(item);
							ScaleAxis scaleAxis = formattingAxis as ScaleAxis;
							if (scaleAxis != null && scaleAxis.IndividualScaling)
							{
								if (scaleAxis.IndividualScalingMode == IndividualScalingMode.Dual)
								{
									// Horizontal scales name Near as top and Far as bottom;
									// vertical ones name Near as left and Far as right.
									bool isHorizontal = scaleAxis.Scale.IsHorizontal;
									string nearScaleName = isHorizontal
										? Resources.FormattingPropertyPageTopScale
										: Resources.FormattingPropertyPageLeftScale;
									string farScaleName = isHorizontal
										? Resources.FormattingPropertyPageBottomScale
										: Resources.FormattingPropertyPageRightScale;
									measureList.Add(FormattingMeasure.Create(formattingHost,
										new CategoryKey(new object[] { ScaleDock.Near }), dataType,
										formattingHost.GetName(new CategoryKey(new object[] { nearScaleName })), true));
									measureList.Add(FormattingMeasure.Create(formattingHost,
										new CategoryKey(new object[] { ScaleDock.Far }), dataType,
										formattingHost.GetName(new CategoryKey(new object[] { farScaleName })), true));
								}
								else
								{
									IEnumerable<Feature> features = formattingAxis.GetFeatures();
									// A null feature sequence adds nothing beyond the default
									// measure already added.
									if (features != null)
									{
										foreach (Feature feature in features)
										{
											// The category key is built from the feature itself,
											// while the displayed name comes from the feature's
											// display value.
											CategoryKey categoryKey = CategoryKey.CreateFromFeature(feature);
											string featureName = formattingHost.GetName(
												new CategoryKey(new object[] { feature.GetDisplayValue(null) }));
											FormattingMeasure featureMeasure = FormattingMeasure.Create(formattingHost,
												categoryKey, dataType, featureName, true);
											measureList.Add(featureMeasure);
										}
									}
								}
							}
						}
					}
				}
			}
		}

		protected override Trigger GetMeasureListTrigger()
		{
			return base.Visualization.PlotDataModel.ValuesTrigger;
		}

		/// <summary>
		/// Returns one entry per category key for each axis whose formatting host is the target and
		/// whose data type is known; a target matching no axis gives an empty list.
		/// </summary>
		public override List<FormattingMeasureListEntry> CreateSelection(DocumentNode target,
			List<CategoryKey> categoryKeys)
		{
			List<FormattingMeasureListEntry> list = new List<FormattingMeasureListEntry>();
			foreach (DocumentNodeHandle<Axis> documentNodeHandle in this.formattingAxesHandles)
			{
				IFormattingAxis formattingAxis = documentNodeHandle.Node as IFormattingAxis;
				DataType dataType = null;
				if (formattingAxis != null && formattingAxis.TryGetFormattingDataType(out dataType))
				{
					IFormattingHost formattingHost = formattingAxis.GetFormattingHost();
					// Reference comparison, so only the very same host object counts as a match.
					if ((object)formattingHost == (object)target)
					{
						foreach (CategoryKey categoryKey in categoryKeys)
						{
							FormattingMeasureListEntry item = new FormattingMeasureListEntry(formattingHost,
								categoryKey, dataType);
							list.Add(item);
						}
					}
				}
			}
			return list;
		}
	}
}
