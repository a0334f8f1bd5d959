/*
 * Keeps an item's visible and selected flags together in one undoable property holding an
 * immutable pair, so each setter swaps the whole pair inside a transaction and raises a
 * property-changed command under the public Visible or Selected name only when that flag really
 * changes. The parent group, enclosing table group and panel are found by walking ancestors
 * through Context. Loading picks one of three stored formats by persisted version, while saving
 * always writes the pair, so anything saved now loads through the newest branch. Lookup by string
 * maps only the public Visible and Selected names to their PropertyName objects.
 */
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Filters
{
    /// <summary>
    /// A view filtering item in the view filtering panel.
    /// </summary>
    [Serializable]
    [ApiVersion("2.0")]
    [PersistenceVersion(8, 0)]
    public abstract class FilterGroupItem : DocumentNode, ILookupPropertyName
    {
        /// <summary>
        /// A base class for containing the property names for <see cref="FilterGroupItem"/>.
        /// </summary>
        [ApiVersion("2.0")]
        public abstract new class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Used internally.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName Visible = CreatePropertyName("Visible");

            /// <summary>
            /// Used internally.
            /// </summary>
            [ApiVersion("2.0")]
            public static readonly PropertyName Selected = CreatePropertyName("Selected");
        }

        /// <summary>
        /// A class for containing the property names. Used internally.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Used internally.
            /// </summary>
            public static readonly PropertyName VisibleSelectedPair = CreatePropertyName("VisibleSelectedPair");
        }

        /// <summary>
        /// Immutable value, so changing one flag means building a new pair that carries the other
        /// flag over unchanged.
        /// </summary>
        [Serializable]
        [Immutable]
        [PersistenceVersion(8, 0)]
        private struct VisibleSelectedPair : ISerializable
        {
            private readonly bool visible;
            private readonly bool selected;

            public VisibleSelectedPair(bool visible, bool selected)
            {
                this.visible = visible;
                this.selected = selected;
            }

            public bool Visible { get { return visible; } }

            public bool Selected { get { return selected; } }
            
            /// <summary>
            /// Reads the same "Visible" and "Selected" keys that GetObjectData writes; renaming a
            /// key on one side alone breaks loading of saved pairs.
            /// </summary>
            private VisibleSelectedPair(SerializationInfo info, StreamingContext context)
            {
                visible = (bool)info.GetValue("Visible", typeof(bool));
                selected = (bool)info.GetValue("Selected", typeof(bool));
            }
            
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("Visible", visible, typeof(bool));
                info.AddValue("Selected", selected, typeof(bool));
            }
        }

        /// <summary>
        /// Sole storage for both flags. Its property name is private and differs from the public
        /// names, so listeners learn of changes through the explicit PropertyChangedCommand in each
        /// setter.
        /// </summary>
        private readonly UndoableProperty<VisibleSelectedPair> visibleSelectedPair;

        /// <summary>
        /// Gets or sets whether this filter group item is visible or not.
        /// </summary>
        [ApiVersion("2.0")]
        public bool Visible
        {
            [ApiVersion("2.0")]
            get { return visibleSelectedPair.Value.Visible; }
            [ApiVersion("2.0")]
            set
            {
                // The transaction groups the pair replacement with the change command so they act
                // as one step.
                Transactions.ExecuteTransaction(delegate
                                                    {
                                                        // Captured before the overwrite; reading it
                                                        // afterwards would always equal the new value and no
                                                        // command would ever be issued.
                                                        bool previous = visibleSelectedPair.Value.Visible;
                                                        visibleSelectedPair.Value =
                                                            new VisibleSelectedPair(value, visibleSelectedPair.Value.Selected);
                                                        // The pair is still rewritten when the value is
                                                        // unchanged, but no command follows; for example,
                                                        // setting Visible to true when it is already true
                                                        // raises nothing.
                                                        if (previous != value)
                                                        {
                                                            ExecuteCommand_HACK_DO_NOT_USE
                                                                (new PropertyChangedCommand(this, PropertyNames.Visible));
                                                        }
                                                    }
                    );
            }
        }

        /// <summary>
        /// Gets or sets whether this filter group item is selected or not.
        /// </summary>
        [ApiVersion("2.0")]
        public bool Selected
        {
            [ApiVersion("2.0")]
            get { return visibleSelectedPair.Value.Selected; }
            [ApiVersion("2.0")]
            set
            {
                Transactions.ExecuteTransaction(delegate
                                                    {
                                                        // Same pattern as Visible: remember the old flag,
                                                        // rebuild the pair keeping Visible, then notify only
                                                        // on a real change.
                                                        bool previous = visibleSelectedPair.Value.Selected;
                                                        visibleSelectedPair.Value =
                                                            new VisibleSelectedPair(visibleSelectedPair.Value.Visible, value);

                                                        if (previous != value)
                                                        {
                                                            ExecuteCommand_HACK_DO_NOT_USE
                                                                (new PropertyChangedCommand(this, PropertyNames.Selected));
                                                        }
                                                    }
                    );
            }
        }

        internal FilterGroupItem()
        {
            // New items start visible and unselected.
            CreateProperty(PrivatePropertyNames.VisibleSelectedPair, out visibleSelectedPair, new VisibleSelectedPair(true, false));
            InitRuntimeProperties();
        }

        private static void InitRuntimeProperties()
        {
        }
        
        /// <summary>
        /// The parent filter group in the filter group hierarchy.
        /// </summary>
        [ApiVersion("2.0")]
        public FilterGroup ParentGroup
        {
            [ApiVersion("2.0")]
            get { return Context.GetAncestor<FilterGroup>(); }
        }

        internal TableGroup TableGroup
        {
            get
            {
                // A table group reports itself here instead of searching above itself, so code
                // asking for an item's table group also works on the group itself.
                if (this is TableGroup)
                {
                    return (TableGroup)this;
                }
                return Context.GetAncestor<TableGroup>();
            }
        }

        internal FilterPanel Container
        {
            get { return Context.GetAncestor<FilterPanel>(); }
        }

        /// <summary>
        /// Used internally.
        /// </summary>
        protected FilterGroupItem(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            PersistenceVersionAttribute fromVersion = GetPersistedVersion(info, context, typeof(FilterGroupItem));
            // In this format Visible was stored as its own undoable property and there was no
            // Selected, so Selected starts as false.
            if (fromVersion == null) // Before the introduction of PersistenceVersionAttribute.
            {
                UndoableProperty<bool> visible;
                DeserializeProperty(info, context, PropertyNames.Visible, out visible);
                CreateProperty(PrivatePropertyNames.VisibleSelectedPair, out visibleSelectedPair, new VisibleSelectedPair(visible.Value, false));
            }
            else if (fromVersion.IsLessThan(8, 0))
            {
                // Versions below 8.0 hold plain bool values keyed by the public property names'
                // internal names, and both are read back into one pair.
                bool visible = (bool)info.GetValue(PropertyNames.Visible.Internals.Name, typeof(bool));
                bool selected = (bool)info.GetValue(PropertyNames.Selected.Internals.Name, typeof(bool));
                CreateProperty(PrivatePropertyNames.VisibleSelectedPair, out visibleSelectedPair, new VisibleSelectedPair(visible, selected));
            }
            else
            {
                // Version 8.0 and later store the pair property directly.
                DeserializeProperty(info, context, PrivatePropertyNames.VisibleSelectedPair, out visibleSelectedPair);
            }
            InitRuntimeProperties();
        }
        
        /// <summary>
        /// Used internally.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Only the pair is written, never the separate Visible or Selected values.
            SerializeProperty(info, context, visibleSelectedPair);
        }

        #region ILookupPropertyName Members

        /// <summary>
        /// Returns null for any other name, including the private pair name, so only the two public
        /// names resolve.
        /// </summary>
        PropertyName ILookupPropertyName.Get(string name)
        {
            if (string.Equals(name, PropertyNames.Visible.Internals.Name))
            {
                return PropertyNames.Visible;
            }
            else if (string.Equals(name, PropertyNames.Selected.Internals.Name))
            {
                return PropertyNames.Selected;
            }
            return null;
        }

        #endregion
    }
}
