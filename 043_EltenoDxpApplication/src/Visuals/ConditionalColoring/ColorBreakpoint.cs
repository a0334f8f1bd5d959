/*
 * Represents one breakpoint of a conditional coloring as an undoable document node: a condition
 * value paired with the color to use when that value matches. The condition value lives inside a
 * ConditionValueKeeper held as a read-only child property. Value and ManualDisplayName forward to
 * the keeper, and event relays republish the keeper's own property changes under this node's Value
 * and ManualDisplayName names. Each of the three constructors (direct, library XML and binary
 * serialization) creates the same two properties and then calls InitEventRelays, which reads the
 * value field and so must come last.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.LibraryXmlSerialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.ConditionalColoring
{
    /// <summary/>
    [Serializable]
    [PersistenceVersion(6, 0)]
    [ApiVersion("3.1.0")]
    public sealed class ColorBreakpoint : DocumentNode, ILibraryXmlSerializable
    {
        /// <summary>
        /// Static delegate fields, so every instance registers its relays with the same declarer
        /// objects.
        /// </summary>
        private static readonly StatelessDependencyDeclarer ValueKeeperTrigger = ValueKeeperTrigger_;
        private static readonly StatelessDependencyDeclarer ManualDisplayNameTrigger = ManualDisplayNameTrigger_;
        /// <summary>
        /// The keeper reference never changes. Its condition value and manual display name change
        /// through the keeper's own properties.
        /// </summary>
        private readonly ConditionValueKeeper value;
        private readonly UndoableProperty<Color> color;

        [DoNotUseOutsideAssembly]
        internal ColorBreakpoint(ConditionValue value, Color color)
        {
            // Read-only means this keeper instance is never replaced; only the ConditionValue
            // inside it is.
            CreateReadOnlyProperty(PrivatePropertyNames.ValueKeeper, new ConditionValueKeeper(value), out this.value);
            CreateProperty(PropertyNames.Color, out this.color, color);

            InitEventRelays();
        }

        private ColorBreakpoint(LibraryXmlDeserializationNode node)
        {
            // Reads back what ILibraryXmlSerializable.Serialize writes: the "Color" element and
            // the single child of the "Value" container.
            var color = node.DeserializeColor("Color");
            var keeper = new ConditionValueKeeper(node.DeserializeSingleChildContainer<ConditionValue>("Value"));
            CreateReadOnlyProperty(PrivatePropertyNames.ValueKeeper, keeper, out value);
            CreateProperty(PropertyNames.Color, out this.color, color);

            InitEventRelays();
        }

        private ColorBreakpoint(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The keeper is restored under the private ValueKeeper name, the same name
            // GetObjectData uses to store it.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.ValueKeeper, out value);
            DeserializeProperty(info, context, PropertyNames.Color, out color);

            InitEventRelays();
        }

        /// <summary>
        /// Gets or sets the value on which to match (e.g. 85%).
        /// </summary>
        public ConditionValue Value
        {
            [ApiVersion("3.1.0")]
            get { return value.ConditionValue; }

            [ApiVersion("3.1.0")]
            set { this.value.ConditionValue = value; }
        }

        /// <summary>
        /// Gets or sets the color to use when the value is matched.
        /// </summary>
        public Color Color
        {
            [ApiVersion("3.1.0")]
            get { return color.Value; }

            [ApiVersion("3.1.0")]
            set { color.Value = value; }
        }

        /// <summary>
        /// Gets or sets the display name that has been manually set by the user.
        /// </summary>
        public string ManualDisplayName
        {
            [ApiVersion("3.1.0")]
            get { return value.ManualDisplayName; }

            [ApiVersion("3.1.0")]
            set { this.value.ManualDisplayName = value; }
        }

        /// <summary/>
        [DoNotUseOutsideAssembly]
        internal string DisplayName
        {
            // Returns the keeper's automatic name, never the manual one.
            get { return value.AutomaticDisplayName; }
        }

        /// <summary/>
        internal ConditionValueKeeper ValueKeeper
        {
            get { return value; }
        }

        string ILibraryXmlSerializable.TypeName
        {
            // Spelled with a capital P, unlike the class name. Anything that matches on this
            // library XML type name must use the same spelling.
            get { return "ColorBreakPoint"; }
        }

        void ILibraryXmlSerializable.Serialize(LibraryXmlSerializationElement nodeToSerializeTo)
        {
            nodeToSerializeTo.Add("Color", Color);
            // Writes Value as the only child of a "Value" container, which is the shape the XML
            // constructor reads with DeserializeSingleChildContainer.
            nodeToSerializeTo.AddContainerChild("Value").AddChild(Value);
        }

        /// <summary/>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.ValueKeeper, value);
            SerializeProperty(info, context, color);
        }

        /// <summary>
        /// Casts the node, so it must be a ColorBreakpoint. The trigger fires when the keeper's
        /// ConditionValue property changes.
        /// </summary>
        private static Trigger ValueKeeperTrigger_(DocumentNode node)
        {
            return
                Trigger.CreatePropertyTrigger(((ColorBreakpoint)node).value,
                    ConditionValueKeeper.PropertyNames.ConditionValue);
        }

        private static Trigger ManualDisplayNameTrigger_(DocumentNode node)
        {
            return
                Trigger.CreatePropertyTrigger(((ColorBreakpoint)node).value,
                    ConditionValueKeeper.PropertyNames.ManualDisplayName);
        }

        /// <summary>
        /// Republishes keeper changes as this node's Value and ManualDisplayName events in the
        /// affected views. It depends on the value field, so it runs after the keeper is assigned
        /// in every constructor.
        /// </summary>
        private void InitEventRelays()
        {
            CreateEventRelay(PropertyNames.Value, ValueKeeperTrigger, EventRelayMode.PropagateEventsInAffectedViews);
            CreateEventRelay(PropertyNames.ManualDisplayName, ManualDisplayNameTrigger, EventRelayMode.PropagateEventsInAffectedViews);
        }

        /// <summary/>
        [ApiVersion("3.1.0")]
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary/>
            protected PropertyNames()
            {
            }

            /// <summary>
            /// Used to identify the Color property of a <see cref="ColorBreakpoint"/>.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName Color = CreatePropertyName("Color");

            /// <summary>
            /// Used to identify the Value property of a <see cref="ColorBreakpoint"/>.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName Value = CreatePropertyName("Value");

            /// <summary>
            /// Used to identify the ManualDisplayName property of a <see cref="ColorBreakpoint"/>.
            /// </summary>
            [ApiVersion("3.1.0")]
            public static readonly PropertyName ManualDisplayName = CreatePropertyName("ManualDisplayName");
        }

        /// <summary>
        /// Kept private so the keeper's property name does not appear among the public
        /// PropertyNames.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            public static readonly PropertyName ValueKeeper = CreatePropertyName("ValueKeeper");
        }
    }
}
