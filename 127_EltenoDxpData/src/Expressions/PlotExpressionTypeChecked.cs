using System;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Expressions {
	/// <summary>
	/// A split expression that has been typechecked.
	/// </summary>
	internal sealed class PlotExpressionTypeChecked : TypecheckedExpression<TypeCheckedPlotExpression> {
		/// <summary>
		/// Holds the axis list and syntax tree for one plot shape; the list is built once in the
		/// subclass constructor, so it never changes after creation.
		/// </summary>
		abstract class Impl {
			readonly ImmutableList<AxisExpressionTypeChecked> axisExpressions;
			readonly TypeCheckedPlotExpression syntaxTree;

			protected Impl(ImmutableList<AxisExpressionTypeChecked> axisExpressions, TypeCheckedPlotExpression syntaxTree) {
				this.axisExpressions = axisExpressions;
				this.syntaxTree = syntaxTree;
			}

			public ImmutableList<AxisExpressionTypeChecked> AxisExpressions {
				get { return axisExpressions; }
			}

			public TypeCheckedPlotExpression SyntaxTree {
				get { return syntaxTree; }
			}
		}

		private readonly Impl impl;

		[DoNotUseOutsideAssembly]
		internal PlotExpressionTypeChecked(TypeCheckedPlotExpression plotExpression, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables)
			: base(plotExpression, originalExpressionGenerator, usedPreprocessorVariables) {
			// Anything that is not categorical is cast as continuous, so a third kind of plot
			// expression would throw InvalidCastException here.
			var categorical = plotExpression as TypecheckedCategoricalPlotExpression;
			if (categorical != null) {
				impl = new CategoricalImpl(categorical);
			}
			else {
				impl = new ContinuousImpl((TypecheckedContinuousPlotExpression)plotExpression);
			}
		}

		sealed class ContinuousImpl : Impl {
			public ContinuousImpl(TypecheckedContinuousPlotExpression syntaxTree) : base(Create(syntaxTree), syntaxTree) {
			}

			private static ImmutableList<AxisExpressionTypeChecked> Create(TypecheckedContinuousPlotExpression syntaxTree) {
				var builder = new ImmutableListBuilder<AxisExpressionTypeChecked>(Array.Empty<AxisExpressionTypeChecked>());
				// One axis expression per post-aggregating expression, in the order the syntax
				// tree lists them.
				foreach (TypecheckedPostAggregatingExpression expression in syntaxTree.Expressions) {
					builder.Add(AxisExpressionTypeChecked.CreateContinuous(expression));
				}
				return builder.Build();
			}
		}

		sealed class CategoricalImpl : Impl {
			public CategoricalImpl(TypecheckedCategoricalPlotExpression syntaxTree) : base(Create(syntaxTree), syntaxTree) {
			}

			private static ImmutableList<AxisExpressionTypeChecked> Create(TypecheckedCategoricalPlotExpression syntaxTree) {
				var builder = new ImmutableListBuilder<AxisExpressionTypeChecked>(Array.Empty<AxisExpressionTypeChecked>());
				// For categorical plots each column in the hierarchy statement becomes its own
				// axis, so a hierarchy of three columns gives three axes and IsMultiple is true.
				foreach (TypecheckedColumnExpression expression in syntaxTree.HierarchyStatement) {
					builder.Add(AxisExpressionTypeChecked.CreateCategorical(expression));
				}
				return builder.Build();
			}
		}

		/// <summary>
		/// Returns true if the expression is empty, i.e. there are no axis expression.
		/// </summary>
		public bool IsEmpty {
			get { return AxisExpressions.Count == 0; }
		}

		/// <summary>
		/// Returns an IImmutableSet containing the names of all tables that this expression depends on.
		/// </summary>
		public IImmutableSet<string> TableNames {
			get {
				// The set is recomputed by walking the whole tree on every read, so callers that
				// use it repeatedly should keep the result.
				var visitor = new AllTablesFinder();
				impl.SyntaxTree.Accept(visitor);
				return visitor.Tables;
			}
		}

		/// <summary>
		/// Returns true if this is a "multiple" expression.
		/// An expression is considered to be multiple if it has more than one axis expression, e.g. [A] - [B]
		/// </summary>
		public bool IsMultiple {
			// Continuous and categorical plots are treated alike here; a categorical hierarchy
			// with two columns also counts as multiple.
			get { return AxisExpressions.Count > 1; }
		}

		/// <summary>
		/// Returns the individual axis typecheck expressions.
		/// </summary>
		public ImmutableList<AxisExpressionTypeChecked> AxisExpressions {
			get { return impl.AxisExpressions; }
		}
	}
}
