using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.OnDemand {
	/// <summary>
	/// Defines a parameter of a stored procedure which allows data on demand.
	/// </summary>
	/// <remarks>
	/// This class is immutable.
	/// </remarks>
	[Serializable]
	[PersistenceVersion(13, 0)]
	internal sealed class DataOnDemandProcedureParameter : DataOnDemandParameter {
		private readonly string procedureId;
		private readonly string procedureName;
		private readonly string parameterName;
		private readonly bool allowsMultipleValues;

		/// <summary>
		/// Initializes a new instance of the <see cref="DataOnDemandProcedureParameter"/> class. Instances of this class
		/// can be passed to <see cref="DataOnDemandSettings"/> to define data on demand settings for the corresponding
		/// parameter of the stored procedure.
		/// </summary>
		/// <param name="procedureId">The unique id of the procedure.</param>
		/// <param name="procedureName">The display name of the procedure.</param>
		/// <param name="parameterName">Parameter name.</param>
		/// <param name="dataType">The data type of the parameter.</param>
		/// <param name="allowsMultipleValues">Indicates if multiple values are allowed.</param>
		/// <param name="hasDefinedPrompt">A value indicating whether the parameter has its prompt defined.</param>
		[DoNotUseOutsideAssembly]
		internal DataOnDemandProcedureParameter(string procedureId, string procedureName, string parameterName, DataType dataType, bool allowsMultipleValues, bool hasDefinedPrompt)
			: base(dataType, hasDefinedPrompt) {
			this.procedureId = procedureId;
			this.procedureName = procedureName;
			this.parameterName = parameterName;
			this.allowsMultipleValues = allowsMultipleValues;
		}

		#region Deserialization constructor

		private DataOnDemandProcedureParameter(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			// A stored procedure id may point to a library entry that has since been redirected;
			// mapping it on load lets the setting reach the current procedure.
			var redirector = LibraryEntryRedirector.GetRedirector(context);
			string originalProcedureId = info.GetString("ProcedureId");
			procedureId = redirector.Redirect(originalProcedureId);
			procedureName = info.GetString("ProcedureName");
			parameterName = info.GetString("ParameterName");
			allowsMultipleValues = info.GetBoolean("AllowsMultipleValues");
		}
		#endregion

		/// <summary>
		/// Gets the unique ID of the procedure.
		/// </summary>
		public string ProcedureId {
			get { return procedureId; }
		}

		/// <summary>
		/// Gets the display name of the procedure
		/// </summary>
		public string ProcedureName {
			get { return procedureName; }
		}

		/// <summary>
		/// Gets the parameter name.
		/// </summary>
		public string ParameterName {
			get { return parameterName; }
		}

		/// <summary>
		/// For overview description, see <see cref="DataOnDemandParameter.AllowsMultipleValues"/>.
		/// Returns true if multiple values is allowed.
		/// </summary>
		public override bool AllowsMultipleValues {
			get { return allowsMultipleValues; }
		}

		/// <summary>
		/// For overview description, see <see cref="DataOnDemandParameter.AllowsRange"/>.
		/// Procedure parameters are never ranged.
		/// </summary>
		public override bool AllowsRange {
			// With AllowsRange false, a range value should not be assigned to a procedure
			// parameter.
			get { return false; }
		}

		/// <summary>
		/// For overview description, see <see cref="DataOnDemandParameter.Required"/>.
		/// Procedure parameters are always 'required' as they are specified explicitly.
		/// </summary>
		public override bool Required {
			get { return true; }
		}

		/// <see cref="DataOnDemandParameter.Accept"/>.
		public override void Accept(IDataOnDemandParameterVisitor visitor) {
			visitor.Visit(this);
		}

		/// <see cref="DataOnDemandParameter.GetObjectData"/>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);

			// The id written is the one after any redirect on load, so saving again stores the
			// current id.
			info.AddValue("ProcedureId", procedureId);
			info.AddValue("ProcedureName", procedureName);
			info.AddValue("ParameterName", parameterName);
			info.AddValue("AllowsMultipleValues", allowsMultipleValues);
		}
	}
}
