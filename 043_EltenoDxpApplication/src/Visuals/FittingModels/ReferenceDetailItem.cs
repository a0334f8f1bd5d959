using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.FittingModels
{

    /// <summary>
    /// <para>Represents an item in the tooltip or label detail list for a reference item, for example a reference point or a reference line.</para>
    /// </summary>
    [ApiVersion("2.1.0"), Serializable, PersistenceVersion(3, 0)]
    public abstract class ReferenceDetailItem : DocumentNode
    {
        private readonly UndoableProperty<bool> showInTooltip;
        private readonly UndoableProperty<bool> showInLabel;
        private readonly UndoableProperty<IDataFormatter> formatter;

        /// <summary>
        /// Set once at construction or deserialization and read-only afterwards, so a detail keeps
        /// its name for its whole life.
        /// </summary>
        private readonly string name;

        /// <summary>
        /// Gets the display name of the ReferenceDetailItem
        /// </summary>
        [ApiVersion("2.1.0")]
        public abstract string DisplayName { [ApiVersion("2.1.0")] get; }

        /// <summary>
        /// Each concrete detail renders its own text for a category from the computed result
        /// values.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal abstract string GetTooltipText(int category, ResultValueCollection resultValues);

        [DoNotUseOutsideAssembly]
        internal ReferenceDetailItem(string name)
        {
            // Details start shown in tooltips but hidden from labels, with no custom formatter.
            CreateProperty(PropertyNames.ShowInTooltip, out this.showInTooltip, true);
            CreateProperty(PropertyNames.ShowInLabel, out this.showInLabel, false);
            CreateProperty(PropertyNames.Formatter, out this.formatter, null as IDataFormatter);
            // Name is stored as a read-only property so it is persisted without being undoable.
            CreateReadOnlyProperty(PrivatePropertyNames.Name, name, out this.name);
        }

        /// <summary>
        /// Gets or sets whether or not rendering a tooltip should include the information in the ReferenceDetailItem
        /// </summary>
        [ApiVersion("2.1.0")]
        public bool ShowInTooltip
        {
            [ApiVersion("2.1.0")]
            get { return showInTooltip.Value; }
            [ApiVersion("2.1.0")]
            set { showInTooltip.Value = value; }
        }

        /// <summary>
        /// Gets or sets whether or not rendering a label should include the information in the ReferenceDetailItem
        /// </summary>
        [ApiVersion("2.1.0")]
        public bool ShowInLabel
        {
            [ApiVersion("2.1.0")]
            get { return showInLabel.Value; }
            [ApiVersion("2.1.0")]
            set { showInLabel.Value = value; }
        }

        /// <summary>
        /// Gets the name of the ReferenceDetailItem
        /// </summary>
        [ApiVersion("2.1.0")]
        public string Name
        {
            [ApiVersion("2.1.0")]
            get { return name; }
        }

        /// <summary>
        /// <para>Gets or sets the formatter to use when outputting text for this detail, or <c>null</c> for the default format.</para>
        /// </summary>
        /// <remarks><para>If no formatter is specified, using the default formatter is implied.</para>
        /// <para>Note that not all reference item details provide an invariant value, which can be formatted. This means that setting the formatter can have no effect in some cases, for example on <see cref="ReferenceCurveFittingModel" />.</para></remarks>
        /// <seealso cref="SupportsFormatter"/>
        /// <seealso cref="GetCurrentFormatter"/>
        [ApiVersion("2.1.0")]
        public IDataFormatter Formatter
        {
            [ApiVersion("2.1.0")]
            get
            {
                return this.formatter.Value;
            }
            [ApiVersion("2.1.0")]
            set
            {
                // Checked first, so a detail without formatter support rejects even a null
                // assignment.
                if (!this.SupportsFormatter)
                    throw new System.InvalidOperationException("This detail does not support setting the formatter.");

                // Null clears the custom formatter and restores the default, skipping validation.
                if (value == null)
                {
                    this.formatter.Value = null;
                    return;
                }

                // Subclasses may throw here to reject a formatter before it is stored.
                this.ValidateFormatterCore(value);

                // A read-only copy is stored so later changes to the caller's formatter cannot
                // alter this detail. The cast assumes every non-null formatter derives from
                // DataFormatterBase.
                this.formatter.Value = ((DataFormatterBase)value).AsReadOnly();
            }
        }

        /// <summary>
        /// <para>Gets whether the detail supports customizing the formatter.</para>
        /// </summary>
        /// <remarks>This will return <c>false</c> when the reference detail does not provide an invariant value to format, such as on <see cref="ReferenceCurveFittingModel" /> details.</remarks>
        [ApiVersion("2.1.0")]
        public bool SupportsFormatter
        {
            [ApiVersion("2.1.0")]
            get { return this.GetSupportsFormatterCore(); }
        }


        /// <summary>
        /// Off by default; subclasses that expose a formattable value turn it on.
        /// </summary>
        [Protected]
        internal virtual bool GetSupportsFormatterCore()
        {
            return false;
        }

        [Protected]
        internal virtual void ValidateFormatterCore(IDataFormatter formatter)
        {
        }

        /// <summary>
        /// Defaults to the custom formatter, which may be null; subclasses can supply a
        /// context-dependent default instead.
        /// </summary>
        [Protected]
        internal virtual IDataFormatter GetCurrentFormatterCore()
        {
            return this.Formatter;
        }



        /// <summary>
        /// Labels show the same text as tooltips unless a subclass overrides this.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal virtual string GetLabelText(int category, ResultValueCollection resultValues)
        {
            return GetTooltipText(category, resultValues);
        }

        /// <summary>
        /// <para>Gets the customized formatter or, if no custom formatter has been specified, the default formatter that is associated with this detail item.</para>
        /// </summary>
        /// <remarks><para>The default formatter is the one used by an internal implementation, but can be different depending on the context. For instance, if a reference line is placed at the middle of an axis,
        /// and that axis belongs to a visualization that has a <see cref="GuideLine">guide line</see>, and the guide line is set to the same value as the reference line,
        /// the default formatter used by the reference line is the formatter provided by the visualization (typically the formatter used by the axis).</para></remarks>
        /// <seealso cref="Formatter"/>
        /// <seealso cref="SupportsFormatter"/>
        ///
        /// <returns>The formatter to use when rendering the detail.</returns>
        internal IDataFormatter GetCurrentFormatter()
        {
            return this.GetCurrentFormatterCore();
        }

        internal ReferenceDetailItem(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Must restore the same properties written in GetObjectData, including the read-only
            // name.
            DeserializeProperty(info, context, PropertyNames.ShowInTooltip, out this.showInTooltip);
            DeserializeProperty(info, context, PropertyNames.ShowInLabel, out this.showInLabel);
            DeserializeProperty(info, context, PropertyNames.Formatter, out this.formatter);
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Name, out this.name);
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, showInTooltip);
            SerializeProperty(info, context, showInLabel);
            SerializeProperty(info, context, formatter);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Name, name);
        }

        /// <summary>
        /// Provides names for public properties of ReferenceDetailItem
        /// </summary>
        [ApiVersion("2.1.0")]
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Name for the ShowInTooltip property
            /// </summary>
            [ApiVersion("2.1.0")]
            public static readonly PropertyName ShowInTooltip = CreatePropertyName("ShowInTooltip");

            /// <summary>
            /// Name for the ShowInLabel property
            /// </summary>
            [ApiVersion("2.1.0")]
            public static readonly PropertyName ShowInLabel = CreatePropertyName("ShowInLabel");

            /// <summary>
            /// <para>Name for the Formatter property.</para>
            /// </summary>
            [ApiVersion("2.1.0")]
            public static readonly PropertyName Formatter = CreatePropertyName("Formatter");

            protected PropertyNames() { }
        }

        /// <summary>
        /// Kept private so the persisted Name key stays out of the public property name list.
        /// </summary>
        private abstract new class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName Name = CreatePropertyName("Name");

            protected PrivatePropertyNames() { }
        }
    }

}
