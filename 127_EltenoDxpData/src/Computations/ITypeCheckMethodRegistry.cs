/*
 * Method lookup for type checking. It finds signatures by name, finds one matching a name, the
 * argument types and a category, and lists the public methods. In FindMethod, resultType is passed
 * by ref, so the caller's value goes in and may be changed on return.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Data.Computations
{
	internal interface ITypeCheckMethodRegistry
	{
		bool SupportsNestedAggregations { get; }
		bool TryGetMethods(string methodName, out IList<IDataMethodSignature> methods);
		IDataMethodSignature FindMethod(string name, IList<CalculationType> argumentTypes, DataMethodCategory category, ref CalculationType resultType);
		IEnumerable<IPublicMethod> GetPublicMethods();
		bool TryGetStandInMessage(out string errorMessage);
	}
}
