using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Elteno.Dxp.Web.TypeScript.SyntaxTree
{
	/// <summary>Represents an enum definition in TypeScript.</summary>
	[DebuggerDisplay("enum {Identifier}")]
	internal sealed class TypeScriptEnum : TypeScriptTypeDefinition
	{
		/// <summary>Creates an instance of the <see cref="TypeScriptEnum"/> class.</summary>
		/// <param name="name">The name of the enum.</param>
		/// <param name="values">The members of the enum.</param>
		/// <param name="export">True if the type should be exported, false otherwise.</param>
		/// <param name="documentation">Any documentation (JSDoc) available for the enum.</param>
		public TypeScriptEnum(TypeScriptIdentifier name, IEnumerable<TypeScriptEnumValue> values, bool export, string documentation = null)
			: base(name)
		{
			// The values are copied into a list, so their order is the order of declaration;
			// duplicate names are not rejected.
			Values = values.ToList();
			Export = export;
			Documentation = documentation;
		}

		/// <summary>The members of the enum.</summary>
		public IReadOnlyList<TypeScriptEnumValue> Values { get; }

		/// <summary>True if the enum should be exported, false otherwise.</summary>
		public bool Export { get; }

		/// <summary>Any JSDoc documentation for the enum.</summary>
		public string Documentation { get; }

		public override void Accept(ITypeScriptVisitor visitor)
		{
			visitor.Visit(this);
		}
	}

	/// <summary>Represents a value in a TypeScript enum.</summary>
	internal sealed class TypeScriptEnumValue
	{
		/// <summary>Creates an instance of the <see cref="TypeScriptEnumValue"/> class.</summary>
		/// <param name="name">The name fo the value.</param>
		/// <param name="value">The value, usually a string or a number.</param>
		/// <param name="documentation">Any documentation (JSDoc) available for the value.</param>
		public TypeScriptEnumValue(string name, object value, string documentation = null)
		{
			// The value is an untyped object, so whatever emits it has to handle each runtime type
			// it meets.
			Name = name;
			Value = value;
			Documentation = documentation;
		}

		/// <summary>The name fo the value.</summary>
		public string Name { get; }

		/// <summary>The value, usually a string or a number.</summary>
		public object Value { get; }

		/// <summary>Any JSDoc documentation for the value.</summary>
		public string Documentation { get; }

	}
}
