/*
 * Stores one query parameter as an immutable name and value pair. The name must not be null or
 * empty, but the value may be null, and ToString prints it as "a = (null)".
 */
using System.ComponentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access
{
	[ImmutableObject(true)]
	[DataAccessApi]
	public sealed class QueryParameterInfo
	{
		public QueryParameterInfo(string identification, string valueText)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("identification", identification);

			Identification = identification;
			ValueText = valueText;
		}

		internal string Identification { get; }
		internal string ValueText { get; }

		public override string ToString()
		{
			return Identification + " = " + (ValueText ?? "(null)");
		}
	}
}
