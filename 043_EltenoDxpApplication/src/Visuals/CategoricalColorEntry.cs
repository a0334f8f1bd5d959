using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// Represents the clone behaviors for CategoricalColorEntry.
    /// </summary>
    /// <remarks><para>A Visualizaton is capable of providing several different colorings for
    /// a visual element.  The Categorical Color Entry defines a Color mapping given a Category Key.
    /// The <see cref="CategoricalColorEntryCollection"/> uses this type to define the complete color mapping.</para>
    /// <para>Although this node contains it's defined color, it is not important to use or even be aware of.  The
    /// <see cref="Color"/> property that is relayed from this type has special functionality that the
    /// property himself does not provide.</para>
    /// </remarks>
    /// <since>2.0</since>   
    [Serializable]
    [ApiVersion("2.0")]
    //Persistence version log:
    [PersistenceVersion(4, 0)] //10.8.1
    //4.0 10.8.5: Added indexer to CategoricalColorEntryCollection. This causes the source member to not be null anymore and
    //thus this colorMap of CategoricalColorScheme.ColorMap under certain circumstances now gets serialized.
    //3.0 07.10.2009: Schema change.
    //2.0 21.10.2008: Schema change
    [System.Obsolete("This class is obsolete. Use ColorMap instead.")]
    public sealed class CategoricalColorEntry : DocumentNode
    {
        private readonly UndoableProperty<CategoryKey> categoryKey;
        private readonly UndoableProperty<Color> categoricalColor;

        [NonSerialized]
        private readonly CategoricalColorEntryCollection colorCollection;

        [DoNotUseOutsideAssembly]
        internal CategoricalColorEntry(CategoricalColorEntryCollection colorCollection, CategoryKey categoryKey, Color color)
        {
            CreateProperty(PrivatePropertyNames.CategoryKey, out this.categoryKey, categoryKey);
            CreateProperty(PrivatePropertyNames.InternalColor, out categoricalColor, color);

            this.colorCollection = colorCollection;

            InitEventRelays();
        }

        #region ISerializable Members

        #region Constructor

        [EditorBrowsable(EditorBrowsableState.Never)]
        private CategoricalColorEntry(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            DeserializeProperty(info, context, PrivatePropertyNames.CategoryKey, out categoryKey);
            DeserializeProperty(info, context, PrivatePropertyNames.InternalColor, out categoricalColor);

            InitEventRelays();
        }

        #endregion

        [EditorBrowsable(EditorBrowsableState.Never)]
        [SecurityPermission(SecurityAction.LinkDemand, SerializationFormatter = true)]
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            SerializeProperty(info, context, categoryKey);
            SerializeProperty(info, context, categoricalColor);
        }
        #endregion

        #region EventRelays

        private void InitEventRelays()
        {
            // Changes to the scheme's ColorMap are relayed as changes to the Color property, so
            // observers of the entry see color edits made through the new map.
            CreateEventRelay(PropertyNames.Color, ColorMapTrigger, EventRelayMode.PropagateEventsInAffectedViews);
        }

        private static readonly StatelessDependencyDeclarer ColorMapTrigger = new StatelessDependencyDeclarer(ColorMap_);
        private static Trigger ColorMap_(DocumentNode node)
        {
            // If the entry has no CategoricalColorScheme ancestor, the trigger is built against a
            // null node.
            return Trigger.CreatePropertyTrigger(((CategoricalColorEntry)node).GetAncestor<CategoricalColorScheme>(), new PropertyName[] { CategoricalColorScheme.PropertyNames.ColorMap });
        }

        #endregion // EventRelays

        /// <summary>
        /// Gets the key value that determines which category this entry defines.
        /// </summary>
        /// <since>2.0</since>
        [ApiVersion("2.0")]
        public CategoryKey Key
        {
            get { return categoryKey.Value; }
        }

        /// <summary>
        /// Gets or sets the mapped color of the current category.
        /// </summary>
        /// <since>2.0</since>
        [ApiVersion("2.0")]
        public Color Color
        {
            get
            {
                if (colorCollection == null)
                {
                    return categoricalColor.Value;
                }
                else
                {
                    // This reads from the live map on every access, so the value reflects the
                    // latest ColorMap even though the entry object was created earlier.
                    return colorCollection.GetColor(Key);
                }
            }
            [ApiVersion("2.0")]
            set
            {
                // Color is a struct, so this check never fails. Color.Empty is accepted.
                Robustness.ValidateArgumentNotNull("Value", value);

                if (colorCollection == null)
                {
                    categoricalColor.Value = value;
                }
                else
                {
                    // The write goes to the map through a temporary standalone entry, which has no
                    // collection, so its Color getter returns the value stored locally.
                    colorCollection.SetItem(new CategoricalColorEntry(null, Key, value));
                }
            }
        }

        internal Color InternalColor
        {
            // This returns the value stored on the entry itself. For entries bound to a
            // collection, that is the color at the time they were created and may be stale.
            get { return categoricalColor.Value; }
        }

        /// <summary>
        /// Gets the formatted value of the category.
        /// </summary>
        /// <since>2.0</since>
        [ApiVersion("2.0")]
        public string FormattedValue
        {
            get
            {
                if (colorCollection == null)
                {
                    return string.Empty;
                }
                CategoricalColorScheme scheme = colorCollection.GetAncestor<CategoricalColorScheme>();
                // An entry whose collection is not inside a scheme has no formatting context, so
                // it returns an empty string.
                if (scheme == null)
                {
                    return string.Empty;
                }

                return scheme.GetFormattedValue(Key);
            }
        }

        #region Property Names

        /// <summary>
        /// Defines the property names that are private to this type and hidden from any public API.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            protected PrivatePropertyNames()
            {
            }

            /// <summary>
            /// The private color property is persisted under the key "Color", while the public
            /// relay name is "ColorRelay". These are different properties, so the two names must
            /// not be confused.
            /// </summary>
            public static readonly PropertyName InternalColor = CreatePropertyName("Color");
            public static readonly PropertyName CategoryKey = CreatePropertyName("CategoryKey");
        }

        /// <summary>
        /// Expands upon <see cref="DocumentNode.PropertyNames" />.
        /// </summary>
        // Strictly speaking, the PropertyNames class should have been declared public sealed because all of the children
        // (and descendents) of DocumentNode have made this choice. However, now that this decision has been made, changing
        // the existing descendents to be public sealed would break backward compatibility. We have thus decided to leave
        // the rest of of the existing nodes as they are and rather never make any new ones either public or open.
        [ApiVersion("2.0")]
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Constructor for <see cref="PropertyNames"/>.
            /// </summary>
            protected PropertyNames()
            {
            }

            /// <summary>
            /// Name of the ColorRelay property.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName Color = CreatePropertyName("ColorRelay");
        }

        #endregion // Property Names
    }
}
