/*
 * Holds the editable, cached state of a procedure element in the Information Designer. That state
 * is the chosen data source procedure, its parameters, result columns, join columns and join
 * settings. It is filled either from a stored ProcedureElement through Initiate or from a chosen
 * data source procedure, and BuildCore turns it back into a ProcedureElement. Collections and
 * setters report edits through SetDirty, while loading replaces collections with their events
 * suppressed so that loading does not count as an edit. Choosing another procedure through the
 * procedure reference rebuilds the parameter list and sets the procedure type from whether the
 * procedure returns data.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner.Cache
{
	/// <summary>
	/// A procedure element for the Information Designer cache.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CachedProcedureElement : CachedModelElement
	{
		private readonly ReplaceableList<ProcedureParameterElement> parameters;
		private readonly ReplaceableList<MutableProcedureResultColumn> resultColumns;
		/// <summary>
		/// Keyed by each join column's Path (see JoinColumnsKeyGetter), so two join columns with
		/// the same path cannot both be held.
		/// </summary>
		private readonly ReplaceableKeyedCollection<string, MutableProcedureJoinColumn> joinColumns;
		private readonly CachedItemReference<CachedDataSourceProcedure> procedure;
		private ProcedureType procedureType;
		private bool includeAllResultColumns;
		private string freehandExpression;
		private JoinConditionType joinConditionType;

		internal CachedProcedureElement(InformationModelCache cache, ProcedureElement element)
			: base(cache, element, Resources.ProcedureElementDisplayName)
		{
			// Initialize takes the readonly fields as out arguments, which C# allows only from a
			// constructor, so each constructor must call it before anything else touches the
			// collections.
			Initialize(out resultColumns, out joinColumns, out parameters, out procedure);

			Initiate(element);
		}

		internal CachedProcedureElement(InformationModelCache cache, string name, CachedFolderElement parent)
			: this(cache, name, null, parent)
		{
		}

		internal CachedProcedureElement(InformationModelCache cache, string name, CachedDataSourceProcedure initialProcedure, CachedFolderElement parent)
			: base(cache, name, parent, ElementType.Procedure, Resources.ProcedureElementDisplayName, initialProcedure != null)
		{
			// Parameters are seeded from the initial procedure here; a new element also starts
			// with all result columns included.
			Initialize(out resultColumns, out joinColumns, out parameters, out procedure, initialProcedure);

			includeAllResultColumns = true;
		}

		internal CachedProcedureElement(InformationModelCache cache, LibraryEntry item)
			: base(cache, item, Resources.ProcedureElementDisplayName)
		{
			Initialize(out resultColumns, out joinColumns, out parameters, out procedure);
		}

		private void Initialize(out ReplaceableList<MutableProcedureResultColumn> resultColumns, out ReplaceableKeyedCollection<string, MutableProcedureJoinColumn> joinColumns, out ReplaceableList<ProcedureParameterElement> parameters, out CachedItemReference<CachedDataSourceProcedure> procedure)
		{
			Initialize(out resultColumns, out joinColumns, out parameters, out procedure, null);
		}

		private void Initialize(out ReplaceableList<MutableProcedureResultColumn> resultColumns, out ReplaceableKeyedCollection<string, MutableProcedureJoinColumn> joinColumns, out ReplaceableList<ProcedureParameterElement> parameters, out CachedItemReference<CachedDataSourceProcedure> procedure, CachedDataSourceProcedure initialProcedure)
		{
			// The register and deregister delegates tell the list which per-item events count as
			// an item change; both list-level and item-level changes mark the element dirty.
			resultColumns = new ReplaceableList<MutableProcedureResultColumn>(RegisterResultColumns, DeRegisterResultColumns);
			resultColumns.ItemsChanged += SetDirty;
			resultColumns.ItemChanged += SetDirty;

			joinColumns = new ReplaceableKeyedCollection<string, MutableProcedureJoinColumn>(JoinColumnsKeyGetter, RegisterJoinColumnsKeyChanged, DeRegisterJoinColumnsKeyChanged, RegisterJoinColumnsItemChanged, DeRegisterJoinColumnsItemChanged);
			joinColumns.ItemsChanged += SetDirty;
			joinColumns.ItemChanged += SetDirty;

			// With no initial procedure the parameter list starts empty.
			List<ProcedureParameterElement> newParameters = new List<ProcedureParameterElement>();

			if (initialProcedure != null)
			{
				foreach (Parameter parameter in initialProcedure.ProcedureParameters)
				{
					newParameters.Add(new ProcedureParameterElement(parameter, Cache.ProcedurePromptTypes));
				}
			}

			parameters = new ReplaceableList<ProcedureParameterElement>(newParameters, RegisterParams, DeRegisterParams);
			// Parameters get only the item-change handler, so replacing the whole list does not
			// mark the element dirty by itself; procedure_ItemChanged calls SetDirty after
			// replacing them.
			parameters.ItemChanged += parameters_ItemChanged;

			procedure = new CachedItemReference<CachedDataSourceProcedure>(initialProcedure);

			freehandExpression = string.Empty;
			joinConditionType = JoinConditionType.InnerJoin;

			// Subscribed last, after the parameter list exists, because procedure_ItemChanged
			// replaces or clears that list.
			procedure.ItemChanged += procedure_ItemChanged;
		}

		protected override void DisposeCore()
		{
			// Handlers are removed before the items are disposed and the lists cleared, so the
			// teardown cannot reach SetDirty.
			this.resultColumns.ItemsChanged -= SetDirty;
			this.resultColumns.ItemChanged -= SetDirty;

			foreach (MutableProcedureResultColumn resultColumn in this.resultColumns)
			{
				resultColumn.Dispose();
			}

			this.resultColumns.Clear();

			this.parameters.ItemChanged -= this.parameters_ItemChanged;

			this.procedure.ItemChanged -= this.procedure_ItemChanged;
			this.procedure.Dispose();

			this.joinColumns.ItemChanged -= SetDirty;
			this.joinColumns.ItemsChanged -= SetDirty;

			foreach (MutableProcedureJoinColumn joinColumn in this.joinColumns)
			{
				joinColumn.Dispose();
			}

			this.joinColumns.Clear();

			base.DisposeCore();
		}

		/// <summary>
		/// Used as the key-changed hook, letting the keyed collection follow a column whose Path
		/// changes.
		/// </summary>
		private static void RegisterJoinColumnsKeyChanged(MutableProcedureJoinColumn joinColumn, EventHandler handler)
		{
			joinColumn.PathChanged += handler;
		}

		private static void DeRegisterJoinColumnsKeyChanged(MutableProcedureJoinColumn joinColumn, EventHandler handler)
		{
			joinColumn.PathChanged -= handler;
		}

		private static string JoinColumnsKeyGetter(MutableProcedureJoinColumn joinColumn)
		{
			return joinColumn.Path;
		}

		private static void RegisterResultColumns(MutableProcedureResultColumn c, EventHandler handler)
		{
			c.DataTypeChanged += handler;
			c.DisplayNameChanged += handler;
		}

		private static void DeRegisterResultColumns(MutableProcedureResultColumn c, EventHandler handler)
		{
			c.DataTypeChanged -= handler;
			c.DisplayNameChanged -= handler;
		}

		private void parameters_ItemChanged(object sender, EventArgs e)
		{
			SetDirty();
		}
		
		private static void RegisterParams(ProcedureParameterElement p, EventHandler handler)
		{
			p.DefaultValueChanged += handler;
			p.NullableChanged += handler;
			p.PromptTypeChanged += handler;
		}

		private static void DeRegisterParams(ProcedureParameterElement p, EventHandler handler)
		{
			p.DefaultValueChanged -= handler;
			p.NullableChanged -= handler;
			p.PromptTypeChanged -= handler;
		}

		private static void RegisterJoinColumnsItemChanged(MutableProcedureJoinColumn c, EventHandler handler)
		{
			// PathChanged is hooked here as an item change as well as a key change, so a path edit
			// also marks the element dirty.
			c.DataTypeChanged += handler;
			c.Refreshed += handler;
			c.PathChanged += handler;
		}

		private static void DeRegisterJoinColumnsItemChanged(MutableProcedureJoinColumn c, EventHandler handler)
		{
			c.DataTypeChanged -= handler;
			c.Refreshed -= handler;
			c.PathChanged -= handler;
		}

		protected override void Initiate(InformationModelElement informationModelElement)
		{
			// The cast requires a ProcedureElement and throws InvalidCastException for any other
			// element.
			ProcedureElement procedureElement = (ProcedureElement)informationModelElement;
			List<DataSourceProcedureColumn> procedureColumns = new List<DataSourceProcedureColumn>();

			foreach (ProcedureResultColumn procedureResultColumn in procedureElement.ResultColumns)
			{
				procedureColumns.Add(new DataSourceProcedureColumn(procedureElement.SourceProcedure, procedureResultColumn));
			}

			// Resolves all result columns to cached columns in one call, then pairs them with the
			// source columns by walking the enumerator in step with the same list; this relies on
			// one cached item per source column in the same order.
			IEnumerator<CachedDataSourceProcedureColumn> resultCachedItems = Cache.GetCachedItems<CachedDataSourceProcedureColumn, DataSourceProcedureColumn>(procedureColumns).GetEnumerator();

			List<MutableProcedureResultColumn> resultColumnList = new List<MutableProcedureResultColumn>();

			foreach (ProcedureResultColumn procedureResultColumn in procedureElement.ResultColumns)
			{
				resultCachedItems.MoveNext();
				resultColumnList.Add(new MutableProcedureResultColumn(procedureResultColumn, resultCachedItems.Current));
			}

			// Events are suppressed around the replace so loading stored content is not reported
			// as an edit.
			this.resultColumns.SuppressEvents();
			this.resultColumns.Replace(resultColumnList);
			this.resultColumns.ResumeEvents();

			// A missing join condition means no join columns.
			IList<DataSourceIColumn> joinColumnsIEnumerable = procedureElement.JoinCondition == null ? new List<DataSourceIColumn>() : procedureElement.JoinCondition.JoinColumns;

			this.joinColumns.SuppressEvents();
			List<MutableProcedureJoinColumn> joinColumnList = new List<MutableProcedureJoinColumn>();

			foreach (CachedDataSourceIColumn item in this.Cache.GetCachedItems<CachedDataSourceIColumn, DataSourceIColumn>(joinColumnsIEnumerable))
			{
				// Each cached join column is either a table column or a procedure result column;
				// any other kind makes the cast below throw.
				CachedDataSourceColumn column = item as CachedDataSourceColumn;

				if (column != null)
				{
					joinColumnList.Add(MutableProcedureJoinColumn.Create(column));
				}
				else
				{
					CachedDataSourceProcedureColumn procedureColumn = (CachedDataSourceProcedureColumn)item;
					// A procedure column is wrapped in a new mutable result column built from its
					// source name and converted data type before becoming a join column.
					MutableProcedureResultColumn mutableResultColumn = new MutableProcedureResultColumn(new ProcedureResultColumn(procedureColumn.SourceName, string.Empty, DataTypes.ConvertToColumnElementDataType(procedureColumn.DataType), procedureColumn.SourceName), procedureColumn);
					joinColumnList.Add(MutableProcedureJoinColumn.Create(mutableResultColumn));
				}
			}

			this.joinColumns.Replace(joinColumnList);
			this.joinColumns.ResumeEvents();

			this.procedure.SuppressEvents();
			// Set with events suppressed so procedure_ItemChanged does not rebuild the parameters
			// from the data source and replace the stored ones loaded below.
			this.procedure.Value = Cache.GetCachedItem<CachedDataSourceProcedure, DataSourceProcedure>(procedureElement.SourceProcedure);
			this.procedure.ResumeEvents();

			List<ProcedureParameterElement> paramList = new List<ProcedureParameterElement>();

			foreach (Parameter parameter in procedureElement.Parameters)
			{
				paramList.Add(new ProcedureParameterElement(parameter, Cache.ProcedurePromptTypes));
			}

			this.parameters.SuppressEvents();
			this.parameters.Replace(paramList);
			this.parameters.ResumeEvents();

			// Scalar values go straight to the fields, bypassing the setters, so no change events
			// or SetDirty are raised while loading.
			this.procedureType = procedureElement.ProcedureType;
			this.includeAllResultColumns = procedureElement.IncludeAllResultColumns;
			// Without a join condition the freehand expression is empty and the join type falls
			// back to inner join, matching the defaults from Initialize.
			this.freehandExpression = procedureElement.JoinCondition != null ? procedureElement.JoinCondition.FreehandExpression : string.Empty;
			this.joinConditionType = procedureElement.JoinCondition != null ? procedureElement.JoinCondition.JoinConditionType : JoinConditionType.InnerJoin;
			base.Initiate(informationModelElement);
		}

		public override bool IsIncomplete
		{
			get
			{
				// Reads through the property, so the element is loaded first; with no procedure
				// chosen the element cannot be built.
				return this.CachedDataSourceProcedure.Value == null;
			}
		}

		protected override InformationModelElement BuildCore(Guid id, Guid parentId)
		{
			List<Parameter> builtParams = new List<Parameter>();

			foreach (ProcedureParameterElement parameter in parameters)
			{
				builtParams.Add(parameter.Build());
			}

			List<ProcedureResultColumn> builtResults = new List<ProcedureResultColumn>();

			foreach (MutableProcedureResultColumn resultColumn in this.resultColumns)
			{
				builtResults.Add(resultColumn.Build());
			}

			// A join condition is built only when there is at least one join column; with none,
			// the freehand expression and join type are left out of the result.
			JoinCondition joinCondition = null;

			if (this.joinColumns.Count > 0)
			{
				List<DataSourceIColumn> builtJoinColumns = new List<DataSourceIColumn>();

				foreach (MutableProcedureJoinColumn joinColumn in this.joinColumns)
				{
					builtJoinColumns.Add(joinColumn.Build());
				}

				joinCondition = new JoinCondition(this.joinConditionType, builtJoinColumns, this.freehandExpression);
			}

			// Requires a chosen procedure; a null procedure.Value throws here, the state that
			// IsIncomplete reports.
			return new ProcedureElement(this.procedure.Value.Build(), joinCondition, builtParams, builtResults, this.procedureType, this.includeAllResultColumns, id, this.Name, this.Description, this.Properties, parentId);
		}

		public override Bitmap Icon
		{
			get
			{
				return Resources.ProcedureElement;
			}
		}

		public ProcedureType ProcedureType
		{
			get
			{
				// Each public getter calls LoadIfNecessary first, so callers see loaded values
				// rather than the defaults from Initialize.
				LoadIfNecessary();
				return this.procedureType;
			}
			set
			{
				if (this.procedureType != value)
				{
					this.procedureType = value;

					// The event is raised before SetDirty, and only when the value really changes;
					// assigning the same value does nothing.
					if (ProcedureTypeChanged != null) ProcedureTypeChanged(this, new EventArgs());

					SetDirty();
				}
			}
		}

		public event EventHandler ProcedureTypeChanged;

		public ReplaceableList<ProcedureParameterElement> ProcedureParameters
		{
			get
			{
				LoadIfNecessary();
				return parameters;
			}
		}

		public CachedItemReference<CachedDataSourceProcedure> CachedDataSourceProcedure
		{
			get
			{
				LoadIfNecessary();
				return procedure;
			}
		}

		public ReplaceableList<MutableProcedureResultColumn> ResultColumns
		{
			get
			{
				LoadIfNecessary();
				return resultColumns;
			}
		}

		public bool IncludeAllResultColumns
		{
			get
			{
				LoadIfNecessary();
				return this.includeAllResultColumns;
			}
			set
			{
				if (this.includeAllResultColumns != value)
				{
					this.includeAllResultColumns = value;

					if (IncludeAllResultColumnsChanged != null) IncludeAllResultColumnsChanged(this, new EventArgs());

					SetDirty();
				}
			}
		}
		
		public event EventHandler IncludeAllResultColumnsChanged;

		public string FreehandExpression
		{
			get
			{
				LoadIfNecessary();
				return this.freehandExpression;
			}
			set
			{
				if (this.freehandExpression != value)
				{
					this.freehandExpression = value;

					if (FreehandExpressionChanged != null) FreehandExpressionChanged(this, new EventArgs());

					SetDirty();
				}
			}
		}
		
		public event EventHandler FreehandExpressionChanged;

		public JoinConditionType JoinType
		{
			get
			{
				LoadIfNecessary();
				return this.joinConditionType;
			}
			set
			{
				if (this.joinConditionType != value)
				{
					this.joinConditionType = value;

					if (JoinTypeChanged != null) JoinTypeChanged(this, new EventArgs());

					SetDirty();
				}
			}
		}
		
		public event EventHandler JoinTypeChanged;

		public ReplaceableKeyedCollection<string, MutableProcedureJoinColumn> JoinColumns
		{
			get
			{
				LoadIfNecessary();
				return joinColumns;
			}
		}

		private void procedure_ItemChanged(object sender, CachedItemChangedEventArgs e)
		{
			// A newly chosen procedure replaces the parameter list with one element per procedure
			// parameter; clearing the procedure empties it.
			if (this.procedure.Value != null)
			{
				try
				{
					// The list is built in full before Replace, so a failure while reading the
					// procedure parameters leaves the current parameters as they were.
					List<ProcedureParameterElement> paramList = new List<ProcedureParameterElement>();

					foreach (Parameter parameter in this.procedure.Value.ProcedureParameters)
					{
						paramList.Add(new ProcedureParameterElement(parameter, Cache.ProcedurePromptTypes));
					}

					this.parameters.Replace(paramList);
				}
				catch (InformationModelException ex)
				{
					// Unregistered faults get the connection-lost message; any other model fault
					// gets a recoverable error naming the procedure.
					if (ex.FaultCode == InformationModelExceptionFaultCode.Unregistered)
					{
						DesignerForm.ShowConnectionLostMessage(ex);
					}
					else
					{
						DesignerForm.ShowRecoverableExceptionMessage(ex, procedure.Value, true, Resources.IsProcedureLoadFailure, procedure.Value.Name);
					}

					// The failed procedure is dropped; if ItemChanged fires for this assignment,
					// this handler runs again and takes the else branch.
					this.procedure.Value = null;
					return;
				}

				// Goes through the setter, so ProcedureTypeChanged fires when the type changes,
				// for example Query for a procedure that returns data and Pre for one that does
				// not.
				this.ProcedureType = this.procedure.Value.ReturnsData ? ProcedureType.Query : ProcedureType.Pre;
			}
			else
			{
				this.parameters.Clear();
			}

			SetDirty();
		}
	}
}
