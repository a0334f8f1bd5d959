using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Security.Permissions;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Export;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Filters
{
	/// <summary>
	/// A collection of <see cref="FilteringScheme"/> objects.
	/// </summary>
	/// <version version="2.0"/>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2,0)]
	public sealed class FilteringSchemeCollection : DocumentNodeListBase<FilteringScheme>
	{
		private readonly UndoableProperty<bool> autoConfigureFilteringSchemes;
		private readonly UndoableProperty<bool> filteringSchemeMenuVisible;
		private readonly UndoableCrossReferenceProperty<FilteringScheme> defaultFilteringScheme;

	    internal FilteringSchemeCollection()
		{
            CreateProperty(PropertyNames.AutoConfigureFilteringSchemes, out autoConfigureFilteringSchemes, false);
            CreateProperty(PropertyNames.FilteringSchemeMenuVisible, out filteringSchemeMenuVisible, false);
            // Starts with no default; it is resolved on configure once schemes exist.
            CreateProperty(PropertyNames.DefaultFilteringSchemeReference, out defaultFilteringScheme, null);
		}

        internal FilteringSchemeCollection(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Properties are read in the same names written by the serializer below; the order of
            // these three lines does not matter, only the names do.
            DeserializeProperty(info, context, PropertyNames.AutoConfigureFilteringSchemes, out autoConfigureFilteringSchemes);
            DeserializeProperty(info, context, PropertyNames.FilteringSchemeMenuVisible, out filteringSchemeMenuVisible);
            DeserializeProperty(info, context, PropertyNames.DefaultFilteringSchemeReference, out defaultFilteringScheme);
		}

		/// <summary>
		/// Exposing base GetObjectData for inheritors.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="context"></param>
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
            SerializeProperty(info, context, autoConfigureFilteringSchemes);
            SerializeProperty(info, context, filteringSchemeMenuVisible);
            SerializeProperty(info, context, defaultFilteringScheme);
		}

        /// <summary>
        /// Indexer for selecting a <see cref="FilteringScheme"/> in the <see cref="FilteringSchemeCollection"/> based on a specified <see cref="DataSelection"/> instance.
        /// </summary>
        /// <param name="dataSelection">
        /// The DataSelection for which to try to get the <see cref="FilteringScheme"/>.
        /// </param>
        /// <returns>
        /// The FilteringScheme for the supplied data selection, or null if none was found.
        /// </returns>
        /// <version version="2.0"/>
		[ApiVersion("2.0")]
        public FilteringScheme this[DataSelection dataSelection]
        {
            [ApiVersion("2.0")]
            get
            {
                Robustness.ValidateArgumentNotNull("dataSelection", dataSelection);
                // Schemes are matched to a selection by name, not by reference, so a scheme whose
                // selection reference has been cleared never matches and the first scheme with an
                // equal name wins.
                return Find(match => match.FilteringSelectionReference != null && match.FilteringSelectionReference.Name == dataSelection.Name);
            }
        }

        /// <summary>
        /// Gets the default FilteringScheme. This is giving the FilteringScheme corresponding to the default <see cref="DataFilteringSelection"/> 
        /// in the <see cref="DataManager"/>.<see cref="Data.DataManager.Filterings"/>
        /// </summary>
        /// <version version="2.0"/>
		[ApiVersion("2.0")]
        public FilteringScheme DefaultFilteringSchemeReference
        {
            [ApiVersion("2.0")]
            get
            {
                // The default is brought up to date before reading, so a change in the data
                // manager's filterings is reflected even if the keeper has not run yet.
                this.EnsureInvariantHolds(PropertyNames.DefaultFilteringSchemeReference);
                return defaultFilteringScheme.Value;
            }
        }

		/// <summary>
		/// Gets or sets whether the FilteringScheme lists should be shown in the layout context menu.
        /// This is per document.
		/// </summary>
		/// <version version="2.0"/>
		[ApiVersion("2.0")]
		public bool FilteringSchemeMenuVisible
		{
            [ApiVersion("2.0")]
			get
			{
				return filteringSchemeMenuVisible.Value;
			}

            [ApiVersion("2.0")]
			set
			{
				filteringSchemeMenuVisible.Value = value;
			}
		}

		/// <summary>
		/// Gets or sets whether Filtering Schemes should be auto configured or not.
        /// This affects all Filtering Schemes in the Library.
		/// </summary>
		/// <version version="2.0"/>
		[ApiVersion("2.0")]
		public bool AutoConfigureFilteringSchemes
		{
            [ApiVersion("2.0")]
			get
			{
				return autoConfigureFilteringSchemes.Value;
			}

            [ApiVersion("2.0")]
			set
			{
				autoConfigureFilteringSchemes.Value = value;
			}
		}

        /// <summary>
        /// Automatically configures the current <see cref="FilteringSchemeCollection"/>.
        /// Resets the view of all contained <see cref="FilteringScheme">FilteringSchemes</see> to the default view mode.
        /// </summary>
        /// <version version="2.0"/>
        [ApiVersion("2.0")]
        public void AutoConfigure()
        {
            // The flag is set before configuring the schemes so that schemes created later by
            // synchronization are also auto configured.
            AutoConfigureFilteringSchemes = true;
            foreach (FilteringScheme filteringScheme in this)
            {
                filteringScheme.AutoConfigure();
            }
        }

        /// <summary>
        /// Gets the <see cref="DataManager"/> whose filtering selections the <see cref="FilteringScheme">FilteringSchemes</see> follow.
        /// </summary>
        internal DataManager DataManager
        {
            get { return Context.GetService<DataManager>(); }
        }

        internal void Add(FilteringScheme filteringScheme)
        {
            Robustness.ValidateArgumentNotNull("filterSet", filteringScheme);
            InternalAdd(filteringScheme);
            // Filter collections are synchronized only after the scheme is in the collection, when
            // it can reach its context.
            filteringScheme.SynchronizeFilterCollections();
        }

        internal void Remove(FilteringScheme filteringScheme)
        {
            Robustness.ValidateArgumentNotNull("filterSet", filteringScheme);
            InternalRemove(filteringScheme);
        }

        /// <summary>
        /// Tries to get a <see cref="FilteringScheme"/> with the given ID. Returns true if the value is found; false
        /// otherwise.
        /// </summary>
        /// <param name="id">The ID of the FilterSet to find.</param>
        /// <param name="filteringScheme">The FilterSet, or null if not found.</param>
        /// <returns></returns>
        internal bool TryGetValue(Guid id, out FilteringScheme filteringScheme)
        {
            Robustness.ValidateArgumentNotNull("id", id);
            // An empty id is rejected rather than searched for; the null check on a value type
            // never fails.
            Robustness.ValidateArgumentNotEmptyGuid("id", id);
            filteringScheme = null;
            foreach (FilteringScheme scheme in this)
            {
                // Linear search over the schemes; the first with a matching node id is returned.
                if (scheme.DocumentNodeId.Equals(id))
                {
                    filteringScheme = scheme;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Declares the internal event handlers for this document node.
        /// </summary>
        /// <param name="eventManager">The event manager to register event handlers with.</param>
        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);
            
            // Keeps the default scheme valid whenever the default filtering selection or the set
            // of filtering selections changes.
            eventManager.AddInvariantKeeper(UpdateDefaultFilteringScheme, PropertyNames.DefaultFilteringSchemeReference,
                Trigger.CreatePropertyTrigger(DataManager.Filterings, DataFilteringSelectionCollection.PropertyNames.DefaultFilteringReference, DataFilteringSelectionCollection.PropertyNames.Items));
            // Runs on every change to the filtering selections so that schemes are created and
            // dropped in step with them.
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteInAffectedViews, SelectionCollectionChanged,
                Trigger.CreatePropertyTrigger(DataManager.Filterings, DataFilteringSelectionCollection.PropertyNames.Items));
        }

        private void SelectionCollectionChanged(DocumentNode changedNode, PropertyName propertyName)
        {
            SynchronizeFilteringSchemes();
        }

        private void UpdateDefaultFilteringScheme()
        {
            // The default is re-resolved when it is unset, its selection has gone, or the default
            // filtering selection changes to another one.
            if (defaultFilteringScheme.Value == null || defaultFilteringScheme.Value.FilteringSelectionReference == null
                || (DataManager.Filterings.DefaultFilteringReference != null && defaultFilteringScheme.Value.FilteringSelectionReference != DataManager.Filterings.DefaultFilteringReference))
            {
                DataFilteringSelection dataSelection = DataManager.Filterings.DefaultFilteringReference;
                // This can store null when no scheme yet exists for the default selection, so
                // synchronize must run first for the default to resolve.
                defaultFilteringScheme.Value = this[dataSelection];
            }
        }

        /// <summary>
        /// Called after the document node has been configured.
        /// </summary>
        protected override void OnConfigure()
        {
            base.OnConfigure();
            // Synchronizing before updating the default matters: the default is looked up by
            // selection, and that lookup only succeeds once a scheme exists for it.
            SynchronizeFilteringSchemes();
            UpdateDefaultFilteringScheme();
        }

        private void SynchronizeFilteringSchemes()
        {
            // Adds a scheme for each selection that has none; an existing scheme for a selection
            // is never replaced.
            foreach (DataFilteringSelection dataSelection in DataManager.Filterings)
            {
                FilteringScheme found = this[dataSelection];
                if (found == null)
                {
                    FilteringScheme filterScheme = new FilteringScheme(dataSelection);
                    Add(filterScheme);
                    // New schemes are auto configured only when the document-wide flag is on, so
                    // they match the rest of the collection.
                    if (AutoConfigureFilteringSchemes)
                    {
                        filterScheme.AutoConfigure();
                    }
                }
            }
            // Schemes to drop are gathered first and removed afterwards, since removing while
            // enumerating the collection would break the enumeration.
            IList<FilteringScheme> removed = new List<FilteringScheme>();
            foreach (FilteringScheme filteringScheme in this)
            {
                // A cleared selection reference marks a scheme whose filtering selection no longer
                // exists.
                if (filteringScheme.FilteringSelectionReference == null)
                {
                    removed.Add(filteringScheme);
                }
            }
            foreach (FilteringScheme toRemove in removed)
            {
                Remove(toRemove);
            }
        }

        /// <summary>
        /// Contains string constants for property and item names on the FilteringSchemeCollection class.
        /// </summary>
        /// <version version="2.0"/>
        [ApiVersion("2.0")]
        public new abstract class PropertyNames : DocumentNodeListBase<FilteringScheme>.PropertyNames
        {
            /// <summary>
            /// Gets a property name token identifying the FilteringSchemeMenuVisible property.
            /// </summary>
            /// <version version="2.0"/>
            [ApiVersion("2.0")]
            public static readonly PropertyName FilteringSchemeMenuVisible = CreatePropertyName("FilteringSchemeMenuVisible");

            /// <summary>
            /// Gets a property name token identifying the AutoConfigureFilteringSchemes property.
            /// </summary>
            /// <version version="2.0"/>
            [ApiVersion("2.0")]
            public static readonly PropertyName AutoConfigureFilteringSchemes = CreatePropertyName("AutoConfigureFilteringSchemes");

            /// <summary>
            /// Gets a property name token identifying the DefaultFilteringSchemeReference property.
            /// </summary>
            /// <version version="2.0"/>
            [ApiVersion("2.0")]
            public static readonly PropertyName DefaultFilteringSchemeReference = CreatePropertyName("DefaultFilteringScheme");
        }
	}
}
