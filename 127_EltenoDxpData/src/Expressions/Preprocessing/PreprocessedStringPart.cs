using System;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Expressions.SyntaxTree;

namespace Elteno.Dxp.Data.Expressions.Preprocessing
{
	/// <summary>
	/// A preprocessed part taken verbatim from the expression.
	/// </summary>
	[Serializable()]
	[Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute]
	[Elteno.Dxp.Framework.Persistence.PersistenceVersion(6, 0)]
	class PreprocessedStringPart : PreprocessedPart
	{
		private readonly string part;
		
		/// <summary>
		/// Initializes a new instance of the PreprocessedStringPart class.
		/// </summary>
		/// <param name="part">the verbatim expression part</param>
		public PreprocessedStringPart(string part)
		{
			this.part = part;
		}

		/// <summary>
		/// Protected Constructor to support deserialization.
		/// </summary>
		/// <param name="info">serialization data</param>
		/// <param name="context">streaming context</param>
		protected PreprocessedStringPart(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
			// Key "Part" must match the one written in GetObjectData.
			this.part = info.GetString("Part");
		}

		/// <summary>
		/// Used by NameMapper.PrettyPrint to pretty print to expression.
		/// </summary>
		/// <param name="sb">the StringBuilder to pretty print to</param>
		/// <param name="nameMapper">name mapper</param>
		public override void PrettyPrint(StringBuilder sb, NameMapper nameMapper)
		{
			// Written verbatim; the name mapper plays no role for string parts.
			sb.Append(part);
		}

		/// <summary>
		/// Override in each derived type to return an expression representation of this part.
		/// </summary>
		/// <returns>as expression</returns>
		protected override string GetPartCore()
		{
			return part;
		}

		/// <summary>
		/// Override in each derived type to perform it's own GetObjectData.
		/// </summary>
		/// <param name="info">serialization data</param>
		/// <param name="context">streaming context</param>
		protected override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Base data first, then the text under "Part" for the deserialization constructor.
			info.AddValue("Part", this.part);
		}
	}
}
