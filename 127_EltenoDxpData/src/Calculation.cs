using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data
{
	/// <summary>
	/// The base class for all calculations. Calculations are added to a data table by calling
	/// <see cref="DataTable.CreateCalculation"/>.
	/// </summary>
	/// <remarks>
	/// To perform a calculation, call the <see cref="Execute()"/> method. After calling
	/// this method with no arguments, measurement level dialogs may be presented depending on whether
	/// the properties of the calculation need to be edited.
	/// <para>
	/// Calculations update automatically, and the calculations on a data table are performed in
	/// the order in which they were added to the table. That is, the calculation that was created first
	/// is performed first, and so on.
	/// If a calculation is deleted, then the other calculations may need to be re-executed in order for
	/// the execution to have any effect.
	/// The <see cref="Calculation.NeedsRefresh" /> property indicates whether the execution is up to date.
	///  </para>
	/// </remarks>
	/// <seealso cref="Elteno.Dxp.Data.Calculations"/>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 10)]
	[ApiExtendable]
	public abstract class Calculation : DocumentNode, IDependentComponent
	{
		/// <summary>
		/// Property names for data calculations.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			[Protected]
			internal PropertyNames()
			{ }

			/// <summary>
			/// Whether this calculation is in a valid state. Setting a calculation to a valid state may perform
			/// the calculation in case there are many data rows, so handle setting a calculation valid with care.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName IsValid = DocumentNode.PropertyNames.CreatePropertyName("IsValid");

			/// <summary>
			/// Whether the calculation is set to update automatically or not.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName UpdateBehavior = DocumentNode.PropertyNames.CreatePropertyName("UpdateBehavior");

			/// <summary>
			/// Whether the calculation needs to be re-executed in order for the result to be up to date.
			/// </summary>
			[ApiVersion("2.0")]
			public static readonly PropertyName NeedsRefresh = DocumentNode.PropertyNames.CreatePropertyName("NeedsRefresh");

			/// <summary>
			/// Whether the calculation has ever been executed. This is used internally and can not be used
			/// to check whether the calculation needs to be re-executed (see NeedsRefresh property for that).
			/// </summary>
			internal static readonly PropertyName HasBeenExecuted = DocumentNode.PropertyNames.CreatePropertyName("HasBeenExecuted");

			/// <summary>
			/// The unique name of the calculation. This is what the Name property for the calculation should
			/// return as well.
			/// </summary>
			internal static readonly PropertyName UniqueName = DocumentNode.PropertyNames.CreatePropertyName("UniqueName");
		}

		/// <summary>
		/// These names are only used to store values in serialization and are not meant to be
		/// referred to from outside this class.
		/// </summary>
		private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			protected PrivatePropertyNames()
			{ }

			/// <summary>
			/// The type id of the calculation.
			/// </summary>
			public static readonly PropertyName TypeId = DocumentNode.PropertyNames.CreatePropertyName("TypeId");
		}

		/// <summary>
		/// The name of the calculation.
		/// </summary>
		/// <remarks>
		/// The name of a calculation is used when displaying the result of the calculation in the user interface and
		/// also to identify the calculation when generating errors.
		/// Several calculations of the same type may have the same name, but calls to <see cref="SetName(string)"/>
		/// generates unique names by appending a number, always starting with 2, to the suggested name, so that the
		/// name of every calculation is unique.
		/// The unique name is used for identification purposes internally in the application.
		/// </remarks>
		[ApiVersion("2.0")]
		public abstract string Name
		{
			get;
		}

		internal abstract Type SettingsType
		{
			get;
		}

		/// <summary>
		/// This flag is not serialized, so a deserialized calculation always starts as not
		/// executing.
		/// </summary>
		[NonSerialized]private readonly DesignPatternViolationProperty<bool> isExecuting = new DesignPatternViolationProperty<bool>(false);

		[Protected]
		internal Calculation()
		{
			// The property is created here, not at its declaration, because it must be registered
			// as an undoable document property; the deserialization constructor restores it from
			// the stream instead.
			CreateProperty(PropertyNames.HasBeenExecuted, out hasBeenExecuted, false);
			// The event relays are built in both constructors because they are not serialized and
			// must exist for every instance, whether new or deserialized.
			InitRuntimeProperties();
		}

		private readonly UndoableProperty<bool> hasBeenExecuted;
		
		/// <summary>
		/// Sets the name of the calculation.
		///
		/// The calculation needs to have a unique name among calculations in the same data table.
		/// The suggested name has to be a valid name, as provided from <see cref="Name"/> property.
		/// </summary>
		[ApiVersion("2.0")]
		public abstract string SetName(string suggestedName);

		/// <summary>
		/// The identifier for the calculation, for example <see cref="JoinColumnsType.TypeIdString"/>.
		/// For internal usage mostly.
		/// </summary>
		[ApiVersion("2.0")]
		public TypeIdentifier TypeId
		{
			get
			{
				return typeId;
			}
		}

		/// <summary>
		/// Not readonly, because subclasses assign it through InternalProtectedTypeId after
		/// construction; it is read back from the stream when deserializing.
		/// </summary>
		private TypeIdentifier typeId;

		/// <summary>
		/// Performs the calculation synchronously without considering if a measurement level dialog
		/// should be shown.
		/// </summary>
		/// <returns>True if the calculation provided a valid result.</returns>
		[ApiVersion("2.0")]
		public abstract bool Execute();

		/// <summary>
		/// Performs the calculation synchronously. It may show a measurement level dialog depending
		/// on the promptMode. If no dialog is shown and there are missing choices, <see cref="Execute()"/>
		/// will return false.
		/// </summary>
		/// <returns>True if the calculation provided a valid result.</returns>
		[ApiVersion("2.0")]
		public abstract bool Execute(CalculationExecutionPromptMode promptMode);

		/// <summary>
		/// Whether this calculation is in a valid state. A valid calculation may not have a valid result though.
		/// </summary>
		[ApiVersion("2.0")]
		public bool IsValid
		{
			get
			{
				// Computed on every read rather than cached; change notification comes from the
				// relay tied to IsValidTrigger.
				return IsValidCompute();
			}
		}

		internal abstract Trigger NeedsRefreshTrigger(DocumentNode node);

		/// <summary>
		/// Whether the calculation needs to be re-executed in order for the result to be up to date.
		/// </summary>
		[ApiVersion("2.0")]
		public bool NeedsRefresh
		{
			get
			{
				// Computed on every read; change notification comes from the relay tied to
				// NeedsRefreshTrigger.
				return NeedsRefreshCompute();
			}
		}

		internal abstract bool NeedsRefreshCompute();

		/// <summary>
		/// The <see cref="CalculationUpdateBehavior"/> determines whether a calculation updates on
		/// its own when needed or only when the user explicitly asks for a calculation to be re-executed.
		/// </summary>
		[ApiVersion("2.0")]
		public CalculationUpdateBehavior UpdateBehavior
		{
			get
			{
				// Computed on every read; change notification comes from the relay tied to
				// UpdateBehaviorTrigger.
				return UpdateBehaviorCompute();
			}
		}

		internal abstract HashSet<DataColumn> GetAllResultColumns();

		internal abstract string SetName(string suggestedName, IEnumerable<string> forbiddenNames);

		/// <summary>
		/// The base version follows no relations: the direct column dependencies are returned
		/// unchanged and the computation always succeeds. Subclasses that reach columns through
		/// relations override this and may return false.
		/// </summary>
		internal virtual bool TryComputeDependenciesThroughRelations(ICollection<DataColumn> directColumnDependencies, out ICollection<DataColumn> dependentColumns)
		{
			dependentColumns = directColumnDependencies;
			return true;
		}

		internal abstract void ForceCheckNeedsUpdating();

		internal abstract void Invalidate();

		internal abstract void ClearResults();

		internal abstract ICollection<DataColumn> DependsOnColumnsCompute();

		internal abstract ICollection<DataTable> DependsOnTablesCompute();

		[Protected]
		internal bool HasBeenExecuted
		{
			get
			{
				return hasBeenExecuted.Value;
			}
			set
			{
				hasBeenExecuted.Value = value;
			}
		}

		internal bool IsExecuting
		{
			get
			{
				return isExecuting.GetValue(this);
			}
			[Protected]set
			{
				isExecuting.SetValue(this, value);
			}
		}

		internal ICollection<DataTable> DependsOnTables
		{
			get
			{
				return DependsOnTablesCompute();
			}
		}

		internal ICollection<DataColumn> DependsOnColumns
		{
			get
			{
				return DependsOnColumnsCompute();
			}
		}

		[Protected]
		internal TypeIdentifier InternalProtectedTypeId
		{
			get
			{
				return typeId;
			}
			set
			{
				typeId = value;
			}
		}

		/// <summary>
		/// Only subclasses that stand in for another calculation return true.
		/// </summary>
		internal virtual bool IsStandIn
		{
			get { return false; }
		}

		internal virtual bool IsCustom
		{
			get
			{
				return false;
			}
		}

		internal abstract bool IsValidCompute();

		internal abstract Trigger IsValidTrigger(DocumentNode node);

		internal abstract Trigger UpdateBehaviorTrigger(DocumentNode node);

		internal abstract CalculationUpdateBehavior UpdateBehaviorCompute();

		internal abstract void Update(bool refreshDependentPartsOfTable);

		/// <summary>
		/// Gets a string representation of the calculation, for example for use in
		/// debugging sessions.
		/// </summary>
		/// <returns>A string representation of the calculation.</returns>
		[ApiVersion("2.0")]
		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Generates a data history object for the bookmark.
		/// </summary>
		/// <param name="builder">The data history of the bookmark.</param>
		[ApiVersion("2.1.0")]
		protected virtual void GenerateDataHistoryCore(DataHistoryBuilder builder)
		{

		}

		private void InitRuntimeProperties()
		{
			// Each relay raises the property change for the public property whenever the nodes the
			// trigger declares change, so IsValid, UpdateBehavior and NeedsRefresh notify
			// observers although they are computed.
			CreateEventRelay(PropertyNames.IsValid, (StatelessDependencyDeclarer)IsValidTrigger);
			CreateEventRelay(PropertyNames.UpdateBehavior, (StatelessDependencyDeclarer)UpdateBehaviorTrigger);
			CreateEventRelay(PropertyNames.NeedsRefresh, (StatelessDependencyDeclarer)NeedsRefreshTrigger);
		}

		internal DataHistoryBuilder GenerateDataHistory()
		{
			// The history entry is filed under the Tools menu path, using the display name of the
			// calculation type.
			DataHistoryBuilder builder = DataHistoryBuilder.CreateMenuPath(UIPath.Tools.ChildPath(TypeId.DisplayName));

			builder.AddDetail(Properties.Resources.DataTableHistory_CalcName, Name);
			// Any update behavior other than Calculate is recorded as manual.
			builder.AddDetail(Properties.Resources.DataTableHistory_UpdateBehavior, UpdateBehavior == CalculationUpdateBehavior.Calculate ? Properties.Resources.DataTableHistory_Automatic : Properties.Resources.DataTableHistory_Manual);

			// Subclass details are added after the common name and update behavior, so they follow
			// them in the record.
			GenerateDataHistoryCore(builder);

			return builder;
		}
		/// <summary>
		/// Deserialization constructor.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The serialization context.</param>
		protected Calculation(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The order of reads does not matter here because values are looked up by property
			// name, but the names must match those used in GetObjectData.
			DeserializeProperty(info, context, PropertyNames.HasBeenExecuted, out hasBeenExecuted);
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.TypeId, out typeId);

			// Relays are runtime state and are rebuilt after the stored properties have been
			// restored.
			InitRuntimeProperties();
		}

		/// <summary>
		/// Serialization.
		/// </summary>
		/// <param name="info">The serialization info.</param>
		/// <param name="context">The serialization context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, hasBeenExecuted);
			SerializeReadOnlyProperty(info, context, PrivatePropertyNames.TypeId, typeId);
		}

		internal virtual void EnsureConsistency()
		{
		}

		#region IDependentComponent Members

		bool IDependentComponent.ShouldBePresentInCycleDescriptions
		{
			get { return true; }
		}

		string IDependentComponent.DisplayName
		{
			get { return Properties.Resources.DependentComponentDisplayNameCalculation.Format(TypeId.DisplayName, Name); }
		}

		/// <summary>
		/// A dependency on a table counts as a dependency on every column it holds, so cycle
		/// detection sees each of those columns.
		/// </summary>
		ICollection<IDependentComponent> IDependentComponent.GetHardDependencies()
		{
			var result = new HashSet<IDependentComponent>();
			result.AddRange(DependsOnColumns);
			result.AddRange(DependsOnTables.SelectMany(t => t.Columns));
			return result;
		}

		ICollection<IDependentComponent> IDependentComponent.GetSoftDependencies()
		{
			// Calculations declare no soft dependencies; a new empty set is returned on every
			// call.
			return new HashSet<IDependentComponent>();
		}

		#endregion

		/// <summary>
		/// Get all of the <see cref="DataSelection"/> objects that were used in computation of the result of this calculation.
		/// </summary>
		internal abstract IList<DataSelection> GetUsedSelections();

		/// <summary>
		/// Opens a the dialog to allow editing the calculation settings.
		/// </summary>
		/// <returns>true if the calculation was edited.</returns>
		internal abstract bool Edit();

		internal abstract DataSourceNode GetDataOverviewDataSourceNode();

		internal abstract DataPoolReferenceType DataPoolReferenceType
		{
			get;
		}
	}
}
