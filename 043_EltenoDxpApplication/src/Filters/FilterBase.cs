using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Resources;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Text;
using System.Linq;
using Elteno.Dxp.Json;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.WebView;
using log4net;

namespace Elteno.Dxp.Application.Filters
{
	/// <summary>
	/// The base class of all filter objects. This type is abstract is used to contain
	/// only information common to all filters.
	/// </summary>
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	[Serializable]
	[ToolContext]
	public abstract class FilterBase : DocumentNode, ISearchablePropertyContainer, IFilterBase, ILookupPropertyName
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(FilterBase));

		/// <summary>
		/// Contains public instance properties for the <see cref="FilterBase"/> class.
		/// </summary>
		[ApiVersion("2.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyNames"/> class.
			/// </summary>
			protected PropertyNames()
			{
			}

			/// <summary>
			///  Gets a property name that conveys details of changes in the <see cref="FilteredRows"/>
			///  property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName FilteredRows = CreatePropertyName("FilteredRows");

			/// <summary>
			///  Gets a property name that conveys details of changes in the <see cref="Modified"/>
			///  property.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName Modified = CreatePropertyName("Modified");

			/// <summary>
			///  Gets a property name that conveys details of changes in the
			///  <see cref="TypeId"/>
			///  property.
			/// </summary>
			[ApiVersion("2.0")]
			[EditorBrowsable(EditorBrowsableState.Never)]
			[Obsolete("This PropertyName is obsolete. Use Filter.PropertyNames.TypeId instead.")]
			public static readonly PropertyName TypeId = CreatePropertyName("TypeId");

			internal static readonly PropertyName ClientHeight = CreatePropertyName("ClientHeight");

			internal static readonly PropertyName ClientHeightRelay = CreatePropertyName("ClientHeightRelay");
		}

		/// <summary>
		/// Gets the index set that was resulted from the underlying <see cref="FilterBase"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract IndexSet FilteredRows { [ApiVersion("2.0")]get; }

		/// <summary>
		/// Gets the unique type identifier of the <see cref="FilterBase"/>.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract TypeIdentifier TypeId { [ApiVersion("2.0")]get; }

		internal abstract Selection FilterSelection { get; }

		[DoNotUseOutsideAssembly]
		internal abstract bool ModifiedSymbols { get; }

		/// <summary>
		/// The strategies for cancelling an ongoing read of a filter.
		/// </summary>
		internal enum ReadCancellationStrategy
		{
            /// <summary>
            /// Cancel the ongoing read when the state of the filter changes.
            /// </summary>
            CancelOnStateChange,

            /// <summary>
            /// Cancel the ongoing read when the dimming changes.
            /// </summary>
            CancelOnDimmingChange
		}
		
		/// <summary>
		/// Computed lazily from the subclass, and recomputed when the trigger from
		/// GetClientHeightTriggerCore fires; the default never fires, so the height is computed
		/// once.
		/// </summary>
		private static readonly StatelessPropertyComputer<int> ClientHeightCompute = new StatelessPropertyComputer<int>((DocumentNode node) => ((FilterBase)node).GetClientHeightCore());
		private static readonly StatelessDependencyDeclarer ClientHeightTrigger = new StatelessDependencyDeclarer(ClientHeightTriggerStatic);

		/// <summary>
		/// Runtime state is not serialized, which is why both constructors must create it again.
		/// </summary>
		[NonSerialized]
		private readonly RuntimeProperty<int> clientHeight;
		
		[DoNotUseOutsideAssembly]
		internal FilterBase(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			InitRuntimeProperties(out this.clientHeight);
		}

		[DoNotUseOutsideAssembly]
		internal FilterBase()
		{
			InitRuntimeProperties(out this.clientHeight);
		}

		internal int ClientHeight
		{
			get
			{
				return this.clientHeight.Value;
			}
		}

		#region Convenience methods
		// For easy properties and frequent methods that don't deserve to be in the public api

		// Common properties

		internal DataManager DataManager
		{
			get
			{
				return this.Context.GetService<DataManager>();
			}
		}

		internal FilterCollection FilterCollection
		{
			get
			{
				return this.Context.GetAncestor<FilterCollection>();
			}
		}

		internal virtual bool IncludeInBookmarkWhenNotModified
		{
			get
			{
				return false;
			}
		}

		internal virtual bool Modified
		{
			get
			{
				// By default a filter counts as modified whenever at least one row is filtered
				// out, so an empty table or a filter that keeps all rows is unmodified.
				return !this.FilteredRows.IsFull;
			}
		}

		internal bool ShowFilteredByOthers
		{
			get
			{
				return this.Context.GetService<DataOptimizationSettings>().ShowFilteredByOthers;
			}
		}

		#endregion

		#region IFilterBase Members

		bool IFilterBase.IncludeInBookmarkWhenNotModified
		{
			get
			{
				return this.IncludeInBookmarkWhenNotModified;
			}
		}

		bool IFilterBase.Modified
		{
			get
			{
				return this.Modified;
			}
		}

		internal virtual string NameForLogging
		{
			get
			{
				return "FilterBase-" + this.DocumentNodeId;
			}
		}

		internal virtual bool CanBeReset
		{
			get
			{
				return true;
			}
		}

		#endregion


		internal abstract StreamingSubscriptionHandle SubscribeToStreamingData();

		internal virtual StreamingSubscriptionHandle SubscribeToStreamingDataForFiltering()
		{
			return new DummyStreamingSubscriptionHandle();
		}

		internal virtual string CreateDataObjectTextData(bool includeFilteringText, bool includeFullFilteringText)
		{
			return ToString();
		}

		/// <summary>
		/// INTERNAL!! DO NOT CALL!! DO NOT USE!!
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal FilterBase Duplicate()
		{
			return DuplicateSubtree<FilterBase>();
		}

		/// <summary>
		/// INTERNAL!! DO NOT CALL!! DO NOT USE!!
		/// </summary>
		[DoNotUseOutsideAssembly]
		[Protected]
		internal abstract int GetClientHeightCore();

		[DoNotUseOutsideAssembly]
		[Protected]
		internal virtual Trigger GetClientHeightTriggerCore()
		{
			return Trigger.NeverTrigger;
		}

		internal abstract Trigger GetAdditionalDescriptionTrigger();

		/// <summary>
		/// INTERNAL!! DO NOT CALL!! DO NOT USE!!
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal virtual Action<FilterBase> GetColumnValuesMaterializer()
		{
			return null;
		}

		/// <summary>
		/// A change to the filtered rows is also reported as a change to Modified, since the
		/// default Modified is derived from them.
		/// </summary>
		internal virtual IEnumerable<KeyValuePair<DocumentNode, PropertyName>> GetEventTargets(DocumentNode changedNode, PropertyName propertyName)
		{
			if (propertyName == FilterBase.PropertyNames.FilteredRows)
			{
				yield return new KeyValuePair<DocumentNode, PropertyName>(this, FilterBase.PropertyNames.Modified);
			}
		}

		private static Trigger ClientHeightTriggerStatic(DocumentNode node)
		{
			return ((FilterBase)node).GetClientHeightTriggerCore();
		}

		internal abstract string GetFilteringDescription();

		/// <summary>
		/// INTERNAL!! DO NOT CALL!! DO NOT USE!!
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal virtual string GetFilteringDescriptionForPrintAndExport()
		{
			return this.ToString();
		}

		

		internal virtual ReadCancellationStrategy GetReadCancellationStrategy(string arguments)
		{
			return ReadCancellationStrategy.CancelOnStateChange;
		}

		internal virtual Trigger GetUpdateDimmingTrigger()
		{
			return Trigger.NeverTrigger;
		}

		internal virtual Trigger GetUpdateTrigger()
		{
			return Trigger.NeverTrigger;
		}
		
		[Protected]
		internal virtual PropertyName LookupPropertyNameCore(string name)
		{
			return null;
		}

		PropertyName ILookupPropertyName.Get(string name)
		{
			if (string.Equals(name, PropertyNames.Modified.Internals.Name))
			{
				return PropertyNames.Modified;
			}

			return LookupPropertyNameCore(name);
		}

		/// <summary>
		/// Gets the value of the specified property.
		/// Base filters are not supporting any properties, use the more derived classes
		/// to read any relevant properties.
		/// </summary>
		/// <exception cref="System.ArgumentNullException"><paramref name="propertyName"/> is null</exception>
		/// <param name="propertyName">The name of the property whose value is to be retrieved.</param>
		/// <returns>Some value, either <see langword="null"/> or an instance of the property type.</returns>
		[ApiVersion("2.0")]
		public abstract object GetPropertyValue(string propertyName);

		/// <summary>
		/// There are no properties supported on the base class FilterBase. Specific filters
		/// might have properties, use the derived classes to access these properties.
		/// </summary>
		/// <param name="propertyName">The name of the property.</param>
		/// <exception cref="System.ArgumentNullException"><paramref name="propertyName"/> is null</exception>
		/// <returns><see langword="true"/> if the filter contains the specified property, otherwise <see langword="false"/>.</returns>
		[ApiVersion("2.0")]
		public abstract bool HasPropertyValue(string propertyName);

		/// <summary>
		/// Resets the filter to its default state where nothing is filtered, resulting
		/// in an index set containing all rows.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract void Reset();

		internal virtual void Initialize(StringBuilder scriptBuilder, string id, RenderPurpose renderPurpose, long token)
		{
		}

		internal virtual bool CanModifyFromStaleSnapshot
		{
			get
			{
				return true;
			}
		}

		internal virtual void GetExtraLoggingFromStaleSnapshot(ILog log, Snapshot<FilterBase> snapshot)
		{
		}

		internal void Modify(string arguments, FilterViewContext viewContext, Snapshot<FilterBase> snapshot)
		{
			Action modifyAction = null;
			if (snapshot != null)
			{
				// The action is first built against the snapshot the client saw; the return value
				// tells whether that snapshot is still current.
				bool useSnapshot = snapshot.Read(fb =>
				{
					modifyAction = fb.CreateModifyAction(arguments, viewContext);
				});

				// A stale snapshot only falls back to the live filter when the subclass forbids
				// stale modification; otherwise the action built from the stale snapshot is used
				// as it is.
				if (!useSnapshot && !this.CanModifyFromStaleSnapshot)
				{
					log.DebugFormat("Modify action for filter '{0}' not valid in live. Snapshot generation: {1}, live generation: {2}",
						this.DocumentNodeId, snapshot.Generation, this.Context.GetService<CommandHistory>().CurrentGenerationNumber);
					this.GetExtraLoggingFromStaleSnapshot(log, snapshot);
					modifyAction = this.CreateModifyAction(arguments, viewContext);
				}
			}
			else
			{
				modifyAction = this.CreateModifyAction(arguments, viewContext);
			}

			// A null action means the arguments asked for no change.
			if (modifyAction != null)
			{
				modifyAction();
			}
		}

		internal virtual bool Modify(string arguments, FilterViewContext viewContext)
		{
			// Freeze and unfreeze requests are not handled here.
			JsonBundle jBundle;
			// Arguments that are not valid JSON still go on to CreateModifyAction; only parsed
			// freeze and unfreeze requests stop here and report false.
			if (JsonBundle.TryDeserialize(arguments, out jBundle))
			{
				var method = jBundle.GetString("method");
				if ("freeze".Equals(method, StringComparison.OrdinalIgnoreCase) || "unfreeze".Equals(method, StringComparison.OrdinalIgnoreCase))
				{
					return false;
				}
			}

			var modifyAction = this.CreateModifyAction(arguments, viewContext);
			if (modifyAction != null)
			{
				modifyAction();
				return true;
			}

			return false;
		}

		internal virtual Action CreateModifyAction(string arguments, FilterViewContext viewContext)
		{
			return null;
		}

		internal JsonBundle Read(string arguments, FilterViewContext viewContext)
		{
			return Read(arguments, viewContext, null, null);
		}

		internal virtual JsonBundle Read(string arguments, FilterViewContext viewContext, Snapshot<FilterBase> otherSnapshot, Action<bool> invalidCallback)
		{
			return null;
		}

		internal virtual void Update(StringBuilder scriptBuilder, string id, UrlGenerator urlGenerator, int clientGeneration, long token, bool isStreaming)
		{
		}

		internal virtual void UpdateDimming(StringBuilder scriptBuilder, string id)
		{
		}

		protected Action CreateAction<T>(Action<T> action) where T : FilterBase
		{
			// Captures a handle instead of the node itself, so the action runs against whatever
			// live node is attached when it is invoked and does nothing once the node is detached.
			var handle = new DocumentNodeHandle<T>(this as T);

			return () =>
				{
					var nodeT = handle.AttachedLiveNode;
					if (nodeT != null)
					{
						action(nodeT);
					}
				};
		}

		/// <summary>
		/// Determines if Show filtered by others checkbox should be displayed.
		/// </summary>
		protected static bool ShowFilterByOthers(DataTable table)
		{
			return table.Capabilites.FilteredByOthersEnabled;
		}

		private void InitRuntimeProperties(out RuntimeProperty<int> height)
		{
			// The relay shares the height trigger so listeners are told when the client height may
			// have changed, without tracking further dependencies.
			CreateRuntimeProperty(PropertyNames.ClientHeight, out height, ClientHeightTrigger, ClientHeightCompute);
			CreateEventRelay(PropertyNames.ClientHeightRelay, ClientHeightTrigger, EventRelayMode.PropagateEventsInAffectedViews);
		}
	}
}
