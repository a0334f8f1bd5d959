using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using log4net;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Xml;
using Newtonsoft.Json;

namespace Elteno.Dxp.Application
{
	/// <summary>
	/// A collection of <see cref="Visual"/> objects.
	/// </summary>
	[Serializable, PersistenceVersion(2, 0), ApiVersion("2.0")]
	public sealed class VisualCollection : DocumentNode, IEnumerable<Visual> {
		#region Static logger

		private static readonly ILog Log = LogManager.GetLogger(typeof(VisualCollection));

		#endregion

		#region PropertyNames class

		/// <summary>
		/// Contains definitions of all properties in the <see cref="VisualCollection"/> class.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames {
			[ApiVersion("2.0")]
			public static readonly PropertyName CurrentVisual = CreatePropertyName("CurrentVisual");

			[ApiVersion("2.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");
		}

		#endregion

		#region Constructors

		internal VisualCollection() {
			CreateProperty(PropertyNames.Items, out this.items);
			CreateProperty(PropertyNames.CurrentVisual, out this.currentVisual, null);
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets the number of elements contained in this collection.
		/// </summary>
		[ApiVersion("2.0")]
		public int Count {
			get { return this.items.Count; }
		}

		#endregion

		/// <summary>
		/// Determines whether this collection contains the specified <see cref="Visual"/>.
		/// </summary>
		/// <param name="visual">The specified <see cref="Visual"/>.</param>
		/// <returns>
		/// True if this collection contains the specified <see cref="Visual"/>;
		/// otherwise, false.
		/// </returns>
		[ApiVersion("2.0")]
		public bool Contains(Visual visual) {
			return this.items.Contains(visual);
		}

		#region Add, Remove, VisualizationType and Duplicate methods

		/// <summary>
		/// Duplicates a specified <see cref="Visual"/> object.
		/// </summary>
		/// <param name="visual">The <see cref="Visual"/> to duplicate.</param>
		/// <returns>The duplicated <see cref="Visual"/>.</returns>
		/// <exception cref="ArgumentNullException"><paramref name="visual"/> is null.</exception>
		/// <exception cref="ArgumentException"><paramref name="visual"/> has not been added to the <see cref="VisualCollection"/>.</exception>
		[ApiVersion("2.0")]
		public Visual AddDuplicate(Visual visual) {
			// The registry is checked up front so the call fails before any document change if the
			// service is missing.
			Robustness.ValidateArgumentNotNull("visual", visual);
			Robustness.ValidateServiceAvailable(typeof(VisualRegistry), Context.GetService<VisualRegistry>());

			// Only visuals attached to a document can be duplicated; detached ones throw before
			// anything changes.
			if(!visual.IsAttached) {
				throw new ArgumentException("The visual needs to be attached to the document to be duplicated.");
			}

			if(visual.InternalContent is Elteno.Dxp.Application.Visuals.VisualStandIn) {
				throw new NotSupportedException("Duplication of VisualStandIn instances is not supported.");
			}

			// Duplicated outside the transaction; only the master and details flags and the
			// insertion are recorded as one undoable step.
			Visual duplicatedVisual = visual.Duplicate();
			InternalTransaction(delegate {
				// Mark the original as the master visualization.
				visual.MasterVisualization = true;
				// Mark the duplicate as a details visualization.
				duplicatedVisual.DetailsVisualization = true;
				this.items.Add(duplicatedVisual);
				// Explicitly remove stand-ins. This is necessary in the designer in particular.
				duplicatedVisual.CustomNodes.RemoveStandIns();
			});

			return duplicatedVisual;
		}

		/// <summary>
		/// Shared by every AddNew overload. A non-null master is flagged as master and the new
		/// visual as its details view within the same transaction that adds it.
		/// </summary>
		private Visual AddNew(TypeIdentifier visualTypeId, Visual masterVisualization) {
			Robustness.ValidateArgumentNotNull("visualTypeId", visualTypeId);
			Visual newVisual = null;
			InternalTransaction(delegate {
				newVisual = new Visual();
				if(masterVisualization != null) {
					masterVisualization.MasterVisualization = true;
					newVisual.DetailsVisualization = true;
				}
				// The visual is added before its type is set; setting the type first would leave
				// type-dependent state uninitialised because the visual is not yet on the page.
				this.items.Add(newVisual);
				// Must set TypeId after installing on the page so that things like language type and properties for the visual description are initialized properly.
				newVisual.TypeId = visualTypeId;
			});
			return newVisual;
		}

		/// <summary>
		/// Adds a new <see cref="Visual"/> of the given type to the end of this collection.
		/// </summary>
		/// <param name="visualTypeId"> is the id of the <see cref="VisualContent"/> type that you want to create.</param>
		/// <returns>The created visual.</returns>
		[ApiVersion("2.0")]
		public Visual AddNew(TypeIdentifier visualTypeId) {
			Robustness.ValidateArgumentNotNull("visualTypeId", visualTypeId);
			return AddNew(visualTypeId, null);
		}

		/// <summary>
		/// Adds a visual to the VisualCollection. A new visual content of the given type
		/// will be created and the newly created visual will be added to
		/// the end of the VisualCollection.
		/// <para>
		/// The factory for the type is looked up in the VisualRegistry.
		/// </para>
		/// </summary>
		/// <typeparam name="T">The visual type.</typeparam>
		/// <returns>The newly created visual content instance.</returns>
		[ApiVersion("2.0")]
		public T AddNew<T>() where T : VisualContent {
			Robustness.ValidateServiceAvailable(typeof(VisualRegistry), Context.GetService<VisualRegistry>());
			// LookupFactory may return null for a type with no registered factory, which is turned
			// into an ArgumentException here.
			VisualFactory visualFactory = Context.GetService<VisualRegistry>().LookupFactory(typeof(T));
			if(visualFactory == null) {
				throw new ArgumentException(Localization.Format("The VisualFactory for the type \"{0}\" could not be found.", typeof(T).Name));
			}
			return AddNew<T>(visualFactory.TypeId, null);
		}

		internal T AddNew<T>(TypeIdentifier visualTypeId, Visual masterVisualization) where T : VisualContent {
			// The cast throws InvalidCastException if the content created for visualTypeId is not
			// a T.
			return (T)AddNew(visualTypeId, masterVisualization).InternalContent;
		}

		/// <summary>
		/// Adds a visual to the VisualCollection. A new visual content of the given type
		/// will be created and the newly created visual will be added to
		/// the end of the VisualCollection.
		/// </summary>
		/// <typeparam name="T">The visual type.</typeparam>
		/// <param name="visualTypeId">The visual type.</param>
		/// <returns>The newly created visual content instance.</returns>
		[Obsolete("Use non-template version instead.")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[ApiVersion("2.0")]
		public T AddNew<T>(TypeIdentifier visualTypeId) where T : VisualContent {
			return AddNew<T>(visualTypeId, null);
		}
		
		/// <summary>
		/// Removes a specified <see cref="Visual"/> object from this collection.
		/// </summary>
		/// <param name="visual">The <see cref="Visual"/> object to remove.</param>
		/// <returns>True if the <see cref="Visual"/> object was present in the collection and
		/// removed; otherwise, false.</returns>
		[ApiVersion("2.0")]
		public bool Remove(Visual visual) {
			// Null and absent visuals both return false rather than throwing.
			if(visual == null) {
				return false;
			}
			int index = IndexOf(visual);
			if(index < 0) {
				return false;
			}
			RemoveAt(index);
			return true;
		}

		#endregion

		/// <summary>
		/// Gets the <see cref="Visual"/> with the specified id, if any.
		/// </summary>
		/// <param name="id">The id.</param>
		/// <param name="visual">The found <see cref="Visual"/> or null if no match was found.</param>
		/// <returns>True if a match was found; otherwise false.</returns>
		[ApiVersion("2.0")]
		public bool TryGetVisual(Guid id, out Visual visual) {
			// Linear scan in collection order; the first visual with a matching id wins.
			foreach(Visual visual2 in this) {
				if(visual2.Id == id) {
					visual = visual2;
					return true;
				}
			}
			visual = null;
			return false;
		}

        /// <summary>
        /// Applies a zipped bookmark that adds the one visualization it names to this collection's
        /// page. Returns the new visual, or null when the bytes are null, nothing was added or
        /// reading or applying the bookmark threw; exceptions are logged, not rethrown.
        /// </summary>
        internal Visual PasteVisualBookmarkBytes(byte[] zippedBookmark)
        {
            Document document = Context.GetAncestor<Document>();
            BookmarkManager bookmarkManager = document.Context.GetService<BookmarkManager>();
            if (zippedBookmark != null)
            {
                try
                {
                    AnalyticItems.Bookmark visualBookmark = AnalyticItems.Bookmark.ReadFromZip(zippedBookmark);
                    BookmarkApplyContext context = bookmarkManager.CreateContext();
                    context.AddContent = true;
                    context.Components = BookmarkComponentFlags.PageConfiguration;
                    context.IdOfSpecificVisualizationToAdd = visualBookmark.ActiveVisual.VisualContext.VisualId;
                    // Taken before applying so that a change in Count afterwards shows whether the
                    // bookmark actually added a visual; no change means failure and the issues are
                    // reported instead.
                    int count = Count;
                    document.Transactions.ExecuteTransaction(delegate
                    {
                        // Applying a bookmark works on the document's active page, so this page is
                        // made active for the duration and the previous active page is put back
                        // afterwards, all inside one transaction.
                        Page oldPage = document.Pages.ActivePage;
                        document.Pages.ActivePage = Context.GetAncestor<Page>();
                        visualBookmark.Apply(document, context);
                        if (oldPage != null) document.Pages.ActivePage = oldPage;
                    });
                    if (Count > 0 && Count != count)
                    {
                        // The pasted visual is taken to be the last item, since the list only
                        // grows by appending.
                        Visual activeVisual = this.Last();
                        AnalysisApplication.LogAction(AnalysisAction.CreateVisualization, true, activeVisual.TypeId.Name, activeVisual.Title, "Paste");
                        return activeVisual;
                    }
                    else
                    {
                        // A null issue text means there is nothing to show, so no notification is
                        // raised even though null is returned.
                        var errorText = context.GetIssues();
                        if (errorText != null)
                        {
                            Context.GetService<NotificationService>()?.AddErrorNotification(Properties.Resources.Visualization_FailedToCreateFromBookmark, errorText, null);
                        }
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to create page from bookmark.", ex);
                }
            }
            return null;
        }

		#region Item methods and properties

		internal Visual CurrentVisual {
			get {
				return this.currentVisual.Value;
			}
			set {
				// The value must already be a descendant of this collection; null is allowed and
				// clears the current visual.
				if(value != null && value.Context.GetAncestor<VisualCollection>() != this) {
					throw new ArgumentException("The CurrentVisual must be in the collection.");
				}
				// Setting the same value again is a no-op, so no empty transaction is recorded.
				if(value == this.currentVisual.Value) {
					return;
				}
				// An invisible transaction keeps the selection change out of what the user sees as
				// an undoable step.
				Transactions.ExecuteInvisibleTransaction(delegate {
					this.currentVisual.Value = value;
				});
			}
		}

		internal VisualContent InternalCurrentVisual {
			get {
				if(CurrentVisual != null) {
					return CurrentVisual.InternalContent;
				}
				return null;
			}
		}

		#endregion

		#region Item methods and properties

		[DoNotUseOutsideAssembly]
		internal void InternalAdd(Visual visualPanel) {
			this.items.Add(visualPanel);
		}

		[DoNotUseOutsideAssembly]
		internal int IndexOf(Visual visual) {
			return this.items.IndexOf(visual);
		}

        [DoNotUseOutsideAssembly]
        internal void RemoveAt(int index) {
			// An out-of-range high index is ignored rather than thrown; a negative index is passed
			// on to the list as is.
			if(index >= this.items.Count) {
				return;
			}

			InternalTransaction(delegate {
				this.items.RemoveAt(index);
				// After removal the neighbour takes the removed slot: for 3 items, removing index
				// 2 selects index 1, removing index 0 selects the new index 0. With the list now
				// empty, index becomes -1 and nothing is selected.
				index = Math.Min(index, this.items.Count - 1);
				if(index >= 0) {
					// Runs for each document view, so each view whose current visual was cleared
					// by the removal gets the neighbour instead; views that still have one keep
					// it.
					DocumentView.ForEach(this, delegate {
						if(CurrentVisual == null) {
							CurrentVisual = this.items[index];
						}
					});
				}
			});
		}

		[DoNotUseOutsideAssembly]
		internal Visual this[int index] {
			get { return (Visual)this.items[index]; }
		}

		#endregion

		/// <summary>
		/// Setup a details visualization.
		/// </summary>
		/// <param name="dataTable">The table.</param>
		/// <param name="detailsTypeId">The visualization type of the details visualization.</param>
		/// <param name="masterVisualContent">The master visual content.</param>
		/// <param name="needsAutoConfig">Returned value indicates if we need to do the default auto config or not.</param>
		/// <returns>The visualization.</returns>
		internal Elteno.Dxp.Application.Visuals.Visualization SetupDetailsVisualization(DataTable dataTable, TypeIdentifier detailsTypeId, VisualContent masterVisualContent, out bool needsAutoConfig) {
			// Defaults to true; only the branch that reconfigures a same-type duplicate sets it to
			// false.
			needsAutoConfig = true;
			var masterVisualization = masterVisualContent as Visualization;
			Page page = Context.GetAncestor<Page>();
			if(page == null) {
				return null;
			}

			Document document = Context.GetAncestor<Document>();
			DataMarkingSelection masterMarkingSelection = VisualContent.GetMarking(masterVisualContent);
			DataMarkingSelection detailsMarkingSelection = DataSelectionHelper.FindDetailsMarking(masterMarkingSelection, page, document, true);
			// When the page has an inner visualization type, the layered master's single inner
			// visualization must match it too, not only the outer type.
			bool allowReconfigure = IsDetailsVisualizationOfSameTypeAsMasterVisualization(masterVisualContent, detailsTypeId,
				page.InnerVisualizationType);

			// Duplicating the master is only possible when the details view shows the same table
			// as the master; otherwise a fresh visual of detailsTypeId is created.
			bool duplicate = masterVisualization != null && (dataTable == masterVisualization.Data.DataTableReference);

			Visualization detailsVisualization = null;
			if(duplicate) {
				Visual masterVisual = masterVisualContent.Visual;
				Visual duplicatedVisual = masterVisual.Duplicate();
				masterVisual.MasterVisualization = true;
				duplicatedVisual.DetailsVisualization = true;
				this.items.Add(duplicatedVisual);

				// Explicitly remove stand-ins. This is necessary in the designer in particular.
				duplicatedVisual.CustomNodes.RemoveStandIns();

				// Do not like annotations and action triggers in the detail visualization, so removing them altogether
				duplicatedVisual.Annotations.Clear();
				duplicatedVisual.ActionTriggers.Clear();

				detailsVisualization = duplicatedVisual.As<Visualization>();
				// To avoid the detail descriptions having the same texts as master visualization by default, clear the description if the
				// duplication isn't enough to get a new visual of the same type as master visualization to configure so we don't
				// get regular (not detail) descriptions.
				detailsVisualization.Description = string.Empty;
				// Empty description plus a default message for when the limiting marking selects
				// nothing, so the duplicate does not show the master's texts.
				detailsVisualization.Data.LimitingMarkingsEmptyMessage = Properties.Resources.DefaultLimitingMarkingsEmptyMessage;
				if(!allowReconfigure) {
					// Change the type to detailsTypeId within the visual panel.
					Visual convertedVisual = detailsVisualization.Visual;
					// Changing the type replaces the content, so the visualization is fetched
					// again from the visual before its filtering is copied.
					convertedVisual.TypeId = detailsTypeId;
					detailsVisualization = convertedVisual.As<Visualization>();

					// Copy the filtering from the master visualization.
					detailsVisualization.Data.CopyFiltering(masterVisualization.Data);
				} else {
					// Do reconfiguration of existing duplication
					// No need to (re)configure as we duplicate the existing one.
					detailsVisualization.ConfigureDetailsVisualization();
					needsAutoConfig = false;
				}
			} else {
				// Passing the master visual makes AddNew flag master and details in the same step.
				detailsVisualization = (Visualization) AddNew<VisualContent>(detailsTypeId, masterVisualContent.Visual);
				detailsVisualization.ApplyUserPreferences();
				detailsVisualization.Data.DataTableReference = dataTable;
				detailsVisualization.AutoConfigure();

                if (masterVisualization != null)
                {
                    detailsVisualization.Data.UseActiveFiltering = masterVisualization.Data.UseActiveFiltering;
                    foreach (var selection in masterVisualization.Data.Filterings)
                    {
                        detailsVisualization.Data.Filterings.Add(selection);
                    }
                }
			}

            
            // Add the master marking to the filterings
			detailsVisualization.Data.Filterings.Add(masterMarkingSelection);
			// When no existing details marking is found for the master marking, a new marking is
			// created so the details view never shares the master's marking.
			if(detailsMarkingSelection == null) {
				DataManager dataManager = masterVisualContent.Context.GetService<DataManager>();
				detailsMarkingSelection = DataSelectionHelper.AddMarkingSelection(dataManager);
			}
			detailsVisualization.Data.MarkingReference = detailsMarkingSelection;

			// Subsets are reset so the details view starts from defaults regardless of what was
			// duplicated.
			detailsVisualization.Data.Subsets.Reset();

            // If the master uses any enabled non-default subset, the details view drops active
            // filtering and every filtering selection, keeping only non-filtering selections such
            // as the master marking.
            if (masterVisualization != null && masterVisualization.Data.Subsets.Any(subset => subset.Enabled && !subset.Equals(masterVisualization.Data.Subsets.Default)))
            {
                detailsVisualization.Data.UseActiveFiltering = false;
                // Copied to a list first because the filterings collection is modified inside the
                // loop.
                foreach (var selection in detailsVisualization.Data.Filterings.OfType<DataFilteringSelection>().Cast<DataSelection>().ToList())
                {
                    detailsVisualization.Data.Filterings.Remove(selection);
                }
            }
		    
		    // Reset all manual ranged axis since these might cause the page to be empty by mistake.
            foreach (var axis in detailsVisualization.GetAxes().OfType<ScaleAxisBase>())
            {
                axis.ResetRanges();
                axis.ManualZoom = false;
            }

			return detailsVisualization;
		}

		private static bool IsDetailsVisualizationOfSameTypeAsMasterVisualization(VisualContent masterVisualContent,
			TypeIdentifier detailsTypeId, TypeIdentifier innerDetailsTypeId) {
			// Without an inner type only the outer visualization type is compared.
			if(innerDetailsTypeId == null) {
				return detailsTypeId == masterVisualContent.TypeId;
			}
			// A master that is not layered gives a null inner type, so the comparison with a
			// non-null inner type fails.
			var layeredVisualization = masterVisualContent.Visual?.As<ILayeredVisualization>();
			var visualization = layeredVisualization?.GetSingleVisualizationForWebPropertyPage();
			var masterInnerDetailsTypeId = visualization?.TypeId;
			return detailsTypeId == masterVisualContent.TypeId && innerDetailsTypeId == masterInnerDetailsTypeId;
		}

		#region Serialization

		private VisualCollection(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context) {
			DeserializeProperty(info, context, PropertyNames.Items, out this.items);
			DeserializeProperty(info, context, PropertyNames.CurrentVisual, out this.currentVisual);
		}

		protected override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.items);
			SerializeProperty(info, context, this.currentVisual);
		}

		#endregion

		#region IEnumerable<Visual> Members

		IEnumerator<Visual> IEnumerable<Visual>.GetEnumerator() {
			return this.items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return ((IEnumerable<Visual>)this).GetEnumerator();
		}

		#endregion

		#region Private fields

		private readonly UndoableList<Visual> items;
		private readonly UndoableCrossReferenceViewProperty<Visual> currentVisual;
		#endregion
	}
}
