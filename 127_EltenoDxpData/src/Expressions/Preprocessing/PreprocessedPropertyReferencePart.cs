using System;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.NameMappers;

namespace Elteno.Dxp.Data.Expressions.Preprocessing
{
	/// <summary>
	/// A preprocessed part of an expression that comes from a property reference.
	/// </summary>
	[Serializable]
	[Elteno.Dxp.Framework.Persistence.PersistenceVersion(6, 0)]
	class PreprocessedPropertyReferencePart : PreprocessedPart
	{
		private readonly string propertyReference;

		/// <summary>
		/// Initializes a new instance of the PreprocessedPropertyReferencePart.
		/// </summary>
		/// <param name="propertyReference">property reference</param>
		public PreprocessedPropertyReferencePart(string propertyReference)
		{
			this.propertyReference = propertyReference;
		}

		/// <summary>
		/// Protected Constructor to support deserialization.
		/// </summary>
		/// <param name="info">serialization data</param>
		/// <param name="context">streaming context</param>
		protected PreprocessedPropertyReferencePart(System.Runtime.Serialization.SerializationInfo info,
			System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
			// The key must stay "PropertyReference" to read data written by GetObjectData below.
			this.propertyReference = info.GetString("PropertyReference");
		}

		/// <summary>
		/// Used by NameMapper.PrettyPrint to pretty print to expression.
		/// </summary>
		/// <param name="sb">the StringBuilder to pretty print to</param>
		/// <param name="nameMapper">name mapper</param>
		public override void PrettyPrint(StringBuilder sb, NameMapper nameMapper)
		{
			// attempt to match property reference
			PropertyReference pr = nameMapper.GetPropertyReference(propertyReference); 
			// An unknown reference or one with no preprocessor form is written as stored.
			if (pr != null)
			{
				// matched property reference
				string preprocessorPropertyReference = pr.GetPreprocessorReference();
				if (preprocessorPropertyReference != null)
				{
					sb.Append(preprocessorPropertyReference);
					return;
				}
			}
			sb.Append(this.propertyReference);
		}

		/// <summary>
		/// Override in each derived type to return an expression representation of this part.
		/// </summary>
		/// <returns>as expression</returns>
		protected override string GetPartCore()
		{
			return propertyReference;
		}

		/// <summary>
		/// Override in each derived type to perform it's own GetObjectData.
		/// </summary>
		/// <param name="info">serialization data</param>
		/// <param name="context">streaming context</param>
		protected override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Calls the base first so any base fields are kept, then adds the reference under the
			// key read back in the constructor.
			info.AddValue("PropertyReference", this.propertyReference);
		}
	}
}
