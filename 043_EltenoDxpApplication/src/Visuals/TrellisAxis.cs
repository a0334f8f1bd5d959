/*
 * Represents a trellis axis that is always categorical. It owns one read-only nested categorical
 * axis, which is created at construction, persisted under a private property name and returned as
 * its categorical axis; it reports no continuous axis. InitFrom copies the expression from another
 * trellis axis and can drop column-names levels from it.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Provides information about a trellis axis.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	[ApiVersion("2.0")]
	public sealed class TrellisAxis : Axis
	{
		#region Private member variables

		private readonly TrellisAxisCategorical categoricalAxis;

		#endregion
		#region Initialization

		internal TrellisAxis(string name)
			: this(name, AxisConfiguration.CategoricalAxis())
		{
		}

		internal TrellisAxis(string name, AxisConfiguration configuration)
			: base(name, configuration)
		{
			// The nested categorical axis is built from the same configuration that was passed to
			// the base axis.
			CreateReadOnlyProperty(PrivatePropertyNames.CategoricalAxis, new TrellisAxisCategorical(configuration), out categoricalAxis);
		}

		#endregion
		#region ISerializable Members

		private abstract class PrivatePropertyNames : PropertyNames
		{
			public static readonly PropertyName CategoricalAxis = CreatePropertyName("CategoricalAxis");
		}

		[Serializable]
		[PersistenceVersion(2, 0)]
		[DoNotUseOutsideAssembly]
		internal sealed class TrellisAxisCategorical : CategoricalAxis
		{
			internal TrellisAxisCategorical(AxisConfiguration configuration)
				: base(configuration)
			{
			}

			#region ISerializable Members

			private TrellisAxisCategorical(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}

			#endregion
		}

		private TrellisAxis(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// This reads the property under the same name that GetObjectData writes, so the two
			// calls must keep using one name.
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.CategoricalAxis, out categoricalAxis);
		}

		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.CategoricalAxis, categoricalAxis);
		}

		#endregion
		#region Internal Properties

		internal TrellisAxisCategorical Categorical
		{
			get { return categoricalAxis; }
		}

		#endregion

		internal override ICategoricalAxis GetCategoricalAxis()
		{
			return categoricalAxis;
		}

		internal override IContinuousAxis GetContinuousAxis()
		{
			// A trellis axis has no continuous form, so callers get null here.
			return null;
		}

		internal override bool InitFrom(Axis axis)
		{
			return InitFrom(axis, true);
		}

		/// <summary>
		/// Returns false when the source is not a TrellisAxis, when it has no categorical axis, or
		/// when assigning the expression throws ExpressionException; otherwise it returns true.
		/// </summary>
		internal bool InitFrom(Axis axis, bool allowHeuristics)
		{
			TrellisAxis source = axis as TrellisAxis;
			if (source == null)
				return false;
			if (source.Categorical == null)
				return false;

			try
			{
				Visualization visualization = Context.GetAncestor<Visualization>();

				// The heuristic applies only when the source plot expression is valid and has a
				// column-names level that the ancestor visualization would not include for that
				// source.
				if (allowHeuristics && source.PlotExpression.IsValid && source.PlotExpression.ContainsColumnNamesLevel()
					&& !(visualization.IncludeColumnNamesExpression(source)))
				{
					PlotExpression = source.PlotExpression.RemoveAll(exp => exp.IsColumnNamesLevel);
				}
				else
				{
					// Without the heuristic, the source expression is copied unchanged.
					Expression = source.Expression;
				}
			}
			catch (ExpressionException)
			{
				// A failed copy is reported as false instead of propagating the exception.
				return false;
			}

			return true;
		}
	}
}
