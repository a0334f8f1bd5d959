using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Customizations and settings that concern the bars in a combination chart.
    /// </summary>
    [Serializable]
    [PersistenceVersion(21, 0)]
    [ApiVersion("3.1.0")]
    [PersistenceCompatibilityFieldAdded(21, 0, "ReverseSegmentOrder", typeof(bool))]
    public sealed class CombinationChartBarProperties : DocumentNode
    {
        /// <summary>
        /// Each setting is an undoable property, so a change made through the public setters can be
        /// undone and is stored under its property name when the document is saved.
        /// </summary>
        private readonly UndoableProperty<StackMode> stackMode;
        private readonly UndoableProperty<float> width;
        private readonly UndoableProperty<bool> labelCompleteBar;
        private readonly UndoableProperty<LabelOrientation> labelOrientation;
        private readonly UndoableProperty<bool> reverseSegmentOrder;

        [DoNotUseOutsideAssembly]
        [ReflectionHelper.Required]
        internal CombinationChartBarProperties()
        {
            // The defaults set here are also the values that a new bar settings node starts with;
            // width 80 means bars fill 80 percent of the available slot.
            this.CreateProperty(PropertyNames.StackMode, out this.stackMode, StackMode.None);
            this.CreateProperty(PropertyNames.Width, out this.width, 80);
            this.CreateProperty(PropertyNames.LabelCompleteBar, out this.labelCompleteBar, true);
            this.CreateProperty(PropertyNames.LabelOrientation, out this.labelOrientation, Visuals.LabelOrientation.Horizontal);
            // New charts show segments in reversed order by default, and files saved before
            // version 21 get the same default on load.
            this.CreateProperty(PropertyNames.ReverseSegmentOrder, out this.reverseSegmentOrder, true);
        }

        /// <summary>
        /// Deserialization must read the same property names that GetObjectData writes, or saved
        /// documents will not load back their settings.
        /// </summary>
        private CombinationChartBarProperties(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            this.DeserializeProperty(info, context, PropertyNames.StackMode, out this.stackMode);
            this.DeserializeProperty(info, context, PropertyNames.Width, out this.width);
            this.DeserializeProperty(info, context, PropertyNames.LabelCompleteBar, out this.labelCompleteBar);
            this.DeserializeProperty(info, context, PropertyNames.LabelOrientation, out this.labelOrientation);
            // Files written before persistence version 21 hold no ReverseSegmentOrder entry, so
            // the property is created with the default instead of read.
            if (base.GetPersistedVersion(info, context, typeof(CombinationChartBarProperties)).IsLessThan(21, 0))
            {
                this.CreateProperty(PropertyNames.ReverseSegmentOrder, out this.reverseSegmentOrder, true);
            }
            else
            {
                this.DeserializeProperty(info, context, PropertyNames.ReverseSegmentOrder, out this.reverseSegmentOrder);
            }
        }

        /// <summary>
        /// Sets/gets StackMode. Accepted values are <see cref="Application.Visuals.StackMode.None"/> and <see cref="Application.Visuals.StackMode.Stack"/>.
        /// </summary>
        /// <exception cref="ArgumentException">If the value is not <see cref="Application.Visuals.StackMode.Stack"/> or <see cref="Application.Visuals.StackMode.None"/>.</exception>
        [ApiVersion("3.1.0")]
        public StackMode StackMode
        {
            get
            {
                return this.stackMode.Value;
            }
            set
            {
                Robustness.ValidateEnum("StackMode", typeof(StackMode), value);
                // ValidateEnum only rejects values outside the enum; the check below also narrows
                // it to the two stacking modes that bars support.
                if (value != StackMode.None && value != StackMode.Stack)
                {
                    throw new ArgumentException("Unsupported StackMode. Only StackMode.None and StackMode.Stack are supported.");
                }
                // Setting the same value again returns early, so no transaction or axis reset is
                // recorded.
                if (this.stackMode.Value == value) return;
                // The value change and the Y axis range reset share one transaction, so a single
                // undo restores both together.
                this.Transactions.ExecuteTransaction(() =>
                {
                    this.stackMode.Value = value;
                    // Stacking changes the sum each bar reaches, so the Y axis ranges are reset to
                    // fit the new extent; this needs the node to sit under a CombinationChart.
                    Context.GetAncestor<CombinationChart>().YAxis.ResetRanges();
                });
            }
        }

        /// <summary>
        /// Sets/gets the width percentage of the bars. Valid: 0-100.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">If the value is not between 0-100.</exception>
        [ApiVersion("3.1.0")]
        public float Width
        {
            get
            {
                return this.width.Value;
            }
            set
            {
                // Both ends are accepted: 0 and 100 pass, while 100.5 throws.
                Robustness.ValidateArgumentRange("Width", 0, 100, value);
                this.width.Value = value;
            }
        }

        /// <summary>
        /// Sets/gets LabelCompleteBar property. If all the bars should be labeled; both the complete (stacked) bar and each individual stacked part. 
        /// Each stacked part will be positioned relative to the total bar.
        /// </summary>
        [ApiVersion("3.1.0")]
        public bool LabelCompleteBar
        {
            get
            {
                return this.labelCompleteBar.Value;
            }
            set
            {
                this.labelCompleteBar.Value = value;
            }
        }

        /// <summary>
        /// Sets/gets bar label text orientation.
        /// </summary>
        [ApiVersion("3.1.0")]
        public LabelOrientation LabelOrientation
        {
            get
            {
                return this.labelOrientation.Value;
            }
            set
            {
                Robustness.ValidateEnum("LabelOrientation", typeof(LabelOrientation), value);
                this.labelOrientation.Value = value;
            }
        }

        ///<summary>
        /// Sets/Gets flag to reverse the order of the bars. Default is reversed order (<see langword="true"></see>).
        /// </summary>
        [ApiVersion("7.5.0")]
        public bool ReverseSegmentOrder
        {
            get { return this.reverseSegmentOrder.Value; }
            set { this.reverseSegmentOrder.Value = value; }
        }

        /// <summary>
        /// Gets object data.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            this.SerializeProperty(info, context, this.stackMode);
            this.SerializeProperty(info, context, this.width);
            this.SerializeProperty(info, context, this.labelCompleteBar);
            this.SerializeProperty(info, context, this.labelOrientation);
            // ReverseSegmentOrder is always written, so files saved from this version are read
            // through the version 21 branch.
            this.SerializeProperty(info, context, this.reverseSegmentOrder);
        }

        /// <summary>
        /// Names of the properties. Reference available properties via this type.
        /// </summary>
        [ApiVersion("3.1.0")]
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// The name of the StackMode property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName StackMode = CreatePropertyName("StackMode");

            /// <summary>
            /// The name of the Width property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName Width = CreatePropertyName("Width");

            /// <summary>
            /// The name of the LabelCompleteBar property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName LabelCompleteBar = CreatePropertyName("LabelCompleteBar");

            /// <summary>
            /// The name of the LabelOrientation property.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName LabelOrientation = CreatePropertyName("LabelOrientation");

            /// <summary>
            /// This name is internal, unlike the others, so outside code cannot refer to
            /// ReverseSegmentOrder by its property name.
            /// </summary>
            internal static readonly PropertyName ReverseSegmentOrder = CreatePropertyName("ReverseSegmentOrder");
        }
    }
}
