/*
 * Builds the legend text for error bars. For each visible horizontal or vertical ErrorBars, it
 * collects the display names of the upper and lower column expressions on every enabled axis
 * category, then joins them into one block per direction. The vertical block comes first, and the
 * horizontal block follows after a blank line. Both references are undoable cross-reference
 * properties that are serialized by name. A composite trigger watches both references and also
 * follows each referenced error bars' plot data triggers.
 */
namespace Elteno.Dxp.Application.Visuals
{
	using System;
	using System.Text;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	using Elteno.Dxp.Data;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Json;
	using Elteno.Dxp.Drawing;
	using Elteno.Dxp.Data.Expressions;
	using Elteno.Dxp.Application.Visuals.Styles;
	using Elteno.Dxp.Internal.Utilities.Collections;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Application.Visuals.Components;
	using Elteno.Dxp.Application.Properties;
	using Elteno.Dxp.Framework.Styles;
	using System.Linq;

	/// <summary>
	/// Represents legend items that source from the ErrorBars
	/// data model. Use the VerticalErrorBars and
	/// HorizontalErrorBars properties to get access to the underlying
	/// data models.
	/// </summary>
	[Serializable]
	[PersistenceVersion(5, 0)]
	[ApiVersion("3.0.0")]
	public sealed class LegendErrorBarsItem : LegendTextItem
	{
		/// <summary>
		/// Either reference may be null; Text then writes nothing for that direction.
		/// </summary>
		private readonly UndoableCrossReferenceProperty<ErrorBars> horizontalErrorBars;
		private readonly UndoableCrossReferenceProperty<ErrorBars> verticalErrorBars;

		internal LegendErrorBarsItem(bool visible, ErrorBars horizontalErrorBars, ErrorBars verticalErrorBars) : base(visible)
		{
			// Both properties are created with a null default and then assigned, so the
			// constructor arguments may be null.
			this.CreateProperty(PrivatePropertyNames.HorizontalErrorBars, out this.horizontalErrorBars, null);
			this.CreateProperty(PrivatePropertyNames.VerticalErrorBars, out this.verticalErrorBars, null);
			this.horizontalErrorBars.Value = horizontalErrorBars;
			this.verticalErrorBars.Value = verticalErrorBars;
		}

