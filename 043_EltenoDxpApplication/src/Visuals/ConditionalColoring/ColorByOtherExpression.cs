/*
 * Provides an optional expression that can decide cell colors. It is an expression column with an
 * undoable Enabled flag, and starts disabled with an empty expression. Its Id depends on its place
 * in the document. When it is the ColorByOther of a Coloring inside a ColoringCollection ancestor,
 * and it is enabled with a non-empty expression, Id becomes the generated name
 * Color_{measureIndex}_{coloringId} with index 0. Otherwise Id falls back to the base Id.
 * CreateForMeasure gives per-measure views of the same expression through a wrapper that changes
 * only the Id.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
    /// <inheritdoc />
	[Serializable]
    [PersistenceVersion(49, 0)]
    [PersistenceCompatibilityTypeAdded(49, 0)]
    [ApiVersion("11.2.0")]
    public class ColorByOtherExpression : ExpressionColumn
    {
        private readonly UndoableProperty<bool> enabled;

        internal ColorByOtherExpression() : base(string.Empty)
        {
            CreateProperty(PropertyNames.Enabled, out enabled, false);
        }

        private ColorByOtherExpression(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PropertyNames.Enabled, out enabled);
        }

        /// <summary>
        /// Gets or sets a value indicating whether this object is in use for deciding cell colors.
        /// </summary>
        public bool Enabled
        {
            [ApiVersion("11.2.0")]
            get { return enabled.Value; }

            [ApiVersion("11.2.0")]
            set { enabled.Value = value; }
        }

        /// <summary>
        /// True only when Enabled is set and the expression text is neither null nor empty.
        /// </summary>
        internal bool HasExpression { get { return Enabled && !string.IsNullOrEmpty(Expression); } }

        internal override string Id
        {
            get
            {
                // Walks up the document to find the owning coloring collection. With no such
                // ancestor, the base Id is returned.
                var ancestor = Context.GetAncestor<ColoringCollection>();
                // The object casts force a reference comparison and bypass any overloaded equality
                // operator.
                if ((object)ancestor != null)
                {
                    foreach (var coloring in ancestor)
                    {
                        // Matched by reference identity against each coloring's ColorByOther, and
                        // only while an expression is in use.
                        if ((object)this == (object)coloring.ColorByOther && HasExpression)
                        {
                            // Always uses measure index 0. For a coloring whose Id is "c1", this
                            // gives "Color_0_c1".
                            return GetPlotViewColumnName(coloring, 0);
                        }
                    }
                }

                return base.Id;
            }
        }

        internal string PlotViewColumnName { get { return Id; } }

        /// <summary>
        /// For example, a coloring with Id "abc" and measureIndex 2 gives "Color_2_abc".
        /// </summary>
        internal static string GetPlotViewColumnName(Coloring coloring, int measureIndex)
        {
            return string.Format("Color_{0}_{1}", measureIndex, coloring.Id);
        }

        internal IExpressionColumn CreateForMeasure(Coloring coloring, int measureIndex)
        {
            // The wrapper shares this object's expression state, so setting Expression or
            // InternalExpression through it changes this object too.
            return new WrappedExpressionColumn(this, GetPlotViewColumnName(coloring, measureIndex));
        }

        /// <summary/>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Enabled is written after the base data, in the same order the serialization
            // constructor reads it.
            SerializeProperty(info, context, enabled);
        }

        /// <summary/>
        [ApiVersion("11.2.0")]
        public new abstract class PropertyNames : ExpressionColumn.PropertyNames
        {
            /// <summary/>
            protected PropertyNames()
            {
            }
            
            /// <summary>
            /// Used to identify the <see cref="ColorByOtherExpression.Enabled"/> property.
            /// </summary>
            [ApiVersion("11.2.0")]
            public static readonly PropertyName Enabled = CreatePropertyName("Enabled");
        }

	    /// <summary>
	    /// Forwards every member to the wrapped column except Id, which returns the name given at
	    /// construction.
	    /// </summary>
	    private class WrappedExpressionColumn : IExpressionColumn
	    {
	        private readonly string newId;
	        private readonly IExpressionColumn original;

	        public WrappedExpressionColumn(IExpressionColumn original, string newId)
	        {
	            this.original = original;
	            this.newId = newId;
	        }

	        public bool ErrorIfInvalid { get { return original.ErrorIfInvalid; } }
	        public string ErrorKey { get { return original.ErrorKey; } }

	        public string Expression
	        {
	            get { return original.Expression; }
	            set { original.Expression = value; }
            }

	        public bool GenerateNumericColumn { get { return original.GenerateNumericColumn; } }
	        public string Id { get { return newId; } }
	        public AxisExpressionParsed InternalExpression
	        {
	            get { return original.InternalExpression; }
	            set { original.InternalExpression = value; }
	        }

	        public AxisExpressionTypeChecked InternalExpressionTypeChecked { get { return original.InternalExpressionTypeChecked; } }
	        public Pair<string, string> InvalidWarningMessage { get { return original.InvalidWarningMessage; } }
	        public bool IsEmpty { get { return original.IsEmpty; } }
	        public bool IsInner { get { return original.IsInner; } }
	        public bool IsValid { get { return original.IsValid; } }
	        
	        public void EnsureInvariants()
	        {
	            original.EnsureInvariants();
	        }

	        public bool TryGetTypeCheckedInternalExpression(out AxisExpressionTypeChecked expression)
	        {
	            return original.TryGetTypeCheckedInternalExpression(out expression);
	        }
	    }
    }
}
