/*
 * Exposes a reference line on a scale axis as a document node whose public properties read and
 * write through a ReferenceLineFittingModel and its Line curve, without storing values of their
 * own. The only stored state is the cross-reference to that model. Both the normal constructor and
 * the serialization constructor set it and then call InitRuntimeProperties. That call binds each
 * public property name to a trigger on the underlying model, so changes there are reported as
 * changes of this node. Label settings are mapped onto two detail items of the line, a curve-name
 * detail and a result-variable detail, whose label and tooltip flags together encode ShowLabel and
 * LabelDisplayMode.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Application.Visuals.FittingModels;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Expressions;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// A reference line on a scale axis.
    /// </summary>
    [Serializable]
    [PersistenceVersion(3, 0)]
    [ApiVersion("2.0")]
    [Obsolete("Use FittingModels instead.")]
    public sealed partial class ReferenceLine : DocumentNode
    {
        /// <summary>
        /// The only persisted member, and every property below dereferences its Value, so it must
        /// be assigned before InitRuntimeProperties runs or any property is read.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<ReferenceLineFittingModel> implementation;

        #region Constructors

        [DoNotUseOutsideAssembly]
        internal ReferenceLine(ReferenceLineFittingModel implementation)
        {
            // Registers the property under PrivatePropertyNames.Implementation, the same name
            // DeserializeProperty later reads back, and assigns the field. This must come before
            // InitRuntimeProperties because each trigger reaches the node's Implementation.
            CreateProperty(PrivatePropertyNames.Implementation, out this.implementation, implementation);
            InitRuntimeProperties();
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Each StatelessDependencyDeclarer field below holds a static delegate that, given the
        /// node, builds a Trigger on the fitting model or on its Line. InitRuntimeProperties pairs
        /// each one with the public property whose getter reads the watched values.
        /// </summary>
        private static readonly StatelessDependencyDeclarer VisibleTrigger = VisibleTrigger_;

        private static Trigger VisibleTrigger_(DocumentNode node)
        {
            var line = (ReferenceLine) node;
            // Watches both Enabled and Line.Visible because the Visible getter returns their
            // conjunction, so a change to either one can flip the result.
            return Trigger.CreateCompositeTrigger(
                Trigger.CreatePropertyTrigger(line.Implementation, FittingModel.PropertyNames.Enabled),
                Trigger.CreatePropertyTrigger(line.Implementation.Line, ReferenceCurve.PropertyNames.Visible));
        }

        /// <summary>
        /// The Color, LineStyle, Width, IsBackground and DisplayName triggers each watch exactly
        /// the one Line property that the matching getter forwards to.
        /// </summary>
        private static readonly StatelessDependencyDeclarer ColorTrigger = ColorTrigger_;

        private static Trigger ColorTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(((ReferenceLine) node).Implementation.Line,
                ReferenceCurve.PropertyNames.Color);
        }

        private static readonly StatelessDependencyDeclarer LineStyleTrigger = LineStyleTrigger_;

        private static Trigger LineStyleTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(((ReferenceLine) node).Implementation.Line,
                ReferenceCurve.PropertyNames.LineStyle);
        }

        private static readonly StatelessDependencyDeclarer WidthTrigger = WidthTrigger_;

        private static Trigger WidthTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(((ReferenceLine) node).Implementation.Line,
                ReferenceCurve.PropertyNames.Width);
        }

        private static readonly StatelessDependencyDeclarer IsBackgroundTrigger = IsBackgroundTrigger_;

        private static Trigger IsBackgroundTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(((ReferenceLine) node).Implementation.Line,
                ReferenceCurve.PropertyNames.IsBackground);
        }

        /// <summary>
        /// The public name is AffectsAutoZoom, but the watched curve property is AffectAxisRanges,
        /// matching what the getter and setter below forward to.
        /// </summary>
        private static readonly StatelessDependencyDeclarer AffectsAutoZoomTrigger = AffectsAutoZoomTrigger_;

        private static Trigger AffectsAutoZoomTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(((ReferenceLine) node).Implementation.Line,
                ReferenceCurve.PropertyNames.AffectAxisRanges);
        }

        private static readonly StatelessDependencyDeclarer FormatterTrigger = FormatterTrigger_;

        private static Trigger FormatterTrigger_(DocumentNode node)
        {
            var line = (ReferenceLine) node;
            // The Formatter getter depends both on which details exist in the collection and on
            // the result-variable detail's formatter. The trigger therefore combines a change to
            // the Items list with a Formatter change on any ResultVariableReferenceItemDetail
            // under the Line.
            return Trigger.CreateCompositeTrigger(
                Trigger.CreateSubTreeTrigger(line.Implementation.Line.Details, typeof (ReferenceDetailItemCollection),
                    ReferenceDetailItemCollection.PropertyNames.Items),
                Trigger.CreateSubTreeTrigger(line.Implementation.Line, typeof (ResultVariableReferenceItemDetail),
                    ReferenceDetailItem.PropertyNames.Formatter)
                );
        }

        /// <summary>
        /// Expression and UseAxisTransform are stored on the fitting model itself, not on its Line,
        /// so these two triggers watch Implementation directly.
        /// </summary>
        private static readonly StatelessDependencyDeclarer ExpressionTrigger = ExpressionTrigger_;

        private static Trigger ExpressionTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(((ReferenceLine) node).Implementation,
                ReferenceLineFittingModel.PropertyNames.Expression);
        }

        private static readonly StatelessDependencyDeclarer UseAxisTransformTrigger = UseAxisTransformTrigger_;

        private static Trigger UseAxisTransformTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(((ReferenceLine) node).Implementation,
                ReferenceLineFittingModel.PropertyNames.UseAxisTransform);
        }

        private static readonly StatelessDependencyDeclarer DisplayNameTrigger = DisplayNameTrigger_;

        private static Trigger DisplayNameTrigger_(DocumentNode node)
        {
            return Trigger.CreatePropertyTrigger(((ReferenceLine) node).Implementation.Line,
                ReferenceCurve.PropertyNames.DisplayName);
        }

        /// <summary>
        /// Binds each public property name to the trigger that feeds it. ShowLabel and
        /// LabelDisplayMode share GetLabelTrigger because both are computed from the same detail
        /// flags. Called from both constructors; GetObjectData does not write these relays, so a
        /// deserialized node gets them only from this call.
        /// </summary>
        private void InitRuntimeProperties()
        {
            CreateEventRelay(PropertyNames.Visible, VisibleTrigger);
            CreateEventRelay(PropertyNames.Color, ColorTrigger);
            CreateEventRelay(PropertyNames.LineStyle, LineStyleTrigger);
            CreateEventRelay(PropertyNames.Width, WidthTrigger);
            CreateEventRelay(PropertyNames.IsBackground, IsBackgroundTrigger);
            CreateEventRelay(PropertyNames.AffectsAutoZoom, AffectsAutoZoomTrigger);
            // GetLabelTrigger is an instance method, so this method group becomes a delegate bound
            // to this node, unlike the static declarers used on the other lines.
            CreateEventRelay(PropertyNames.ShowLabel, GetLabelTrigger);
            CreateEventRelay(PropertyNames.LabelDisplayMode, GetLabelTrigger);
            CreateEventRelay(PropertyNames.Formatter, FormatterTrigger);
            CreateEventRelay(PropertyNames.Expression, ExpressionTrigger);
            CreateEventRelay(PropertyNames.UseAxisTransform, UseAxisTransformTrigger);
            CreateEventRelay(PropertyNames.DisplayName, DisplayNameTrigger);
        }

        #region Initializing

        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);
        }

        #endregion

        #endregion

        #region Public Members

        /// <summary>
        /// Gets the text to display in the reference line's label.
        /// </summary>
        [Obsolete("Use FittingModels instead.")]
        public string DisplayName
        {
            [ApiVersion("2.0")]
            get { return Implementation.Line.DisplayName; }
        }

        /// <summary>
        /// Gets or sets the color in which the reference line is drawn.
        /// </summary>
        [Obsolete("Use FittingModels instead.")]
        public System.Drawing.Color Color
        {
            [ApiVersion("2.0")]
            get { return Implementation.Line.Color; }
            [ApiVersion("2.0")]
            set
            {
                // Color.IsEmpty is true only for the uninitialized Color.Empty value, so named
                // colors, including Transparent, pass. Only the empty color is rejected before it
                // reaches the Line.
                if (value.IsEmpty)
                {
                    throw new ArgumentException("Empty colors may not be used to draw reference lines.");
                }
                Implementation.Line.Color = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the reference line is visible or not.
        /// </summary>
        [Obsolete("Use FittingModels instead.")]
        public bool Visible
        {
            // Reports visible only when the model is enabled and its Line is visible; for example,
            // Enabled true with Line.Visible false reads as false.
            [ApiVersion("2.0")]
            get { return Implementation.Enabled && Implementation.Line.Visible; }
            [ApiVersion("2.0")]
            set
            {
                // Both flags are set to the same value inside one transaction, so they change
                // together and a following read of the getter's conjunction returns what was set.
                Transactions.ExecuteTransaction(() =>
                {
                    Implementation.Enabled = value;
                    Implementation.Line.Visible = value;
                });
            }
        }

        /// <summary>
        /// Gets or sets the line style in which the reference line is drawn.
        /// </summary>
        [Obsolete("Use FittingModels instead.")]
        public LineStyle LineStyle
        {
            [ApiVersion("2.0")]
            get { return Implementation.Line.LineStyle; }
            [ApiVersion("2.0")]
            set
            {
                // The argument check against typeof(LineStyle) runs first; the Line is written
                // only if that call returns.
                Robustness.ValidateEnum("LineStyle", typeof (LineStyle), value);
                Implementation.Line.LineStyle = value;
            }
        }

        /// <summary>
        /// Gets or sets the width in which the reference line is drawn.
        /// </summary>
        [Obsolete("Use FittingModels instead.")]
        public int Width
        {
            [ApiVersion("2.0")]
            get { return Implementation.Line.Width; }
            [ApiVersion("2.0")]
            set
            {
                // Width is checked against the bounds 1 and 10 before it is forwarded; the Line is
                // written only if the check returns.
                Robustness.ValidateArgumentRange("Width", 1, 10, value);
                Implementation.Line.Width = value;
            }
        }

        /// <summary>
        /// Gets or sets whether the reference line is drawn in the background or in the foreground.
        /// </summary>
        [Obsolete("Use FittingModels instead.")]
        public bool IsBackground
        {
            [ApiVersion("2.0")]
            get { return Implementation.Line.IsBackground; }
            [ApiVersion("2.0")]
            set { Implementation.Line.IsBackground = value; }
        }

        /// <summary>
        /// Gets or sets whether the reference line affects the auto zoom behavior.
        /// </summary>
        [Obsolete("Use FittingModels instead.")]
        public bool AffectsAutoZoom
        {
            [ApiVersion("2.0")]
            get { return Implementation.Line.AffectAxisRanges; }
            [ApiVersion("2.0")]
            set { Implementation.Line.AffectAxisRanges = value; }
        }

        /// <summary>
        /// Gets or sets whether the value of the reference line is displayed in the graph.
        /// </summary>
        [Obsolete("Use FittingModels instead.")]
        public bool ShowLabel
        {
            // Scans every detail in the collection, whatever its type, not only the name and
            // result-variable details that the setter touches; an empty Details collection reads
            // as false.
            [ApiVersion("2.0")]
            get
            {
                // As long as one of the details are shown in the label,
                // this property returns true.
                foreach (var detail in Implementation.Line.Details)
                {
                    if (detail.ShowInLabel)
                    {
                        return true;
                    }
                }
                return false;
            }
            [ApiVersion("2.0")]
            set
            {
                // Returns early when the value already matches. Setting true while labels are
                // already on therefore does not overwrite the current label flags with the tooltip
                // flags.
                if (value == ShowLabel)
                {
                    return;
                }

                Transactions.ExecuteTransaction(() =>
                {
                    // Turning labels on copies each detail's ShowInTooltip into ShowInLabel, so
                    // the tooltip flags act as the remembered display mode. For example, with the
                    // name tooltip true and the value tooltip false, the label then shows the name
                    // only.
                    if (value)
                    {
                        var nameDetail = GetNameDetail();
                        if (nameDetail != null)
                        {
                            nameDetail.ShowInLabel = nameDetail.ShowInTooltip;
                        }

                        var venDetail = GetResultVariableDetail();
                        if (venDetail != null)
                        {
                            venDetail.ShowInLabel = venDetail.ShowInTooltip;
                        }
                    }
                    else
                    {
                        // Turning labels off clears ShowInLabel on both details but leaves
                        // ShowInTooltip untouched. LabelDisplayMode can then still be read from
                        // the tooltips, and a later set to true restores the same mode.
                        var nameDetail = GetNameDetail();
                        if (nameDetail != null)
                        {
                            nameDetail.ShowInLabel = false;
                        }

                        var venDetail = GetResultVariableDetail();
                        if (venDetail != null)
                        {
                            venDetail.ShowInLabel = false;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Gets or sets the value display mode for the reference line.
        /// </summary>
        [Obsolete("Use FittingModels instead.")]
        public LabelDisplayMode LabelDisplayMode
        {
            [ApiVersion("2.0")]
            get
            {
                // Either detail may be absent, in which case its flags count as false below.
                var nameDetail = GetNameDetail();
                var venDetail = GetResultVariableDetail();

                var showName = nameDetail != null && nameDetail.ShowInLabel;
                var showValue = venDetail != null && venDetail.ShowInLabel;

                if (showName || showValue)
                {
                    // Display mode only matters if labels are enabled
                    return ToLabelDisplayMode(showName, showValue);
                }

                // With no label flags set, the mode is read from the tooltip flags instead, the
                // same flags the ShowLabel setter copies from. For example, labels off, name
                // tooltip false and value tooltip true gives Value.
                showName = nameDetail != null && nameDetail.ShowInTooltip;
                showValue = venDetail != null && venDetail.ShowInTooltip;

                // If neither tooltip flag is set either, ToLabelDisplayMode falls through to
                // Value.
                return ToLabelDisplayMode(showName, showValue);
            }
            [ApiVersion("2.0")]
            set
            {
                bool showName;
                bool showValue;
                // Decodes the mode into two flags; for example, NameAndValue gives both true, and
                // Name gives showName only.
                FromLabelDisplayMode(value, out showName, out showValue);

                // ShowLabel is captured before the transaction starts, so label flags are
                // rewritten only if labels were already on. Otherwise only the tooltip flags
                // change, and they take effect the next time ShowLabel is set to true.
                var showLabel = ShowLabel;

                Transactions.ExecuteTransaction(() =>
                {
                    var nameDetail = GetNameDetail();
                    if (nameDetail != null)
                    {
                        nameDetail.ShowInTooltip = showName;
                        if (showLabel)
                        {
                            nameDetail.ShowInLabel = showName;
                        }
                    }

                    var valueDetail = GetResultVariableDetail();
                    if (valueDetail != null)
                    {
                        valueDetail.ShowInTooltip = showValue;
                        if (showLabel)
                        {
                            valueDetail.ShowInLabel = showValue;
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Gets or sets the data formatter for the reference line.
        /// </summary>
        [Obsolete("Use FittingModels instead.")]
        public IDataFormatter Formatter
        {
            [ApiVersion("2.0")]
            get
            {
                // Only the result-variable detail carries the formatter used here, so without that
                // detail the getter returns null.
                var detail = GetResultVariableDetail();
                return detail != null ? detail.Formatter : null;
            }
            [ApiVersion("2.0")]
            set
            {
                // A null value is ignored and leaves the current formatter in place rather than
                // clearing it.
                if (value == null)
                {
                    return;
                }
                // Only DataFormatterBase subclasses are accepted; any other IDataFormatter
                // implementation throws ArgumentException.
                if (!(value is DataFormatterBase))
                {
                    throw new ArgumentException("The formatter must be derived from DataFormatterBase.");
                }
                // With no result-variable detail, an accepted formatter is dropped without error.
                var detail = GetResultVariableDetail();
                if (detail != null)
                {
                    detail.Formatter = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the expression of the reference line.
        /// </summary>
        [Obsolete("Use FittingModels instead.")]
        public string Expression
        {
            [ApiVersion("2.0")]
            get
            {
                // An alias is kept separately as Line.CustomDisplayName. When one is set and the
                // stored expression parses as valid, the alias is re-attached and the expression
                // pretty-printed, so the caller gets back one string that includes the alias.
                if (Implementation.Line.CustomDisplayName.Length > 0)
                {
                    ColumnExpressionParsed expr = Implementation.InternalExpression;
                    if (expr.IsValid)
                    {
                        return expr.WithAlias(Implementation.Line.CustomDisplayName).PrettyPrint(null);
                    }
                }
                // Without a custom name, or when the stored expression is not valid, the stored
                // expression string is returned unchanged.
                return Implementation.Expression;
            }
            [ApiVersion("2.0")]
            set
            {
                // The string is validated, parsed and, when non-empty, passed to
                // ReferenceLineFittingModel.ValidateExpression before the transaction. The model
                // is therefore written only after all these calls return.
                Robustness.ValidateArgumentNotNullOrEmptyString("value", value);

                var expression = ColumnExpressionParsed.Create(value);

                var emptyExpression = string.IsNullOrEmpty(value);
                if (!emptyExpression)
                {
                    ReferenceLineFittingModel.ValidateExpression(expression);
                }

                Transactions.ExecuteTransaction(() =>
                                                    {
                                                        // When the parsed expression has an alias, the alias
                                                        // is split off: the model stores the expression part
                                                        // and the line stores the derived display name,
                                                        // which the getter later recombines. Without an
                                                        // alias the raw string is stored and any earlier
                                                        // custom name is cleared.
                                                        if (!emptyExpression &&
                                                            !string.IsNullOrEmpty(expression.Alias))
                                                        {
                                                            Implementation.Expression = expression.Expression;
                                                            Implementation.Line.CustomDisplayName =
                                                                expression.GetDisplayName(null, false);
                                                        }
                                                        else
                                                        {
                                                            Implementation.Expression = value;
                                                            Implementation.Line.CustomDisplayName = string.Empty;
                                                        }
                                                    });
            }
        }

        /// <summary>
        /// Gets a reference to the axes that this reference line belongs to.
        /// </summary>
        [Obsolete("Use FittingModels instead.")]
        public ScaleAxis AxisReference
        {
            // Resolved by the fitting model on each read; this node keeps no axis reference of its
            // own.
            [ApiVersion("2.0")]
            get { return Implementation.GetAxis(); }
        }

        /// <summary>
        /// Gets or sets whether the reference line uses the axis transform.
        /// </summary>
        [Obsolete("Use FittingModels instead.")]
        public bool UseAxisTransform
        {
            [ApiVersion("2.0")]
            get { return Implementation.UseAxisTransform; }
            [ApiVersion("2.0")]
            set { Implementation.UseAxisTransform = value; }
        }

        #endregion

        #region Data Members

        /// <summary>
        /// Provides access to the statically typed property names for the <see cref="ReferenceLine"/> node.
        /// </summary>
        /// <remarks>
        /// This class is normally not used directly, but rather through its inherited members.
        /// </remarks>
        [Obsolete("Use FittingModels instead.")]
        [ApiVersion("2.0")]
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Don't use.
            /// </summary>
            protected PropertyNames() {}

            /// <summary>The fully resolved property name for the <see cref="Color"/> property.</summary>
            [Obsolete("Use FittingModels instead.")]
            [ApiVersion("2.0")]
            public static readonly PropertyName Color = CreatePropertyName("Color");

            /// <summary>The fully resolved property name for the <see cref="Visible"/> property.</summary>
            [Obsolete("Use FittingModels instead.")]
            [ApiVersion("2.0")]
            public static readonly PropertyName Visible = CreatePropertyName("Visible");

            /// <summary>The fully resolved property name for the <see cref="LineStyle"/> property.</summary>
            [Obsolete("Use FittingModels instead.")]
            [ApiVersion("2.0")]
            public static readonly PropertyName LineStyle = CreatePropertyName("LineStyle");

            /// <summary>The fully resolved property name for the <see cref="Width"/> property.</summary>
            [Obsolete("Use FittingModels instead.")]
            [ApiVersion("2.0")]
            public static readonly PropertyName Width = CreatePropertyName("Width");

            /// <summary>The fully resolved property name for the <see cref="IsBackground"/> property.</summary>
            [Obsolete("Use FittingModels instead.")]
            [ApiVersion("2.0")]
            public static readonly PropertyName IsBackground = CreatePropertyName("IsBackground");

            /// <summary>The fully resolved property name for the <see cref="AffectsAutoZoom"/> property.</summary>
            [Obsolete("Use FittingModels instead.")]
            [ApiVersion("2.0")]
            public static readonly PropertyName AffectsAutoZoom = CreatePropertyName("AffectsAutoZoom");

            /// <summary>The fully resolved property name for the <see cref="ShowLabel"/> property.</summary>
            [Obsolete("Use FittingModels instead.")]
            [ApiVersion("2.0")]
            public static readonly PropertyName ShowLabel = CreatePropertyName("ShowLabel");

            /// <summary>The fully resolved property name for the <see cref="Expression"/> property.</summary>
            [Obsolete("Use FittingModels instead.")]
            [ApiVersion("2.0")]
            public static readonly PropertyName Expression = CreatePropertyName("Expression");

            /// <summary>The fully resolved property name for the <see cref="UseAxisTransform"/> property.</summary>
            [Obsolete("Use FittingModels instead.")]
            [ApiVersion("2.0")]
            public static readonly PropertyName UseAxisTransform = CreatePropertyName("UseAxisTransform");

            /// <summary>The fully resolved property name for the <see cref="DisplayName"/> property.</summary>
            [Obsolete("Use FittingModels instead.")]
            [ApiVersion("2.0")]
            public static readonly PropertyName DisplayName = CreatePropertyName("DisplayName");

            /// <summary>The fully resolved property name for the <see cref="LabelDisplayMode"/> property.</summary>
            [Obsolete("Use FittingModels instead.")]
            [ApiVersion("2.0")]
            public static readonly PropertyName LabelDisplayMode = CreatePropertyName("LabelDisplayMode");

            /// <summary>The fully resolved property name for the <see cref="Formatter"/> property.</summary>
            [Obsolete("Use FittingModels instead.")]
            [ApiVersion("2.0")]
            public static readonly PropertyName Formatter = CreatePropertyName("Formatter");
        }

        /// <summary>
        /// Holds the name of the one persisted property apart from the public PropertyNames set.
        /// Being abstract with a protected constructor, it only serves as a holder for the static
        /// name.
        /// </summary>
        private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames() {}

            /// <summary>
            /// Used as the key both when the property is created in the constructor and when it is
            /// deserialized, so the two uses must stay in agreement.
            /// </summary>
            public static readonly PropertyName Implementation = CreatePropertyName("Implementation");
        }

        [DoNotUseOutsideAssembly]
        internal ReferenceLineFittingModel Implementation
        {
            // Returns the model currently held by the cross-reference property; the accessors
            // above go through this on every read instead of caching it.
            get { return implementation.Value; }
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Serialization constructor: restores the implementation reference first, then rebuilds
        /// the same event relays that the normal constructor creates.
        /// </summary>
        ReferenceLine(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            DeserializeProperty(info, context, PrivatePropertyNames.Implementation, out implementation);
            InitRuntimeProperties();
        }

        #region GetObjectData

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Writes only the implementation reference after the base data; the relays are
            // recreated on load by the serialization constructor.
            SerializeProperty(info, context, implementation);
        }

        #endregion

        #endregion
    }

    #region PATH CODE

    partial class ReferenceLine
    {
        /// <summary>
        /// Fires on ShowInLabel or ShowInTooltip changes of a result-variable detail and on any
        /// change to the Details Items list, which are inputs of both ShowLabel and
        /// LabelDisplayMode.
        /// </summary>
        private Trigger GetLabelTrigger(DocumentNode node)
        {
            var line = (ReferenceLine) node;
            return Trigger.CreateCompositeTrigger(
                    Trigger.CreateSubTreeTrigger(line.Implementation.Line, typeof (ResultVariableReferenceItemDetail),
                        ReferenceDetailItem.PropertyNames.ShowInLabel,
                        ReferenceDetailItem.PropertyNames.ShowInTooltip),
                    Trigger.CreatePropertyTrigger(line.Implementation.Line.Details,
                        ReferenceDetailItemCollection.PropertyNames.Items)
                );
        }

        private CurveNameReferenceItemDetail GetNameDetail()
        {
            // Looks up the curve-name detail by type; every caller treats a null result as the
            // detail being absent.
            return Implementation.Line.Details.GetDetail<CurveNameReferenceItemDetail>();
        }

        private ResultVariableReferenceItemDetail GetResultVariableDetail()
        {
            // Same lookup for the result-variable detail, which also holds the formatter read and
            // written by the Formatter property.
            return Implementation.Line.Details.GetDetail<ResultVariableReferenceItemDetail>();
        }

        /// <summary>
        /// Maps the two flags to a mode. Both false also returns Value, so a line that shows
        /// nothing in label or tooltip reads as Value.
        /// </summary>
        private static LabelDisplayMode ToLabelDisplayMode(bool showName, bool showValue)
        {
            if (showName && showValue)
                return LabelDisplayMode.NameAndValue;
            if (showName)
                return LabelDisplayMode.Name;
            return LabelDisplayMode.Value;
        }

        /// <summary>
        /// Inverse of ToLabelDisplayMode for the three modes it returns; for example, Value gives
        /// showName false and showValue true. Any other mode value yields both flags false.
        /// </summary>
        private static void FromLabelDisplayMode(LabelDisplayMode mode, out bool showName, out bool showValue)
        {
            showName = mode == LabelDisplayMode.Name || mode == LabelDisplayMode.NameAndValue;
            showValue = mode == LabelDisplayMode.Value || mode == LabelDisplayMode.NameAndValue;
        }
    }

    #endregion
}
