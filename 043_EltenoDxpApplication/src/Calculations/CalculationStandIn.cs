/*
 * Lets a calculation whose MissingExtension record came from a saved document survive
 * serialization and cloning, using the same StandInHelper sequence as CalculationSettingsStandIn.
 * Every calculation override reports nothing. Triggers are NeverTrigger, dependency and result
 * collections are empty, validity is false, and Execute and Edit return false. The only visible
 * output is a data overview node labelled with the MissingExtension's name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Persistence;
using System.Collections.Generic;
using Elteno.Dxp.Data.Formats;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Framework;
using System.Linq;

namespace Elteno.Dxp.Application.Calculations
{
	/// <summary>
	/// Stand-in for a calculation whose extension is missing.
	/// </summary>
	[PersistenceVersion(2, 0)]
	[ExtensionStandIn]
	[Serializable]
	internal sealed class CalculationStandIn : Calculation, IExplicitlyClonable
	{
		/// <summary>
		/// Set only by the deserialization constructor. It is written after the base data and is
		/// remapped in UpdateReferences.
		/// </summary>
		private readonly MissingExtension missingExtension;

		public CalculationStandIn()
		{
		}

		private CalculationStandIn(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// base(info, context) has already read the calculation data; StandInHelper receives
			// base.GetObjectData as a delegate.
			missingExtension = StandInHelper.Deserialize(info, context, base.GetObjectData);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Base data is written first, matching the order the deserialization constructor
			// reads.
			base.GetObjectData(info, context);
			StandInHelper.Serialize(info, context, missingExtension);
		}

		object IExplicitlyClonable.Clone(CloneDict dict, PersistenceContextState targetState, StreamingContext sContext, StreamingContext dContext)
		{
			return StandInHelper.Clone(this, dict, targetState, sContext, dContext);
		}

		void IExplicitlyClonable.UpdateReferences(CloneDict dict)
		{
			// After StandInHelper.Clone, references held by the MissingExtension are remapped
			// through the same CloneDict.
			missingExtension.UpdateReferences(dict);
		}

		#region Overrides inherited from DataProperty

		internal override bool IsStandIn
		{
			get { return true; }
		}
		#endregion
		#region Overrides inherited from class DataProperty

		internal override DataPoolReferenceType DataPoolReferenceType
		{
			get { return DataPoolReferenceType.CalculationStandIn; }
		}
		/// <summary>
		/// Paired with NeedsRefreshCompute returning false, so a refresh is never requested and no
		/// trigger re-evaluates it.
		/// </summary>
		internal override Trigger NeedsRefreshTrigger(DocumentNode node)
		{
			return Trigger.NeverTrigger;
		}
		internal override bool NeedsRefreshCompute()
		{
			return false;
		}
		#endregion
		#region Overrides inherited from class DxpObjectNode

		/// <summary>
		/// Always empty, because neither SetName overload stores anything.
		/// </summary>
		public override string Name
		{
			get
			{
				return string.Empty;
			}
		}
		public override string SetName(string suggestedName)
		{
			return suggestedName;
		}
		/// <summary>
		/// Returns the suggestion unchanged without checking forbiddenNames, so duplicates are not
		/// renamed.
		/// </summary>
		internal override string SetName(string suggestedName, IEnumerable<string> forbiddenNames)
		{
			return suggestedName;
		}
		#endregion
		#region Overrides inherited from class Calculation

		/// <summary>
		/// Pairs this calculation with CalculationSettingsStandIn.
		/// </summary>
		internal override Type SettingsType
		{
			get
			{
				return typeof(CalculationSettingsStandIn);
			}
		}
		#endregion
		#region Overrides inherited from Calculation

		internal override void ForceCheckNeedsUpdating()
		{
		}
		#endregion

		#region Overrides inherited from class Calculation

		internal override void Invalidate()
		{
			// An empty calculation has nothing to invalidate
		}
		/// <summary>
		/// Each call returns a new empty list, so a caller that modifies it affects no other
		/// caller.
		/// </summary>
		internal override IList<DataSelection> GetUsedSelections()
		{
			return new List<DataSelection>();
		}
		internal override void ClearResults()
		{
		}
		#endregion
		#region Overrides inherited from class Calculation

		internal override ICollection<DataTable> DependsOnTablesCompute()
		{
			return new List<DataTable>();
		}

		internal override ICollection<DataColumn> DependsOnColumnsCompute()
		{
			return new List<DataColumn>();
		}

		/// <summary>
		/// The trigger never fires, so the false from IsValidCompute is never recomputed.
		/// </summary>
		internal override Trigger IsValidTrigger(DocumentNode node)
		{
			return Trigger.NeverTrigger;
		}

		internal override bool IsValidCompute()
		{
			return false;
		}
		#endregion
		#region Overrides inherited from class Calculation

		internal override Trigger UpdateBehaviorTrigger(DocumentNode node)
		{
			return Trigger.NeverTrigger;
		}
		internal override CalculationUpdateBehavior UpdateBehaviorCompute()
		{
			// This is the same default value that CalculationSettingsStandIn.UpdateBehavior
			// returns.
			return default(CalculationUpdateBehavior);
		}
		#endregion
		#region Overrides inherited from class Calculation

		internal override DataSourceNode GetDataOverviewDataSourceNode()
		{
			// The icon file name is fixed, and the label comes from the MissingExtension record
			// read at deserialization.
			return DataSourceNode.Create("UnknownDataSource.svg", missingExtension.MissingExtensionName);	
		}
		#endregion
        #region Overrides inherited from class Calculation

         public override bool Execute()
        {
          return false;
        }

        /// <summary>
        /// Reports failure regardless of promptMode, and nothing runs.
        /// </summary>
        public override bool Execute(CalculationExecutionPromptMode promptMode)
        {
         return false;
        }
		#endregion

		#region Overrides inherited from class Calculation

		internal override void Update(bool refreshDependentPartsOfTable)
		{
		}
		#endregion
        #region Overrides inherited from class Calculation

       /// <summary>
       /// Returns false without opening any editor.
       /// </summary>
       internal override bool Edit()
       {
       return false;
       }
		#endregion
        /// <summary>
        /// Returns an empty set of result columns.
        /// </summary> 
		internal override HashSet<DataColumn> GetAllResultColumns()
		{
			// Each call returns a new empty set.
			return new HashSet<DataColumn>();
		}
	}

}
