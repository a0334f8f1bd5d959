using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.OnDemand {
	/// <summary>
	/// Defines a data on demand parameter value.
	/// </summary>
	/// <remarks>
	/// Instances of this class are used for storing data on demand parameter values
	/// on data tables with replacement parameters.
	///
	/// This class is immutable.
	/// </remarks>
	[Serializable]
	[PersistenceVersion(6, 0)]
	internal abstract class DataOnDemandParameterValue : ISerializable {
		/// <summary>
		/// Initializes a new instance of the <see cref="DataOnDemandParameterValue"/> class.
		/// </summary>
		protected DataOnDemandParameterValue() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="DataOnDemandParameterValue"/> class.
		/// </summary>
		/// <param name="info">SerializationInfo instance.</param>
		/// <param name="context">StreamingContext instance.</param>
		protected DataOnDemandParameterValue(SerializationInfo info, StreamingContext context) {
		}

		#region ISerializable members

		/// <see cref="ISerializable.GetObjectData"/>
		protected virtual void GetObjectData(SerializationInfo info, StreamingContext context) {
		}

		/// <summary>
		/// Implemented explicitly and forwarded to the protected virtual method, so each subclass
		/// extends serialization by overriding and calling base first, with the entries added in
		/// base-to-derived order.
		/// </summary>
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
			GetObjectData(info, context);
		}

		#endregion

		/// <summary>
		/// Invokes the corresponding method for the parameter value type on the supplied visitor.
		/// </summary>
		/// <param name="visitor">The visitor that should be invoked.</param>
		public abstract void Accept(IDataOnDemandParameterValueVisitor visitor);
	}
}
