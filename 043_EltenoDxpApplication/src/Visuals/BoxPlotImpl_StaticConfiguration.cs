/*
 * Sets up how the box plot is configured, serialized and connected to services. Aggregation is
 * turned off. The Y axis's active range is widened to 0–1 on a relative scale, or otherwise to
 * cover the visible reference points' values. The fitting models then adjust the ranges for every
 * axis. Matching triggers recompute the Y ranges when the scale mode or the measures change.
 * OnConfigure adds a default reference point for each available aggregation method that is not yet
 * present.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals
{
	public sealed partial class BoxPlot
	{
		#region Overriding static configuration

		protected internal override bool IsAggregationEnabled()
		{
			return false;
		}

		/// <summary>
		/// On a relative scale, each feature range is joined with 0–1 without consulting the base.
		/// For example, 0.2–0.7 becomes 0–1.
		/// </summary>
		protected override void GetActiveRanges( Axis target, IList<Range> rangePerFeature, bool usingFeatures,
			IList<bool> forcePositives )
		{
			// Only modify value when asked for the yAxis
			if ( target != this.YAxis )
				base.GetActiveRanges( target, rangePerFeature, usingFeatures, forcePositives );
			else
			{
				if ( this.UseRelativeScale )
				{
					for ( int i = 0; i < rangePerFeature.Count; ++i )
						rangePerFeature[i] = Range.SafeUnion( rangePerFeature[i], new Range( 0, 1 ) );
				}
				else
				{
					// The base range is joined with each visible, available reference point's
					// column range in the aggregated view. For example, a range of 5–20 joined
					// with a reference column spanning 3–18 gives 3–20. A point is skipped if its
					// column has no valid minimum or no valid maximum.
					base.GetActiveRanges( target, rangePerFeature, usingFeatures, forcePositives );
					DataView2 view = this.BoxPlotAggregatedView;
					ImmutableList<string> categories = BoxDataConfiguration;
					if ( view != null && categories != null )
					{
						foreach ( BoxPlotReferencePoint referencePoint in this.referencePoints )
						{
							if ( referencePoint.Visible && referencePoint.Available )
							{
								string referencePointMethodName = referencePoint.MethodName;
								IDataColumn currentColumn = view.GetColumn( referencePointMethodName );
								DataValue<double> minValue = currentColumn.RowValues.GetMinNumericValue();
								if ( minValue.HasValidValue )
								{
									DataValue<double> maxValue = currentColumn.RowValues.GetMaxNumericValue();
									if ( maxValue.HasValidValue )
									{
										for ( int i = 0; i < rangePerFeature.Count; ++i )
											rangePerFeature[i] = Range.SafeUnion( rangePerFeature[i], new Range( minValue.ValidValue, maxValue.ValidValue ) );
									}
								}
							}
						}
					}
				}
			}
			// The fitting models adjust the ranges last, and they do so for every axis, not only
			// Y.
			this.FittingModels.GetActiveRanges( target, rangePerFeature, usingFeatures, forcePositives );
		}




		protected override void GetActiveRangesTrigger( DocumentNode target, IList<Trigger> triggers )
		{
			base.GetActiveRangesTrigger( target, triggers );

			// add active ranges trigger when host changes "on the way into the model"
			if ( target == this.YAxis )
			{
				// The Y ranges depend on the scale mode and the measures, so a change to either
				// must recompute them.
				triggers.Add( Trigger.CreatePropertyTrigger( this, BoxPlot.PropertyNames.UseRelativeScale ) );
				triggers.Add( GetMeasureTrigger() );
			}
			this.FittingModels.GetActiveRangesTriggers( target, triggers );
		}

		#endregion

		#region Serialization

		/// <summary>
		/// Fixed parts such as the axes, areas and lists are written under private property names.
		/// Settable values go through SerializeProperty.
		/// </summary>
		protected override void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			base.GetObjectData( info, context );

			// The order in which these elements are serialised cannot be changed.
			base.SerializeReadOnlyProperty( info, context, PrivatePropertyNames.X, this.xAxis );
			base.SerializeReadOnlyProperty( info, context, PrivatePropertyNames.Y, this.yAxis );
			base.SerializeReadOnlyProperty( info, context, PrivatePropertyNames.Color, this.colorAxis );
			base.SerializeReadOnlyProperty( info, context, PrivatePropertyNames.TableArea, this.tableArea );
			base.SerializeReadOnlyProperty( info, context, PrivatePropertyNames.ComparisonCirclesArea, this.comparisonCircles );

			base.SerializeProperty( info, context, this.markerSize );
			base.SerializeProperty( info, context, this.xJitter );
			base.SerializeProperty( info, context, this.boxWidth );
			base.SerializeProperty( info, context, this.showDistribution );
			base.SerializeProperty( info, context, this.show95ConfidenceInterval );
			base.SerializeReadOnlyProperty( info, context, PrivatePropertyNames.ReferencePoints, this.referencePoints );
			base.SerializeProperty( info, context, this.useRelativeScale );
			base.SerializeReadOnlyProperty( info, context, PrivatePropertyNames.LegendReferencePoints, this.legendReferencePoints );
			base.SerializeReadOnlyProperty( info, context, PrivatePropertyNames.Details, this.details );
			base.SerializeReadOnlyProperty( info, context, PrivatePropertyNames.ReferenceLines, this.referenceLines );
			base.SerializeReadOnlyProperty( info, context, PrivatePropertyNames.FittingModels, this.fittingModels );
		}

		#endregion

		#region GetService

		protected override object GetService( Type serviceType )
		{
			// The plot itself serves as the fitting-model host and the color-rule visualization.
			// Coloring and rule hosting are served by its color axis, and every other service
			// request goes to the base.
			if ( serviceType == typeof( IFittingModelHost ) )
				return this;

			if ( serviceType == typeof( IColorRuleVisualization ) )
				return this;

			if ( serviceType == typeof( IColoringHost ) || serviceType == typeof( IRuleHost ) )
				return this.ColorAxis;
			return base.GetService( serviceType );
		}

		#endregion

		#region OnConfigure

		/// <summary>
		/// Called after loading/opening and after adding a view to a document.
		/// </summary>
		protected override void OnConfigure()
		{
			base.OnConfigure();

			// Add all available reference points that have not already been added.
			List<string> addedMethodNames = new List<string>( referencePoints.Count );
			// Reference points are matched by method name. An existing point keeps its settings,
			// and a point is added only for an available method name that is missing.
			addedMethodNames.AddRange( referencePoints.Select( ( BoxPlotReferencePoint info ) => info.MethodName ) );

			var methods = AvailableAggregationMethods;
			Set<string> available = new Set<string>();

			foreach ( var method in methods )
			{
				available.Add( method.Name  );
				if ( !addedMethodNames.Contains( method.Name ) )
					referencePoints.InternalAdd( BoxPlotReferencePoint.GetDefaultObject( method ) );
			}
		}

		#endregion
	}
}