		/// <summary>
		/// Appends one entry for each axis expression whose category is enabled in IndexedEnabled.
		/// It skips invalid column expressions and empty display names, and puts CRLF only between
		/// entries. When the plot expression holds multiple axis expressions, each entry is the
		/// axis name, the colon resource and the column name; otherwise it is the column name
		/// alone.
		/// </summary>
		private static void AddExpressions(StringBuilder sb, ErrorBars errorBars, IndexedExpression expressions)
		{
			ScaleAxis axis = errorBars.Axis;
			bool isMultiple = axis.PlotExpression.IsMultiple;
			foreach (AxisExpressionParsed expression in axis.PlotExpression.AxisExpressions)
			{
				// The axis display name is also the category key used for the enabled lookup and
				// the column expression lookup.
				string axisName = expression.GetDisplayName(null, false, false, null);
				CategoryKey category = new CategoryKey(axisName);
				if (errorBars.IndexedEnabled[category])
				{
					ColumnExpressionParsed columnExpression = expressions.GetAxisExpression(category, axis);
					if (columnExpression.IsValid)
					{
						string columnName = columnExpression.GetDisplayName(null, false);
						if (!string.IsNullOrEmpty(columnName))
						{
							if (sb.Length > 0)
							{
								sb.Append("\r\n");
							}

							if (isMultiple)
							{
								sb.Append(axisName).
									Append(Resources.ColonWithSpaceStringForDisplay).
									Append(columnName);
							}
							else
							{
								sb.Append(columnName);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Gets the text to be displayed by the renderer for this
		/// legend item.
		/// </summary>
		public override string Text
		{
			[ApiVersion("3.0.0")]
			get
			{
				StringBuilder sb = new StringBuilder();

				// A direction whose error bars are missing or hidden keeps all of its builders
				// empty.
				bool hasHorz = (this.horizontalErrorBars.Value != null) && (this.horizontalErrorBars.Value.IsVisible);
				bool hasVert = (this.verticalErrorBars.Value != null) && (this.verticalErrorBars.Value.IsVisible);

				// Separate builders let the upper and lower texts be compared before anything is
				// written to the result.
				StringBuilder horzUpperText = new StringBuilder();
				StringBuilder horzLowerText = new StringBuilder();
				StringBuilder vertUpperText = new StringBuilder();
				StringBuilder vertLowerText = new StringBuilder();
				if (hasHorz)
				{
					AddExpressions(horzUpperText, this.horizontalErrorBars.Value, this.horizontalErrorBars.Value.IndexedUpperExpression);
					AddExpressions(horzLowerText, this.horizontalErrorBars.Value, this.horizontalErrorBars.Value.IndexedLowerExpression);
				}
				if (hasVert)
				{
					AddExpressions(vertUpperText, this.verticalErrorBars.Value, this.verticalErrorBars.Value.IndexedUpperExpression);
					AddExpressions(vertLowerText, this.verticalErrorBars.Value, this.verticalErrorBars.Value.IndexedLowerExpression);
				}
				bool hasHorzExp = (horzUpperText.Length > 0) || (horzLowerText.Length > 0);
				bool hasVertExp = (vertUpperText.Length > 0) || (vertLowerText.Length > 0);
				// Returns empty when no direction produced an expression name, even if visible
				// error bars exist.
				if (!hasHorzExp && !hasVertExp)
				{ 
					return string.Empty; 
				}

				if (hasVertExp)
				{
					// Only a null horizontal reference selects the generic header; a hidden but
					// present horizontal error bars still gives the vertical-specific header.
					if (this.horizontalErrorBars.Value == null)
					{
						sb.Append(Resources.ErrorBarsLegendText);
					}
					else
					{
						sb.Append(Resources.ErrorBarsLegendTextVertical);
					}
					sb.Append("\r\n");
					// Identical upper and lower texts are written once without labels; for
					// example, both equal to "StdDev" produce just "StdDev" under the header. This
					// also covers both being empty, which writes nothing after the header.
					if (vertUpperText.ToString() == vertLowerText.ToString())
					{
						sb.Append(vertUpperText.ToString());
					}
					else
					{
						bool added = false;
						string upperText = vertUpperText.ToString();
						if (upperText.Length > 0)
						{
							added = true;
							sb.Append(Resources.ErrorBarsLegendUpperExpression);
							// A multi-line list starts on its own line below the label, while a
							// single name stays on the label's line.
							if (upperText.ContainsOrdinal("\n"))
							{
								sb.Append("\r\n");
							}
							sb.Append(upperText);
						}
						string lowerText = vertLowerText.ToString();
						if (lowerText.Length > 0)
						{
							// The lower label goes on a new line only if an upper entry was
							// written before it.
							if (added)
							{
								sb.Append("\r\n");
							}
							sb.Append(Resources.ErrorBarsLegendLowerExpression);
							if (lowerText.ContainsOrdinal("\n"))
							{
								sb.Append("\r\n");
							}
							sb.Append(lowerText);
						}
					}
				}

				if (hasHorzExp)
				{
					// sb is non-empty here only when the vertical block was written, so this adds
					// a blank line between the two blocks.
					if (sb.Length > 0)
					{
						sb.Append("\r\n\r\n");
					}
					// Mirrors the vertical header rule, keyed on whether the vertical reference is
					// null.
					if (this.verticalErrorBars.Value == null)
					{
						sb.Append(Resources.ErrorBarsLegendText);
					}
					else
					{
						sb.Append(Resources.ErrorBarsLegendTextHorizontal);
					}
					sb.Append("\r\n");
					if (horzUpperText.ToString() == horzLowerText.ToString())
					{
						sb.Append(horzUpperText.ToString());
					}
					else
					{
						bool added = false;
						string upperText = horzUpperText.ToString();
						if (upperText.Length > 0)
						{
							added = true;
							sb.Append(Resources.ErrorBarsLegendUpperExpression);
							if (upperText.ContainsOrdinal("\n"))
							{
								sb.Append("\r\n");
							}
							sb.Append(upperText);
						}
						string lowerText = horzLowerText.ToString();
						if (lowerText.Length > 0)
						{
							if (added)
							{
								sb.Append("\r\n");
							}
							sb.Append(Resources.ErrorBarsLegendLowerExpression);
							if (lowerText.ContainsOrdinal("\n"))
							{
								sb.Append("\r\n");
							}
							sb.Append(lowerText);
						}
					}
				}
				return sb.ToString();
			}
		}

		/// <summary>
		/// Gets the title of this legend item.
		/// </summary>
		public override string Title
		{
			[ApiVersion("3.0.0")]
			get
			{
				return Resources.LegendErrorBarsItemTitle;
			}
		}

		/// <summary>
		/// Each property is read by its own name, so the order here does not need to match
		/// GetObjectData.
		/// </summary>
		private LegendErrorBarsItem(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			this.DeserializeProperty(info, context, PrivatePropertyNames.VerticalErrorBars, out this.verticalErrorBars);
			this.DeserializeProperty(info, context, PrivatePropertyNames.HorizontalErrorBars, out this.horizontalErrorBars);
		}

		/// <summary>
		/// Called by the framework when data needs to be serialized.
		/// </summary>
		/// <param name="info">SerializationInfo data.</param>
		/// <param name="context">StreamingContext object.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			this.SerializeProperty(info, context, this.horizontalErrorBars);
			this.SerializeProperty(info, context, this.verticalErrorBars);
		}

		[DoNotUseOutsideAssembly]
		internal override Trigger GetHasContentTriggerCore()
		{
			// Fires when either reference is reassigned and, through ErrorBarsTriggerDeclarer,
			// when the referenced error bars' plot data triggers fire.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreateMutablePropertyTrigger(this,
				PrivatePropertyNames.HorizontalErrorBars,
				ErrorBarsTriggerDeclarer),
				Trigger.CreateMutablePropertyTrigger(this,
				PrivatePropertyNames.VerticalErrorBars,
				ErrorBarsTriggerDeclarer));
		}

		/// <summary>
		/// Static declarer that maps each referenced ErrorBars to the trigger built by
		/// ErrorBarsTrigger.
		/// </summary>
		private static readonly ReferenceTriggerDeclarer<ErrorBars> ErrorBarsTriggerDeclarer =
			new ReferenceTriggerDeclarer<ErrorBars>(ErrorBarsTrigger);

		/// <summary>
		/// Lets the error bars add their plot data triggers to a list, then combines them into one
		/// composite trigger.
		/// </summary>
		private static Trigger ErrorBarsTrigger(ErrorBars errorBars)
		{
			List<Trigger> triggers = new List<Trigger>();
			errorBars.ConfigurePlotDataTriggers(triggers);
			return Trigger.CreateCompositeTrigger(triggers.ToArray());
		}

		/// <summary>
		/// These property names are used when creating, serializing, deserializing and triggering
		/// on the two references.
		/// </summary>
		private abstract class PrivatePropertyNames : PropertyNames
		{
			public static readonly PropertyName HorizontalErrorBars = CreatePropertyName("HorizontalErrorBars");
			public static readonly PropertyName VerticalErrorBars = CreatePropertyName("VerticalErrorBars");
		}
	}
}
