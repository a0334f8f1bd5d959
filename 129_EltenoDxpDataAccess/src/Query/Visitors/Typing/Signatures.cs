using System.Collections.Generic;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Access.Query.Visitors.Typing
{
    /// <summary>
    /// Contains function and operator signatures.
    /// </summary>
    [DataAccessApi]
    public sealed class Signatures
    {
        /// <summary>
        /// Name lookups are ordinal and case-sensitive because the dictionaries use the default
        /// string comparer.
        /// </summary>
        private readonly Dictionary<string, IList<FunctionType>> functionSignatures = new Dictionary<string, IList<FunctionType>>();
	    private readonly Dictionary<string, IList<FunctionType>> operatorSignatures = new Dictionary<string, IList<FunctionType>>();

	    /// <summary>
	    /// Returns a <see cref="SignatureBuilder"/> instance to use to add function signatures.
	    /// </summary>
	    /// <returns>SignatureBuilder</returns>
	    public SignatureBuilder Function(string name)
	    {
			return new SignatureBuilder(this, name, false);
	    }
		
	    /// <summary>
	    /// Returns a <see cref="SignatureBuilder"/> instance to use to add operator signatures.
	    /// </summary>
	    /// <returns>SignatureBuilder</returns>
	    public SignatureBuilder Operator(string name)
	    {
		    return new SignatureBuilder(this, name, false);
	    }

		/// <summary>
		/// Registers an external function.
		/// </summary>
		/// <param name="name">The name of the function.</param>
		/// <param name="signature">A signature describing the types of the function parameters and results.</param>
		public void RegisterFunction(string name, FunctionType signature)
		{
			Add(name, signature, functionSignatures);
		}

		/// <summary>
		/// Registers an operator.
		/// </summary>
		/// <param name="name">The name of the operator.</param>
		/// <param name="signature">A signature describing the types of the operator operands and results.</param>
		public void RegisterOperator(string name, FunctionType signature)
		{
			Add(name, signature, operatorSignatures);
		}

		/// <summary>
		/// Tries to get functions signatures for a a named function or operator.
		/// </summary>
		/// <param name="functionName">Name of the function or operator.</param>
		/// <param name="types">found signatures.</param>
		/// <returns>true if signatures where found, otherwise false.</returns>
		public bool TryGetFunction(string functionName, out IList<FunctionType> types)
		{
			return functionSignatures.TryGetValue(functionName, out types);
		}

		/// <summary>
		/// Signatures are appended and never deduplicated, so registering the same signature twice
		/// keeps both copies. Lookups try them in registration order.
		/// </summary>
		private static void Add(string name, FunctionType signature, Dictionary<string, IList<FunctionType>> container)
		{
			IList<FunctionType> signatures;
			if (!container.TryGetValue(name, out signatures))
			{
				signatures = new List<FunctionType>();
				container[name] = signatures;
			}
			signatures.Add(signature);
		}
	}
}
