using System;
using System.Linq;
using System.Text;

namespace Elteno.Dxp.Data.Expressions.Preprocessing
{
	/// <summary>
	/// Abstract base class of on part of a preprocessed expression.
	/// </summary>
	[Serializable()]
	[Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
	[Elteno.Dxp.Framework.Persistence.PersistenceVersion(6, 0)]
	abstract class PreprocessedPart : System.Runtime.Serialization.ISerializable
	{
		/// <summary>
		/// Initializes a new instance of the PreprocessedPart class.
		/// </summary>
		protected PreprocessedPart()
		{
		}

		/// <summary>
		/// Initializes a new instance of the PreprocessedPart class
		/// from serialization data.
		/// </summary>
		/// <param name="info">serialization data</param>
		/// <param name="context">streaming context</param>
		protected PreprocessedPart(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{

		}

		/// <summary>
		/// The expression part, formatted as an expression,
		/// with names converted back to DODP representation with special
		/// annotations for converting to data source names as needed.
		/// </summary>
		public string Part
		{
			// Derived types decide the text; this is the unmapped form, unlike PrettyPrint.
			get { return this.GetPartCore(); }
		}

		#region ISerializable Members

		void System.Runtime.Serialization.ISerializable.GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			// Explicit interface implementation forwards to the protected virtual so derived parts
			// add their own fields.
			this.GetObjectData(info, context);
		}

		#endregion

		/// <summary>
		/// Override in each derived type to pretty print this part to a StringBuilder.
		/// </summary>
		/// <param name="sb">the StringBuilder to pretty print to</param>
		/// <param name="nameMapper">name mapper</param>
		public abstract void PrettyPrint(StringBuilder sb, NameMapper nameMapper);

		/// <summary>
		/// Override in each derived type to return an expression representation of this part.
		/// </summary>
		/// <returns>as expression</returns>
		protected abstract string GetPartCore();

		/// <summary>
		/// Override in each derived type to perform it's own GetObjectData.
		/// </summary>
		/// <param name="info">serialization data</param>
		/// <param name="context">streaming context</param>
		protected virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
		}
	}
}
