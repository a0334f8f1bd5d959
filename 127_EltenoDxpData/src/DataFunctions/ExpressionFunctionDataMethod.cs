/*
 * Wraps a script-based expression function as a data method that carries its script text, result
 * type, executor type identifier and trust approval, and exposes them through the method, metadata
 * and script-trust interfaces. The aggregation flag set at construction decides both the method
 * category and the operator name. Return types are worked out from the argument list, while
 * CalculateColumn always throws. Every trust query (hash, approval stamps) reads the approval
 * object passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Methods;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.DataFunctions {
	[NotPersistedAttribute]
	[Serializable]
	internal class ExpressionFunctionDataMethod: DataMethod, IPublicMethod, INcfeMethod, IMetadataUsageProvider, IScriptBasedMethod, IApprovedScriptTrustIdentity, IScriptTrustIdentity {
		/// <summary>
		/// Switches the method between aggregation and column category, and adds "Aggregation" to
		/// the operator name.
		/// </summary>
		readonly bool aggregation;
		readonly ScriptTrustApproval trustApproval;

		public ExpressionFunctionDataMethod(string name, string description, string section, string script,
			DataType resultType, TypeIdentifier typeIdentifier, bool aggregation,
			ScriptTrustApproval trustApproval) : base(name, "ExpressionFunction") {
			DisplayName = name;
			Description = description;
			Section = section;
			Script = script;
			ResultType = resultType;
			TypeIdentifier = typeIdentifier;
			// Both argument slots use the undefined type's calculation types, the second in its
			// multiple-arguments form, so the stricter argument checks live in GetReturnType.
			ArgumentTypes = new ImmutableList<CalculationType>(new[] {DataType.Undefined.CalculationType, DataType.Undefined.MultipleArgumentsCalculationType});
			this.aggregation = aggregation;
			this.trustApproval = trustApproval;
		}
		
		public string Script { get; }
		
		public TypeIdentifier TypeIdentifier { get; }

		public string Description { get; }

		public string Section { get; }

		/// <summary>
		/// Operator name built from the result type, e.g. an aggregation of type Integer gives
		/// "DALDATROAggregation_Integer" and a column method "DALDATRO_Integer".
		/// </summary>
		public string MethodName {
			get {
				var sb = new StringBuilder("DALDATRO");
				if (aggregation) sb.Append("Aggregation");
				sb.Append('_');
				sb.Append(ResultType.Name);
				return sb.ToString();
			}
		}
		/// <summary>
		/// The same flag that shapes MethodName picks the category, so the two always agree.
		/// </summary>
		public override DataMethodCategory MethodCategory => aggregation
			? DataMethodCategory.AggregationMethod
			: DataMethodCategory.ColumnMethod;

		public string GetOperatorName () {
			return MethodName;
		}
		
		public ScriptTrustApproval GetTrustApproval () {
			// Trust approval is only given for the DALDATRO executor; any other type identifier throws
			// instead of returning an approval.
			if (TypeIdentifier != DataFunctionExecutorTypeIdentifiers.DALDATROScriptExecutor) {
				throw new ExpressionTypeException("Currently only the DALDATRO script executor is supported.");
			}

			return TrustApproval;
		}

		/// <summary>
		/// Always succeeds, and the display name doubles as the script name.
		/// </summary>
		public bool TryGetScript(out string script, out string scriptName) {
			script = Script;
			scriptName = DisplayName;
			return true;
		}

		public string DisplayName { get; }

		/// <summary>
		/// No column or table properties are reported as used, for either collection.
		/// </summary>
		public IList<string> ColumnPropertiesUsed => Array.Empty<string>();

		public IList<string> DataTablePropertiesUsed => Array.Empty<string>();

		public bool RowBased => false;

		public bool IsConstant => false;
		
		public DataType ResultType { get; }
		
		public ImmutableList<CalculationType> ArgumentTypes { get; }

		internal override ILicensedFeature RequiredLicensedFeatureCore => LicensedFeatures.ExecuteDataFunctions;

		/// <summary>
		/// An empty query operator name is returned for every instance.
		/// </summary>
		internal override string QueryOperatorName => string.Empty;

		internal ScriptTrustApproval TrustApproval=>trustApproval;

		public CxxDataColumn CalculateColumn(CalculationContext context, CxxDataColumn[] arguments) {
			throw ExceptionHelper.InvalidOperation("Calculate column should not be called for expression functions."
				);
		}
		
		/// <summary>
		/// The result type depends only on ResultType, not on the argument types. For example, two
		/// defined column arguments yield ResultType.CalculationType, while one argument, or any
		/// argument that is not a column or is undefined, yields null.
		/// </summary>
		public CalculationType GetReturnType(IList<CalculationType> arguments) {
			if (arguments.Count < 2) return null;
			if (!CalculationType.AreAllColumnsAndNotUndefined(arguments)) return null;
			return ResultType.CalculationType;
		}

		string IScriptTrustIdentity.Name => this.DisplayName;
		public bool IsDaldatroScript =>true;
		public bool IsPythonScript => false;
		public bool IsRScript => false;
		bool IScriptTrustIdentity.IsBuiltInDataFunction => false;
		string IScriptTrustIdentity.LanguageName => "DALDATRO";
		ScriptTrustService.ScriptType IScriptTrustIdentity.ScriptType => ScriptTrustService.ScriptType.OldScripts;
		/// <summary>
		/// The hash and the approval stamps below all come from the constructor's approval object,
		/// so identity and approval describe the same script.
		/// </summary>
		string IScriptTrustIdentity.Hash => trustApproval.Hash;
		string IApprovedScriptTrustIdentity.ApprovalStamp => trustApproval.ApprovalStamp;
		IEnumerable<string> IApprovedScriptTrustIdentity.AdditionalApprovalStamps =>
			trustApproval.AdditionalApprovalStamps;
		bool IApprovedScriptTrustIdentity.CreatedProgrammatically => false;
		
		/// <summary>
		/// The answer comes only from the preferences; this method's own state plays no part.
		/// </summary>
		public bool IgnoreTrustCheck(IImmutablePreferences preferences) {
			return preferences.IgnoreDataFunctionTrustCheck;
		}

		public bool IsTrusted(ParsedFunctionCall functionCall) {
			// The decision is delegated to ScriptTrustExtensions using this object as the approved
			// identity, so its hash and stamps drive the result.
			return ScriptTrustExtensions.IsApprovedOrTrusted((IApprovedScriptTrustIdentity)this);
		}
	}
}
