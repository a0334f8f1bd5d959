/*
 * Fills a dictionary of named SQL parameter values and returns whether it provided them.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Access.Query;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access {
	internal interface IPersonalizedParametersService {
		bool TryProvideParameters(IDictionary<string, SqlParameterValue> parameters);
	}
}
