using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access
{
	/// <summary>
	/// A mutable representation of a prompt definition
	/// </summary>
	[DataAccessApi]
	public sealed class MutablePromptDefinition
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="MutablePromptDefinition"/> class
		/// </summary>
		public MutablePromptDefinition()
		{
			// Defaults are priority 10000, so prompts with no explicit priority sort after any
			// that set a lower one, and at least one selected value.
			PromptTypes = new List<PromptType>();
			RelationPath = new List<string>();
			SelectedValues = new List<PromptValue>();
			OrderPriority = 10000;
			MinSelectionCount = 1;
		}

		/// <summary>
		/// Gets or sets the parameter name
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Gets or sets the parameter display name
		/// </summary>
		public string DisplayName { get; set; }

		/// <summary>
		/// Gets or sets the value type of this prompt
		/// </summary>
		public DataValueType ValueType { get; set; }

		/// <summary>
		/// Gets or sets the target table name of this prompt
		/// </summary>
		public string TableName { get; set; }

		/// <summary>
		/// Gets or sets the prompt parameter type
		/// </summary>
		public string ParameterType { get; set; }

		/// <summary>
		/// Gets the supported prompt types for this prompt. 
		/// </summary>
		public IList<PromptType> PromptTypes { get; private set; }

		/// <summary>
		/// Gets or sets the user specified description of the prompt.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Gets or sets the selected values of this prompt
		/// </summary>
		/// <remarks>During construction the connector should return the previous selected values (if available), otherwise a default selection</remarks>
		public IReadOnlyList<PromptValue> SelectedValues { get; set; }

		/// <summary>
		/// Gets or sets the order priority. This information is used by calling applications to 
		/// order prompts. The lower the number the higher the priority to show the prompt.
		/// </summary>
		public int OrderPriority { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether data can be loaded without selecting any prompt values
		/// </summary>
		/// <remarks>Used to bypass an initial force select in cases when the target table does not contain any data</remarks>
		public bool CanLoadData { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether it is valid to attempt to load data automatically with the default selected prompt values
		/// </summary>
		public bool LoadDataAutomatically { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether enumeration values should be returned as native values 
		/// and parsed externally cased on the DisplayName property or exposed as enumeration attributes in live values 
		/// and parsed externally based on the Name property.
		/// </summary>
		/// <remarks>Used only for worksharing data sources</remarks>
		public bool ExternalValueParsing { get; set; }

		/// <summary>
		/// Gets or sets the selected prompts type used to validate the prompt selection and apply default values when loading from the service file
		/// </summary>
		internal PromptType SelectedPromptType { get; set; }

		/// <summary>
		/// Gets or sets the minimum prompt selection count
		/// </summary>
		internal int MinSelectionCount { get; set; }

		/// <summary>
		/// Gets or sets the maximum prompt selection count
		/// </summary>
		internal int? MaxSelectionCount { get; set; }

		/// <summary>
		/// Gets or sets the prompt definition index
		/// </summary>
		internal int Index { get; set; }

		/// <summary>
		/// Gets or sets the prompt relation path.
		/// </summary>
		internal IReadOnlyList<string> RelationPath { get; set; }

		/// <summary>
		/// Gets the prompt definition internal key based on parameter type 
		///	</summary>
		internal string InternalKey
		{
			// A where-parameter key includes the table because the same parameter type and name
			// can occur on several tables; a named parameter is keyed by type and name only.
			// Example: table "T", type "Elteno.WhereParameter", name "X" gives
			// "T#Elteno.WhereParameter#X".
			get
			{
				if (IsNamedParameterType)
					return ParameterType + "#" + Name;
				else
					return TableName + "#" + ParameterType + "#" + Name;
			}
		}

		internal bool IsWhereParameterType
		{
			// The comparison ignores case, and a null ParameterType counts as a named parameter
			// type.
			get { return "Elteno.WhereParameter".Equals(ParameterType, StringComparison.OrdinalIgnoreCase); }
		}

		internal bool IsNamedParameterType
		{
			get { return !IsWhereParameterType; }
		}

		internal void SetLoadAutomaticallyDefault()
		{
			// Automatic loading defaults to on only when data can be loaded and the selected
			// prompt type is Single or Multiple; any other prompt type forces it off.
			LoadDataAutomatically = CanLoadData && (SelectedPromptType == PromptType.Single || SelectedPromptType == PromptType.Multiple);
		}

		/// <summary>
		/// Converts this mutable prompt definition to an immutable state
		/// </summary>
		public PromptDefinition AsImmutable()
		{
			// A null SelectedValues becomes an empty array so the immutable definition always has
			// a list.
			return new PromptDefinition(Name, DisplayName, TableName, ValueType, ParameterType,
				PromptTypes, SelectedPromptType, MinSelectionCount, MaxSelectionCount, Description, OrderPriority, Index, CanLoadData, LoadDataAutomatically, ExternalValueParsing, SelectedValues ?? Array.Empty<PromptValue>(), RelationPath);
		}
	}
}
