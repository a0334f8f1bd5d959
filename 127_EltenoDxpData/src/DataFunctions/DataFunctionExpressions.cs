using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.DataFunctions
{
	/// <summary>
	/// Defines an <see cref="Expression"/> function built on an external script.
	/// </summary>
	[Serializable]
	[ApiVersion("6.5.0")]
	[PersistenceVersion(39, 0)]
	[System.ComponentModel.ImmutableObject(true)]
	[PersistenceCompatibilityFieldAdded(26, 0, "aggregation", typeof(bool))]
	[PersistenceCompatibilityFieldAdded(39, 0, "approvalStamp", typeof(string))]
	[PersistenceCompatibilityFieldAdded(39, 0, "additionalApprovalStamps", typeof(string))]
	public sealed class DataFunctionExpressionFunction : ISerializable, IApprovedScriptTrustIdentity
	{
		private readonly string script;
		private readonly string name;
		private readonly string description;
		private readonly string section;
		private readonly DataType returnType;
		private readonly TypeIdentifier typeIdentifier;
		private readonly bool aggregation;
		/// <summary>
		/// Not readonly because deserialization assigns it in a post-deserialization callback. It
		/// is null until that callback has run.
		/// </summary>
		private ScriptTrustApproval trustApproval;

		/// <summary>
		/// Every argument is required. The name must be a valid non-quoted expression identifier,
		/// so it can be called from expressions without quoting.
		/// </summary>
		private DataFunctionExpressionFunction(string script,
				string name,
				string description,
				string section,
				DataType returnType,
				TypeIdentifier typeIdentifier,
				bool aggregation,
				ScriptTrustApproval trustApproval)
		{
			Robustness.ValidateArgumentNotNull("script", script);
			Robustness.ValidateArgumentNotNull("name", name);
			Robustness.ValidateArgumentNotNull("description", description);
			Robustness.ValidateArgumentNotNull("section", section);
			Robustness.ValidateArgumentNotNull("returnType", returnType);
			Robustness.ValidateArgumentNotNull("typeIdentifier", typeIdentifier);
			Robustness.ValidateArgumentNotNull("trustApproval", trustApproval);

			bool whitespace;
			if (!ExpressionParser.IsValidNonQuotedIdentifier(name, out whitespace))
			{
				if (whitespace)
					throw ExceptionHelper.Argument("Invalid function name, cannot contain whitespace.");
				else
					throw ExceptionHelper.Argument("Invalid function name.");
			}

			this.script = script;
			this.name = name;
			this.description = description;
			this.section = section;
			this.returnType = returnType;
			this.typeIdentifier = typeIdentifier;
			this.aggregation = aggregation;
			this.trustApproval = trustApproval;
		}

		[SerializationConstructor]
		private DataFunctionExpressionFunction(SerializationInfo info, StreamingContext context)
		{
			this.script = info.GetString("script");
			this.name = info.GetString("name");
			this.description = info.GetString("description");
			this.section = info.GetString("section");
			this.returnType = (DataType)info.GetValue("returnType", typeof(DataType));
			this.typeIdentifier = (TypeIdentifier)info.GetValue("typeIdentifier", typeof(TypeIdentifier));

			// Fields missing from older persisted versions fall back to defaults: aggregation is
			// false before 26.0, and approval stamps are empty before 39.0.
			PersistenceVersionAttribute persistedVersion = context.GetPersistedVersion(info, typeof(DataFunctionExpressionFunction));
			if (persistedVersion.GreaterThanOrEqual(26, 0))
				this.aggregation = info.GetBoolean("aggregation");
			else
				this.aggregation = false;

			string approvalStamp = string.Empty;
			ImmutableList<string> additionalApprovalStamps = ImmutableList<string>.Empty;
			if (persistedVersion.GreaterThanOrEqual(39, 0))
			{
				approvalStamp = info.GetString("approvalStamp");
				additionalApprovalStamps = info.GetValue<ImmutableList<string>>("additionalApprovalStamps");
			}

			// The trust hash is recomputed from the script on load, not read from the stream. An
			// approval stamp then only matches if the script is unchanged.
			DeserializationContext.AddPostDeserializationCallback(context, () =>
			{
				string hash = HashComputer.Compute(script);
				this.trustApproval = new ScriptTrustApproval(hash, approvalStamp, additionalApprovalStamps);
			});
		}

		/// <summary>
		/// Creates a new expression function using a DALDATRO script function.
		/// </summary>
		/// <param name="script">Body of the script.</param>
		/// <param name="name">Name of the expression function, this is the name that will be used in expressions to call the expression function.</param>
		/// <param name="description">Example "Marsaglia Generator", see DataMethodFunctionDialog.</param>
		/// <param name="section">Example "Random Probability Distribution", see DataMethodFunctionDialog.</param>
		/// <param name="returnType">Return type.</param>
		/// <returns>A new expression function.</returns>
		[ApiVersion("6.5.0")]
		public static DataFunctionExpressionFunction CreateDALDATROExpressionFunction(string script,
				string name,
				string description,
				string section,
				DataType returnType)
		{
			// The creating user's approval is added on top of the untrusted hash-based approval.
			// The public factories therefore always produce DALDATRO functions approved for the
			// current user.
			var approval = ScriptTrustApproval.CreateUntrustedFromHashInput(script).WithAdditionalApproval();
			return new DataFunctionExpressionFunction(script, name, description, section, returnType,
					DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor, false, approval);
		}

		/// <summary>
		/// Creates a new expression aggregation using a DALDATRO script function.
		/// </summary>
		/// <param name="script">Body of the script.</param>
		/// <param name="name">Name of the expression aggregation, this is the name that will be used in expressions to call the expression aggregation.</param>
		/// <param name="description">Example "Marsaglia Generator", see DataMethodFunctionDialog.</param>
		/// <param name="section">Example "Random Probability Distribution", see DataMethodFunctionDialog.</param>
		/// <param name="returnType">Return type.</param>
		/// <returns>A new expression aggregation.</returns>
		[ApiVersion("7.7.0")]
		public static DataFunctionExpressionFunction CreateDALDATROExpressionAggregation(string script,
				string name,
				string description,
				string section,
				DataType returnType)
		{
			var approval = ScriptTrustApproval.CreateUntrustedFromHashInput(script).WithAdditionalApproval();
			return new DataFunctionExpressionFunction(script, name, description, section, returnType,
					DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor, true, approval);
		}

		internal static DataFunctionExpressionFunction CreateDALDATROExpressionFunction(string script,
				string name,
				string description,
				string section,
				DataType returnType,
				bool aggregation)
		{
			var approval = ScriptTrustApproval.CreateUntrustedFromHashInput(script).WithAdditionalApproval();
			return new DataFunctionExpressionFunction(script, name, description, section, returnType,
					DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor, aggregation, approval);
		}

		/// <summary>
		/// Gets the Script.
		/// </summary>
		[ApiVersion("6.5.0")]
		public string Script
		{
			get { return script; }
		}

		string IScriptTrustIdentity.Name
		{
			get { return name; }
		}

		bool IScriptTrustIdentity.IsDaldatroScript
		{
			get { return IsDaldatroScript; }
		}

		bool IScriptTrustIdentity.IsPythonScript
		{
			get { return IsPythonScript; }
		}

		bool IScriptTrustIdentity.IsBuiltInDataFunction
		{
			get { return false; }
		}

		bool IScriptTrustIdentity.IsRScript
		{
			get { return IsRScript; }
		}

		/// <summary>
		/// DALDATRO is reported under a fixed name; every other executor uses its type identifier's
		/// name.
		/// </summary>
		string IScriptTrustIdentity.LanguageName
		{
			get
			{
				if (IsDaldatroScript)
					return "DALDATRO";
				else
					return this.typeIdentifier.Name;
			}
		}

		ScriptTrustService.ScriptType IScriptTrustIdentity.ScriptType
		{
			get { return ScriptTrustService.ScriptType.OldScripts; }
		}

		string IScriptTrustIdentity.Hash
		{
			get { return trustApproval.Hash; }
		}

		string IApprovedScriptTrustIdentity.ApprovalStamp
		{
			get { return trustApproval.ApprovalStamp; }
		}

		IEnumerable<string> IApprovedScriptTrustIdentity.AdditionalApprovalStamps
		{
			get { return trustApproval.AdditionalApprovalStamps; }
		}

		/// <summary>
		/// Always false, so trust checks treat every instance as user-authored.
		/// </summary>
		bool IApprovedScriptTrustIdentity.CreatedProgrammatically
		{
			get { return false; }
		}

		bool IApprovedScriptTrustIdentity.IgnoreTrustCheck(IImmutablePreferences preferences)
		{
			return preferences.IgnoreDataFunctionTrustCheck;
		}

		/// <summary>
		/// Gets the Name.
		/// </summary>
		[ApiVersion("6.5.0")]
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// Gets the Description.
		/// </summary>
		[ApiVersion("6.5.0")]
		public string Description
		{
			get { return description; }
		}

		/// <summary>
		/// Gets the Section.
		/// </summary>
		[ApiVersion("6.5.0")]
		public string Section
		{
			get { return section; }
		}

		/// <summary>
		/// Gets the ReturnType.
		/// </summary>
		[ApiVersion("6.5.0")]
		public DataType ReturnType
		{
			get { return returnType; }
		}

		/// <summary>
		/// Specifies if the function returns a value per row (false) or an aggregation (true).
		/// </summary>
		[ApiVersion("7.7.0")]
		public DataMethodCategory MethodCategory
		{
			get { return aggregation ? DataMethodCategory.AggregationMethod : DataMethodCategory.ColumnMethod; }
		}

		internal TypeIdentifier TypeIdentifier
		{
			get { return this.typeIdentifier; }
		}

		internal bool IsDaldatroScript
		{
			get { return Object.Equals(this.TypeIdentifier, DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor); }
		}

		internal bool IsPythonScript
		{
			get { return Object.Equals(this.TypeIdentifier, DataFunctionExecutorTypeIdentifiers.PythonScriptExecutor); }
		}

		/// <summary>
		/// Counts as R for either of the two R executor identifiers.
		/// </summary>
		internal bool IsRScript
		{
			get
			{
				return Object.Equals(this.TypeIdentifier, DataFunctionExecutorTypeIdentifiers.RScriptExecutor) ||
					Object.Equals(this.TypeIdentifier, DataFunctionExecutorTypeIdentifiers.RExecutor);
			}
		}

		internal ScriptTrustApproval TrustApproval
		{
			get { return trustApproval; }
		}

		/// <summary>
		/// Returns a new instance, since this type is immutable; the original keeps its approval.
		/// </summary>
		internal DataFunctionExpressionFunction WithAdditionalApprovalForCurrentUser()
		{
			var newApproval = this.trustApproval.WithAdditionalApproval();
			return new DataFunctionExpressionFunction(this.script, this.name, this.description, this.section,
					this.ReturnType, this.typeIdentifier, this.aggregation, newApproval);
		}

		internal DataFunctionExpressionFunction WithRevokedApprovalForCurrentUser()
		{
			var newApproval = this.trustApproval.WithRevokedApproval();
			return new DataFunctionExpressionFunction(this.script, this.name, this.description, this.section,
					this.ReturnType, this.typeIdentifier, this.aggregation, newApproval);
		}

		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("script", this.Script);
			info.AddValue("name", this.Name);
			info.AddValue("description", this.Description);
			info.AddValue("section", this.Section);
			info.AddValue("returnType", this.ReturnType);
			info.AddValue("typeIdentifier", this.TypeIdentifier);

			// Aggregations cannot be written in formats older than 26.0. They would load back as
			// per-row functions, so saving throws instead.
			PersistenceVersionAttribute persistingVersion = context.GetPersistingVersion();
			if (persistingVersion.GreaterThanOrEqual(26, 0))
				info.AddValue("aggregation", this.aggregation);
			else if (this.aggregation)
				throw ExceptionHelper.InvalidOperation("Cannot serialize aggregation expression functions in version {0}", persistingVersion);

			// Approval stamps are written only from 39.0. Older formats drop them, and a reload
			// there starts with empty stamps.
			if (persistingVersion.GreaterThanOrEqual(39, 0))
			{
				info.AddValue("approvalStamp", this.TrustApproval.ApprovalStamp);
				info.AddValue("additionalApprovalStamps", this.TrustApproval.AdditionalApprovalStamps);
			}
		}

		internal ExpressionFunctionDataMethod AsDataMethod()
		{
			return new ExpressionFunctionDataMethod(this.Name, this.Description, this.Section, this.Script, this.ReturnType,
					this.TypeIdentifier, this.aggregation, this.trustApproval);
		}
	}

	/// <summary>
	/// A collection that represents a set of expression functions.
	/// </summary>
	[Serializable]
	[ApiVersion("6.5.0")]
	[PersistenceVersion(14, 0)]
	public sealed class DataFunctionExpressionFunctionCollection : DocumentNode, IEnumerable<DataFunctionExpressionFunction>
	{
		/// <summary>
		/// Keys are upper-invariant names. Every lookup must upper-case the same way, or entries
		/// become unreachable.
		/// </summary>
		private readonly UndoableDictionary<string, DataFunctionExpressionFunctionNode> items;

		[DoNotUseOutsideAssembly]
		internal DataFunctionExpressionFunctionCollection()
		{
			this.CreateProperty(PropertyNames.Items, out this.items);
		}

		[SerializationConstructor]
		private DataFunctionExpressionFunctionCollection(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			this.DeserializeProperty(info, context, PropertyNames.Items, out this.items);
		}

		/// <summary>
		/// Property names for DataFunctionExpressionFunctionCollection.PropertyNames.
		/// </summary>
		[ApiVersion("6.5.0")]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// PropertyName for expressionFunctionsCollection.
			/// </summary>
			[ApiVersion("6.5.0")]
			public static readonly PropertyName Items = CreatePropertyName("Items");

			/// <summary>
			/// Constructor not to be used outside this class.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

		/// <summary>
		/// The number of expression functions in the collection.
		/// </summary>
		[ApiVersion("6.5.0")]
		public int Count
		{
			get { return this.items.Count; }
		}

		/// <summary>
		/// Returns the expression function with the name from the collection, the name is case insensitive.
		/// </summary>
		[ApiVersion("6.5.0")]
		public DataFunctionExpressionFunction this[string name]
		{
			get
			{
				// Throws if the name is absent (indexer of the underlying dictionary); use
				// TryGetValue to avoid that.
				return this.items[name.ToUpperInvariant()].Value;
			}
		}

		/// <summary>
		/// Updates the expression function when it is already in the collection, otherwise adds it.
		/// </summary>
		/// <param name="function">Expression function to update.</param>
		[ApiVersion("6.5.0")]
		public void Update(DataFunctionExpressionFunction function)
		{
			DataFunctionExpressionFunctionNode node;
			// Replacing the node's value keeps the existing node in place rather than swapping the
			// dictionary entry.
			if (this.items.TryGetValue(function.Name.ToUpperInvariant(), out node))
				node.Value = function;
			else
				Add(function);
		}

		/// <summary>
		/// Adds a new expression function.
		/// </summary>
		[ApiVersion("6.5.0")]
		public void Add(DataFunctionExpressionFunction function)
		{
			var node = new DataFunctionExpressionFunctionNode(function);
			// Add throws on a name that differs from an existing one only by case; use Update to
			// replace.
			this.items.Add(function.Name.ToUpperInvariant(), node);
		}

		/// <summary>
		/// Checks if the collection contains the expression function with the name, the name is case insensitive.
		/// </summary>
		/// <param name="name">Name of the expression function.</param>
		[ApiVersion("6.5.0")]
		public bool Contains(string name)
		{
			return this.items.ContainsKey(name.ToUpperInvariant());
		}

		/// <summary>
		/// Tries to get the expression function with the name from the collection, the name is case insensitive.
		/// </summary>
		[ApiVersion("6.5.0")]
		public bool TryGetValue(string name, out DataFunctionExpressionFunction value)
		{
			DataFunctionExpressionFunctionNode node;
			if (!this.items.TryGetValue(name.ToUpperInvariant(), out node))
			{
				value = null;
				return false;
			}
			else
			{
				value = node.Value;
				return true;
			}
		}

		/// <summary>
		/// Removes the expression function from the collection, the name is case insensitive.
		/// </summary>
		[ApiVersion("6.5.0")]
		public void Remove(string name)
		{
			this.items.Remove(name.ToUpperInvariant());
		}

		/// <summary>
		/// Removes the expression function from the collection, the name is case insensitive.
		/// </summary>
		[ApiVersion("6.5.0")]
		public void Remove(DataFunctionExpressionFunction expressionFunction)
		{
			this.items.Remove(expressionFunction.Name.ToUpperInvariant());
		}

		#region IEnumerable<DataFunctionExpressionFunction> Members

		[ApiVersion("6.5.0")]
		public IEnumerator<DataFunctionExpressionFunction> GetEnumerator()
		{
			// Enumeration follows the dictionary's value order, not insertion or name order.
			foreach (DataFunctionExpressionFunctionNode item in items.Values)
				yield return item.Value;
		}

		[ApiVersion("6.5.0")]
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion // IEnumerable<DataFunctionExpressionFunction> Members

		internal bool TryGetExpressionFunctionNode(string name, out DataFunctionExpressionFunctionNode node)
		{
			return this.items.TryGetValue(name.ToUpperInvariant(), out node);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			this.SerializeProperty(info, context, this.items);
		}
	}
}
