using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Defines the label column of a <see cref="CategoryAxis"/>.
	/// </summary>
	[Serializable]
	[PersistenceVersion(2, 0)]
	[ApiVersion("2.0")]
	public sealed class LabelColumn : ExpressionColumn
	{
		/// <summary>Creates a label column from an expression.</summary>
		/// <param name="expression">The expression from which this axis
		/// column is created.</param>
		[DoNotUseOutsideAssembly]
		internal LabelColumn(string expression)
			: base(expression)
		{
		}

		#region Others

		/// <summary>
		/// Deserialization constructor
		/// </summary>		
		private LabelColumn(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		/// <summary>
		/// For serialization
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Adds nothing to the base data; kept so the persisted layout stays exactly that of
			// ExpressionColumn.
			base.GetObjectData(info, context);
		}

		#endregion
	}
}
