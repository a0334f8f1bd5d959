using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.License;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Elteno.Dxp.Data.Computations
{
	/// <summary>
	/// Describes a method's signature, used for type checking and for choosing how it is evaluated.
	/// </summary>
	internal interface IDataMethodSignature
	{
		bool IsRowMethod { get; }
		bool IsConstant { get; }
		DataMethodCategory MethodCategory { get; }
		string QueryOperatorName { get; }

		/// <summary>
		/// Method argument types. An enumeration may be returned unless overridden by CreateOperatorDefinedListComparer.
		/// </summary>
		IList<CalculationType> ArgumentTypes { get; }
		DataType ResultType { get; }
		string Name { get; }
		string MethodNamespace { get; }
		ILicensedFeature RequiredLicensedFeature { get; }

		IDataPropertiesAccessor MandatoryResultProperties { get; }

		/// <summary>
		/// Determines if runtime constants should be allowed to pass through.
		/// All categories of methods can be either experssion or query evaluated.
		/// </summary>
		bool CreateOperatorDefinedListComparer { get; }

		/// <summary>
		/// True when the method's result keeps the value set of its input.
		/// </summary>
		bool PreservesValueSet { get; }

		bool SupportsDistinct { get; }
		/// <summary>
		/// True when the result should always be cached.
		/// </summary>
		bool AlwaysCache { get; }
	}
}
