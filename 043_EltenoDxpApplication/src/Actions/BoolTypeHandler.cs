/*
 * Handles boolean parameter values by formatting them with the shared Boolean data type formatter,
 * accepting every value in validation and reporting the parameter type as Boolean.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// Bool type handler
	/// </summary>
	[Serializable]
	[PersistenceVersion(60, 0)]
	[PersistenceCompatibilityTypeAdded(60, 0)]
	internal class BoolTypeHandler : TypeHandler<bool>
	{
		/// <summary>
		/// The entry set goes straight to the base constructor, and this class keeps no state of
		/// its own.
		/// </summary>
		internal BoolTypeHandler(HashSet<bool> enumEntries)
			: base(enumEntries)
		{
		}

		#region Serialization

		private BoolTypeHandler(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		#endregion Serialization

		protected override string ValueFormatter(bool value)
		{
			return DataType.Boolean.Formatter.Format(value);
		}

		protected override bool TypeValidation(bool value, out string userErrorMessage)
		{
			userErrorMessage = null;
			// Both bool values pass, so the error message is always null.
			return true;
		}

		internal override PrimitiveParameterType ParameterType
		{
			get { return PrimitiveParameterType.Boolean; }
		}
	}
}
