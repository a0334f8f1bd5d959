/*
 * Exposes AnalysisPropertyMethod under the name DocumentProperty and adds its public display name,
 * description and section. The argument list, row-based flag and null query operator name come
 * from the base class.
 */
using System;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	[DoNotUseOutsideAssembly]
	internal sealed class DocumentPropertyMethod : AnalysisPropertyMethod, IPublicMethod
	{
		public DocumentPropertyMethod() : this(DataType.String)
		{
		}

		public DocumentPropertyMethod(DataType dataType)
			: base(dataType, "DocumentProperty")
		{
		}

		public string DisplayName { get { return "DocumentProperty"; } }

		public string Description { get { return Properties.Resources.DocumentProperty_Description; } }

		public string Section { get { return Sections.PropertyFunctions; } }
	}
}
